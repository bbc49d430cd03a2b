/*
 * Builds, with CodeDOM, four public override methods of a generated persistence manager from the
 * entity metadata held in meta: a record count, a paged query, a loader for every child collection
 * and a loader for one child collection chosen by type. Each builder returns a CodeMemberMethod
 * and adds it to no type itself. The generated bodies call Open and Close on the generated class,
 * read rows through its dao member's ExecuteReader, and send child queries to QueryObjects on
 * either this or a child manager constructed from this.pp. Table names, SQL text, the parameter
 * prefix and the manager type names come from the shared fields meta, prefix and dbType and from
 * ApplicationConfiguration.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;

using Minonex.ORM.Base;
using Minonex.Data;
using System.Data;

#endregion

namespace Minonex.ORM.Service
{
    internal abstract partial class AbstractorPersistenceManagerGenerator:IPersistenceManagerGenerator
    {
        #region 生成 GetRecordCount 方法

        /// <summary>
        /// Builds GetRecordCount(filter, qpc). The generated method returns the first column of the
        /// first row of a COUNT(*) over meta.MapTable, or 0 when the reader yields no row. It
        /// always sends the command as CommandType.Text, whatever
        /// ApplicationConfiguration.CommandType holds, so the filter is applied here even in
        /// configurations where QueryPageObjects ignores it.
        /// </summary>
        private CodeMemberMethod GenerateGetRecordCount()
        {
            CodeMemberMethod cmm = new CodeMemberMethod();

            cmm.Name = "GetRecordCount";
            // Public override means the generated class's base must declare a matching virtual or
            // abstract int GetRecordCount(string, QueryParameterCollection), or the generated code
            // will not compile.
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            cmm.ReturnType = new CodeTypeReference("System.Int32");

            // Lower-cases the first letter of the class name, e.g. Order becomes order; an empty
            // ClassName makes entityName[0] throw IndexOutOfRangeException.
            string entityName = meta.ClassName;
            string tempString = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = tempString + entityName;

            cmm.Parameters.Add(new CodeParameterDeclarationExpression("System.String", "filter"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression("Minonex.Data.QueryParameterCollection", "qpc"));

            // totalRecords starts at 0, and that is the value returned when Read finds no row.
            CodeVariableDeclarationStatement total = new CodeVariableDeclarationStatement("System.Int32", "totalRecords",
                new CodePrimitiveExpression(0));
            cmm.Statements.Add(total);

            CodeVariableDeclarationStatement cmdText = new CodeVariableDeclarationStatement("System.String", "cmdText",
                new CodePrimitiveExpression(""));
            cmm.Statements.Add(cmdText);

            //拼sql语句
            CodeConditionStatement sqlJudgement = new CodeConditionStatement();
            // meta.MapTable is pasted into the string literal when the code is generated, while
            // filter is concatenated when the generated method runs. Example: table Orders with
            // filter Status=@Status gives SELECT COUNT(*) AS total FROM Orders  WHERE
            // Status=@Status, with two spaces before WHERE. A null or empty filter gives the bare
            // count.
            sqlJudgement.Condition = new CodeSnippetExpression("string.IsNullOrEmpty(filter)");

            CodeAssignStatement assignCmdText = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"),
                new CodeSnippetExpression("\"SELECT COUNT(*) AS total FROM " + meta.MapTable + "\""));
            sqlJudgement.TrueStatements.Add(assignCmdText);

            assignCmdText = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"),
                new CodeSnippetExpression("\"SELECT COUNT(*) AS total FROM " + meta.MapTable + "  WHERE \" + filter"));
            sqlJudgement.FalseStatements.Add(assignCmdText);

            cmm.Statements.Add(sqlJudgement);

            //Open
            CodeMethodInvokeExpression invokeOpen = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(), "Open");
            // Adding an expression to a statement collection wraps it in an expression statement,
            // so this emits this.Open(); which runs before ExecuteReader.
            cmm.Statements.Add(invokeOpen);

            //执行Reader
            CodeVariableDeclarationStatement varReader = new CodeVariableDeclarationStatement(typeof(IDataReader), "reader",
                    new CodeMethodInvokeExpression(new CodeMethodReferenceExpression
                        (new CodeVariableReferenceExpression("dao"), "ExecuteReader"), new CodeSnippetExpression("CommandType.Text"), new CodeVariableReferenceExpression("cmdText"), new CodeVariableReferenceExpression("qpc")));
            // The reader gets the cmdText chosen above and the caller's qpc unchanged.
            cmm.Statements.Add(varReader);

            //命令
            CodeConditionStatement judgement = new CodeConditionStatement();
            // Only one row is read; GetInt32(0) takes its first column, the COUNT(*) aliased
            // total.
            judgement.Condition = new CodeSnippetExpression("reader.Read()");

            judgement.TrueStatements.Add(new CodeSnippetExpression("totalRecords = reader.GetInt32(0)"));

            cmm.Statements.Add(judgement);

            CodeConditionStatement judgeClose = new CodeConditionStatement();
            // The reader is closed before the connection, and only if it is not already closed.
            judgeClose.Condition = new CodeSnippetExpression("!reader.IsClosed");
            judgeClose.TrueStatements.Add(new CodeSnippetExpression("reader.Close()"));
            cmm.Statements.Add(judgeClose);

            CodeConditionStatement autoClose = new CodeConditionStatement();
            // autoClose is referenced as a snippet, so it must be a member visible in the
            // generated class; when it is false the generated method does not call Close.
            autoClose.Condition = new CodeSnippetExpression("autoClose");
            CodeMethodInvokeExpression invkeClose = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(), "Close");
            autoClose.TrueStatements.Add(invkeClose);
            cmm.Statements.Add(autoClose);

            CodeMethodReturnStatement mresult = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("totalRecords"));
            cmm.Statements.Add(mresult);

            return cmm;
        }

        #endregion

        #region 生成QueryPageObjects方法

        /// <summary>
        /// Builds the QueryPageObjects override, which reads the rows of page pageIndex (counted
        /// from 0, pageSize rows a page) returned by the simple-select command, narrowed by the
        /// filter and its parameters, each into a new entity, and collects them into a list.
        /// </summary>
        private CodeMemberMethod GenerateQueryPageObjects()
        {
            // typeName is the type of the local list, e.g. EntityList<Order>. The declared return
            // type is made from it by replacing EntityList with List, giving List<Order>.
            string typeName = "EntityList<" + meta.EntityType.Name + ">";
            CodeMemberMethod cmm = new CodeMemberMethod();

            cmm.Name = "QueryPageObjects";
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            cmm.ReturnType = new CodeTypeReference(typeName.Replace("EntityList", "List"));

            string entityName = meta.ClassName;
            string tempString = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = tempString + entityName;

            // Local names come from the lower-camel class name, e.g. Order gives the entity
            // variable order and the list orderEntityList.
            string listName = entityName + "EntityList";


            cmm.Parameters.Add(new CodeParameterDeclarationExpression("System.Int32", "pageSize"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression("System.Int32", "pageIndex"));
            
            cmm.Parameters.Add(new CodeParameterDeclarationExpression("System.String", "filter"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression("Minonex.Data.QueryParameterCollection", "qpc"));

            //EntityList<T> list = new EntityList<T>();
            CodeObjectCreateExpression createList = new CodeObjectCreateExpression(typeName);
            CodeVariableDeclarationStatement list = new CodeVariableDeclarationStatement(typeName, listName, createList);
            cmm.Statements.Add(list);

            CodeVariableDeclarationStatement varCmdText;

            string sqlString = "";
            // Text mode embeds the SimpleSelect SQL from the SQL generator as a literal. Any other
            // command type names a stored procedure, sp_<MapTable>_SimpleSelect, e.g.
            // sp_Orders_SimpleSelect, and the filter step below is then not emitted.
            if (ApplicationConfiguration.CommandType == CommandType.Text)
            {
                //生成Sql字符串
                SqlStruct sqlStruct = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.SimpleSelect, null);
                sqlString = sqlStruct.SqlString;

                //生成command varialbe
                varCmdText = new CodeVariableDeclarationStatement(typeof(System.String),
                    "cmdText", new CodePrimitiveExpression(sqlString));
            }
            else
            {
                sqlString = "sp_" + meta.MapTable + "_" + OperationType.SimpleSelect.ToString();
                //生成command varialbe
                varCmdText = new CodeVariableDeclarationStatement(typeof(System.String),
                    "cmdText", new CodePrimitiveExpression(sqlString));
            }

            cmm.Statements.Add(varCmdText);
            // With text commands a filter is appended after " WHERE ", as in QueryObjects(filter,
            // qpc); its values travel in qpc either way.
            if (ApplicationConfiguration.CommandType == CommandType.Text)
                cmm.Statements.Add(new CodeConditionStatement(new CodeSnippetExpression("!string.IsNullOrEmpty(filter)"),
                    new CodeSnippetStatement("\t\t\t\tcmdText = cmdText + \" WHERE \" + filter;")));

            //Open
            CodeMethodInvokeExpression invokeOpen = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(), "Open");
            cmm.Statements.Add(invokeOpen);

            //执行Reader
            CodeVariableDeclarationStatement varReader = new CodeVariableDeclarationStatement(typeof(IDataReader), "reader",
                    new CodeMethodInvokeExpression(new CodeMethodReferenceExpression
                        (new CodeVariableReferenceExpression("dao"), "ExecuteReader"), 
                        new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType.ToString()), 
                        new CodeVariableReferenceExpression("cmdText"), new CodeArgumentReferenceExpression("qpc")));
            // The command type emitted is the one configured at generation time, as
            // CommandType.<name>, so it matches the way cmdText was built above.
            cmm.Statements.Add(varReader);
            // rowIndex counts every row read, skipped ones included, and is 1-based after the
            // increment in the loop.
            cmm.Statements.Add(new CodeVariableDeclarationStatement(typeof(int), "rowIndex", new CodePrimitiveExpression(0)));

            //指定跳转标记
            CodeLabeledStatement jumpLebel = new CodeLabeledStatement("JumpToLabel");
            // The label and the gotos below form the read loop. Control returns to JumpToLabel to
            // call reader.Read again, and leaves when Read returns false or the final goto is not
            // taken.
            cmm.Statements.Add(jumpLebel);

            //while循环
            CodeConditionStatement whileReadRow = new CodeConditionStatement();
            whileReadRow.Condition = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Read");


            // Rows before the page are counted and skipped.
            whileReadRow.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\trowIndex = rowIndex + 1;"));
            // Example: pageSize 10 and pageIndex 2 skip rows 1 to 20 and collect rows 21 to 30,
            // then stop, leaving any later rows unread. With pageIndex 0 nothing is skipped.
            whileReadRow.TrueStatements.Add(new CodeConditionStatement(new CodeSnippetExpression("rowIndex <= pageSize * pageIndex"), new CodeGotoStatement("JumpToLabel")));

            // A new entity is created for each kept row, and the statements GenerateReadEntity
            // returns for that variable name are inlined after it, before the Add.
            CodeObjectCreateExpression createEntity = new CodeObjectCreateExpression(meta.EntityType);
            CodeVariableDeclarationStatement entity = new CodeVariableDeclarationStatement(meta.EntityType, entityName, createEntity);
            whileReadRow.TrueStatements.Add(entity);

            foreach (CodeStatement cs in GenerateReadEntity(entityName))
            {
                whileReadRow.TrueStatements.Add(cs);
            }

            CodeMethodInvokeExpression methodListAdd = new CodeMethodInvokeExpression(new
                CodeMethodReferenceExpression(new CodeVariableReferenceExpression(listName), "Add"), new CodeVariableReferenceExpression(entityName));

            whileReadRow.TrueStatements.Add(methodListAdd);

            CodeGotoStatement gotoLebel = new CodeGotoStatement("JumpToLabel");
            // The goto must stay the last statement in the true branch so every row is added
            // before the next Read; it is skipped once the page is full.
            whileReadRow.TrueStatements.Add(new CodeConditionStatement(new CodeSnippetExpression(listName + ".Count < pageSize"), gotoLebel));

            // The page-size check runs only after an Add. With pageSize 0 the skip bound is 0, so
            // the first row is added before the check fails, and one entity is returned when any
            // row exists.
            cmm.Statements.Add(whileReadRow);

            // The reader and then the connection are closed unconditionally here, while
            // GetRecordCount calls Close only when autoClose is set.
            cmm.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Close"));

            //Close Connection object
            CodeMethodInvokeExpression invkeClose = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(), "Close");
            cmm.Statements.Add(invkeClose);

            //返回列表
            CodeMethodReturnStatement mresult = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(listName));
            cmm.Statements.Add(mresult);

            return cmm;
        }

        #endregion

        #region 生成GetChildren方法 以及 GetChild 方法
        /// <summary>
        /// Builds GetChildren(entity). For each name in meta.SubObjects, in order, the generated
        /// method queries the child rows whose foreign key matches the entity and stores them in
        /// the entity's collection property. Where the child type has a reference back to this
        /// entity type, it then points each child at the entity. With no sub-objects the method
        /// only returns true.
        /// </summary>
        private CodeMemberMethod GenerateGetChildren()
        {
            CodeMemberMethod cmm = new CodeMemberMethod();
            cmm.Name = "GetChildren";
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            cmm.ReturnType = new CodeTypeReference(typeof(System.Boolean));

            string entityName = meta.ClassName;
            string tempString = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = tempString + entityName;

            cmm.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            //看是否需要生成 filter and qpc

            bool generateFilter = true;  //用于判断什么时候生成 那个 filter
            // generateFilter is true only on the first pass, so filter and qpc are declared once
            // and then reassigned; declaring them again would create duplicate locals in one
            // method body. declaredManagers holds the child types whose manager variable has
            // already been emitted.
            List<Type> declaredManagers = new List<Type>();

            foreach (string fieldName in meta.SubObjects)
            {
                FieldMetaData fmd = meta.FieldMetaDatas[fieldName];

                // The manager class name is dbType's text, then the child type name, then
                // PersistenceManager, e.g. <dbType>OrderLinePersistenceManager for OrderLine. The
                // variable is the lower-camel child name, orderLine, and it is constructed from
                // this.pp.
                string persistenceManager = dbType.ToString() + fmd.SubObjectType.Name + "PersistenceManager";
                string subEntityName = fmd.SubObjectType.Name;
                tempString = subEntityName[0].ToString().ToLower();
                subEntityName = subEntityName.Remove(0, 1);
                subEntityName = tempString + subEntityName;

                CodeFieldReferenceExpression cfre = new CodeFieldReferenceExpression(new
                                CodeThisReferenceExpression(), "pp");


                CodeVariableDeclarationStatement createSubPersistenceManager = new CodeVariableDeclarationStatement(persistenceManager,
                    subEntityName, new CodeObjectCreateExpression(persistenceManager, cfre));


                // A child of the entity's own type needs no separate manager, because the
                // generated code queries through this. One manager serves every collection of
                // the same child type, as the variable is named after that type.
                if (!object.Equals(meta.EntityType, meta.FieldMetaDatas[fieldName].SubObjectType) && !declaredManagers.Contains(fmd.SubObjectType))
                {
                    //部分一 :生成当前实体的 SupPersistenceManager, 如果是自身的类型,则不生成
                    cmm.Statements.Add(createSubPersistenceManager);
                    declaredManagers.Add(fmd.SubObjectType);
                }

                //------------------------

                //部分二:生成子实体的filter 和 qpc

                if (generateFilter)
                {
                    // The filter compares the foreign key column with a parameter of the same name
                    // behind prefix. With prefix @ and ForeignKey OrderId it reads
                    // OrderId=@OrderId.
                    string filter = fmd.ForeignKey + "=" + prefix + fmd.ForeignKey;

                    CodeVariableDeclarationStatement varFilter = new CodeVariableDeclarationStatement("System.String", "filter", new CodePrimitiveExpression(filter));
                    cmm.Statements.Add(varFilter);

                    CodeVariableDeclarationStatement varQpc = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc",
                        new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
                    cmm.Statements.Add(varQpc);
                }
                else
                {
                    // Later passes reuse the locals declared on the first pass, setting filter to
                    // this field's foreign key.
                    string filter = fmd.ForeignKey + "=" + prefix + fmd.ForeignKey;

                    CodeAssignStatement assignFilter = new CodeAssignStatement(new CodeVariableReferenceExpression("filter"),
                        new CodePrimitiveExpression(filter));
                    cmm.Statements.Add(assignFilter);

                    // A new QueryParameterCollection is created for each child, so parameters from
                    // an earlier child query are not carried into this one.
                    CodeAssignStatement assignQpc = new CodeAssignStatement(new CodeVariableReferenceExpression("qpc"),
                        new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
                    cmm.Statements.Add(assignQpc);
                }

                //部分二:为子对象参数赋值
                cmm.Statements.Add(AssignParameter(meta.FieldMetaDatas[fieldName], entityName));

                //部分三 : PersistenceManager 的-> Children 属性表达式
                CodePropertyReferenceExpression cprslist = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName),
                    fmd.PropertyName);

                //部分4(1) : 当SubObject与该实体不是同一类型,则让子对象执行
                CodeMethodInvokeExpression invokeGetObjects = null;
                // A child of the entity's own type goes through this.QueryObjects, because no
                // manager variable was declared for it. Any other type goes through the manager
                // variable named after that type. The result is assigned to the entity's
                // PropertyName property, e.g. order.Lines = orderLine.QueryObjects(filter, qpc).
                if (!object.Equals(meta.EntityType, meta.FieldMetaDatas[fieldName].SubObjectType))
                {
                    //当SubObject与该实体不是同一类型,则让子对象执行
                    invokeGetObjects = new CodeMethodInvokeExpression(
                        new CodeVariableReferenceExpression(subEntityName), "QueryObjects", new
                        CodeVariableReferenceExpression("filter"), new CodeVariableReferenceExpression("qpc"));
                }
                else
                {
                    //否则让自己执行
                    invokeGetObjects = new CodeMethodInvokeExpression(
                       new CodeThisReferenceExpression(), "QueryObjects", new
                       CodeVariableReferenceExpression("filter"), new CodeVariableReferenceExpression("qpc"));
                }


                //部分五 完成赋值语句part(三)= part(四)
                CodeAssignStatement assignSubObject =
                    new CodeAssignStatement(cprslist, invokeGetObjects);

                cmm.Statements.Add(assignSubObject);

                //部分六 生成引用对象

                MetaData subMd = MetaDataManager.GetMetadata(meta.FieldMetaDatas[fieldName].SubObjectType);
                // Only the child's reference fields are scanned. The first one whose ReferenceType
                // equals this entity's type gets a back-link loop, and the break ends the scan, so
                // each collection sets at most one reference.
                foreach (string fieldName2 in subMd.ReferenceObjects)
                {
                    FieldMetaData fmd2 = subMd.FieldMetaDatas[fieldName2];
                    if (fmd2.ReferenceType.Equals(meta.EntityType))
                    {
                        // Placeholders are filled by plain string replacement. Example: SubType
                        // OrderLine, entityName order, SubList Lines and ReferenceObject Order
                        // give foreach (OrderLine m_OrderLine in order.Lines) { m_OrderLine.Order
                        // = order; }. SubList and ReferenceObject take field names, while the
                        // assignment above uses PropertyName.
                        string backLink = @" 
            foreach (<%=SubType%> m_<%=SubType%> in <%=entityName%>.<%=SubList%>)
            {
                m_<%=SubType%>.<%=ReferenceObject%> = <%=entityName%>;
            }";

                        backLink = backLink.Replace("<%=SubType%>", subMd.ClassName);
                        backLink = backLink.Replace("<%=entityName%>", entityName);
                        backLink = backLink.Replace("<%=SubList%>", fieldName);
                        backLink = backLink.Replace("<%=ReferenceObject%>", fieldName2);

                        CodeSnippetStatement backLinkStatement = new CodeSnippetStatement(backLink);

                        cmm.Statements.Add(backLinkStatement);
                        break;
                    }
                }

                //----------------------------
                generateFilter = false;
            }//foreach over


            //return true---
            CodeMethodReturnStatement returnTrue = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
            // No try block is generated, so an exception from a child query leaves the generated
            // method instead of reaching this return.
            cmm.Statements.Add(returnTrue);

            return cmm;
        }

        /// <summary>
        /// Builds GetChild(entity, childType). It emits one if block per sub-object, testing
        /// childType against that field's child type, and each block repeats the GetChildren steps
        /// for its field and returns true. The first matching block ends the method, so a later
        /// field of the same child type is never loaded. A childType that matches no block reaches
        /// the throw at the end.
        /// </summary>
        private CodeMemberMethod GenerateGetChildrenByChildrenType()
        {
            CodeMemberMethod cmm = new CodeMemberMethod();
            cmm.Name = "GetChild";
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            cmm.ReturnType = new CodeTypeReference(typeof(System.Boolean));

            string entityName = meta.ClassName;
            string tempString = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = tempString + entityName;

            cmm.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression("System.Type", "childType"));

            foreach (string fieldName in meta.SubObjects)
            {
                FieldMetaData fmd = meta.FieldMetaDatas[fieldName];
                string persistenceManager = dbType.ToString() + fmd.SubObjectType.Name + "PersistenceManager";
                string subEntityName = fmd.SubObjectType.Name;
                tempString = subEntityName[0].ToString().ToLower();
                subEntityName = subEntityName.Remove(0, 1);
                subEntityName = tempString + subEntityName;

                //判断是否指定的类型
                CodeConditionStatement ccs = new CodeConditionStatement();
                // The test uses the child's simple type name, so that name must resolve from the
                // generated code's namespace and using directives.
                ccs.Condition = new CodeSnippetExpression("childType ==typeof(" + fmd.SubObjectType.Name + ")");

                CodeFieldReferenceExpression cfre = new CodeFieldReferenceExpression(new
                                CodeThisReferenceExpression(), "pp");


                CodeVariableDeclarationStatement createSubPersistenceManager = new CodeVariableDeclarationStatement(persistenceManager,
                    subEntityName, new CodeObjectCreateExpression(persistenceManager, cfre));

                // The manager is declared inside the matching block, so two collections of the
                // same child type do not declare the same variable twice.
                if (!object.Equals(meta.EntityType, meta.FieldMetaDatas[fieldName].SubObjectType))
                {
                    //部分一 :生成当前实体的 SupPersistenceManager, 如果是自身的类型,则不生成
                    ccs.TrueStatements.Add(createSubPersistenceManager);
                }

                //------------------------

                //部分二:生成子实体的filter 和 qpc

                string filter = fmd.ForeignKey + "=" + prefix + fmd.ForeignKey;

                // filter and qpc can be declared in every block because each if block is its own
                // scope, unlike the single method scope in GetChildren.
                CodeVariableDeclarationStatement varFilter = new CodeVariableDeclarationStatement("System.String", "filter", new CodePrimitiveExpression(filter));
                ccs.TrueStatements.Add(varFilter);

                CodeVariableDeclarationStatement varQpc = new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection", "qpc",
                    new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
                ccs.TrueStatements.Add(varQpc);

                //部分二:为子对象参数赋值
                ccs.TrueStatements.Add(AssignParameter(meta.FieldMetaDatas[fieldName], entityName));

                //部分三 : PersistenceManager 的-> Children 属性表达式
                CodePropertyReferenceExpression cprslist = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entityName),
                    fmd.PropertyName);

                //部分4(1) : 当SubObject与该实体不是同一类型,则让子对象执行
                CodeMethodInvokeExpression invokeGetObjects = null;
                if (!object.Equals(meta.EntityType, meta.FieldMetaDatas[fieldName].SubObjectType))
                {
                    //当SubObject与该实体不是同一类型,则让子对象执行
                    invokeGetObjects = new CodeMethodInvokeExpression(
                        new CodeVariableReferenceExpression(subEntityName), "QueryObjects", new
                        CodeVariableReferenceExpression("filter"), new CodeVariableReferenceExpression("qpc"));
                }
                else
                {
                    //否则让自己执行
                    invokeGetObjects = new CodeMethodInvokeExpression(
                       new CodeThisReferenceExpression(), "QueryObjects", new
                       CodeVariableReferenceExpression("filter"), new CodeVariableReferenceExpression("qpc"));
                }


                //部分五 完成赋值语句part(三)= part(四)
                CodeAssignStatement assignSubObject =
                    new CodeAssignStatement(cprslist, invokeGetObjects);

                ccs.TrueStatements.Add(assignSubObject);

                //部分六 生成引用对象

                MetaData subMd = MetaDataManager.GetMetadata(meta.FieldMetaDatas[fieldName].SubObjectType);
                foreach (string fieldName2 in subMd.ReferenceObjects)
                {
                    FieldMetaData fmd2 = subMd.FieldMetaDatas[fieldName2];
                    // This is the same back-link as in GetChildren. It sits inside the block, so
                    // it runs only when childType matches this field.
                    if (fmd2.ReferenceType.Equals(meta.EntityType))
                    {
                        string backLink = @" 
            foreach (<%=SubType%> m_<%=SubType%> in <%=entityName%>.<%=SubList%>)
            {
                m_<%=SubType%>.<%=ReferenceObject%> = <%=entityName%>;
            }";

                        backLink = backLink.Replace("<%=SubType%>", subMd.ClassName);
                        backLink = backLink.Replace("<%=entityName%>", entityName);
                        backLink = backLink.Replace("<%=SubList%>", fieldName);
                        backLink = backLink.Replace("<%=ReferenceObject%>", fieldName2);

                        CodeSnippetStatement backLinkStatement = new CodeSnippetStatement(backLink);

                        ccs.TrueStatements.Add(backLinkStatement);
                        break;
                    }
                }

                //----------------------------

                //return true---
                CodeMethodReturnStatement returnTrue = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));

                // Returning inside the block ends the generated method at the first matching type,
                // so no later block is tested.
                ccs.TrueStatements.Add(returnTrue);

                cmm.Statements.Add(ccs);

            }//foreach over

            // This is reached only when childType matched no block. If meta.SubObjects is empty,
            // the generated method always throws.
            cmm.Statements.Add(new CodeSnippetStatement(
                "\t\t\tthrow new MinonexException(\"no such sub type!\");"));

            return cmm;
        }

        #endregion

    }
}
