/*
 * Builds CodeDOM members for an Oracle persistence manager of one entity type, driven by the
 * metadata the constructor loads into meta. GeneratePersistNewWhenAutoIncrease emits a PersistNew
 * method whose body is built in order. First it runs the first statement of the generated insert
 * SQL with parameters. If that succeeds, it reads the new key with the second statement, copies
 * the key into child collections and caches the entity. AssignParameter supplies the qpc.Add calls
 * for that method, and GenerateReadEntity emits statements that copy reader columns into entity
 * properties, each guarded against DBNull. GetSqlGenerator ties the SQL text to the Oracle
 * dialect.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Minonex;
using Minonex.Data;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    class OraclePersistenceManagerGenerator : AbstractorPersistenceManagerGenerator
    {
        /// <summary>
        /// Sets ":" as the placeholder marker, matching Oracle's :name bind syntax, and loads meta
        /// once here because every generator method below reads field, key and child information
        /// from it.
        /// </summary>
        public OraclePersistenceManagerGenerator(Type entityType) : base(entityType)
        {
            prefix = ":";
            parameterPrefix = "";
            dbType = DatabaseType.Oracle;
            meta = MetaDataManager.GetMetadata(entityType);
        }

        protected override CodeMemberMethod GeneratePersistNewWhenAutoIncrease()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "PersistNew";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference("System.Boolean");
            // Lower-cases the first letter of the type name to form the generated parameter name,
            // e.g. "Customer" becomes "customer". That name is also spliced into the snippet
            // strings below, so each snippet depends on it.
            string entityName = meta.EntityType.Name;
            string sourceString = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = sourceString + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            // cmdText starts as null and is reassigned before each execution, so one local serves
            // both the insert and the key query.
            CodeVariableDeclarationStatement StrCmd = new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(null));

            method.Statements.Add(StrCmd);

            SqlStruct sqlStruct = null;
            // The insert SQL must hold at least two ';'-separated statements. sqlStrings[0] is run
            // with parameters, and sqlStrings[1] is run afterwards without them. If there is no
            // ';', indexing [1] throws IndexOutOfRangeException while the method is being
            // generated.
            sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.Insert, null);
            string sqlString = sqlStruct.SqlString;
            //获取到sql语句，并且采用分号分割
            string[] sqlStrings = sqlString.Split(new char[] { ';' });
            CodeAssignStatement assignSqlText = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"), new CodePrimitiveExpression(sqlStrings[0]));
            method.Statements.Add(assignSqlText);
            CodeVariableDeclarationStatement qpc = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc", new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
            method.Statements.Add(qpc);
            // Emits one qpc.Add call per parameter field of the insert, in the SqlStruct's order,
            // so the parameters line up with the placeholders produced by the same generator.
            for (int i = 0; i < sqlStruct.ParamFields.Length; i++)
            {
                string paramFieldName = sqlStruct.ParamFields[i].FieldName;
                FieldMetaData fm = meta.FieldMetaDatas[paramFieldName];
                method.Statements.Add(AssignParameter(fm, entityName));
            }

            #region 是否自动增长，方法判定
            // Emits "bool flag = this.Execute(CommandType.X, cmdText, qpc);", where X is the
            // configured command type inserted as raw text, so it must name a valid CommandType
            // member.
            CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "Execute"),
                new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType), new CodeVariableReferenceExpression("cmdText"), new CodeVariableReferenceExpression("qpc"));

            CodeVariableDeclarationStatement flag = new CodeVariableDeclarationStatement(
                new CodeTypeReference("System.Boolean"),
                "flag", methodInvokeExpression);
            method.Statements.Add(flag);
            // Everything after the insert is placed inside "if (flag)", so a failed insert neither
            // queries the key nor touches child collections or the cache.
            CodeConditionStatement ifInserted = new CodeConditionStatement();
            ifInserted.Condition = new CodeVariableReferenceExpression("flag");
            assignSqlText = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"), new CodePrimitiveExpression(sqlStrings[1]));

            ifInserted.TrueStatements.Add(assignSqlText);


            // The key query is passed null instead of qpc, so sqlStrings[1] must not contain
            // placeholders.
            methodInvokeExpression = new CodeMethodInvokeExpression(
              new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "ExecuteScaler"), new CodeVariableReferenceExpression("cmdText"), new CodePrimitiveExpression(null));

            // CURRVAL comes back as decimal, like every Oracle NUMBER, so it is converted to the
            // type of the auto-increment property.
            CodeAssignStatement assignAutoIncrease = new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), meta.AutoIncreasePorperty), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("Convert"), "To" + Type.GetTypeCode(meta.FieldMetaDatas[meta.AutoIncreasePorperty].PropertyInfo.PropertyType), methodInvokeExpression));

            // The key is assigned before the child loops and the cache call are appended. The
            // loops copy the fresh value, and the cached entity already carries it.
            ifInserted.TrueStatements.Add(assignAutoIncrease);

            /*
             * 加入缓存
             */

            methodInvokeExpression = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("CacheProxy"), "CacheEntity"), new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey", new CodeArgumentReferenceExpression(entityName)), new CodeArgumentReferenceExpression(entityName));
            // IgnoreCache is read from the generated class at run time. The cache step is appended
            // last, at the end of the success branch, so it sees the entity after the key and the
            // children have been updated.
            CodeConditionStatement condition = new CodeConditionStatement();
            condition.Condition = new CodeSnippetExpression("!IgnoreCache");
            condition.TrueStatements.Add(methodInvokeExpression);
            /*
             * 级联插入主键
             */

            FieldMetaData fmdAI = meta.FieldMetaDatas[meta.AutoIncreasePorperty];

            // isAutoIncreaseKey is true only when the auto-increment property is also a primary
            // key. Only then is the new key pushed down to the child collections.
            bool isAutoIncreaseKey = false;
            // Matches the auto-increment property name against the primary key names. With a
            // separate identity column that is not a key, no cascade code is emitted.
            foreach (string str in meta.PrimaryKeys)
            {
                if (str.Equals(fmdAI.PropertyName))
                {
                    isAutoIncreaseKey = true;
                    break;
                }
            }

            /*
             * 判断主键是否自动增长
             */
            if (isAutoIncreaseKey)
            {
                // Handles each child collection property in turn and loads the child type's
                // metadata to find the column that points back at this entity.
                foreach (string subObject in meta.SubObjects)
                {
                    FieldMetaData subObjectfmd = meta.FieldMetaDatas[subObject];
                    MetaData refMd = MetaDataManager.GetMetadata(meta.FieldMetaDatas[subObject].SubObjectType);
                    bool isForeign = false;

                    // If any reference object on the child already maps to the collection's
                    // foreign key column, the child reaches the parent through that object. In
                    // that case no plain field is updated here.
                    foreach (string foreignStrKey in refMd.ReferenceObjects)
                    {
                        if (refMd.FieldMetaDatas[foreignStrKey].ColumnName == subObjectfmd.ForeignKey)
                        {
                            isForeign = true;
                        }
                    }
                    /*
                     * 集合中的主键不属于外键
                     */
                    if (!isForeign)
                    {
                        // Every child field whose column equals the foreign key gets its own null
                        // check and loop. If two fields share the column, both are set.
                        foreach (FieldMetaData subfmd in refMd.FieldMetaDatas.Values)
                        {
                            if (subfmd.ColumnName == subObjectfmd.ForeignKey)
                            {
                                CodeConditionStatement ifCollectionNull = new CodeConditionStatement();
                                // The generated test uses object.Equals(x, null), so it also works
                                // when the collection type overloads ==. A null collection is
                                // replaced with an empty EntityList of the child type, which lets
                                // the following loop run zero times instead of failing.
                                ifCollectionNull.Condition = new CodeSnippetExpression("object.Equals("+entityName+"." + subObject+ ",null)");
                                ifCollectionNull.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t    " + entityName + "." + subObject + "=new EntityList<" + subObjectfmd.SubObjectType.Name + ">();"));
                                ifInserted.TrueStatements.Add(ifCollectionNull);
                                // For a parent "order" with key Id, collection Items and child
                                // field OrderId, this emits "for (int i = 0; i <
                                // order.Items.Count; i = i+1) order.Items[i].OrderId=order.Id;".
                                CodeIterationStatement cis = new CodeIterationStatement();
                                cis.InitStatement = new CodeVariableDeclarationStatement("System.Int32", "i", new CodePrimitiveExpression(0));
                                cis.TestExpression = new CodeSnippetExpression("i < " + entityName + "." + subObject + ".Count");
                                // The increment is written as an assignment, because CodeDOM has
                                // no increment operator that is neutral to the target language.
                                cis.IncrementStatement = new CodeAssignStatement(new CodeVariableReferenceExpression("i"),new CodeSnippetExpression("i+1"));
                                cis.Statements.Add(new CodeSnippetStatement("\t\t\t\t\t" + entityName + "." + subObject + "[i]." + subfmd.PropertyName + "=" + entityName + "." + meta.AutoIncreasePorperty + ";"));
                                ifInserted.TrueStatements.Add(cis);
                            }
                        }
                    }
                }
            }
            ifInserted.TrueStatements.Add(condition);
            method.Statements.Add(ifInserted);
            // PersistNew returns the Execute result alone, so a later failure in the key query or
            // the cascade surfaces as an exception rather than as false.
            CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("flag"));
            method.Statements.Add(returnStatement);
            #endregion
            return method;
        }
        /// <summary>
        /// Returns a single qpc.Add(name, value, DbType) call whose shape depends on the field's
        /// kind: a reference object, a child collection, or a plain property. Each parameter is
        /// named differently depending on that kind.
        /// </summary>
        protected override CodeMethodInvokeExpression AssignParameter(FieldMetaData fm, string entityName)
        {
            CodeMethodInvokeExpression expressions = null;

            if (fm.IsReferenceObject)
            {
                // For a reference object the value is the related object's key, e.g.
                // entity.Customer.Id, and the parameter is named by this entity's column for that
                // relation.
                CodePropertyReferenceExpression cpre = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), fm.PrimaryKey);

                MetaData mdRef = MetaDataManager.GetMetadata(fm.ReferenceType);
                // Only the first primary key of the referenced type sets the DbType. With a
                // composite key, the remaining key fields have no effect on the parameter type.
                string strType = mdRef.FieldMetaDatas[mdRef.PrimaryKeys[0]].DbType.ToString();
                expressions = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add"), new CodePrimitiveExpression(fm.ColumnName), cpre, new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), strType));

                return expressions;
            }
            else if (fm.IsSubObject)
            {
                // For a child collection, the parameter is named after the foreign key column and
                // takes this entity's key value, typed by this entity's first primary key.
                expressions = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add"), new CodePrimitiveExpression(fm.ForeignKey), new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), fm.PrimaryKey), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), meta.FieldMetaDatas[meta.PrimaryKeys[0]].DbType.ToString()));
                return expressions;
            }
            else
            {
                // Booleans are sent as Int16 with the value 1 or 0, because Oracle SQL has no
                // boolean column type. GenerateReadEntity reverses this with "> 0".
                if (fm.PropertyInfo.PropertyType.Equals(typeof(bool)))
                {
                    string flagCode = entityName + "." + fm.PropertyName + "?1:0";
                    expressions = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add"), new CodePrimitiveExpression(fm.PropertyName), new CodeSnippetExpression(flagCode), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), DbType.Int16.ToString()));
                }
                else
                {
                    // Plain properties are named by property name rather than column name, so the
                    // insert SQL's placeholders must use property names for these fields.
                    expressions = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("qpc"), "Add"), new CodePrimitiveExpression(fm.PropertyName), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("DbType"), fm.DbType.ToString()));
                }
                return expressions;
            }

        }
        /// <summary>
        /// Child collections are skipped. Every other field yields at most one unconditional
        /// statement and one guarded assignment, returned in the order of
        /// meta.FieldMetaDatas.Values.
        /// </summary>
        public override CodeStatement[] GenerateReadEntity(string entityName)
        {
            List<CodeStatement> listCs = new List<CodeStatement>();

            foreach (FieldMetaData fm in meta.FieldMetaDatas.Values)
            {
                if (fm.IsSubObject)
                {
                    continue;
                }
                if (fm.IsReferenceObject)
                {
                    // The related object is created for every row, even when its key column is
                    // DBNull. A null foreign key therefore leaves an empty object rather than a
                    // null reference.
                    CodeObjectCreateExpression expression =  new CodeObjectCreateExpression(fm.ReferenceType);
                    CodeAssignStatement assignStatement = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), expression);
                    listCs.Add(assignStatement);

                    // The key is read from the foreign key column and cast to the type of the
                    // referenced entity's first primary key property.
                    CodeIndexerExpression indexerEx = new CodeIndexerExpression(new CodeVariableReferenceExpression("reader"), new CodePrimitiveExpression(fm.ForeignKey));
                    MetaData metaRef = MetaDataManager.GetMetadata(fm.ReferenceType);
                    Type type = metaRef.FieldMetaDatas[metaRef.PrimaryKeys[0]].PropertyInfo.PropertyType;
                    CodeCastExpression castExpression = new CodeCastExpression(type, indexerEx);
                    CodePropertyReferenceExpression cpre = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), fm.PrimaryKey);
                    CodeAssignStatement asstmt = null;
                    // Numeric keys are parsed from text instead of cast. Oracle NUMBER values
                    // arrive boxed as decimal, and unboxing a boxed decimal straight to int or
                    // long throws InvalidCastException. For example, a reader value of 42m becomes
                    // int.Parse("42").
                    if (type == typeof(decimal))
                    {
                        String statement = "decimal.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(cpre, expression1);

                    }
                    else if (type == typeof(float))
                    {
                        String statement = "float.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(cpre, expression1);

                    }
                    else if (type == typeof(double))
                    {
                        String statement = "double.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(cpre, expression1);
                    }
                    else if (type == typeof(short))
                    {
                        String statement = "short.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(cpre, expression1);

                    }
                    else if (type == typeof(int))
                    {
                        String statement = "int.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(cpre, expression1);

                    }
                    else if (type == typeof(long))
                    {
                        String statement = "long.Parse(reader[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeExpression expression1 = new CodeSnippetExpression(statement);
                        asstmt = new CodeAssignStatement(cpre, expression1);
                    }
                    else
                    {
                        // Non-numeric key types, such as string or Guid, fall back to a direct
                        // cast of the reader value.
                        asstmt = new CodeAssignStatement(cpre, castExpression);
                    }

                    CodeConditionStatement cstmt = new CodeConditionStatement();
                    // The key assignment runs only when the column is not DBNull, so the related
                    // object's key keeps its default in that case.
                    cstmt.Condition = new CodeSnippetExpression("!(reader[\"" + fm.ForeignKey + "\"] is DBNull)");
                    cstmt.TrueStatements.Add(asstmt);
                    listCs.Add(cstmt);
                }
                else
                {
                    // castExpression is built for every plain field but used only when none of the
                    // numeric branches below applies.
                    CodeIndexerExpression indexerEx = new CodeIndexerExpression(new CodeVariableReferenceExpression("reader"), new CodePrimitiveExpression(fm.ColumnName));
                    CodeCastExpression castExpression = new CodeCastExpression(fm.PropertyInfo.PropertyType, indexerEx);
                    CodePropertyReferenceExpression property = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName);
                    CodeAssignStatement asstmt = null;
                    // Uses the same parse-through-ToString approach as for reference keys, for the
                    // same decimal unboxing reason. The text produced by ToString must be
                    // parseable under the current culture.
                    if (fm.PropertyInfo.PropertyType == typeof(decimal))
                    {
                        String statement = "decimal.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(float))
                    {
                        String statement = "float.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(double))
                    {
                        String statement = "double.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(short))
                    {
                        String statement = "short.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(int))
                    {
                        String statement = "int.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(long))
                    {
                        String statement = "long.Parse(reader[\"" + fm.ColumnName + "\"].ToString())";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    else
                    {
                        asstmt = new CodeAssignStatement(property, castExpression);
                    }
                    // When the default database is Oracle, this replaces the assignment chosen
                    // above for bool properties. The stored 1 or 0 is parsed as short and compared
                    // with zero, so "1" yields true and "0" yields false. This check uses the
                    // application-wide setting rather than this generator's dbType.
                    if (ApplicationConfiguration.DefaultDatabaseProperty.DatabaseType == DatabaseType.Oracle && fm.PropertyInfo.PropertyType.Equals(typeof(bool)))
                    {
                        String statement = "short.Parse(reader[\"" + fm.ColumnName + "\"].ToString())>0";
                        CodeExpression expression = new CodeSnippetExpression(statement);

                        asstmt = new CodeAssignStatement(property, expression);

                    }
                    // Every plain assignment is wrapped in a DBNull test, so a null column leaves
                    // the property at whatever value the entity already held.
                    CodeConditionStatement cstmt = new CodeConditionStatement();
                    cstmt.Condition = new CodeSnippetExpression("!(reader[\"" + fm.ColumnName + "\"] is DBNull)");
                    cstmt.TrueStatements.Add(asstmt);
                    listCs.Add(cstmt);
                }
            }
            return listCs.ToArray();
        }

        /// <summary>
        /// GeneratePersistNewWhenAutoIncrease calls this to get the insert SQL it splits, so the
        /// two statements come from the Oracle dialect.
        /// </summary>
        protected override SqlGenerator GetSqlGenerator()
        {
           
            return SqlGenerator.Instance(DatabaseType.Oracle);
        }


    }
}
