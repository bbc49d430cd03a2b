/*
 * Generates, through CodeDom, the PersistNew override used for MySQL entities that have an
 * auto-increment property; other members come from the SQL Server base. The emitted method binds
 * parameters from SqlGenerator's ParamFields and runs the insert alone. On success it runs the
 * key-reading statement, writes the key to the entity, copies it into child foreign keys and
 * caches the entity. Both statements run on the connection the method opens, because
 * LAST_INSERT_ID is per connection.
 */
using System;
using System.CodeDom;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：MysqlPersistenceManagerGenerator
    /// 功能描述：MySQL 生成器；与 SQL Server 只在 SQL 与自动增长插入上不同：
    /// 插入后在同一连接上执行第二条语句读取新键
    /// </summary>
    internal class MysqlPersistenceManagerGenerator : SqlServerPersistenceManagerGenerator
    {
        public MysqlPersistenceManagerGenerator(Type entityType)
            : base(entityType)
        {
            dbType = DatabaseType.MYSQL;
        }

        #region 插入操作

        /// <summary>
        /// 生成自动增长插入：打开连接，执行插入，成功后读取新键，写入子对象外键并缓存
        /// </summary>
        protected override CodeMemberMethod GeneratePersistNewWhenAutoIncrease()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "PersistNew";
            method.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            method.ReturnType = new CodeTypeReference("System.Boolean");

            string entityName = meta.EntityType.Name;
            // The parameter name is the entity type name with a lower-case first letter, e.g.
            // Order becomes order; the snippets below refer to it by that name.
            entityName = entityName[0].ToString().ToLower() + entityName.Remove(0, 1);
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            SqlStruct sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.Insert, null);
            // For MYSQL, part [0] is the INSERT, run through ExecuteNonQuery, and part [1] is
            // SELECT LAST_INSERT_ID(), run separately afterwards.
            string[] sqlStrings = sqlStruct.SqlString.Split(';');
            string sql = sqlStrings[0];
            // With stored procedures the insert calls sp_<table>_Insert instead, e.g.
            // sp_ORDERS_Insert, but it still binds the same ParamFields.
            if (ApplicationConfiguration.CommandType != CommandType.Text)
                sql = "sp_" + meta.MapTable + "_" + OperationType.Insert.ToString();

            method.Statements.Add(new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(sql)));
            method.Statements.Add(new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc", new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection")));
            for (int i = 0; i < sqlStruct.ParamFields.Length; i++)
            {
                method.Statements.Add(AssignParameter(meta.FieldMetaDatas[sqlStruct.ParamFields[i].FieldName], entityName));
            }

            method.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Open"));
            // The insert counts as successful when at least one row is affected. The command type
            // is fixed into the code at generation time.
            method.Statements.Add(new CodeSnippetStatement("\t\t\tbool flag = this.dao.ExecuteNonQuery(CommandType." + ApplicationConfiguration.CommandType.ToString() + ", cmdText, qpc) > 0;"));

            CodeConditionStatement ifExp = new CodeConditionStatement();
            ifExp.Condition = new CodeVariableReferenceExpression("flag");
            // E.g. an Int32 key property gives "order.OrderId =
            // Convert.ToInt32(this.dao.ExecuteScalar(\"SELECT LAST_INSERT_ID()\", null));".
            FieldMetaData auto = meta.FieldMetaDatas[meta.AutoIncreasePorperty];
            // The key comes back as the provider's integer type and is converted to the property's.
            ifExp.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t" + entityName + "." + auto.PropertyName + " = Convert.To"
                + Type.GetTypeCode(auto.PropertyInfo.PropertyType).ToString() + "(this.dao.ExecuteScalar(\"" + sqlStrings[1] + "\", null));"));

            // Child keys are filled only when the auto-increment property is a primary key. A
            // collection is skipped when its foreign key column belongs to one of the child's
            // reference objects. Otherwise, a null collection is replaced by an empty EntityList,
            // and each child property mapped to that column gets the new key.
            if (Array.IndexOf(meta.PrimaryKeys, auto.PropertyName) >= 0)
            {
                foreach (string subobject in meta.SubObjects)
                {
                    FieldMetaData fmd = meta.FieldMetaDatas[subobject];
                    MetaData m = MetaDataManager.GetMetadata(fmd.SubObjectType);
                    bool hasReference = false;
                    foreach (string referenceObject in m.ReferenceObjects)
                    {
                        if (m.FieldMetaDatas[referenceObject].ColumnName == fmd.ForeignKey)
                            hasReference = true;
                    }
                    if (hasReference)
                        continue;
                    foreach (FieldMetaData item in m.FieldMetaDatas.Values)
                    {
                        if (item.ColumnName != fmd.ForeignKey)
                            continue;
                        string list = entityName + "." + subobject;
                        ifExp.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tif (object.Equals(" + list + ", null)) " + list + " = new EntityList<" + fmd.SubObjectType.Name + ">();"));
                        ifExp.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tfor (int i = 0; i < " + list + ".Count; i++) " + list + "[i]." + item.PropertyName + " = " + entityName + "." + auto.PropertyName + ";"));
                    }
                }
            }

            // Caching happens only on success, keyed by BuildKey on the entity that now carries
            // its new key, unless IgnoreCache is set.
            ifExp.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tif (!IgnoreCache) CacheProxy.CacheEntity(this.BuildKey(" + entityName + "), " + entityName + ");"));
            method.Statements.Add(ifExp);
            method.Statements.Add(new CodeSnippetStatement("\t\t\tif (autoClose) this.Close();"));
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("flag")));
            return method;
        }

        #endregion

        /// <summary>
        /// Gives this generator MYSQL SQL: '@' placeholders and LAST_INSERT_ID.
        /// </summary>
        protected override SqlGenerator GetSqlGenerator()
        {
            return SqlGenerator.Instance(DatabaseType.MYSQL);
        }
    }
}
