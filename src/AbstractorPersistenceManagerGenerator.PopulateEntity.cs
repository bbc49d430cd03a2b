/*
 * Builds, through CodeDOM, the override PopulateEntity method of a generated persistence manager,
 * which fills one entity from a row of a joined IDataReader. The generated method finds the
 * entity's cache key and then walks queryRole.RelationRoles. Reference relations are resolved only
 * for an entity not yet in cachedTable; sub-object relations are handled on every row. Both kinds
 * recurse into the related manager's PopulateEntity with the relation role as the new query role.
 * Scalar properties and reference stubs are assigned after the loop, and only for an uncached
 * entity, using ReadValue to convert each reader value to the property type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Minonex.Data;
using System.CodeDom;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 实体操作类生成器基类
    /// ///////////////////////////////
    /// 生成方法一览表：
    /// PopulateEntity
    /// BuildKey（如果需要）
    /// ConvertDataReader（如果需要）
    /// Create（如果需要）
    /// Update（如果需要）
    /// Delete（如果需要）
    /// </summary>
    internal abstract partial class AbstractorPersistenceManagerGenerator:IPersistenceManagerGenerator
    {
        /// <summary>
        /// 生成实体数据填充函数(需要IDataReader映射的字段组合)
        /// </summary>
        private CodeMemberMethod GeneratePopulateEntity()
        {
            // The method is built purely as a CodeDOM tree and nothing is compiled here. The order
            // in which statements are added is the order of the generated code: key lookup, then
            // the relation loop, then the current entity's own fields.
            CodeMemberMethod method = new CodeMemberMethod();
            //1)根据QueryRole重建Entity
            //2)根据缓存优先的原则，如果存在Entity缓存，取出Entity重建关系；反之，构建新的Entity        
            method.Name = "PopulateEntity";
            // Public and Override, so the generated method overrides a PopulateEntity that the
            // generated manager's base type must declare with the same four parameters.
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;

            // The entity parameter is named after the entity type with its first letter lowered,
            // so type "OrderItem" gives varName "o" and the parameter name "orderItem". This
            // assumes the type name is not empty.
            string parameter = meta.EntityType.Name;
            string varName = parameter[0].ToString().ToLower();
            parameter = parameter.Remove(0, 1).Insert(0, varName);
            // One cachedTable is passed down through every recursive PopulateEntity call, so
            // entities of all related types share a single dictionary keyed by BuildKey strings.
            method.Parameters.Add(new CodeParameterDeclarationExpression("System.Collections.Generic.Dictionary<System.String,System.Object>", "cachedTable"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType.Name, parameter));
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(QueryRole), "queryRole"));

            // The current entity's cache key uses only the first primary key. Its reader column is
            // "_" + alias + "_" + key column, so alias "o" and key column "ID" read column "_o_ID".
            method.Statements.Add(new CodeSnippetStatement("\t\t\tstring currentEntityKey = this.BuildKey(reader[\"_\" + queryRole.Alias + \"_" + meta.FieldMetaDatas[meta.PrimaryKeys[0]].ColumnName + "\"]);"));
            
            //用来保存对象是否已经被缓存，以保证对象的唯一性
            method.Statements.Add(new CodeVariableDeclarationStatement(typeof(bool), "isEntityCached"));
            // The cache check is made once, before the relation loop. Its result both skips
            // reference relations and skips the field assignments at the end for an entity that
            // has already been built.
            method.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("isEntityCached"), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("cachedTable"), "ContainsKey"), new CodeVariableReferenceExpression("currentEntityKey"))));


            //for 循环 初始
            method.Statements.Add(new CodeVariableDeclarationStatement(typeof(int), "i", new CodePrimitiveExpression(0)));
            //for (int i = 0; i < queryRole.RelationRoles.Count; i++)
            CodeIterationStatement iterStatement = new CodeIterationStatement(new CodeAssignStatement(new CodeVariableReferenceExpression("i"), new CodePrimitiveExpression(0)),//for初始化
                new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("i"), CodeBinaryOperatorType.LessThan, new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("queryRole"), "RelationRoles"), "Count")),//for条件判断
                new CodeAssignStatement(new CodeVariableReferenceExpression("i"), new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("i"), CodeBinaryOperatorType.Add, new CodePrimitiveExpression(1))));//自增表达式
            // The loop visits every relation role of the current query role in order. Each role's
            // generated checks below compare PropertyInRealton against the property names known at
            // generation time.
            method.Statements.Add(iterStatement);

            //循环体
            //QueryRole relationRole=queryRole.RelationRoles[i];
            iterStatement.Statements.Add(new CodeVariableDeclarationStatement(typeof(QueryRole), "relationRole"));
            // relationRole is read by index on each pass, and it is also the QueryRole handed to
            // recursive calls. A nested entity therefore reads its columns under
            // relationRole.Alias and walks relationRole.RelationRoles.
            iterStatement.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("relationRole"), new CodeArrayIndexerExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("queryRole"), "RelationRoles"), new CodeVariableReferenceExpression("i"))));            
            
            //if(relationRole.IsReference&&isEntityCached==false){}
            CodeConditionStatement ifReferenceRole = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsReference"),
                                                                                                                CodeBinaryOperatorType.BooleanAnd,
                                                                                                                new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("isEntityCached"), 
                                                                                                                CodeBinaryOperatorType.IdentityEquality, 
                                                                                                                new CodePrimitiveExpression(false))));
            
            // Reference relations are resolved only when isEntityCached is false. A parent met
            // again on a later joined row keeps the reference objects assigned on its first row.
            iterStatement.Statements.Add(ifReferenceRole);
                        
            // One property-name check is generated for each reference property. When
            // ReferenceObjects is empty, the IsReference block is emitted with no statements
            // inside it.
            foreach (string rf in meta.ReferenceObjects)
            {
                // fieldMeta supplies ReferenceType, ForeignKey and PrimaryKey for this reference
                // property, and all three are baked into the generated text.
                FieldMetaData fieldMeta = meta.FieldMetaDatas[rf];

                //if(relationRole.PropertyInRealton==string.Format("{0}",rf))
                CodeConditionStatement conditionStatementReference = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "PropertyInRealton"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(rf)));

                // Each name check is nested inside the IsReference condition, so the check only
                // runs for reference roles on an uncached entity.
                ifReferenceRole.TrueStatements.Add(conditionStatementReference);

                // A manager for the referenced type is obtained at run time; the generated code
                // uses it for BuildKey and for the recursive PopulateEntity call.
                conditionStatementReference.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t\t    PersistenceManager<" + fieldMeta.ReferenceType.Name + "> refpm=PersistenceManagerFactory.Instance.Create<" + fieldMeta.ReferenceType.Name + ">();"));
                // The reference's key comes from the foreign key column in the current entity's
                // own columns, which is why queryRole.Alias is used rather than
                // relationRole.Alias. For example, alias "o" and foreign key "CustomerID" read
                // column "_o_CustomerID".
                conditionStatementReference.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t\t    string key = refpm.BuildKey(reader[\"_\" + queryRole.Alias + \"_" + fieldMeta.ForeignKey + "\"]);"));
                conditionStatementReference.TrueStatements.Add(new CodeVariableDeclarationStatement(fieldMeta.ReferenceType, "referenceEntity"));
                CodeConditionStatement condStatement = new CodeConditionStatement();
                // The cache is consulted only when the relation role is marked IsCached. Otherwise
                // a new referenced object is built on every row.
                condStatement.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsCached"), CodeBinaryOperatorType.BooleanAnd, new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("cachedTable"), "ContainsKey"), new CodeVariableReferenceExpression("key")));
                
                conditionStatementReference.TrueStatements.Add(condStatement);
                // A cache hit reuses the existing instance as it stands, and no recursive
                // population is done for it.
                condStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("referenceEntity"), new CodeCastExpression(new CodeTypeReference(fieldMeta.ReferenceType), new CodeArrayIndexerExpression(new CodeArgumentReferenceExpression("cachedTable"), new CodeVariableReferenceExpression("key")))));
                // On a miss, a fresh instance is created through the referenced type's
                // parameterless constructor.
                condStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("referenceEntity"), new CodeObjectCreateExpression(fieldMeta.ReferenceType)));
                MetaData mt=MetaDataManager.GetMetadata(fieldMeta.ReferenceType);
                // The key property's type is looked up from the referenced type's own metadata.
                // ReadValue then chooses a cast or, for Oracle, a parse matching that type.
                Type type = mt.FieldMetaDatas[mt.PrimaryKeys[0]].PropertyInfo.PropertyType;
                // The referenced object's key is read as the type of that type's own first primary
                // key property. It is set before the recursive call, which fills the other fields.
                condStatement.FalseStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("referenceEntity"), fieldMeta.PrimaryKey), ReadValue(type, "reader[\"_\" + queryRole.Alias + \"_" + fieldMeta.ForeignKey + "\"]")));


                //递归执行关系装配
                condStatement.FalseStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("refpm"), "PopulateEntity"), new CodeArgumentReferenceExpression("cachedTable"), new CodeVariableReferenceExpression("referenceEntity"), new CodeArgumentReferenceExpression("reader"), new CodeVariableReferenceExpression("relationRole")));

                // The cache Add runs only when IsCached is true. In this else branch that means
                // the key was absent at the check, so the object is stored after its recursive
                // population.
                CodeConditionStatement ifCacheReference = new CodeConditionStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsCached"));
                ifCacheReference.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("cachedTable"), "Add"), new CodeVariableReferenceExpression("key"), new CodeVariableReferenceExpression("referenceEntity")));

                condStatement.FalseStatements.Add(ifCacheReference);

                // The property is assigned in both branches, so it receives either the cached
                // instance or the newly populated one.
                conditionStatementReference.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameter), rf), new CodeVariableReferenceExpression("referenceEntity")));
            }

            //if(relationRole.IsSub)
            CodeConditionStatement ifSubRole = new CodeConditionStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsSub"));
            // The IsSub block has no isEntityCached condition. Children are therefore collected on
            // every row, including rows whose parent is already cached, which lets one parent
            // gather many children from a join.
            iterStatement.Statements.Add(ifSubRole);
            // One name check is generated for each sub-object property. Each check adds at most
            // one child per row to that property's list.
            foreach (string Sub in meta.SubObjects)
            {
                FieldMetaData fieldMeta = meta.FieldMetaDatas[Sub];
                //if(relationRole.PropertyInRealton==string.Format("{0}",Sub))
                CodeConditionStatement conditionStatementReference = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "PropertyInRealton"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(Sub)));
                ifSubRole.TrueStatements.Add(conditionStatementReference);
                // The child list is created only when the property is still null. Later rows
                // therefore add to the same list instead of replacing it.
                CodeConditionStatement condStatementinit = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameter), Sub), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));
                condStatementinit.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameter), Sub), new CodeObjectCreateExpression(new CodeTypeReference("List<" + fieldMeta.SubObjectType.Name + ">"))));
                conditionStatementReference.TrueStatements.Add(condStatementinit);

                conditionStatementReference.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t\t    PersistenceManager<" + fieldMeta.SubObjectType.Name + "> refpm=PersistenceManagerFactory.Instance.Create<" + fieldMeta.SubObjectType.Name + ">();"));
                // The child key is read from the child's primary key column under the child role's
                // alias.
                MetaData subMeta = MetaDataManager.GetMetadata(fieldMeta.SubObjectType);
                // Unlike references, the child key is read under the child role's alias and the
                // child's own first primary key column. For example, alias "d" and key column "ID"
                // read "_d_ID".
                conditionStatementReference.TrueStatements.Add(new CodeSnippetStatement("\t\t    \t\t\tstring key = refpm.BuildKey(reader[\"_\" + relationRole.Alias + \"_" + subMeta.FieldMetaDatas[subMeta.PrimaryKeys[0]].ColumnName + "\"]);"));
                conditionStatementReference.TrueStatements.Add(new CodeVariableDeclarationStatement(fieldMeta.SubObjectType, "subEntity"));
                CodeConditionStatement condStatement = new CodeConditionStatement();

                // This is the same cache rule as for references. Only roles marked IsCached reuse
                // or store child instances in cachedTable.
                condStatement.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsCached"), CodeBinaryOperatorType.BooleanAnd, new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("cachedTable"), "ContainsKey"), new CodeVariableReferenceExpression("key")));
                
                conditionStatementReference.TrueStatements.Add(condStatement);
                condStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("subEntity"), new CodeCastExpression(new CodeTypeReference(fieldMeta.SubObjectType), new CodeArrayIndexerExpression(new CodeArgumentReferenceExpression("cachedTable"), new CodeVariableReferenceExpression("key")))));
                condStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("subEntity"), new CodeObjectCreateExpression(fieldMeta.SubObjectType)));

                //递归执行关系装配
                condStatement.FalseStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("refpm"), "PopulateEntity"), new CodeArgumentReferenceExpression("cachedTable"), new CodeVariableReferenceExpression("subEntity"), new CodeArgumentReferenceExpression("reader"), new CodeVariableReferenceExpression("relationRole")));
                CodeConditionStatement ifCacheSub = new CodeConditionStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("relationRole"), "IsCached"));
                ifCacheSub.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("cachedTable"), "Add"), new CodeVariableReferenceExpression("key"), new CodeVariableReferenceExpression("subEntity")));
                condStatement.FalseStatements.Add(ifCacheSub);
                // The child is added only in the false branch, when the list does not already
                // contain it. With IsCached set, a later row with the same child key returns the
                // same cached instance, so Contains finds it and no duplicate is added.
                CodeConditionStatement ifContainsSub = new CodeConditionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameter), Sub), "Contains"), new CodeVariableReferenceExpression("subEntity")));
                ifContainsSub.FalseStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameter), Sub), "Add"), new CodeVariableReferenceExpression("subEntity")));
                conditionStatementReference.TrueStatements.Add(ifContainsSub);
            }

            //当前Entity装配
            method.Statements.Add(new CodeCommentStatement("current entity"));
            // The true branch stays empty. All scalar and reference-stub assignments go into
            // FalseStatements, so an entity that was already cached is not overwritten by later
            // rows.
            CodeConditionStatement conditioncurrentStatement = new CodeConditionStatement(new CodeVariableReferenceExpression("isEntityCached") );
            method.Statements.Add(conditioncurrentStatement);
            // Every field is visited in the order of FieldMetaDatas.Values. Sub-object fields are
            // skipped because their lists are filled in the relation loop.
            foreach (FieldMetaData fieldMeta in meta.FieldMetaDatas.Values)
            {
                if (fieldMeta.IsSubObject) 
                    continue;//继续执行
                else if (fieldMeta.IsReferenceObject)
                {
                    // In the generated code this null check runs after the relation loop. A
                    // reference already set from a relation role is kept, and only an unset one
                    // gets a new stub object.
                    CodePropertyReferenceExpression propref = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(parameter), fieldMeta.PropertyName);
                    CodeBinaryOperatorExpression codeBinaryOperatorExp = new CodeBinaryOperatorExpression(propref, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                    CodeConditionStatement codeConditionStatement = new CodeConditionStatement(codeBinaryOperatorExp);
                    CodeObjectCreateExpression createRef = new CodeObjectCreateExpression(fieldMeta.ReferenceType);
                    CodeAssignStatement statement = new CodeAssignStatement(propref, createRef);
                    codeConditionStatement.TrueStatements.Add(statement);

                    // The snippet is used only for its text, which ReadValue embeds in the
                    // conversion it returns.
                    CodeSnippetExpression converExpr = new CodeSnippetExpression("reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ForeignKey + "\"]");
                    MetaData metadata = MetaDataManager.GetMetadata(fieldMeta.ReferenceType);
                    // The stub's key type is taken from the referenced type's first primary key
                    // property, as in the relation branch above.
                    Type keyType = metadata.FieldMetaDatas[metadata.PrimaryKeys[0]].PropertyInfo.PropertyType;
                    CodeExpression convers = ReadValue(keyType, converExpr.Value);
                    CodePropertyReferenceExpression cpref = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(parameter), fieldMeta.PropertyName), fieldMeta.PrimaryKey);
                    CodeAssignStatement convAssstat=null;
                    // Decimal, float and double keys are parsed from the value's text, so any
                    // numeric boxed type converts. For example, a column returning int 5 for a
                    // double key gives "5" and then 5.0.
                    if (keyType == typeof(decimal))
                    {
                        string toBeExecCon = "decimal.Parse(reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ForeignKey + "\"].ToString())";
                       CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);
                    }
                    else if (keyType == typeof(float))
                    {
                        string toBeExecCon = "float.Parse(reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ForeignKey + "\"].ToString())";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);
                    }
                    else if (keyType == typeof(double))
                    {
                        string toBeExecCon = "double.Parse(reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ForeignKey + "\"].ToString())";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);
                    }
                    else
                    {
                        // All other types use ReadValue: a direct cast, so the column's boxed type
                        // must match the property type exactly, for example int and not long.
                        convAssstat = new CodeAssignStatement(cpref, convers);
                    }

                    // The key assignment is guarded by a DBNull check. When the foreign key column
                    // is null, the stub object is still created but keeps its default key value.
                    CodeConditionStatement condi = new CodeConditionStatement();
                    condi.Condition = new CodeSnippetExpression("!(reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ForeignKey + "\"] is DBNull)");
                    condi.TrueStatements.Add(convAssstat);
                    codeConditionStatement.TrueStatements.Add(condi);
                    // The whole stub block goes into the else branch of isEntityCached, so it runs
                    // only for an entity not yet cached.
                    conditioncurrentStatement.FalseStatements.Add(codeConditionStatement);
                }
                else
                {
                    // The text reads the field's column under the current alias. For example,
                    // alias "o" and column "Name" give reader["_o_Name"].
                    string retriveDType = "reader[\"_\"+queryRole.Alias+\"_" + fieldMeta.ColumnName + "\"]";
                    CodeExpression convers = ReadValue(fieldMeta.PropertyInfo.PropertyType, retriveDType);
                    CodePropertyReferenceExpression cpref = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(parameter), fieldMeta.PropertyName);
                    CodeAssignStatement convAssstat=null;
                    // These are the same parse-from-text rules as for reference keys, so floating
                    // and decimal properties accept any numeric column type.
                    if (fieldMeta.PropertyInfo.PropertyType == typeof(decimal))
                    {
                        string toBeExecCon = "decimal.Parse(" + retriveDType + ".ToString())";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);
                    }
                    else if (fieldMeta.PropertyInfo.PropertyType == typeof(float))
                    {
                        string toBeExecCon = "float.Parse(" + retriveDType + ".ToString())";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);

                    }
                    else if (fieldMeta.PropertyInfo.PropertyType == typeof(double))
                    {
                        string toBeExecCon = "double.Parse(" + retriveDType + ".ToString())";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);

                    }
                    else
                    {
                        convAssstat = new CodeAssignStatement(cpref, convers);
                    }
                    //bool类型 ,当前数据库是Access时,该属性只初始化为0或1,所以会出转换错误,这里直接指定>0恒为false
                    if (ApplicationConfiguration.DefaultDatabaseProperty.DatabaseType == DatabaseType.ACCESS &&
                        fieldMeta.PropertyInfo.PropertyType.Equals(typeof(bool)))
                    {
                        // This replaces whichever assignment was chosen above when the configured
                        // default database is Access. A stored 1 gives "1", then short 1, then
                        // 1>0, which is true; a stored 0 gives false.
                        string toBeExecCon = "short.Parse(" + retriveDType + ".ToString())>0";
                        CodeSnippetExpression codeSnippetExpression = new CodeSnippetExpression(toBeExecCon);
                        convAssstat = new CodeAssignStatement(cpref, codeSnippetExpression);
                    }

                    CodeConditionStatement condi = new CodeConditionStatement();
                    // A DBNull column leaves the property at whatever value it already holds,
                    // instead of attempting a conversion that would throw.
                    condi.Condition = new CodeSnippetExpression("!(" + retriveDType + " is DBNull)");
                    condi.TrueStatements.Add(convAssstat);
                    conditioncurrentStatement.FalseStatements.Add(condi);
                }
            }

            // Only the method tree is returned. Adding it to the generated manager type is left to
            // the caller.
            return method;
        }

        /// <summary>
        /// 读取器值到属性类型：直接转换；Oracle 的每个 NUMBER 都以 decimal 返回，
        /// 故如 Oracle 生成器的 FindByPrimaryKey 一样，整数由文本解析，bool 为大于 0 的数
        /// </summary>
        private CodeExpression ReadValue(Type type, string value)
        {
            // The rules here use the generator's dbType field, not the Access setting from
            // ApplicationConfiguration checked above. A bool read from Oracle becomes
            // "short.Parse(value.ToString())>0", so 1 maps to true and 0 to false.
            if (dbType == DatabaseType.Oracle && type == typeof(bool))
                return new CodeSnippetExpression("short.Parse(" + value + ".ToString())>0");
            // type.Name gives the CLR name, so int produces "Int32.Parse(reader[...].ToString())",
            // short produces "Int16.Parse" and long produces "Int64.Parse". This avoids direct
            // casts from the decimal that Oracle returns.
            if (dbType == DatabaseType.Oracle && (type == typeof(short) || type == typeof(int) || type == typeof(long)))
                return new CodeSnippetExpression(type.Name + ".Parse(" + value + ".ToString())");
            // Every other case is a direct cast of the boxed reader value. The value's runtime
            // type must match exactly, otherwise the generated code throws an
            // InvalidCastException.
            return new CodeCastExpression(type, new CodeSnippetExpression(value));
        }
    }
}
