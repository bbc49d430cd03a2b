/*
 * Builds CodeDOM methods and statements for a generated persistence manager of one entity type.
 * The code is driven by the metadata in `meta` (FieldMetaDatas, PrimaryKeys, SubObjects,
 * ReferenceObjects), by `dbType` and by `parameterPrefix`. The generated methods depend on one
 * another: IsExsist looks up the cache through the key made by BuildKey, then counts matching rows
 * through `dao.ExecuteScalar` with parameters added by AssignParameter. Sub-object fields are
 * skipped by the row conversion, parameter lookup and reader code. Reference fields are written
 * and read through their foreign-key column and the referenced object's key property.
 * OutputSourceCode can write a finished compile unit out as a .cs file.
 */
using System;
using System.Data;
using System.CodeDom;
using System.Text;
using System.CodeDom.Compiler;
using System.IO;
using System.Data.OleDb;
using Minonex.ORM.Base;
using Microsoft.CSharp;
using System.Collections.Generic;

namespace Minonex.ORM.Service {
    internal abstract partial class AbstractorPersistenceManagerGenerator: IPersistenceManagerGenerator {

        /// <summary>
        /// Emits a public override ConvertToDataRow(entity, row) that copies property values into a
        /// DataRow. Each field that is not a sub-object gets its own guarded block, and a
        /// sub-object field adds no statement at all.
        /// </summary>
        private CodeMemberMethod GenerateConvertToDataRow() {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "ConvertToDataRow";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            
            // The parameter name is the entity type name with its first letter lowercased, so
            // "Order" gives "order". A nonempty type name is needed here, because entityName[0] is
            // read first.
            string entityName = meta.EntityType.Name;
            string name = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = name + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            method.Parameters.Add(new CodeParameterDeclarationExpression("System.Data.DataRow", "row"));
            foreach (FieldMetaData fm in meta.FieldMetaDatas.Values) {
                // The generated test is row.Table.Columns.Contains(column). A field whose column
                // is not in the row's table is skipped at run time instead of failing on the
                // indexer.
                CodeConditionStatement exsistCondition = new CodeConditionStatement(
                    new CodeMethodInvokeExpression(

                        new CodeMethodReferenceExpression(
                            new CodePropertyReferenceExpression(
                                new CodePropertyReferenceExpression(
                                    new CodeArgumentReferenceExpression("row"),
                                    "Table"),
                                "Columns"),
                                "Contains"),
                        new CodePrimitiveExpression(fm.ColumnName))
                );
                //如果是子对象
                if (fm.IsSubObject) {
                    
                }
                else {
                    //如果是参照对象
                    if (fm.IsReferenceObject) {
                        // A reference field writes row[ForeignKey] = entity.Prop.Key, where
                        // fm.PrimaryKey names the key property on the referenced object.
                        CodeIndexerExpression idxer = new CodeIndexerExpression(new CodeArgumentReferenceExpression("row"), new CodePrimitiveExpression(fm.ForeignKey));
                        CodePropertyReferenceExpression getid = new CodePropertyReferenceExpression(
                            new CodePropertyReferenceExpression(
                                new CodeVariableReferenceExpression(entityName),
                                fm.PropertyName
                            ),
                            fm.PrimaryKey);
                        CodeAssignStatement assign = new CodeAssignStatement(idxer, getid);
                        // The generated null test on the reference property keeps the key read
                        // from running on a null object. When the reference is null, the
                        // foreign-key cell is left as it was.
                        CodeBinaryOperatorExpression condition = new CodeBinaryOperatorExpression(
                                                                        new CodePropertyReferenceExpression(
                                                                            new CodeArgumentReferenceExpression(entityName),
                                                                        fm.PropertyName),
                                                                        CodeBinaryOperatorType.IdentityInequality,
                                                                        new CodePrimitiveExpression(null));
                        CodeConditionStatement checkNull = new CodeConditionStatement(condition);
                        checkNull.TrueStatements.Add(assign);

                        exsistCondition.TrueStatements.Add(checkNull);
                    }
                    else {
                        // A plain field is a direct assignment, row[ColumnName] = entity.Property,
                        // with no conversion.
                        CodePropertyReferenceExpression prop = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), fm.PropertyName);
                        CodeIndexerExpression idxer = new CodeIndexerExpression(new CodeArgumentReferenceExpression("row"), new CodePrimitiveExpression(fm.ColumnName));
                        CodeAssignStatement assign = new CodeAssignStatement(idxer, prop);
                        exsistCondition.TrueStatements.Add(assign);
                    }
                    method.Statements.Add(exsistCondition);
                }

            }
            return method;
        }

        /// <summary>
        /// Emits GetPersistenceManager&lt;K&gt;, which maps the requested type to the manager class
        /// for a related type. The generic parameter is written into the method name and return
        /// type as plain text, not declared through CodeDOM type parameters.
        /// </summary>
        private CodeMemberMethod GenerateGetPersistenceManager() {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "GetPersistenceManager<K>";
            

				method.Attributes = MemberAttributes.Public|MemberAttributes.Override ;
            
			method.ReturnType = new CodeTypeReference("PersistenceManager<K>");

            // Emitted as a raw snippet with tabs so that it lines up with the indentation of the
            // generated code. Every later branch compares against this local.
            CodeSnippetStatement typeName = new CodeSnippetStatement("\t\t\tstring typeName = typeof(K).Name;");
            method.Statements.Add(typeName);

            // Each sub-object type gets its own branch, matched by its simple Name only.
            // Sub-object branches are emitted before the reference branches, so for a name found
            // in both lists the sub-object manager wins.
            foreach (string subName in this.meta.SubObjects) {
                string subObjectType = this.meta.FieldMetaDatas[subName].SubObjectType.Name;
                CodeConditionStatement condition = new CodeConditionStatement();
                condition.Condition = new CodeSnippetExpression("typeName == \"" + subObjectType + "\"");
                // The manager class name is the dbType text, then the type name, then
                // "PersistenceManager". For example, a dbType SQLSERVER and a type "Order" give
                // "SQLSERVEROrderPersistenceManager". A class with exactly that name has to exist when
                // the generated code compiles.
                string sqlManagerType = this.dbType.ToString() + subObjectType + "PersistenceManager";
                // The new manager gets the generated class's own pp and dao. Because of the `as`
                // cast, the call returns null instead of throwing when the created object is not a
                // PersistenceManager<K>.
                condition.TrueStatements.Add(new CodeSnippetExpression("return new " + sqlManagerType + "(this.pp,this.dao) as PersistenceManager<K>"));
                method.Statements.Add(condition);
            }

            // Same branch shape as above, for each reference type, with the manager name built the
            // same way.
            foreach (string referenceName in this.meta.ReferenceObjects) {
                string referenceType = this.meta.FieldMetaDatas[referenceName].ReferenceType.Name;
                CodeConditionStatement condition = new CodeConditionStatement();
                condition.Condition = new CodeSnippetExpression("typeName == \"" + referenceType + "\"");
                string sqlManagerType = this.dbType.ToString() + referenceType + "PersistenceManager";
                condition.TrueStatements.Add(new CodeSnippetExpression("return new " + sqlManagerType + "(this.pp,this.dao) as PersistenceManager<K>"));
                method.Statements.Add(condition);
            }
            // Reached only when typeof(K).Name matches none of the branches.
            method.Statements.Add(new CodeSnippetExpression("throw new MinonexException()"));
            return method;
        }

        /// <summary>
        /// Does anything only when ApplicationConfiguration.OutPutSourceCode is set. It writes the
        /// unit to SourceCodePath/strClassName.cs, replacing any existing file because append is
        /// false.
        /// </summary>
        protected void OutputSourceCode(CodeCompileUnit compileUnit, CodeDomProvider provider, string strClassName) {
            if (ApplicationConfiguration.OutPutSourceCode) {
                ICodeGenerator cg = provider.CreateGenerator();
                string strPath = Path.Combine(ApplicationConfiguration.SourceCodePath, strClassName + ".cs");
                StreamWriter sw = new StreamWriter(strPath, false);
                // Tab indentation and "C" bracing put each brace on its own line in the written
                // source.
                CodeGeneratorOptions codeOptions = new CodeGeneratorOptions();
                codeOptions.IndentString = "\t";
                codeOptions.BracingStyle = "C";
                cg.GenerateCodeFromCompileUnit(compileUnit, sw, codeOptions);
                sw.Close();
            }
      }

        /// <summary>
        /// 产生根据主键检查是否存在的方法
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateIsExsist() {
            // The generated IsExsist returns true at once on a cache hit, unless IgnoreCache is
            // set. On a miss, or when the cache is ignored, it runs the count-by-ID SQL and
            // returns whether the count is above zero.
            CodeMemberMethod idCheckMethod = new CodeMemberMethod();
            idCheckMethod.Name = "IsExsist";
            idCheckMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            idCheckMethod.ReturnType = new CodeTypeReference("System.Boolean");

            string entityName = meta.EntityType.Name;
            string name = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = name + entityName;
            idCheckMethod.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            CodeMethodInvokeExpression cacheLookup=new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(
                    new CodeTypeReferenceExpression("CacheProxy"),
                    "GetCachedEntity"),
                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),"BuildKey",new CodeArgumentReferenceExpression(entityName))
            );

            // The cache lookup uses the string from the generated BuildKey, so the two methods
            // must build keys the same way for hits to occur.
            CodeVariableDeclarationStatement cacheSlot=new CodeVariableDeclarationStatement("System.Object","entity",cacheLookup);
            CodeConditionStatement isCached=new CodeConditionStatement();
            // object.Equals(entity, null) tests for null without going through any == operator the
            // cached type might define.
            isCached.Condition=new CodeSnippetExpression("!object.Equals(entity, null)");
            isCached.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));

            CodeConditionStatement checkIfCacheExist=new CodeConditionStatement();
            checkIfCacheExist.Condition=new CodeSnippetExpression("!IgnoreCache");
            checkIfCacheExist.TrueStatements.Add(cacheSlot);
            checkIfCacheExist.TrueStatements.Add(isCached);

            idCheckMethod.Statements.Add(checkIfCacheExist);

            //构造Sql和SqlParameters
            SqlStruct sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.SelectCountByID,null);

            // The SQL text is fixed at generation time and embedded in the generated code as a
            // string literal.
            CodeVariableDeclarationStatement cmdText = new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(sqlStruct.SqlString));
            idCheckMethod.Statements.Add(cmdText);

            CodeVariableDeclarationStatement qpc = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc", new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
            idCheckMethod.Statements.Add(qpc);


            // Adds one parameter statement per ParamFields entry, in order. Each FieldName must be
            // a key of FieldMetaDatas, or the lookup throws while generating.
            for (int i = 0; i < sqlStruct.ParamFields.Length; i++) {
                string fieldName = sqlStruct.ParamFields[i].FieldName;
                FieldMetaData metaData = meta.FieldMetaDatas[fieldName];

					idCheckMethod.Statements.Add(AssignParameter(metaData, entityName));
            }

            // Open is emitted before the ExecuteScalar call, so in the generated code it runs
            // before the query.
            CodeMethodInvokeExpression openMethod = new CodeMethodInvokeExpression(
                        new CodeThisReferenceExpression(),
                        "Open");
            idCheckMethod.Statements.Add(openMethod);
            CodeMethodInvokeExpression ExecuteScalar = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                                                                            new CodeVariableReferenceExpression("dao"),
                                                                            "ExecuteScalar"),
                                                                            new CodeVariableReferenceExpression("cmdText"),
                                                                            new CodeVariableReferenceExpression("qpc"));

            // The count comes back as the provider's number type (long, or Oracle's decimal), so it
            // is converted to Int32. Any count above 0 means the record exists.
            CodeMethodInvokeExpression cast = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("Convert"), "ToInt32", ExecuteScalar);

            // The last statement returns the comparison directly, so a count of zero gives false.
            CodeBinaryOperatorExpression condition = new CodeBinaryOperatorExpression(cast, CodeBinaryOperatorType.GreaterThan, new CodePrimitiveExpression(0));

            CodeMethodReturnStatement returnMethod = new CodeMethodReturnStatement(condition);
            idCheckMethod.Statements.Add(returnMethod);

            return idCheckMethod;
        }

        /// <summary>
        /// 根据属性名称获取参数
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateGetParameterByProperty() {
            // Emits a private GetParameterByProperty(entity, property) that returns a
            // QueryParameter for one named property. It holds one if-branch per field that is not
            // a sub-object, and each branch sets Value and DbType and returns.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "GetParameterByProperty";
            method.Attributes = MemberAttributes.Private;

            method.ReturnType = new CodeTypeReference("QueryParameter");

            string entityName = meta.EntityType.Name;
            string name = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = name + entityName;

            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            method.Parameters.Add(new CodeParameterDeclarationExpression("System.String", "property"));

            method.Statements.Add(new CodeSnippetStatement("\t\t    QueryParameter qp = new QueryParameter();"));
            // The parameter name is the prefix followed by the column mapped to the property. For
            // example, a prefix "@" and columnMaps["Name"] = "NAME" give "@NAME".
            method.Statements.Add(new CodeSnippetStatement("\t\t    qp.ParameterName = \"" + this.parameterPrefix + "\" + this.columnMaps[property];"));
            foreach (FieldMetaData metaData in meta.FieldMetaDatas.Values) {

                if (!metaData.IsSubObject) {
                    if (metaData.IsReferenceObject) {
                        // For a reference field, the value is the referenced object's first
                        // primary key, and the DbType comes from that key's metadata rather than
                        // from the reference field.
                        MetaData referenceMeta = MetaDataManager.GetMetadata(metaData.ReferenceType);
                        FieldMetaData idData = referenceMeta.FieldMetaDatas[referenceMeta.PrimaryKeys[0]];
							
						CodeConditionStatement condition=new CodeConditionStatement();
						condition.Condition=new CodeSnippetExpression("property==\""+metaData.PropertyName+"\"");
						condition.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tqp.Value = " + entityName + "." + metaData.PropertyName + "." + idData.PropertyName + ";"));
                        // The enum member name is written as text, so a key typed Int32 becomes
                        // "qp.DbType = DbType.Int32;".
                        condition.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tqp.DbType = DbType." + idData.DbType.ToString() + ";"));
                        condition.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("qp")));
                        method.Statements.Add(condition);

                    }
                    else {

                        CodeConditionStatement condition = new CodeConditionStatement();
                        condition.Condition = new CodeSnippetExpression("property==\"" + metaData.PropertyName + "\""); 
                        condition.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tqp.Value = " + entityName + "." + metaData.PropertyName + ";"));
                        condition.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\tqp.DbType = DbType." + metaData.DbType.ToString() + ";"));
                        condition.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("qp")));
                        method.Statements.Add(condition);
                    }
                }


            }
				
				// A property name that matches no branch falls through to this throw.
				method.Statements.Add(new CodeSnippetStatement("\t\t\tthrow new MinonexException();"));
            return method;
        }
        
        /// <summary>
        /// 生产BuildKey方法
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateBuildKey() {

            // Emits the private BuildKey(entity) that IsExsist uses as its cache key.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "BuildKey";
            method.Attributes = MemberAttributes.Private;

            method.ReturnType = new CodeTypeReference("System.String");

            string entityName = meta.EntityType.Name;
            string name = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = name + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));


            // The key starts with dbType, the entity name and "::", followed by "Name:value" for
            // each primary key with no separator between keys. For example, keys Id=5 and Line=2
            // give "SQLSERVEROrder::Id:5Line:2".
            CodeObjectCreateExpression createBuilder = new CodeObjectCreateExpression(typeof(StringBuilder), new CodePrimitiveExpression(this.dbType.ToString() + meta.EntityType.Name + "::"));

            CodeVariableDeclarationStatement builderDeclare = new CodeVariableDeclarationStatement("System.Text.StringBuilder",
                            "builder", createBuilder);

            method.Statements.Add(builderDeclare);
            // Keys are appended in PrimaryKeys order, so changing that order changes every key
            // string and misses earlier cache entries.
            for (int i = 0; i < meta.PrimaryKeys.Length; i++) {
                FieldMetaData metaData = meta.FieldMetaDatas[meta.PrimaryKeys[i]];

                CodeMethodInvokeExpression appendMethod = new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression("builder"),
                                "Append", new CodePrimitiveExpression(metaData.PropertyName + ":"));
                method.Statements.Add(appendMethod);

                CodePropertyReferenceExpression property = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), metaData.PropertyName);
						
                
						

                // Each key value is turned into text with its own ToString before it is appended.
                CodeMethodInvokeExpression convertToString = new CodeMethodInvokeExpression(property,"ToString");
                CodeMethodInvokeExpression append = new CodeMethodInvokeExpression(
                    new CodeVariableReferenceExpression("builder"),
                    "Append", convertToString);
                method.Statements.Add(append);
                
            }

            // The finished builder text is the method's return value.
            CodeMethodInvokeExpression tostring = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("builder"), "ToString");
            CodeMethodReturnStatement returnMethod = new CodeMethodReturnStatement(tostring);

            method.Statements.Add(returnMethod);

            return method;
        }

        /// <summary>
        /// 产生读取对象的语句
        /// </summary>
        /// <returns></returns>
        public virtual CodeStatement[] GenerateReadEntity(string entityName) {
            // Returns statements rather than a method: they fill the variable named entityName
            // from a variable named `reader`, which the caller's generated method has to declare.
            // Every column read is guarded by a DBNull test, so a null column leaves the property
            // at its existing value.
            List<CodeStatement> list = new List<CodeStatement>();
            foreach (FieldMetaData metaData in meta.FieldMetaDatas.Values) {
                if (metaData.IsSubObject) {
                    continue;
                }
                else {
                    if (!metaData.IsReferenceObject) {
                        CodeIndexerExpression idxer = new CodeIndexerExpression(new CodeVariableReferenceExpression("reader"), new CodePrimitiveExpression(metaData.ColumnName));
                        // The plain cast built here is used only by the final else branch below.
                        CodeCastExpression cast = new CodeCastExpression(metaData.PropertyInfo.PropertyType, idxer);

                        CodePropertyReferenceExpression prop = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), metaData.PropertyName);
                        CodeAssignStatement assign = null;
                        // decimal, float and double are read through ToString and Parse rather
                        // than a cast. Unboxing needs the exact stored type, so a column returned
                        // as double could not be cast to decimal.
                        if (metaData.PropertyInfo.PropertyType == typeof(decimal)) {
                            string code = "decimal.Parse(reader[\"" + metaData.ColumnName + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(prop, snippetCast);
                        }
                        else if (metaData.PropertyInfo.PropertyType == typeof(float)) {
                            string code = "float.Parse(reader[\"" + metaData.ColumnName + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(prop, snippetCast);
                        }
                        else if (metaData.PropertyInfo.PropertyType == typeof(double)) {
                            string code = "double.Parse(reader[\"" + metaData.ColumnName + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(prop, snippetCast);
                        }			
                        else if (metaData.PropertyInfo.PropertyType == typeof(bool)) {
                            // bool and byte go through Convert, which accepts other boxed numeric
                            // types, for example an integer 1 giving true.
                            string code = "Convert.ToBoolean(reader[\"" + metaData.ColumnName + "\"])";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                        assign = new CodeAssignStatement(prop, snippetCast);
					}
					else if (metaData.PropertyInfo.PropertyType == typeof(byte)) {
							string code = "Convert.ToByte(reader[\"" + metaData.ColumnName + "\"])";
							CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
					assign = new CodeAssignStatement(prop, snippetCast);
				}
				else {
                            // Any other property type is a direct cast, so for value types the
                            // reader must return exactly that type.
                            assign = new CodeAssignStatement(prop, cast);
                        }
                        CodeConditionStatement condition = new CodeConditionStatement();
                        condition.Condition = new CodeSnippetExpression("!(reader[\"" + metaData.ColumnName + "\"] is DBNull)");
                        condition.TrueStatements.Add(assign);
                        list.Add(condition);


                    }
                    else {
                        // A new referenced object is created for every row, before the foreign-key
                        // test. A DBNull key therefore still leaves a non-null object whose key
                        // property keeps its default value.
                        CodeObjectCreateExpression create = new CodeObjectCreateExpression(metaData.ReferenceType);
                        CodeAssignStatement initRef = new CodeAssignStatement(
                            new CodePropertyReferenceExpression(
                                new CodeVariableReferenceExpression(entityName),
                                metaData.PropertyName),
                            create);
                        list.Add(initRef);

                        CodeIndexerExpression idxer = new CodeIndexerExpression(new CodeVariableReferenceExpression("reader"), new CodePrimitiveExpression(metaData.ForeignKey));
                        MetaData referenceMeta = MetaDataManager.GetMetadata(metaData.ReferenceType);
                        // The cast target is the referenced type's first primary key type, so only
                        // single-column foreign keys are filled. The parse branches below test the
                        // same key type.
                        Type keyType = referenceMeta.FieldMetaDatas[referenceMeta.PrimaryKeys[0]].PropertyInfo.PropertyType;
                        // This plain cast is used only when the key type matches none of the Parse
                        // branches below.
                        CodeCastExpression cast = new CodeCastExpression(keyType, idxer);
                        CodePropertyReferenceExpression getID = new CodePropertyReferenceExpression(
                            new CodePropertyReferenceExpression(
                                new CodeVariableReferenceExpression(entityName),
                                metaData.PropertyName),
                            metaData.PrimaryKey);
                        CodeAssignStatement assign = null;
                        if (keyType == typeof(decimal)) {
                            string code = "decimal.Parse(reader[\"" + metaData.ForeignKey + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(getID, snippetCast);
                        }
                        else if (keyType == typeof(float)) {
                            string code = "float.Parse(reader[\"" + metaData.ForeignKey + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(getID, snippetCast);
                        }
                        else if (keyType == typeof(double)) {
                            string code = "double.Parse(reader[\"" + metaData.ForeignKey + "\"].ToString())";
                            CodeSnippetExpression snippetCast = new CodeSnippetExpression(code);
                            assign = new CodeAssignStatement(getID, snippetCast);
                        }
                        else {
                            // Unlike the plain-field path, there are no bool or byte branches
                            // here, so such key types use the direct cast.
                            assign = new CodeAssignStatement(getID, cast);
                        }
                        CodeConditionStatement condition = new CodeConditionStatement();
                        // Only the key property is filled. Any other properties of the referenced
                        // object stay at their defaults.
                        condition.Condition = new CodeSnippetExpression("!(reader[\"" + metaData.ForeignKey + "\"] is DBNull)");
                        condition.TrueStatements.Add(assign);
                        list.Add(condition);
                    }
                }

            }
            return list.ToArray();


        }
        /// <summary>
        /// 生成注释
        /// </summary>
        /// <returns></returns>
        private CodeCommentStatement GenerateComment() {
				// Builds the fixed banner text for a header comment, and the same text is returned
				// on every call.
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("------------------------------------------------------------------------------")
					.AppendLine(" <Minonex.ORM>")
					.AppendLine("     This code is generated by Minonex.ORM 2.0")
					.AppendLine("     Author : jordan and casey")
					.AppendLine("     Date   : 2005-12-7")
					.AppendLine(" </Minonex.ORM>")
					.Append("------------------------------------------------------------------------------");


            // The whole multi-line banner goes into one CodeComment, wrapped in a statement that
            // the caller places in the generated code.
            CodeComment comment = new CodeComment(sb.ToString());
            return new CodeCommentStatement(comment);
        }
    
    }
}
