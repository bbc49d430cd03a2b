/*
 * Builds CodeDOM method definitions for a generated persistence manager class: a FindByPrimaryKey
 * overload that also loads related data, and three query methods that return an EntityList of the
 * mapped entity. The three query builders emit the same body shape: open the connection, get a
 * reader from dao.ExecuteReader, read every row into a new entity with the statements from
 * GenerateReadEntity, close the reader, and close the connection if autoClose is set. They differ
 * only in where the command text comes from: SQL or a procedure name fixed at generation time,
 * generated SELECT text plus a caller's WHERE filter, or text the caller passes in. Each builder
 * reads the shared meta, dbType and GetSqlGenerator state of the partial class. The emitted code
 * refers to members the generated class must provide, such as dao, autoClose, Open, Close,
 * GetChildren and GetReference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Minonex.ORM.Base;
using System.CodeDom;
using System.Data;
using Minonex.Data;

namespace Minonex.ORM.Service
{
    internal abstract partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
        /// <summary>
        /// 生成带选项的FindByPrimarykey
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateFindByPrimaryKeyWithOption()
        {
            // 生成 FindByPrimaryKey
            CodeMemberMethod method = new CodeMemberMethod();
            // The method is emitted as public override, so the base of the generated manager must
            // declare a virtual or abstract FindByPrimaryKey taking the entity and PersistOptions,
            // or the generated code will not compile.
            method.Name = "FindByPrimaryKey";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(Boolean));
            //参数 
            string name = meta.EntityType.Name;
            // Makes the parameter name from the entity type name with its first letter lowercased,
            // e.g. "OrderItem" becomes "orderItem". The type name must not be empty, since name[0]
            // would throw.
            string firstLetter = name[0].ToString().ToLower();
            name = name.Remove(0, 1);
            name = firstLetter + name;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, name));
            // PersistOptions is given as a type name string, so the generated file must be able to
            // resolve it by its simple name.
            method.Parameters.Add(new CodeParameterDeclarationExpression("PersistOptions", "option"));
            // 转发到标准的FindByPrimaryKey; a key without a row loads nothing more
            method.Statements.Add(new CodeSnippetStatement("\t\t\tif (!FindByPrimaryKey(" + name + ")) return false;"));
            // if (option==PersistOptions.IncludeChildren) this.GetChildren(entity)
            CodeConditionStatement ifChildren = new CodeConditionStatement();
            // The three option checks are separate ifs that test with ==, so a single option value
            // matches at most one of them: IncludeChildren loads children only, IncludeReference
            // loads references only, and Full loads both. Any other value loads nothing extra but
            // still returns true.
            ifChildren.Condition = new CodeSnippetExpression("option==PersistOptions.IncludeChildren");
            ifChildren.TrueStatements.Add(new CodeSnippetStatement("\t\t\t    this.GetChildren(" + name + ");"));
            method.Statements.Add(ifChildren);
            // if (option==PersistOptions.IncludeReference) this.GetReference(entity)
            CodeConditionStatement ifReference = new CodeConditionStatement();
            ifReference.Condition = new CodeSnippetExpression("option==PersistOptions.IncludeReference");
            ifReference.TrueStatements.Add(new CodeSnippetStatement("\t\t\t    this.GetReference(" + name + ");"));
            method.Statements.Add(ifReference);
            // if (option==PersistOptions.Full) this.GetChildren(entity) this.GetReference
            CodeConditionStatement ifFull = new CodeConditionStatement();
            // Under Full, children are loaded before references, in the order the two statements
            // are added.
            ifFull.Condition = new CodeSnippetExpression("option==PersistOptions.Full");
            ifFull.TrueStatements.Add(new CodeSnippetStatement("\t\t\t    this.GetChildren(" + name + ");"));
            ifFull.TrueStatements.Add(new CodeSnippetStatement("\t\t\t    this.GetReference(" + name + ");"));
            method.Statements.Add(ifFull);
            //return true
            CodeMethodReturnStatement returnTrue = new CodeMethodReturnStatement(new CodePrimitiveExpression(true));
            // Reaching this return means the primary-key lookup found a row, because the forwarded
            // call returned false earlier otherwise.
            method.Statements.Add(returnTrue);

            return method;
        }

        /// <summary>
        /// 生成查询实体集合方法
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateQueryObjects()
        {
            // The return type is built as a string from the entity's simple name, e.g.
            // "EntityList<Customer>". The generated file therefore needs EntityList and the entity
            // type in scope.
            string returnTypeName = "EntityList<" + meta.EntityType.Name + ">";

            // method definition
            CodeMemberMethod mem = new CodeMemberMethod();
            mem.Name = "QueryObjects";
            mem.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            mem.ReturnType = new CodeTypeReference(returnTypeName);
            // Local names in the generated code come from meta.ClassName with its first letter
            // lowercased, e.g. "Customer" gives the row variable "customer" and the list variable
            // "customerEntityList". This must be non-empty.
            string entityName = meta.ClassName; string firstLetter = entityName[0].ToString().ToLower(); entityName = entityName.Remove(0, 1); entityName = firstLetter + entityName;
            // variable statement
            string entityListName = entityName + "EntityList";
            CodeObjectCreateExpression oce = new CodeObjectCreateExpression(returnTypeName);
            CodeVariableDeclarationStatement vd = new CodeVariableDeclarationStatement(returnTypeName, entityListName, oce);
            mem.Statements.Add(vd);
            //--------------------------

            string cmdText = "";
            // The choice between SQL text and a stored procedure is made when the code is
            // generated, not when it runs. The literal is baked into the emitted method, so a
            // configuration change requires regenerating.
            if (ApplicationConfiguration.CommandType == CommandType.Text)
            {
                // No filter is passed to the SQL generator, so the SELECT text it returns covers
                // the whole mapped table.
                SqlStruct ss = GetSqlGenerator().GenerateSql(meta.EntityType,
                    OperationType.SimpleSelect, null);
                cmdText = ss.SqlString;
            }
            else
            {
                // For a non-Text command type, a procedure name is used instead. For example,
                // MapTable "Orders" gives "sp_Orders_SimpleSelect", since an enum's ToString
                // yields its member name.
                cmdText = "sp_" + meta.MapTable + "_" + OperationType.SimpleSelect.ToString();
            }
            //========================
            // variable statement<cmdText>
            CodeVariableDeclarationStatement cmdvd = new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(cmdText));
            mem.Statements.Add(cmdvd);
            // open connection
            CodeMethodInvokeExpression exp = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Open");
            // The connection is opened before the reader is requested, and it stays open until the
            // closing steps at the end of the generated method.
            mem.Statements.Add(exp);
            // IDataReader reader = dao.ExecuteReader(CommandType.Text,cmdText,null);
            CodeVariableDeclarationStatement dataReaderVD = new CodeVariableDeclarationStatement(typeof(IDataReader), "reader",
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                new CodeVariableReferenceExpression("dao"), "ExecuteReader"),
                new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType.ToString()),
                new CodeVariableReferenceExpression("cmdText"), new CodePrimitiveExpression(null)
                ));
            mem.Statements.Add(dataReaderVD);
            // JumpToLabel标签
            CodeLabeledStatement label = new CodeLabeledStatement("JumpToLabel");
            // This label, together with the conditional goto added below, forms the generated row
            // loop. Each successful Read jumps back here, and the first false Read falls through
            // to the closing statements.
            mem.Statements.Add(label);
            // if(reader.Read())
            CodeConditionStatement condStat = new CodeConditionStatement();
            //dr.Read();
            CodeExpression readExp = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Read", new CodeExpression[] { });
            condStat.Condition = readExp;
            // ***** object value <entity>=new Entity();
            CodeObjectCreateExpression createEntity = new CodeObjectCreateExpression(meta.EntityType);
            // A fresh entity is created for each row, so each list element is a separate object
            // rather than one instance that gets overwritten.
            CodeVariableDeclarationStatement entityDeclaration = new CodeVariableDeclarationStatement(meta.EntityType, entityName, createEntity);
            condStat.TrueStatements.Add(entityDeclaration);
            // 读取对象
            CodeStatement[] cs = GenerateReadEntity(entityName);
            foreach (CodeStatement cstat in cs)
            {
                condStat.TrueStatements.Add(cstat);
            }
            // entitylist.add(entity)
            CodeExpression addTheRow = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeVariableReferenceExpression(entityListName), "Add"), new CodeVariableReferenceExpression(entityName));
            condStat.TrueStatements.Add(addTheRow);
            // goto JumpTolabel;
            CodeGotoStatement cgs = new CodeGotoStatement("JumpToLabel");
            // The goto is the last statement inside the if block, so the entity is added to the
            // list before the next Read happens.
            condStat.TrueStatements.Add(cgs);
            // reader add condState 
            mem.Statements.Add(condStat);
            // reader.close();
            CodeExpression closeDataReader = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Close", new CodeExpression[] { });
            // The reader is closed before the optional connection close, so the connection is
            // never closed while the reader is still open.
            mem.Statements.Add(closeDataReader);
            // if(autoClose) this.Close();
            CodeConditionStatement ccstat = new CodeConditionStatement();
            // autoClose is emitted as a bare snippet and resolves to a member of the generated
            // class. When it is false, the connection stays open for the caller to close.
            ccstat.Condition = new CodeSnippetExpression("autoClose");
            CodeExpression closeCon = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Close");
            ccstat.TrueStatements.Add(closeCon);
            mem.Statements.Add(ccstat);

            // return
            CodeMethodReturnStatement mrs = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(entityListName));
            // If the query returns no rows, the empty list created at the start is returned, never
            // null.
            mem.Statements.Add(mrs);

            return mem;
        }

        /// <summary>
        ///  重载带where filter的queryObjects
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateQueryObjectsWithFilter()
        {
            string returnTypeName = "EntityList<" + meta.EntityType.Name + ">";

            // method definition
            CodeMemberMethod mem = new CodeMemberMethod();
            // This has the same name as the parameterless QueryObjects and differs only in its
            // parameter list (filter and qpc), so both can exist as overloads.
            mem.Name = "QueryObjects";
            mem.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            mem.ReturnType = new CodeTypeReference(returnTypeName);
            string entityName = meta.ClassName; string firstLetter = entityName[0].ToString().ToLower(); entityName = entityName.Remove(0, 1); entityName = firstLetter + entityName;
            string entityListName = entityName + "EntityList";
            // parameters
            mem.Parameters.Add(new CodeParameterDeclarationExpression("System.String", "filter"));
            mem.Parameters.Add(new CodeParameterDeclarationExpression("Minonex.Data.QueryParameterCollection", "qpc"));
            // variable statement
            CodeObjectCreateExpression oce = new CodeObjectCreateExpression(returnTypeName);
            CodeVariableDeclarationStatement vd = new CodeVariableDeclarationStatement(returnTypeName, entityListName, oce);
            mem.Statements.Add(vd);
            //--------------------------
            SqlStruct ss = GetSqlGenerator().GenerateSql(meta.EntityType,
                OperationType.SimpleSelect, null);
            // variable statement<cmdText>
            CodeVariableDeclarationStatement cmdvd = new CodeVariableDeclarationStatement("System.String", "cmdText", new CodePrimitiveExpression(ss.SqlString));
            mem.Statements.Add(cmdvd);
            // if(!filter.Trim().Equals(""))
            CodeConditionStatement whereCS = new CodeConditionStatement();
            // A null or whitespace-only filter skips the whole block, so the bare SELECT runs. For
            // example, filter "Name = @name" turns cmdText into the SELECT text followed by "
            // WHERE Name = @name".
            whereCS.Condition = new CodeSnippetExpression("(!object.Equals(filter, null)) &&(! filter.Trim().Equals(\"\"))");

            // Whether to emit the Oracle rewrite is decided from dbType at generation time.
            // Because the rewrite sits inside the filter check, it runs only when a non-blank
            // filter is given.
            if (dbType == DatabaseType.Oracle)
            {
                
                CodeConditionStatement pramCS = new CodeConditionStatement();
                pramCS.Condition = new CodeSnippetExpression("!object.Equals(qpc, null)");
                // Inside the filter text, "@" placeholders become ":". For example, "Id = @id"
                // becomes "Id = :id". The loop below then strips "@" from each parameter name,
                // turning "@id" into "id", so names and placeholders keep matching.
                pramCS.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t\tfilter=filter.Replace(\"@\", \":\");"));
                CodeIterationStatement forI = new CodeIterationStatement();
                forI.InitStatement = new CodeVariableDeclarationStatement(typeof(System.Int32), "i", new CodePrimitiveExpression(0));
                forI.TestExpression = new CodeSnippetExpression("i < qpc.Count");
                //，i++
                forI.IncrementStatement = new CodeAssignStatement(new CodeVariableReferenceExpression("i"),
                                                                  new CodeSnippetExpression("i+1"));
                // Replace removes every "@" in a parameter name, not only a leading one.
                forI.Statements.Add(new CodeSnippetStatement("\t\t\t\t\t\tqpc[i].ParameterName = qpc[i].ParameterName.Replace(\"@\", \"\");"));

                pramCS.TrueStatements.Add(forI);
                whereCS.TrueStatements.Add( pramCS);
            }

            // The builder starts from the SELECT text, and " WHERE " plus the filter are appended
            // to it. The result is then assigned back to cmdText, so the reader call below uses
            // the filtered text.
            CodeVariableDeclarationStatement builderDeclaration = new CodeVariableDeclarationStatement("System.Text.StringBuilder", "builder",
                new CodeObjectCreateExpression(typeof(System.Text.StringBuilder), new CodeVariableReferenceExpression("cmdText")));
            whereCS.TrueStatements.Add(builderDeclaration);
            CodeExpression appendWhere = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("builder"), "Append", new CodePrimitiveExpression(" WHERE "));
            whereCS.TrueStatements.Add(appendWhere);
            CodeExpression appendFilter = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("builder"), "Append", new CodeArgumentReferenceExpression("filter"));
            whereCS.TrueStatements.Add(appendFilter);
            CodeAssignStatement assignCmdText = new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"),
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("builder"), "ToString"));
            whereCS.TrueStatements.Add(assignCmdText);
            mem.Statements.Add(whereCS);
            // open connection
            CodeMethodInvokeExpression exp = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Open");
            mem.Statements.Add(exp);
            // IDataReader reader = dao.ExecuteReader(cmdText,qpc);
            CodeVariableDeclarationStatement dataReaderVD = new CodeVariableDeclarationStatement(typeof(IDataReader), "reader",
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                new CodeVariableReferenceExpression("dao"), "ExecuteReader"),
                new CodeVariableReferenceExpression("cmdText"), new CodeArgumentReferenceExpression("qpc")
                ));
            mem.Statements.Add(dataReaderVD);
            // JumpToLabel标签
            CodeLabeledStatement label = new CodeLabeledStatement("JumpToLabel");
            // The row loop that follows is the same label-and-goto pattern as in QueryObjects. It
            // reads every remaining row into a new entity and adds each one to the list in reader
            // order.
            mem.Statements.Add(label);
            // if(reader.Read())
            CodeConditionStatement condStat = new CodeConditionStatement();
            //dr.Read();
            CodeExpression readExp = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Read", new CodeExpression[] { });
            condStat.Condition = readExp;
            // ***** object value <entity>=new Entity();
            CodeObjectCreateExpression createEntity = new CodeObjectCreateExpression(meta.EntityType);
            CodeVariableDeclarationStatement entityDeclaration = new CodeVariableDeclarationStatement(meta.EntityType, entityName, createEntity);
            condStat.TrueStatements.Add(entityDeclaration);
            // 读取对象
            CodeStatement[] cs = GenerateReadEntity(entityName);
            foreach (CodeStatement cstat in cs)
            {
                condStat.TrueStatements.Add(cstat);
            }
            // entitylist.add(entity)
            CodeExpression addTheRow = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeVariableReferenceExpression(entityListName), "Add"), new CodeVariableReferenceExpression(entityName));
            condStat.TrueStatements.Add(addTheRow);
            // goto JumpTolabel;
            CodeGotoStatement cgs = new CodeGotoStatement("JumpToLabel");
            condStat.TrueStatements.Add(cgs);
            // reader add condState 
            mem.Statements.Add(condStat);
            // reader.close();
            CodeExpression closeDataReader = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Close", new CodeExpression[] { });
            // After the loop, the reader is closed first and the connection only when autoClose is
            // set, in the same order as the parameterless overload.
            mem.Statements.Add(closeDataReader);
            // if(autoClose) this.Close();
            CodeConditionStatement ccstat = new CodeConditionStatement();
            ccstat.Condition = new CodeSnippetExpression("autoClose");
            CodeExpression closeCon = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Close");
            ccstat.TrueStatements.Add(closeCon);
            mem.Statements.Add(ccstat);

            // return
            CodeMethodReturnStatement mrs = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(entityListName));
            // If the filter matches no rows, the empty list is returned.
            mem.Statements.Add(mrs);

            return mem;
        }

        /// <summary>
        /// 根据sql语句查询，重载带where filter的queryObjects
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateQueryObjectsWithSql()
        {
            string returnTypeName = "EntityList<" + meta.EntityType.Name + ">";

            // method definition
            CodeMemberMethod mem = new CodeMemberMethod();
            // The name QueryObjectsWithSql and the override attribute require the base of the
            // generated manager to declare a matching virtual or abstract method.
            mem.Name = "QueryObjectsWithSql";
            mem.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            mem.ReturnType = new CodeTypeReference(returnTypeName);
            string entityName = meta.ClassName; string firstLetter = entityName[0].ToString().ToLower(); entityName = entityName.Remove(0, 1); entityName = firstLetter + entityName;
            string entityListName = entityName + "EntityList";
            // parameters
            mem.Parameters.Add(new CodeParameterDeclarationExpression("System.String", "cmdText"));
            mem.Parameters.Add(new CodeParameterDeclarationExpression("Minonex.Data.QueryParameterCollection", "qpc"));
            // variable statement
            CodeObjectCreateExpression oce = new CodeObjectCreateExpression(returnTypeName);
            CodeVariableDeclarationStatement vd = new CodeVariableDeclarationStatement(returnTypeName, entityListName, oce);
            mem.Statements.Add(vd);
            //--------------------------
            // open connection
            CodeMethodInvokeExpression exp = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Open");
            // The generated body from here on matches the filtered overload without its filter
            // block: open, read every row into the list, close the reader, then close the
            // connection if autoClose is set.
            mem.Statements.Add(exp);
            // IDataReader reader = dao.ExecuteReader(cmdText,qpc);
            CodeVariableDeclarationStatement dataReaderVD = new CodeVariableDeclarationStatement(typeof(IDataReader), "reader",
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                new CodeVariableReferenceExpression("dao"), "ExecuteReader"),
                new CodeVariableReferenceExpression("cmdText"), new CodeArgumentReferenceExpression("qpc")
                ));
            mem.Statements.Add(dataReaderVD);
            // JumpToLabel标签
            CodeLabeledStatement label = new CodeLabeledStatement("JumpToLabel");
            mem.Statements.Add(label);
            // if(reader.Read())
            CodeConditionStatement condStat = new CodeConditionStatement();
            //dr.Read();
            CodeExpression readExp = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Read", new CodeExpression[] { });
            condStat.Condition = readExp;
            // ***** object value <entity>=new Entity();
            CodeObjectCreateExpression createEntity = new CodeObjectCreateExpression(meta.EntityType);
            CodeVariableDeclarationStatement entityDeclaration = new CodeVariableDeclarationStatement(meta.EntityType, entityName, createEntity);
            // A new entity is declared for each row that Read returns, as in the other two query
            // builders.
            condStat.TrueStatements.Add(entityDeclaration);
            // 读取对象
            CodeStatement[] cs = GenerateReadEntity(entityName);
            foreach (CodeStatement cstat in cs)
            {
                condStat.TrueStatements.Add(cstat);
            }
            // entitylist.add(entity)
            CodeExpression addTheRow = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeVariableReferenceExpression(entityListName), "Add"), new CodeVariableReferenceExpression(entityName));
            condStat.TrueStatements.Add(addTheRow);
            // goto JumpTolabel;
            CodeGotoStatement cgs = new CodeGotoStatement("JumpToLabel");
            condStat.TrueStatements.Add(cgs);
            // reader add condState 
            mem.Statements.Add(condStat);
            // reader.close();
            CodeExpression closeDataReader = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("reader"), "Close", new CodeExpression[] { });
            // The reader is closed only after the loop ends, which happens once Read returns
            // false.
            mem.Statements.Add(closeDataReader);
            // if(autoClose) this.Close();
            CodeConditionStatement ccstat = new CodeConditionStatement();
            ccstat.Condition = new CodeSnippetExpression("autoClose");
            CodeExpression closeCon = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Close");
            ccstat.TrueStatements.Add(closeCon);
            mem.Statements.Add(ccstat);

            // return
            CodeMethodReturnStatement mrs = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(entityListName));
            // The returned list holds one entity per row read, in reader order, and is empty when
            // there are no rows.
            mem.Statements.Add(mrs);

            return mem;
        }
    }
}
