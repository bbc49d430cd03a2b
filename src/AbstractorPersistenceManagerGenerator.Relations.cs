/*
 * Builds CodeDOM method definitions for a generated persistence manager: a generic
 * child-collection loader, typed and untyped reference loaders, and a mapper that copies a DataRow
 * into an entity. Each builder reads the shared entity metadata in meta, plus dbType and prefix,
 * and returns one CodeMemberMethod for the caller to add to the generated class. The emitted
 * bodies mostly work the same way. Each creates a per-type persistence manager named dbType +
 * TypeName + "PersistenceManager" from this.pp, runs a query or key lookup through it, and uses an
 * if branch per related type with a trailing MinonexException when no branch matches. The
 * generated parameter name is the entity name with its first letter lower-cased; for example
 * "OrderItem" becomes "orderItem".
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Minonex.ORM.Base;
using Minonex.Data;


namespace Minonex.ORM.Service
{
    abstract internal partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
        /// <summary>
        /// Emits GetChild&lt;K&gt;, which loads the child list whose element type is K into the
        /// entity's list property and returns that list. The body is one if block per entry in
        /// meta.SubObjects, tested in that order, followed by a throw. With no sub-objects the body
        /// is only the childType declaration and the throw.
        /// </summary>
        CodeMemberMethod GenerateGetChildGeneric()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            // K is declared only through the method name text; the typeof(K) snippet below relies
            // on it.
            method.Name = "GetChild<K>";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference("System.Object");

            // Lower-cases only the first character. An empty ClassName would throw
            // IndexOutOfRangeException at the index.
            string entityName = meta.ClassName;
            string first = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = first + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            method.Statements.Add(new CodeSnippetStatement("System.Type childType = typeof(K);"));

            // Each sub-object name is also the key into FieldMetaDatas and the property that the
            // branch assigns and returns.
            foreach (string name in meta.SubObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[name];

                // For example, a dbType of "Sql" and a child type Line give
                // SqlLinePersistenceManager as the manager type, and pm becomes "line".
                string pmstr = dbType + fm.SubObjectType.Name + "PersistenceManager";

                // The local variable is the child type name with its first letter lower-cased. It is
                // declared inside the type's if block, so two children of the same type do not
                // emit duplicate declarations.
                string pm = fm.SubObjectType.Name;
                first = pm[0].ToString().ToLower();
                pm = pm.Remove(0, 1);
                pm = first + pm;

                CodeConditionStatement ifstatemnet = new CodeConditionStatement();
                // The condition is a raw snippet, so the child type's simple Name must resolve in
                // the generated file's imports.
                ifstatemnet.Condition = new CodeSnippetExpression("childType ==typeof(" + fm.SubObjectType.Name + ")");

                // Every generated manager is built from this object's pp field, so queries in the
                // branch go through the same pp as this manager.
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "pp");//new XYPersistenceManager(pp);
                CodeVariableDeclarationStatement varStatement = new CodeVariableDeclarationStatement(pmstr, pm, new CodeObjectCreateExpression(pmstr, fieldExp));
                // A child list of the entity's own type is served by this manager itself, so no
                // second manager is declared.
                bool isSelf = object.Equals(meta.EntityType, meta.FieldMetaDatas[name].SubObjectType);
                if (!isSelf)
                {
                    // The manager declaration goes into its branch, so the generated method
                    // builds only the manager of the matching child type.
                    ifstatemnet.TrueStatements.Add(varStatement);
                }

                // Builds a filter that compares the foreign key column with a parameter of the
                // same name. For example, ForeignKey "OrderId" and prefix "@" give
                // "OrderId=@OrderId".
                string filterstr = fm.ForeignKey + "=" + prefix + fm.ForeignKey;
                CodeVariableDeclarationStatement varfilterStatement = new CodeVariableDeclarationStatement(typeof(string), "filter", new CodePrimitiveExpression(filterstr));//string filter;
                ifstatemnet.TrueStatements.Add(varfilterStatement);
                // The generated qpc collection is filled by the statement from AssignParameter and
                // passed with filter to QueryObjects. It must be declared before that statement in
                // the branch.
                CodeVariableDeclarationStatement varQpcStatement = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc", new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
                ifstatemnet.TrueStatements.Add(varQpcStatement);
                // The parameter statement is built from the sub-object's field metadata and the
                // entity parameter name, so it can read the key value from the entity argument.
                ifstatemnet.TrueStatements.Add(AssignParameter(meta.FieldMetaDatas[name], entityName));
                CodePropertyReferenceExpression lpr = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), fm.PropertyName);//xy.ab1

                // The query target is either the newly declared child manager or this for a
                // self-referencing child. The call is identical otherwise.
                CodeMethodInvokeExpression queryobject = null;
                isSelf = object.Equals(meta.EntityType, meta.FieldMetaDatas[name].SubObjectType);
                if (!isSelf)
                {
                    queryobject = new CodeMethodInvokeExpression(
                       new CodeVariableReferenceExpression(pm),
                       "QueryObjects",
                       new CodeVariableReferenceExpression("filter"),
                       new CodeVariableReferenceExpression("qpc"));
                }
                else
                {
                    queryobject = new CodeMethodInvokeExpression(
                      new CodeThisReferenceExpression(),
                      "QueryObjects",
                       new CodeVariableReferenceExpression("filter"),
                       new CodeVariableReferenceExpression("qpc"));
                }
                CodeAssignStatement asstatement = new CodeAssignStatement(lpr, queryobject);//xy.ab1 = pm.queryobjects(filter,qpc)
                ifstatemnet.TrueStatements.Add(asstatement);

                // Searches the child type's metadata for a reference back to this entity type, so
                // the loaded children can point at their parent.
                MetaData submeta = MetaDataManager.GetMetadata(meta.FieldMetaDatas[name].SubObjectType);
                foreach (string sub in submeta.ReferenceObjects)
                {
                    FieldMetaData sfm = submeta.FieldMetaDatas[sub];
                    // Only the first matching back reference is used because of the break. A child
                    // type holding two references to the parent gets just the first one wired.
                    if (sfm.ReferenceType.Equals(meta.EntityType))
                    {
                        // Template with <%=...%> markers replaced below. For example, Order with
                        // SubList "Lines" of type Line and ReferenceObject "Order" emits a foreach
                        // that sets m_Line.Order = order for each element of order.Lines.
                        string backLink = @" 
            foreach (<%=SubType%> m_<%=SubType%> in <%=entityName%>.<%=SubList%>)
            {
                m_<%=SubType%>.<%=ReferenceObject%> = <%=entityName%>;
            }";
                        backLink = backLink.Replace("<%=SubType%>", submeta.ClassName);
                        backLink = backLink.Replace("<%=entityName%>", entityName);
                        backLink = backLink.Replace("<%=SubList%>", name);
                        backLink = backLink.Replace("<%=ReferenceObject%>", sub);

                        CodeSnippetStatement backLinkStatement = new CodeSnippetStatement(backLink);
                        ifstatemnet.TrueStatements.Add(backLinkStatement);

                        break;
                    }
                }
                // Returns the list property that the assignment above just filled, which now has
                // its back references set when one was found.
                CodeMethodReturnStatement returnstatement = new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), name));//return xy.ab1
                ifstatemnet.TrueStatements.Add(returnstatement);

                method.Statements.Add(ifstatemnet);//if

            }
            // Reached only when no branch matched K, because each branch ends in a return.
            method.Statements.Add(new CodeSnippetStatement("			throw new MinonexException(\"no such sub type: \" + childType.Name);"));

            return method;
        }

        /// <summary>
        /// Emits GetReference(entity), which runs FindByPrimaryKey on the matching manager for
        /// every reference property in meta.ReferenceObjects, in order. The generated method then
        /// returns true. The value of each call is not assigned in the generated code.
        /// </summary>
        CodeMemberMethod GenerateGetReference()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "GetReference";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(Boolean));

            string entityName = meta.ClassName;
            string first = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = first + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));


            foreach (string name in meta.ReferenceObjects)
            {
                // Each reference gets its own brace-delimited block. Two references of the same
                // type then declare the same manager variable name in separate scopes rather than
                // in one.
                CodeSnippetExpression openBrace = new CodeSnippetExpression("            {");
                method.Statements.Add(openBrace);

                FieldMetaData fm = meta.FieldMetaDatas[name];
                //SQLXYPersistenceManager pm = new SQLXYPersistenceManager(pp);
                string pmstr = dbType + fm.ReferenceType.Name + "PersistenceManager";
                // The variable name is the type name plus "PM" with the first letter lowered. For
                // example, Customer becomes customerPM.
                string pm = fm.ReferenceType.Name + "PM";
                first = pm[0].ToString().ToLower();
                pm = pm.Remove(0, 1);
                pm = first + pm;

                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "pp");//new XYPersistenceManager(pp);
                CodeVariableDeclarationStatement varStatement = new CodeVariableDeclarationStatement(pmstr, pm, new CodeObjectCreateExpression(pmstr, fieldExp));
                method.Statements.Add(varStatement);

                // The key passed is the entity's reference property itself, read from the
                // parameter named after the entity.
                CodeMethodInvokeExpression findExp = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(pm),
                "FindByPrimaryKey",
                new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), name));//	pm.FindByPrimaryKey(xy.ab);
                method.Statements.Add(findExp);

                CodeSnippetExpression closeBrace = new CodeSnippetExpression("            }");
                method.Statements.Add(closeBrace);
            }
            // True is returned unconditionally once every reference call has run, including when
            // there are no references.
            CodeMethodReturnStatement returnstatement = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
            method.Statements.Add(returnstatement);
            return method;
        }

        /// <summary>
        /// Emits the GetReference(entity, refType) overload, which handles only the reference whose
        /// type equals refType and returns true. An unknown type reaches the trailing throw.
        /// </summary>
        CodeMemberMethod GenerateGetReferenceByType()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "GetReference";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(Boolean));

            string entityName = meta.ClassName;
            string first = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = first + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            // Declared as the second parameter, so this overload differs from the single-argument
            // GetReference by its signature.
            method.Parameters.Add(new CodeParameterDeclarationExpression("System.Type", "refType"));

            foreach (string name in meta.ReferenceObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[name];
                //SQLXYPersistenceManager pm = new SQLXYPersistenceManager(pp);
                string pmstr = dbType + fm.ReferenceType.Name + "PersistenceManager";
                string pm = fm.ReferenceType.Name + "PM";
                first = pm[0].ToString().ToLower();
                pm = pm.Remove(0, 1);
                pm = first + pm;

                CodeConditionStatement ifstatemnet = new CodeConditionStatement();
                // Branches are tested in ReferenceObjects order and each returns. If two
                // references share a type, only the first is ever looked up.
                ifstatemnet.Condition = new CodeSnippetExpression("refType ==typeof( " + fm.ReferenceType.Name + ")");

                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "pp");//new XYPersistenceManager(pp);
                CodeVariableDeclarationStatement varStatement = new CodeVariableDeclarationStatement(pmstr, pm, new CodeObjectCreateExpression(pmstr, fieldExp));
                ifstatemnet.TrueStatements.Add(varStatement);

                CodeMethodInvokeExpression findExp = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(pm),
                "FindByPrimaryKey",
                new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), name));//	pm.FindByPrimaryKey(xy.ab);
                ifstatemnet.TrueStatements.Add(findExp);


                // Returning inside the branch keeps later branches and the final throw from
                // running after a match.
                CodeMethodReturnStatement returnstatement = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
                ifstatemnet.TrueStatements.Add(returnstatement);

                method.Statements.Add(ifstatemnet);
            }
            // The message embeds meta.ClassName at generation time and refType.Name at run time.
            method.Statements.Add(new CodeSnippetStatement("			throw new MinonexException(\"" + meta.ClassName + " do not have the reference with type \"+refType.Name);"));

            return method;
        }

        /// <summary>
        /// Emits GetReference&lt;K&gt;, the generic form of the typed lookup. It returns the
        /// entity's reference property after the lookup instead of true.
        /// </summary>
        CodeMemberMethod GenerateGetReferenceGeneric()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "GetReference<K>";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Object));

            string entityName = meta.ClassName;
            string first = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = first + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            // Captures typeof(K) once, so each branch compares against the same refType exactly as
            // the non-generic overload does.
            method.Statements.Add(new CodeSnippetStatement("System.Type refType = typeof(K);"));


            foreach (string name in meta.ReferenceObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[name];
                //SQLXYPersistenceManager pm = new SQLXYPersistenceManager(pp);
                string pmstr = dbType + fm.ReferenceType.Name + "PersistenceManager";
                string pm = fm.ReferenceType.Name + "PM";
                first = pm[0].ToString().ToLower();
                pm = pm.Remove(0, 1);
                pm = first + pm;

                CodeConditionStatement ifstatemnet = new CodeConditionStatement();
                ifstatemnet.Condition = new CodeSnippetExpression("refType ==typeof( " + fm.ReferenceType.Name + ")");

                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "pp");//new XYPersistenceManager(pp);
                CodeVariableDeclarationStatement varStatement = new CodeVariableDeclarationStatement(pmstr, pm, new CodeObjectCreateExpression(pmstr, fieldExp));
                ifstatemnet.TrueStatements.Add(varStatement);

                CodeMethodInvokeExpression findExp = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(pm),
                "FindByPrimaryKey",
                new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), name));//	pm.FindByPrimaryKey(xy.ab);
                ifstatemnet.TrueStatements.Add(findExp);

                // Returns the property that was passed to FindByPrimaryKey, typed as object to
                // match the generated signature.
                CodeMethodReturnStatement returnstatement = new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), name));//return xy.ab1
                ifstatemnet.TrueStatements.Add(returnstatement);

                method.Statements.Add(ifstatemnet);
            }
            method.Statements.Add(new CodeSnippetStatement("			throw new MinonexException(\"" + meta.ClassName + " do not have the reference with type \"+refType.Name);"));

            return method;
        }

        /// <summary>
        /// Emits ConvertFromDataRow(entity, row), a void method that copies column values from a
        /// DataRow into the entity. Each non-sub-object field is wrapped in a check that the row's
        /// table has the field's column. Each value is also wrapped in a DBNull check, so absent or
        /// null columns leave the property unchanged.
        /// </summary>
        CodeMemberMethod GenerateConvertFromDataRow()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "ConvertFromDataRow";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;

            // Uses EntityType.Name rather than ClassName, unlike the other builders, for the
            // parameter name.
            string entityName = meta.EntityType.Name;
            string first = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = first + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            method.Parameters.Add(new CodeParameterDeclarationExpression("System.Data.DataRow", "row"));

            // Statements are emitted in FieldMetaDatas.Values enumeration order.
            foreach (FieldMetaData fm in meta.FieldMetaDatas.Values)
            {
                CodePropertyReferenceExpression tbexp = new CodePropertyReferenceExpression(
                    new CodeArgumentReferenceExpression("row"),
                    "Table");
                CodePropertyReferenceExpression tbcolexp = new CodePropertyReferenceExpression(
                   tbexp,
                    "Columns");

                // Builds row.Table.Columns.Contains("<ColumnName>"), letting the generated code
                // accept rows from queries that select only some columns.
                CodeMethodInvokeExpression ifexp = new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(
                    tbcolexp,
                    "Contains"),
                    new CodePrimitiveExpression(fm.ColumnName));

                CodeConditionStatement ifcondition = new
                    CodeConditionStatement(ifexp);

                // Sub-object lists have no column in the row, so they are skipped after the unused
                // condition is built.
                if (fm.IsSubObject)
                {
                    continue;
                }

                if (fm.IsReferenceObject)
                {
                    // The new reference object is assigned outside the column check. Every
                    // converted entity therefore gets a fresh reference instance, even when the
                    // key column is absent.
                    CodeObjectCreateExpression createReference = new CodeObjectCreateExpression(fm.ReferenceType);
                    CodeAssignStatement assignReference = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), createReference);
                    method.Statements.Add(assignReference);

                    // The key is read from the ForeignKey column, while the surrounding check
                    // tests ColumnName.
                    CodeIndexerExpression retVal = new CodeIndexerExpression(new CodeArgumentReferenceExpression("row"), new CodePrimitiveExpression(fm.ForeignKey));
                    MetaData referenceMeta = MetaDataManager.GetMetadata(fm.ReferenceType);

                    // The default conversion casts to the type of the referenced entity's first
                    // primary key property. For a value type, the boxed row value must be exactly
                    // that type or the cast throws InvalidCastException.
                    CodeCastExpression cast = new CodeCastExpression(referenceMeta.FieldMetaDatas[referenceMeta.PrimaryKeys[0]].PropertyInfo.PropertyType, retVal);
                    CodePropertyReferenceExpression keyProperty = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fm.PropertyName), fm.PrimaryKey);

                    CodeAssignStatement assignKey = null;
                    // The decimal, float and double forms parse the value's ToString text, so any
                    // numeric column type convertible through its string form is accepted.
                    if (fm.PropertyInfo.PropertyType == typeof(Decimal))
                    {
                        string parseText = "decimal.Parse(row[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assignKey = new CodeAssignStatement(keyProperty, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(float))
                    {
                        string parseText = "float.Parse(row[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assignKey = new CodeAssignStatement(keyProperty, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(double))
                    {
                        string parseText = "double.Parse(row[\"" + fm.ForeignKey + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assignKey = new CodeAssignStatement(keyProperty, parseExpression);
                    }
                    else
                    {
                        assignKey = new CodeAssignStatement(keyProperty, cast);
                    }

                    // Skips the key assignment when the foreign key is DBNull, leaving the new
                    // reference with its default key.
                    CodeConditionStatement ifNotNull = new CodeConditionStatement();
                    ifNotNull.Condition = new CodeSnippetExpression("!(row[\"" + fm.ForeignKey + "\"] is DBNull)");
                    ifNotNull.TrueStatements.Add(assignKey);

                    ifcondition.TrueStatements.Add(ifNotNull);
                }
                else
                {
                    // Plain fields read row["<ColumnName>"] and assign it to the property of the
                    // same field.
                    CodeIndexerExpression retVal = new CodeIndexerExpression(new CodeArgumentReferenceExpression("row"), new CodePrimitiveExpression(fm.ColumnName));
                    CodePropertyReferenceExpression property = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName), fm.PropertyName);
                    CodeCastExpression cast = new CodeCastExpression(fm.PropertyInfo.PropertyType, retVal);

                    CodeAssignStatement assign = null;
                    // Floating-point and decimal properties go through Parse of the string form.
                    // For example, an Int32 column holding 5 becomes "5" and then 5m for a decimal
                    // property.
                    if (fm.PropertyInfo.PropertyType == typeof(Decimal))
                    {
                        string parseText = "decimal.Parse(row[\"" + fm.ColumnName + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assign = new CodeAssignStatement(property, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(float))
                    {
                        string parseText = "float.Parse(row[\"" + fm.ColumnName + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assign = new CodeAssignStatement(property, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(double))
                    {
                        string parseText = "double.Parse(row[\"" + fm.ColumnName + "\"].ToString())";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assign = new CodeAssignStatement(property, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(bool))
                    {
                        // Booleans and bytes use Convert, which accepts other numeric column
                        // types. For example, an Int32 value of 1 becomes true.
                        string parseText = "Convert.ToBoolean(row[\"" + fm.ColumnName + "\"])";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assign = new CodeAssignStatement(property, parseExpression);
                    }
                    else if (fm.PropertyInfo.PropertyType == typeof(byte))
                    {
                        string parseText = "Convert.ToByte(row[\"" + fm.ColumnName + "\"])";
                        CodeSnippetExpression parseExpression = new CodeSnippetExpression(parseText);
                        assign = new CodeAssignStatement(property, parseExpression);
                    }
                    else
                    {
                        // Every other type is a direct cast. For a value type, the boxed row value
                        // must exactly match the property type, so an Int64 column into an int
                        // property throws at run time.
                        assign = new CodeAssignStatement(property, cast);
                    }
                    CodeConditionStatement ifNotNull = new CodeConditionStatement();
                    ifNotNull.Condition = new CodeSnippetExpression("!(row[\"" + fm.ColumnName + "\"] is DBNull)");
                    ifNotNull.TrueStatements.Add(assign);

                    ifcondition.TrueStatements.Add(ifNotNull);
                }

                // The column check wraps the DBNull check, so the generated code reads only
                // columns that exist and hold a value.
                method.Statements.Add(ifcondition);
            }

            return method;
        }
    }
}
