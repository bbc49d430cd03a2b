/*
 * Builds, through CodeDOM, the insert and update methods of a generated persistence manager for
 * the entity that meta describes. GeneratePersist and GeneratePersistWithProperties emit update
 * methods that collect query parameters, call this.Execute and, on success, refresh CacheProxy.
 * GeneratePersistNewWithOption and GeneratePersistWithOption emit overloads that first call the
 * one-argument PersistNew or Persist, then cascade to child collections and referenced objects
 * according to a PersistOptions argument; the cascade statements come from the four helper
 * methods. The helpers read the shared meta field, with dbType naming the cascaded managers and
 * prefix naming SQL parameters. The emitted text relies on the generated class having members such
 * as pp, dao, autoClose, columnMaps, IgnoreCache, Execute, BuildKey and GetParameterByProperty.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Minonex.Data;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    internal abstract partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
         /// <summary>
         /// Emits public override bool PersistNew(Entity, PersistOptions option). The generated
         /// body calls the one-argument PersistNew on the entity, then runs at most the one
         /// if-block whose option matches, and finally returns the constant true.
         /// </summary>
         private CodeMemberMethod GeneratePersistNewWithOption()
        {
            CodeMemberMethod methodNew 
                = new CodeMemberMethod();
            methodNew.Name = "PersistNew";
            methodNew.Attributes 
                = MemberAttributes.Public | MemberAttributes.Override;
            methodNew.ReturnType
                 = new CodeTypeReference(typeof(bool));
            string entityName = meta.EntityType.Name;
            // Only the first character is lower-cased to form the parameter name, so OrderItem
            // becomes orderItem. The snippets below splice this name in as raw text, so it has to
            // match the declared parameter exactly.
            string entityFirstCase = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = entityFirstCase + entityName;
            methodNew.Parameters.
                Add(new CodeParameterDeclarationExpression(
                meta.EntityType, entityName));
            // 添加结果参数选项
            methodNew.Parameters.
                Add(new CodeParameterDeclarationExpression("PersistOptions","option"));

            
            // The entity's own insert comes before any cascade, so the parent is written before
            // its children and references. The generated code does not keep this call's return
            // value.
            methodNew.Statements.Add(
                new CodeSnippetStatement("\t\t\t" +
                "PersistNew("+entityName+");"));

            // 如果 option==PersistOptions.IncludeChildren
            CodeConditionStatement condition = new CodeConditionStatement();
            // The condition is raw text built from the enum type and member names, for example
            // option==PersistOptions.IncludeChildren. It therefore compiles only where the
            // generated file can see PersistOptions by that simple name.
            condition.Condition 
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.IncludeChildren.ToString());
            // The list is kept in a variable because the Full branch below adds these same
            // statement objects a second time.
            List<CodeStatement> child
                = GeneratePersistNewWithChilren(entityName);
            foreach (CodeStatement statement in child)
            {
                condition.TrueStatements.Add(statement);
            }
            // Each option gets its own if rather than an else-if chain. Every test is an equality
            // check against a single member, so the Full branch has to carry both the child and
            // the reference statements itself.
            methodNew.Statements.Add(condition);



            // 如果 option==PersistOptions.IncludeReference
            CodeConditionStatement conditionRef = new CodeConditionStatement();
            conditionRef.Condition
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.IncludeReference.ToString());
            List<CodeStatement> refer
                = GeneratePersistNewWithReference(entityName);
            foreach (CodeStatement statement in refer)
            {
                conditionRef.TrueStatements.Add(statement);
            }
            methodNew.Statements.Add(conditionRef);



            // 如果 option==PersistOptions.Full
            CodeConditionStatement conditionFull = new CodeConditionStatement();
            conditionFull.Condition
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.Full.ToString());
            // Under Full, the child blocks are emitted before the reference blocks. At runtime
            // every child collection is therefore inserted first, then each referenced object.
            foreach (CodeStatement statement in child)
            {
                conditionFull.TrueStatements.Add(statement);
            }
            foreach (CodeStatement statement in refer)
            {
                conditionFull.TrueStatements.Add(statement);
            }
            methodNew.Statements.Add(conditionFull);
            CodeMethodReturnStatement returnStatementNew
                = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
            methodNew.Statements.Add(returnStatementNew);
            return methodNew;
        }

        /// <summary>
        /// 为某个对象中的类似"List<Oeder> Oders"生成用于添加的方法
        /// </summary>
        private List<CodeStatement> GeneratePersistNewWithChilren(string entityName)
        {
            List<CodeStatement> statements = new List<CodeStatement>();
                // For each collection property, one manager of the child type shares this
                // manager's pp, dao and autoClose setting, and each element is inserted in index
                // order. An empty collection emits the declaration but runs no insert. Each
                // collection is wrapped in its own braces, as each reference is, so two
                // collections of the same child type can declare the same variable name.
                foreach(string subobjProperty in meta.SubObjects)
                {
                    FieldMetaData fm=meta.FieldMetaDatas[subobjProperty];
                    // With dbType printing as D and child type Order, the manager type is
                    // DOrderPersistenceManager and the variable is m_Order. A class of that name
                    // has to be resolvable from the generated file for the snippet to compile.
                    string preManagerTypeName
                    =dbType.ToString()+fm.SubObjectType.Name+"PersistenceManager";
                    string preManagerVariable="m_"+fm.SubObjectType.Name;
                    statements.Add(new CodeSnippetStatement("\t\t\t\t" + "{"));
                    statements.Add(new CodeSnippetStatement("\t\t\t\t"
                        +preManagerTypeName+" "+
                        preManagerVariable+"=new "+preManagerTypeName+"(this.pp,this.dao);"));
                    statements.Add(new CodeSnippetStatement("\t\t\t\t"+preManagerVariable+".AutoClose = this.autoClose;"));

                    // The loop is emitted as a CodeDOM for-statement over int i with a snippet
                    // test and body. The collection property therefore needs a Count and an int
                    // indexer, and a null collection makes the generated test throw.
                    CodeIterationStatement loop=new CodeIterationStatement();
                    loop.InitStatement
                    =new CodeVariableDeclarationStatement(typeof(System.Int32), "i", new CodePrimitiveExpression(0));
                    loop.TestExpression
                        = new CodeSnippetExpression("i < " + entityName + "." + fm.PropertyName + ".Count");
                    // CodeDOM has no increment operator, so the step is written as the assignment
                    // i = i+1.
                    loop.IncrementStatement
                        = new CodeAssignStatement(
                            new CodeVariableReferenceExpression("i"),
                            new CodeSnippetExpression("i+1"));
                    // Each element is passed to the child manager's one-argument PersistNew, so no
                    // option is handed on to the child manager.
                    loop.Statements.
                        Add(new CodeSnippetStatement("    \t\t\t\t"+
                        preManagerVariable+"."+
                        "PersistNew("
                        + entityName + "." +fm.PropertyName +"[i]);"));
                    statements.Add(loop);
                    statements.Add(new CodeSnippetStatement("\t\t\t\t" + "}"));
                }
            // An empty meta.SubObjects gives an empty list, and the IncludeChildren branch is then
            // emitted as an if with no body statements.
            return statements;
        }

        /// <summary>
        /// Builds the reference cascade for the insert overload. For each name in
        /// meta.ReferenceObjects it emits a braced block that creates a manager for the referenced
        /// type, copies autoClose and calls PersistNew once with the property value. There is no
        /// loop here because the property holds a single object rather than a list.
        /// </summary>
        private List<CodeStatement> GeneratePersistNewWithReference(string entityName)
        {
            List<CodeStatement> statements = new List<CodeStatement>();

            // 对每一个引用对象，添加相应的PersistenceManager
            foreach (string referenceProperty in meta.ReferenceObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[referenceProperty];
                string preManagerTypeName
                = dbType.ToString() + fm.ReferenceType.Name + "PersistenceManager";
                string preManagerVariable = "m_" + fm.ReferenceType.Name;
                // The braces give each reference its own scope, so two references to the same type
                // can each declare m_Type without a duplicate-name error.
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "{"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    "
                    + preManagerTypeName + " " +
                    preManagerVariable + "=new " + preManagerTypeName + "(this.pp,this.dao);"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    " + preManagerVariable + ".AutoClose = this.autoClose;"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    " +
                    preManagerVariable + "." +
                    "PersistNew("
                    + entityName + "." + fm.PropertyName + ");"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "}"));
            }
            // With no reference properties the list is empty, and the IncludeReference branch is
            // emitted as an empty if.
            return statements;
        }

        /// <summary>
        /// Emits public override bool Persist(Entity), a full-row update. The SQL is produced now,
        /// at generation time, so the generated method holds a fixed string and does not call the
        /// SQL generator when it runs.
        /// </summary>
        private CodeMemberMethod GeneratePersist()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Persist";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            string entityName = meta.EntityType.Name;
            string entityFirstCase = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = entityFirstCase + entityName;
            method.Parameters.
                Add(new CodeParameterDeclarationExpression(
                meta.EntityType, entityName));

            // The third argument is passed as null. The returned SqlStruct supplies both the SQL
            // text and the ordered ParamFields used below.
            SqlStruct sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType,
                OperationType.Update, null);

            string cmdText = "";
            // 设置语句
          if (ApplicationConfiguration.CommandType == CommandType.Text)
                {
                cmdText = sqlStruct.SqlString;
                }
                else
                {
                    // Stored-procedure names follow sp_<table>_Update, so for MapTable Orders the
                    // command text is sp_Orders_Update.
                    cmdText = "sp_" + meta.MapTable + "_" +
                        OperationType.Update.ToString();
                }
                // The chosen text becomes a string literal in the generated code, and CodeDOM
                // escapes any quotes or line breaks it contains.
                CodeVariableDeclarationStatement cmdStatement
                    = new CodeVariableDeclarationStatement(
                        typeof(string), "cmdText"
                        , new CodePrimitiveExpression(cmdText)
                    );
                method.Statements.Add(cmdStatement);

                // 设置参数
                CodeVariableDeclarationStatement parameterCollection
                    = new CodeVariableDeclarationStatement(
                       typeof(QueryParameterCollection), "qpc",
                    new CodeObjectCreateExpression(typeof(QueryParameterCollection))
                    );
                method.Statements.Add(parameterCollection);

                // Parameters are appended in the order of sqlStruct.ParamFields. Each FieldName is
                // used as a key into meta.FieldMetaDatas, so it must be present there.
                // AssignParameter turns that metadata and the entity parameter name into the
                // statement appended here.
                for (int i = 0; i < sqlStruct.ParamFields.Length; i++)
                {

                    string propertyName = sqlStruct.ParamFields[i].FieldName;
                    FieldMetaData fM = meta.FieldMetaDatas[propertyName];
                    method.Statements.Add(
                        AssignParameter(fM, entityName)
                        );
                }

                // The command type is emitted as a snippet such as CommandType.Text, taken from
                // the same setting as above. Execute therefore receives the mode that cmdText was
                // chosen for.
                CodeMethodInvokeExpression methodExecute =
                        new CodeMethodInvokeExpression(
                        new CodeMethodReferenceExpression(
                        new CodeThisReferenceExpression(),
                        "Execute"),
                        new CodeExpression[]{
                    new CodeSnippetExpression(typeof(CommandType).Name+"."
                        +ApplicationConfiguration.CommandType.ToString()),
                    new CodeVariableReferenceExpression("cmdText"),
                    new CodeVariableReferenceExpression("qpc")
                        }
                        );

                CodeVariableDeclarationStatement resultStatement
                = new CodeVariableDeclarationStatement(
                new CodeTypeReference(typeof(System.Boolean)), "flag",
                methodExecute
                );
                method.Statements.Add(resultStatement);

                // CacheProxy is referenced by its simple type name, so the generated file has to
                // resolve it through its own imports.
                CodeMethodReferenceExpression methodExecuteCache =
                        new CodeMethodReferenceExpression(
                        new CodeTypeReferenceExpression("CacheProxy"),
                        "CacheEntity");

                CodeExpression[] expressionsCache = 
                {
                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey",new CodeArgumentReferenceExpression(entityName)),
                    new CodeArgumentReferenceExpression(entityName)
                };
                CodeMethodInvokeExpression cacheEntity
                    = new CodeMethodInvokeExpression(methodExecuteCache, expressionsCache);

                // The emitted guards nest as if (flag) { if (!IgnoreCache)
                // CacheProxy.CacheEntity(this.BuildKey(entity), entity); }. A failed update leaves
                // the cache untouched, and the cache is written only after the database call
                // succeeds.
                CodeConditionStatement cs = new CodeConditionStatement();
                cs.Condition = new CodeSnippetExpression("!IgnoreCache");
                cs.TrueStatements.Add(cacheEntity);

                CodeConditionStatement cs_flag = new CodeConditionStatement();
                cs_flag.Condition = new CodeVariableReferenceExpression("flag");
                cs_flag.TrueStatements.Add(cs);

                method.Statements.Add(cs_flag);
            // The generated method returns the result of Execute unchanged.
            CodeMethodReturnStatement returnStatement
                    = new CodeMethodReturnStatement(
                        new CodeVariableReferenceExpression("flag"));
            method.Statements.Add(returnStatement);
            return method;
        }

        /// <summary>
        /// Emits the update counterpart of the PersistNew option overload: Persist(entity) first,
        /// then the IncludeChildren, IncludeReference and Full branches. The generated body returns
        /// true whatever the inner Persist returned, and the cascaded managers are called through
        /// their one-argument Persist.
        /// </summary>
        private CodeMemberMethod GeneratePersistWithOption()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Persist";
            method.Attributes
                = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType
                 = new CodeTypeReference(typeof(bool));
            string entityName = meta.EntityType.Name;
            string entityFirstCase = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = entityFirstCase + entityName;
            method.Parameters.
                Add(new CodeParameterDeclarationExpression(
                meta.EntityType, entityName));
            // 添加结果参数选项
            method.Parameters.
                Add(new CodeParameterDeclarationExpression("PersistOptions", "option"));

            // The entity's own update comes before the cascade, so children and references are
            // written after the parent.
            method.Statements.Add(
                new CodeSnippetStatement("\t\t\t" + 
                "Persist" 
                + "(" + entityName + ");"));

            // 如果 option==PersistOptions.IncludeChildren
            CodeConditionStatement childPersist = new CodeConditionStatement();
            childPersist.Condition
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.IncludeChildren.ToString());
            List<CodeStatement> childStatement
                = GeneratePersistWithChilren(entityName);
            foreach (CodeStatement statement in childStatement)
            {
                childPersist.TrueStatements.Add(statement);
            }
            method.Statements.Add(childPersist);


            // 如果 option==PersistOptions.IncludeReference
            CodeConditionStatement referencePersist = new CodeConditionStatement();
            referencePersist.Condition
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.IncludeReference.ToString());
            // Both lists are built once, and each statement object is added to two branches: its
            // own option and Full.
            List<CodeStatement> referenceStatement
                = GeneratePersistWithReference(entityName);
            foreach (CodeStatement statement in referenceStatement)
            {
                referencePersist.TrueStatements.Add(statement);
            }
            method.Statements.Add(referencePersist);

            // 如果 option==PersistOptions.Full
            CodeConditionStatement fullPersist = new CodeConditionStatement();

            fullPersist.Condition
                = new CodeSnippetExpression("option=="
                + typeof(PersistOptions).Name + "." + PersistOptions.Full.ToString());
            // Under Full the child blocks come before the reference blocks, matching the order in
            // the insert overload.
            foreach (CodeStatement statement in childStatement)
            {
                fullPersist.TrueStatements.Add(statement);
            }
            foreach (CodeStatement statement in referenceStatement)
            {
                fullPersist.TrueStatements.Add(statement);
            }
            method.Statements.Add(fullPersist);
            CodeMethodReturnStatement returnStatement
                = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
            method.Statements.Add(returnStatement);
            return method;
        }

        /// <summary>
        /// 为某个对象中的类似"List<Oeder> Oders"生成用于更新的方法
        /// </summary>
        private List<CodeStatement> GeneratePersistWithChilren(string entityName)
        {
            List<CodeStatement> statements = new List<CodeStatement>();
            // Mirrors the insert version, braces included, but calls Persist on each child
            // element, so the generated code updates existing children rather than inserting them.
            foreach (string subobjProperty in meta.SubObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[subobjProperty];
                string preManagerTypeName
                = dbType.ToString() + fm.SubObjectType.Name + "PersistenceManager";
                string preManagerVariable = "m_" + fm.SubObjectType.Name;
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "{"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t"
                    + preManagerTypeName + " " +
                    preManagerVariable + "=new " + preManagerTypeName + "(this.pp,this.dao);"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + preManagerVariable + ".AutoClose = this.autoClose;"));
                CodeIterationStatement loop = new CodeIterationStatement();
                loop.InitStatement
                = new CodeVariableDeclarationStatement(typeof(System.Int32), "i", new CodePrimitiveExpression(0));
                // As in the insert loop, the test reads Count and the body indexes the list, so
                // the property needs both members and must not be null when the generated code
                // runs.
                loop.TestExpression
                    = new CodeSnippetExpression("i < " + entityName + "." + fm.PropertyName + ".Count");
                loop.IncrementStatement
                    = new CodeAssignStatement(
                        new CodeVariableReferenceExpression("i"),
                        new CodeSnippetExpression("i+1"));
                loop.Statements.
                    Add(new CodeSnippetStatement("    \t\t\t\t" +
                    preManagerVariable + ".Persist(" + entityName + "." +
                    fm.PropertyName + "[i]);"));
                statements.Add(loop);
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "}"));
            }
            return statements;
        }

        /// <summary>
        /// Update counterpart of GeneratePersistNewWithReference. It emits one braced block per
        /// reference property, each calling Persist on the referenced object through a new manager
        /// of that object's type.
        /// </summary>
        private List<CodeStatement> GeneratePersistWithReference(string entityName)
        {
            List<CodeStatement> statements = new List<CodeStatement>();
            foreach (string referenceProperty in meta.ReferenceObjects)
            {
                FieldMetaData fm = meta.FieldMetaDatas[referenceProperty];
                string preManagerTypeName
                = dbType.ToString() + fm.ReferenceType.Name + "PersistenceManager";
                string preManagerVariable = "m_" + fm.ReferenceType.Name;
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "{"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    "
                    + preManagerTypeName + " " +
                    preManagerVariable + "=new " + preManagerTypeName + "(this.pp,this.dao);"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    " + preManagerVariable + ".AutoClose = this.autoClose;"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t    " +
                    preManagerVariable + "." + "Persist" + "("
                    + entityName + "." + fm.PropertyName + ");"));
                statements.Add(new CodeSnippetStatement("\t\t\t\t" + "}"));
            }
            return statements;
        }

        /// <summary>
        /// Emits public override bool Persist(Entity, string[] properties), an update limited to
        /// the named properties. The generated code builds the SET list at runtime from the names
        /// passed in. The WHERE clause and the key parameters are fixed now, from meta.PrimaryKeys.
        /// </summary>
        private CodeMemberMethod GeneratePersistWithProperties()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Persist";
            method.Attributes 
                = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType
                 = new CodeTypeReference(typeof(bool));

            string entityName = meta.EntityType.Name;
            string entityFirstCase = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = entityFirstCase + entityName;
            method.Parameters.
                Add(new CodeParameterDeclarationExpression(
                meta.EntityType, entityName));

            method.Parameters.
                Add(new CodeParameterDeclarationExpression(typeof(System.String[]),
                "properties"));
            #region generate sql string

            // columns is sized to match properties, so slot i holds the assignment for
            // properties[i]. A null properties array makes this first generated line throw.
            method.Statements.Add(
            new CodeSnippetStatement(
            "\t\t\tstring[] columns = new string[properties.Length];")
            );
            method.Statements.Add(
            new CodeSnippetStatement(
            "\t\t\tQueryParameterCollection qpc = new QueryParameterCollection();")
            );
            method.Statements.Add(
            new CodeSnippetStatement(
            "\t\t\tStringBuilder builder = new StringBuilder();")
            );
            CodeIterationStatement loop = new CodeIterationStatement();
            loop.InitStatement
                = new CodeVariableDeclarationStatement(typeof(System.Int32), "i", new CodePrimitiveExpression(0));
            loop.TestExpression
                = new CodeSnippetExpression("i < properties.Length");
            loop.IncrementStatement
                = new CodeAssignStatement(
                    new CodeVariableReferenceExpression("i"),
                    new CodeSnippetExpression("i+1"));
            loop.Statements.Add(
                new CodeSnippetStatement("\t\t\t\tstring property = properties[i];"));

            CodeConditionStatement condition = new CodeConditionStatement();
            // Names are checked against this.columnMaps in the generated class. An unknown name
            // throws MinonexException, naming the class and the bad property, before any SQL is
            // built or executed.
            condition.Condition = new CodeSnippetExpression("!this.columnMaps.ContainsKey(property)");
            condition.TrueStatements.Add(
                new CodeSnippetStatement("\t\t\t\t\tthrow new MinonexException(\"no such property:"
                + meta.ClassName + ".\" + property);"));
            loop.Statements.Add(condition);
            // For property Name mapped to column NAME and a prefix of @, this emits code that
            // yields NAME=@NAME. The prefix is fixed at generation time, while the column comes
            // from columnMaps when the method runs.
            loop.Statements.Add(
                new CodeSnippetStatement("\t\t\t\tcolumns[i] = this.columnMaps[property]"
                + " + \"=" + prefix + "\" +this.columnMaps[property];"));
            // The value parameter comes from GetParameterByProperty, so its name has to be the
            // prefix plus the column name for the SET text to bind to it.
            loop.Statements.
                Add(new CodeSnippetStatement("\t\t\t\tqpc.Add(this.GetParameterByProperty(" 
                + entityName + ",property));"));
            method.Statements.Add(loop);

            // This opens the SQL with the table name known at generation time, for example UPDATE
            // Orders SET NAME=@NAME WHERE . The key conditions are added by the append below.
            method.Statements.Add(
            new CodeSnippetStatement(
            "\t\t\tbuilder.Append(\"UPDATE "
            + meta.MapTable + " SET \").Append(string.Join(\",\",columns)).Append(\" WHERE \");")
            );

            List<string> whereconds = new List<string>();
            // Key conditions and their parameters are built here from metadata. For a prefix of @,
            // each key column C yields the text C=@C and an emitted qpc.Add that carries the key
            // property's value and its DbType.
            for (int i = 0; i < meta.PrimaryKeys.Length; i++)
            {
                string primary = meta.PrimaryKeys[i];
                FieldMetaData fm = meta.FieldMetaDatas[primary];
                whereconds.Add(fm.ColumnName + "=" + prefix + fm.ColumnName);
                string primaryParam =
                    "\"" + prefix + fm.ColumnName + "\"";
                method.Statements.Add(
                    new CodeSnippetStatement(
                    "\t\t\tqpc.Add("
                    +primaryParam+", "+ entityName+"."+fm.PropertyName 
                    +", DbType." + fm.DbType.ToString()
                    +");")
                    );
            }

            // Conditions are joined with AND, so a key with columns A and B gives A=@A AND B=@B.
            method.Statements.Add(
            new CodeSnippetStatement(
            "\t\t\tbuilder.Append(\""
            + string.Join(" AND ", whereconds.ToArray()) + "\");")
            );
            #endregion
            CodeMethodReferenceExpression methodExecute =
                    new CodeMethodReferenceExpression(
                    new CodeThisReferenceExpression(),
                    "Execute");

            // The builder's text is passed as the command text, together with the command type
            // configured at generation time.
            CodeExpression[] expressions = 
                {
                    new CodeSnippetExpression(typeof(CommandType).Name+"."
                    +ApplicationConfiguration.CommandType.ToString()),
                    new CodeSnippetExpression("builder.ToString()"),
                    new CodeVariableReferenceExpression("qpc")
                };
            CodeMethodInvokeExpression execute
                = new CodeMethodInvokeExpression(methodExecute, expressions);

            CodeVariableDeclarationStatement resultStatement
            = new CodeVariableDeclarationStatement(
            new CodeTypeReference(typeof(System.Boolean)), "flag",
            execute
            );
            method.Statements.Add(resultStatement);

            CodeMethodReferenceExpression methodExecuteCache =
                    new CodeMethodReferenceExpression(
                    new CodeTypeReferenceExpression("CacheProxy"),
                    "CacheEntity");

                // As in GeneratePersist, the whole entity is cached under BuildKey after a
                // successful update, even though only the listed properties were written.
                CodeExpression[] expressionsCache = 
                {
                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey",new CodeArgumentReferenceExpression(entityName)),
                    new CodeArgumentReferenceExpression(entityName),
                };
                CodeMethodInvokeExpression cacheEntity
                    = new CodeMethodInvokeExpression(methodExecuteCache, expressionsCache);

            CodeConditionStatement cs = new CodeConditionStatement();
            cs.Condition = new CodeSnippetExpression("!IgnoreCache");
            cs.TrueStatements.Add(cacheEntity);

            CodeConditionStatement cs_flag = new CodeConditionStatement();
            cs_flag.Condition = new CodeVariableReferenceExpression("flag");
            cs_flag.TrueStatements.Add(cs);

            method.Statements.Add(cs_flag);
            CodeMethodReturnStatement returnStatement
                    = new CodeMethodReturnStatement(
                        new CodeVariableReferenceExpression("flag"));
            method.Statements.Add(returnStatement);
            return method;
        }
    }
}
