/*
 * Generates CodeDom for SQL Server persistence managers. GeneratePersistNewWhenAutoIncrease builds
 * an overriding PersistNew method that fills a parameter collection through AssignParameter and
 * runs Execute. On success the generated code writes the database identity back onto the entity
 * and caches it. When that identity is a primary key, it also copies the value into child
 * collections' foreign-key properties. The SQL comes from GetSqlGenerator, or a stored-procedure
 * name is used instead, according to ApplicationConfiguration.CommandType.
 */
using System;
using System.Collections.Generic;
using Minonex.ORM.Base;
using System.CodeDom;
using Minonex.Data;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Minonex.Data.Configuration;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：SqlServerPersistenceManagerGenerator
    /// 功能描述：生成器
    /// 建立时间：2008-7-20
    /// 版本：V1.0
    /// </summary>
    internal class SqlServerPersistenceManagerGenerator : AbstractorPersistenceManagerGenerator
    {
        public SqlServerPersistenceManagerGenerator(Type entityType)
            : base(entityType)
        {
            // Sets the shared base fields before any generation runs: the "@" parameter prefix,
            // the database type and the entity's metadata.
            prefix = "@";
            dbType = DatabaseType.SQLSERVER;
            meta = MetaDataManager.GetMetadata(entityType);
        }


        #region 插入操作

        /// <summary>
        /// 生成一个插入方法
        /// </summary>
        /// <returns></returns>
        protected override CodeMemberMethod GeneratePersistNewWhenAutoIncrease()
        {

            CodeMemberMethod method = new CodeMemberMethod();

            method.Name = "PersistNew";

            method.Attributes = MemberAttributes.Override | MemberAttributes.Public;

            method.ReturnType = new CodeTypeReference("System.Boolean");

            //取得实体对象名字
            string entityName = meta.EntityType.Name;
            // Lower-cases the first letter of the type name to form the parameter name, so entity
            // type Order gives a parameter named order. Every generated expression below uses that
            // name.
            string firstChar = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstChar + entityName;

            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            CodeVariableDeclarationStatement cmdtext = new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(null));

            method.Statements.Add(cmdtext);

            SqlStruct sqlStruct = null;

            // Insert SQL is always generated because its ParamFields drive the parameter list,
            // even when only the stored-procedure name is emitted.
            sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.Insert, null);


            string sql = "";

            if (ApplicationConfiguration.CommandType == CommandType.Text)
            {
                sql = sqlStruct.SqlString;
            }

            //如果是存储过程
            else
            {
                // Stored procedures follow the pattern sp_<table>_Insert; table Orders gives
                // sp_Orders_Insert.
                sql = "sp_" + this.meta.MapTable + "_" + OperationType.Insert.ToString();
            }

            CodeAssignStatement assSql = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"), new CodePrimitiveExpression(sql));

            method.Statements.Add(assSql);

            CodeVariableDeclarationStatement qpc = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc", new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));

            method.Statements.Add(qpc);

            #region 对象参数
            //对于自增长的指针
            int autoincreaseIndex = 0;

            // Each field adds exactly one parameter, so loop index i is also that parameter's
            // position in qpc. This lets the generated code address qpc[i] by number.
            for (int i = 0; i < sqlStruct.ParamFields.Length; i++)
            {

                string paraFieldName = sqlStruct.ParamFields[i].FieldName;

                //当前的参数对象
                FieldMetaData field = meta.FieldMetaDatas[paraFieldName];

                method.Statements.Add(AssignParameter(field, entityName));

                // The auto-increment parameter is marked Output so the database returns the new
                // identity, and its index is kept for reading the value back. If several fields
                // are auto-increment, only the last index is kept.
                if (field.AutoIncrease)
                {
                    autoincreaseIndex = i;
                    CodePropertyReferenceExpression p = new CodePropertyReferenceExpression(new CodeArrayIndexerExpression(new CodeVariableReferenceExpression("qpc"), new CodePrimitiveExpression(i)), "Direction");
                    CodeAssignStatement direction = new CodeAssignStatement(p, new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("ParameterDirection"), "Output"));
                    method.Statements.Add(direction);
                }

            }
            #endregion

            #region 生成createsql、执行
            CodeMethodReferenceExpression executeMethodr = new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "Execute");

            // Produces this.Execute(CommandType.Text, cmdText, qpc), or the same call with
            // CommandType.StoredProcedure. The configured command type is written in as source
            // text.
            CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(executeMethodr, new CodeSnippetExpression("CommandType" + "." + ApplicationConfiguration.CommandType.ToString()),
                new CodeVariableReferenceExpression("cmdText"), new CodeVariableReferenceExpression("qpc"));

            CodeVariableDeclarationStatement flag = new CodeVariableDeclarationStatement(new CodeTypeReference("System.Boolean"), "flag", invoke);

            method.Statements.Add(flag);
            #endregion

            #region 缓存
            // Builds if (!IgnoreCache) CacheProxy.CacheEntity(this.BuildKey(order), order), which
            // is later nested inside the success branch.
            CodeMethodReferenceExpression cacheNewEntity = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("CacheProxy"), "CacheEntity");
            CodeExpression args = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey", new CodeArgumentReferenceExpression(entityName));
            CodeMethodInvokeExpression cacheEntity = new CodeMethodInvokeExpression(cacheNewEntity, args, new CodeArgumentReferenceExpression(entityName));

            CodeConditionStatement ifCache = new CodeConditionStatement();
            ifCache.Condition = new CodeSnippetExpression("!IgnoreCache");
            ifCache.TrueStatements.Add(cacheEntity);
            #endregion

            CodeConditionStatement ifExp = new CodeConditionStatement();
            ifExp.Condition = new CodeVariableReferenceExpression("flag");

            FieldMetaData auto = meta.FieldMetaDatas[meta.AutoIncreasePorperty];

            // Inside if (flag) the identity is read back first, e.g.
            // int.Parse(qpc[0].Value.ToString()) when the auto field is the first parameter. The
            // entity therefore carries its new id before it is cached and before the id is copied
            // into children.
            CodeAssignStatement assAutoIncreaseKey = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), auto.PropertyName), new CodeSnippetExpression("int.Parse(qpc[" + autoincreaseIndex.ToString() + "].Value.ToString())"));

            ifExp.TrueStatements.Add(assAutoIncreaseKey);

            ifExp.TrueStatements.Add(ifCache);

            method.Statements.Add(ifExp);


            bool isAutoIncreaseKey = false;

            // Child foreign keys are filled only when the auto-increment property is one of the
            // primary keys.
            foreach (string pk in meta.PrimaryKeys)
            {
                if (pk.Equals(auto.PropertyName))
                {
                    isAutoIncreaseKey = true;
                    break;
                }
            }

            if (isAutoIncreaseKey)
            {
                foreach (string subobject in meta.SubObjects)
                {
                    FieldMetaData fmd = meta.FieldMetaDatas[subobject];

                    MetaData subMeta = MetaDataManager.GetMetadata(meta.FieldMetaDatas[subobject].SubObjectType);

                    bool hasRelated = false;

                    //看是否包含了持久对象的引用
                    foreach (string referenceObject in subMeta.ReferenceObjects)
                    {
                        // If the child maps the foreign-key column through a reference object, no
                        // scalar copy is generated for that collection.
                        if (subMeta.FieldMetaDatas[referenceObject].ColumnName == fmd.ForeignKey)
                        {
                            hasRelated = true;
                        }
                    }
                    if (!hasRelated)
                    {
                        foreach (var item in subMeta.FieldMetaDatas.Values)
                        {
                            // For each child field mapped to the foreign-key column, the generated
                            // code first creates an empty EntityList if the collection is null. It
                            // then loops over the collection, e.g. order.Items[i].OrderId =
                            // order.Id. The tab prefixes only indent the emitted source.
                            if (item.ColumnName == fmd.ForeignKey)
                            {
                                CodeConditionStatement ifCollectionNull = new CodeConditionStatement();
                                ifCollectionNull.Condition = new CodeSnippetExpression("object.Equals(" + entityName + "." + subobject + ",null)");
                                ifCollectionNull.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t    " + entityName + "." + subobject + "=new EntityList<" + fmd.SubObjectType.Name + ">();"));
                                ifExp.TrueStatements.Add(ifCollectionNull);

                                CodeIterationStatement forBlock = new CodeIterationStatement();

                                forBlock.InitStatement = new CodeVariableDeclarationStatement("System.Int32", "i", new CodePrimitiveExpression(0));

                                forBlock.TestExpression = new CodeSnippetExpression("i < " + entityName + "." + subobject + ".Count");

                                forBlock.IncrementStatement = new CodeAssignStatement(new CodeVariableReferenceExpression("i"), new CodeSnippetExpression("i+1"));

                                forBlock.Statements.Add(new CodeSnippetStatement("\t\t\t\t    " + entityName + "." + subobject + "[i]." + item.PropertyName + "=" + entityName + "." + auto.PropertyName + ";"));
                                ifExp.TrueStatements.Add(forBlock);
                            }
                        }
                    }
                }
            }



            // Returns the Execute result, so a failed insert yields false with no id write-back,
            // caching or child update.
            CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("flag"));
            method.Statements.Add(returnStatement);

            return method;
        }

        /// <summary>
        /// 为持久对象生成属性赋值方法
        /// </summary>
        /// <param name="fm">域著录</param>
        /// <param name="entityName">实体对象在程序集中的名字</param>
        /// <returns>属性赋值方法</returns>
        protected override CodeMethodInvokeExpression AssignParameter(FieldMetaData fm, string entityName)
        {
            #region 生成赋值语句
            CodeMethodInvokeExpression addParameter = null;



            //如果引用对象
            if (fm.IsReferenceObject)
            {

                // Reference object: the parameter is named "@" plus the foreign-key column. Its
                // value is the referenced object's primary-key property, e.g. order.Customer.Id,
                // typed by the referenced entity's first primary key.
                CodePropertyReferenceExpression argObjectProperty = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), fm.PrimaryKey);

                MetaData objectMeta = MetaDataManager.GetMetadata(fm.ReferenceType);

                string dbType = objectMeta.FieldMetaDatas[objectMeta.PrimaryKeys[0]].DbType.ToString();

                CodeMethodReferenceExpression methodAdd = new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add");
                addParameter = new CodeMethodInvokeExpression(methodAdd, new CodePrimitiveExpression("@" + fm.ForeignKey), argObjectProperty, new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), dbType));
                return addParameter;
            }
            else
            {
                //如果是子对象，那么赋主健的结果
                if (fm.IsSubObject)
                {
                    // Sub-object: the parameter takes the foreign-key column name and this
                    // entity's primary-key property, typed by this entity's first primary key.
                    CodeMethodReferenceExpression methodAdd = new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add");
                    addParameter = new CodeMethodInvokeExpression(methodAdd, new CodePrimitiveExpression("@" + fm.ForeignKey), new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), fm.PrimaryKey), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), this.meta.FieldMetaDatas[meta.PrimaryKeys[0]].DbType.ToString()));
                    return addParameter;
                }
                else
                {
                    //如果是直接属性
                    CodeMethodReferenceExpression methodAdd = new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add");
                    // Plain property: a Name field whose DbType is String gives qpc.Add("@Name",
                    // order.Name, DbType.String).
                    addParameter = new CodeMethodInvokeExpression(methodAdd, new CodePrimitiveExpression("@" + fm.PropertyName), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), fm.DbType.ToString()));
                    return addParameter;
                }
            }
            #endregion

        }

        /// <summary>
        /// Supplies the SQL Server SqlGenerator used to build the insert statement above.
        /// </summary>
        protected override SqlGenerator GetSqlGenerator()
        {

            return SqlGenerator.Instance(DatabaseType.SQLSERVER);
        }

        #endregion
    }
}
