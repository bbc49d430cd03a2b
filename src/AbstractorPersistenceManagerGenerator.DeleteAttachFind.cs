/*
 * Builds CodeDom members for a generated persistence manager class: delete by key, delete by
 * filter, delete of child rows, delete with cascade options, attach, and find by primary key. Each
 * generator reads the entity metadata in meta and derives a camel-cased parameter name from the
 * entity type. For the key-based operations it asks GetSqlGenerator for a SqlStruct, whose
 * ParamFields drive the AssignParameter calls that fill a qpc collection in the emitted code. The
 * command kind is fixed at generation time from ApplicationConfiguration.CommandType. The cascade
 * delete emits calls to the DeleteChild and Delete methods produced here, and the key-based delete
 * and find emit CacheProxy calls guarded by IgnoreCache.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using Minonex.Data;
using Minonex.ORM.Base;
using System.Data;
using System.Data.Common;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 持久层代码生成器抽象类
    /// </summary>
    internal abstract partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
        /// <summary>
        /// 生成通过标识符(主键)删除的代码
        /// 多个主键将循环生成
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateDelete()
        {
            // Emits a public override bool Delete(Entity entity) that runs the key-based delete
            // and returns the result of Execute unchanged. Only when that result is true and
            // caching is on does it also drop the entity's cache entry.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Delete";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            // The parameter name is the entity type name with its first letter lowered, e.g. Order
            // becomes order; every generated statement below refers to the argument by this exact
            // name.
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));

            // The SqlStruct supplies both the SQL text and the ordered list of fields whose values
            // become parameters.
            SqlStruct sql = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.Delete, null);
            //cmdText
            string sqlStr = "";
            // With CommandType.Text the generated SQL is embedded as a string literal; otherwise
            // cmdText holds a stored procedure name, e.g. table Orders gives sp_Orders_Delete.
            if (ApplicationConfiguration.CommandType == CommandType.Text)
            {
                sqlStr = sql.SqlString;
            }
            else
            {
                sqlStr = "sp_" + meta.MapTable + "_" + OperationType.Delete.ToString();
            }
            CodeVariableDeclarationStatement varSql = new CodeVariableDeclarationStatement(
                typeof(System.String),
                "cmdText",
                new CodePrimitiveExpression(sqlStr));
            method.Statements.Add(varSql);
            //qpc
            CodeVariableDeclarationStatement varQpc = new CodeVariableDeclarationStatement(typeof(QueryParameterCollection),
                "qpc",
                new CodeObjectCreateExpression(typeof(QueryParameterCollection))
                );
            // qpc starts empty in the generated code and is filled by the parameter assignments
            // emitted next.
            method.Statements.Add(varQpc);
           
            // One assignment is emitted per parameter field, in ParamFields order, reading the
            // value from the argument through its FieldMetaData, so the parameters match the SQL
            // produced from the same SqlStruct.
            for(int i=0;i<sql.ParamFields.Length;i++)
            {
                //生成参数赋值语句
                string fieldName = sql.ParamFields[i].FieldName;
                FieldMetaData fieldMeta = meta.FieldMetaDatas[fieldName];
                
                method.Statements.Add(AssignParameter(fieldMeta, entityName));
            }
            // The snippet emits the enum member name, e.g. CommandType.Text, so the generated code
            // keeps the command kind chosen at generation time, whatever the configuration later
            // holds.
            CodeMethodInvokeExpression invoke=new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(
                new CodeThisReferenceExpression(),
                "Execute"),
                new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType.ToString()),
                new CodeVariableReferenceExpression("cmdText"),
                new CodeVariableReferenceExpression("qpc")
                );

            CodeVariableDeclarationStatement varStmt = new CodeVariableDeclarationStatement(new CodeTypeReference("System.Boolean"), "flag", invoke);
            method.Statements.Add(varStmt);

            CodeMethodInvokeExpression removeImInvoke = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("CacheProxy"),
                "RemoveCachedEntity"),
                new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey",
                new CodeArgumentReferenceExpression(entityName)));
            CodeConditionStatement removeImCondition = new CodeConditionStatement();
            removeImCondition.Condition = new CodeSnippetExpression("!IgnoreCache");
            removeImCondition.TrueStatements.Add(removeImInvoke);

            // The cache entry is removed only when flag is true, so a failed delete leaves the
            // cached copy in place; the inner check skips CacheProxy entirely when IgnoreCache is
            // set.
            CodeConditionStatement stmt = new CodeConditionStatement();
            stmt.Condition = new CodeVariableReferenceExpression("flag");
            stmt.TrueStatements.Add(removeImCondition);
            method.Statements.Add(stmt);
            CodeMethodReturnStatement returnStmt=new CodeMethodReturnStatement(
                new CodeVariableReferenceExpression("flag")
                );
            method.Statements.Add(returnStmt);

            return method;
        }
        /// <summary>
        /// 通过Filter表达式删除
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateDeleteWithFilter()
        {
            // Emits an overload Delete(string filter, QueryParameterCollection qpc) whose body is
            // raw snippets. The filter is appended after a Delete From <table> Where prefix, and
            // the caller's qpc is passed straight to ExecuteNonQuery. It reports success whenever
            // ExecuteNonQuery returns zero or more, so a result of 0 still yields true. Unlike the
            // key-based delete, it touches no cache entry.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Delete";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.String), "filter"));
            method.Parameters.Add(new CodeParameterDeclarationExpression("QueryParameterCollection", "qpc"));

            string cmdText = "string cmdText = \"Delete From " + meta.MapTable + " Where \" + filter";
            method.Statements.Add(new CodeSnippetExpression(cmdText));
            string executeStr = "return this.ExecuteNonQuery(cmdText, qpc) >= 0";
            method.Statements.Add(new CodeSnippetExpression(executeStr));

            return method;
        }
        /// <summary>
        /// 生成删除子对象方法
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateDeleteChild()
        {
            // Emits int DeleteChild(Entity entity, Type subType), which deletes the rows of one
            // sub object type for the given entity and returns what ExecuteNonQuery returns.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "DeleteChild";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Int32));
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Type), "subType"));
            //如果不存在子对象则返回0
            if (meta.SubObjects.Count == 0)
            {
                CodeMethodReturnStatement noChildren = new CodeMethodReturnStatement(new CodePrimitiveExpression(0));
                method.Statements.Add(noChildren);
                return method;
            }
            // Each sub object gets its own if block testing subType against typeof of the sub
            // type's simple name. Each block declares its own cmdText and qpc, which is legal
            // because every declaration lives in a separate block scope. Each block also returns
            // from inside, so at most one of them runs.
            foreach (string subName in meta.SubObjects)//key为SubOrderInfos
            {
                FieldMetaData fieldMeta = meta.FieldMetaDatas[subName];//key为SubOrderInfos
                CodeConditionStatement ifStmt = new CodeConditionStatement();
                ifStmt.Condition =
                    new CodeSnippetExpression(
                    string.Format("subType==typeof({0})", fieldMeta.SubObjectType.Name));
                // The DeleteSub SQL is generated per sub type, but the parameter values are read
                // from the parent entity argument through the parent's FieldMetaDatas.
                SqlStruct sql = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.DeleteSub, null,fieldMeta.SubObjectType);
                //cmdText
                string sqlStr = "";
                if (ApplicationConfiguration.CommandType == CommandType.Text)
                {
                    sqlStr = sql.SqlString;
                }
                else
                {
                    // In stored procedure mode the name is sp_<table>_DeleteSub, built from the
                    // parent's table.
                    sqlStr = "sp_" + meta.MapTable + "_" + OperationType.DeleteSub.ToString();
                }
                CodeVariableDeclarationStatement varSql = new CodeVariableDeclarationStatement(
                    typeof(System.String),
                    "cmdText",
                    new CodePrimitiveExpression(sqlStr));
                ifStmt.TrueStatements.Add(varSql);
                //qpc
                CodeVariableDeclarationStatement varQpc = new CodeVariableDeclarationStatement(typeof(QueryParameterCollection),
                    "qpc",
                    new CodeObjectCreateExpression(typeof(QueryParameterCollection))
                    );
                ifStmt.TrueStatements.Add(varQpc);
                for (int i = 0; i < sql.ParamFields.Length; i++)
                {
                    //生成参数赋值语句
                    string fieldName = sql.ParamFields[i].FieldName;
                    FieldMetaData fieldMeta2 = meta.FieldMetaDatas[fieldName];

                    ifStmt.TrueStatements.Add(AssignParameter(fieldMeta2, entityName));
                }
                CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(
                    new CodeThisReferenceExpression(),
                    "ExecuteNonQuery"),
                    new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType.ToString()),
                    new CodeVariableReferenceExpression("cmdText"),
                    new CodeVariableReferenceExpression("qpc")
                    );
                ifStmt.TrueStatements.Add(new CodeMethodReturnStatement(invoke));
                method.Statements.Add(ifStmt);
            }
            // Reached only when subType matches none of the blocks above, so an unlisted type ends
            // in a MinonexException rather than a quiet 0.
            method.Statements.Add(new CodeSnippetStatement("\t\t\tthrow new MinonexException(\"OrderDetail is not sub type of Order\");"));
            return method;
        }
        /// <summary>
        /// 连接删除
        /// </summary>
        /// <returns></returns>
        private CodeMemberMethod GenerateDeleteWithOption()
        {
            // Emits Delete(Entity entity, PersistOptions option), which wraps the key-based Delete
            // with optional cascades. It returns only that delete's flag; the results of the child
            // and reference deletes are discarded.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Delete";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            method.Parameters.Add(new CodeParameterDeclarationExpression("PersistOptions", "option"));

            //如果选项为级联删除子对象
            // Children go first, for IncludeChildren and for Full, since their rows refer to the
            // entity's row; references go after it, since the entity's row refers to theirs.
            CodeConditionStatement ifDeleteChildren = new CodeConditionStatement();
            ifDeleteChildren.Condition = new CodeSnippetExpression("option==PersistOptions.IncludeChildren || option==PersistOptions.Full");
            List<CodeStatement> deleteChildren = GenerateDeleteWithChilren(entityName);
            foreach (CodeStatement st in deleteChildren)
                ifDeleteChildren.TrueStatements.Add(st);
            method.Statements.Add(ifDeleteChildren);
            // The snippet calls the one-argument Delete produced by GenerateDelete, so the cache
            // removal for the entity happens there.
            method.Statements.Add(new CodeSnippetStatement("\t\t\tbool flag = Delete("+ entityName +");"));
            //如果选项为级联删除引用对象
            CodeConditionStatement ifDelReference = new CodeConditionStatement();
            // IncludeReference and Full are distinct values, so at most one of the two reference
            // blocks runs in the generated code; both blocks render the same statements from
            // GenerateDeleteWithReference.
            ifDelReference.Condition = new CodeSnippetExpression("option==PersistOptions.IncludeReference");
            List<CodeStatement> delRefer = GenerateDeleteWithReference(entityName);
            foreach (CodeStatement st in delRefer)
                ifDelReference.TrueStatements.Add(st);
            method.Statements.Add(ifDelReference);
            
            //如果选项为完整删除
            CodeConditionStatement ifFull = new CodeConditionStatement();
            ifFull.Condition = new CodeSnippetExpression("option==PersistOptions.Full");
            foreach (CodeStatement st in delRefer)
                ifFull.TrueStatements.Add(st);
            method.Statements.Add(ifFull);
            
            //返回成功
            CodeMethodReturnStatement stmt = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("flag"));
            method.Statements.Add(stmt);
            return method;
        }

        /// <summary>
        /// 为每个子对象生成删除子对象的调用语句
        /// </summary>
        /// <returns></returns>
        private List<CodeStatement> GenerateDeleteWithChilren(string entityName)
        {
            // Produces one this.DeleteChild(entity, typeof(Sub)) call per sub object, in
            // SubObjects order; the tab prefixes only indent the emitted source. With no sub
            // objects the list is empty and the enclosing if has an empty body.
            List<CodeStatement> stmts = new List<CodeStatement>();
            foreach (string subMetaName in meta.SubObjects)
            {
                CodeSnippetStatement snip = new CodeSnippetStatement("\t\t\t\tthis.DeleteChild("+ entityName +",typeof("+meta.FieldMetaDatas[subMetaName].SubObjectType.Name+"));");
                stmts.Add(snip);
            }
            return stmts;
        }
        /// <summary>
        /// 为每个引用对象生成删除引用对象的语句
        /// </summary>
        /// <returns></returns>
        private List<CodeStatement> GenerateDeleteWithReference(string entityName)
        {
            // For each reference field, emits a braced block that creates the referenced type's
            // persistence manager, e.g. dbType rendering as Sql and a Customer reference give
            // SqlCustomerPersistenceManager m_Customer. The braces keep each m_ declaration in its
            // own scope, so two references of the same type do not collide.
            List<CodeStatement> stmts = new List<CodeStatement>();
            foreach (string meatname in meta.ReferenceObjects)
            {
                FieldMetaData fieldMeta = meta.FieldMetaDatas[meatname];
                string refType = dbType.ToString() + fieldMeta.ReferenceType.Name + "PersistenceManager";
                string refName = "m_" + fieldMeta.ReferenceType.Name;
                
                stmts.Add(new CodeSnippetStatement("\t\t\t\t{"));
                // The new manager is built from this manager's pp and dao and copies autoClose, so
                // it works through the same objects and follows the same closing rule.
                stmts.Add(new CodeSnippetStatement("\t\t\t\t    "+refType+" " + refName + "=new " + refType + "(this.pp,this.dao);"));
                stmts.Add(new CodeSnippetStatement("\t\t\t\t    " + refName + ".AutoClose = this.autoClose;"));
                // The argument is the entity's reference property, passed to the referenced
                // manager's Delete overload for that type.
                stmts.Add(new CodeSnippetStatement("\t\t\t\t    "+refName +".Delete("+ entityName +"." +fieldMeta.PropertyName+ ");"));
                stmts.Add(new CodeSnippetStatement("\t\t\t\t}"));
            }
            return stmts;
        }

        /// <summary>
        /// Emits bool Attach(Entity entity). When IsExsist reports the entity as already stored, it
        /// returns Persist(entity); otherwise it returns PersistNew(entity), so the caller need not
        /// know beforehand whether the row exists.
        /// </summary>
        private CodeMemberMethod GenerateAttach()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "Attach";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            CodeConditionStatement ifStmt = new CodeConditionStatement();
            ifStmt.Condition = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "IsExsist",
                new CodeArgumentReferenceExpression(entityName)
                );

            CodeMethodReturnStatement trueStmt = new CodeMethodReturnStatement(
                new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Persist",
                new CodeArgumentReferenceExpression(entityName)
                )
                );
            ifStmt.TrueStatements.Add(trueStmt);
            CodeMethodReturnStatement falseStmt = new CodeMethodReturnStatement(
                new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "PersistNew",
                new CodeArgumentReferenceExpression(entityName)
                )
                );
            ifStmt.FalseStatements.Add(falseStmt);
            method.Statements.Add(ifStmt);
            return method;
        }

        /// <summary>
        /// Emits bool FindByPrimaryKey(Entity entity), which fills the given entity's properties
        /// from the cache or from the first row returned by the key query, and reports whether one
        /// was found. The argument both supplies the key values and receives the result.
        /// </summary>
        private CodeMemberMethod GenerateFindByPrimaryKey()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "FindByPrimaryKey";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            method.ReturnType = new CodeTypeReference(typeof(System.Boolean));
            string entityName = meta.EntityType.Name;//Order
            string firstLetter = entityName[0].ToString().ToLower();
            entityName = entityName.Remove(0, 1);
            entityName = firstLetter + entityName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType, entityName));
            //先从缓存中加载判断缓存条件keyImage 
            CodeMethodInvokeExpression imInvoke = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("CacheProxy"),
                "GetCachedEntity"),
                new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey",
                new CodeArgumentReferenceExpression(entityName)));
            CodeVariableDeclarationStatement imInvokeState =
                    new CodeVariableDeclarationStatement(typeof(System.Object),
                    "entity",
                    imInvoke);


            CodeConditionStatement isEntityExsist = new CodeConditionStatement();
            // On a cache hit, the generated code copies every field listed in FieldMetaDatas from
            // the cached object onto the argument and returns true, so the caller's instance is
            // filled in place without running the query.
            isEntityExsist.Condition = new CodeSnippetExpression("!object.Equals(entity, null)");
            CodeVariableDeclarationStatement tempEntityCast = new CodeVariableDeclarationStatement(meta.EntityType,
                "tempEntity",
                new CodeCastExpression(meta.EntityType, new CodeVariableReferenceExpression("entity")));
            isEntityExsist.TrueStatements.Add(tempEntityCast);
            foreach (FieldMetaData fd in meta.FieldMetaDatas.Values)
            {
                CodePropertyReferenceExpression propertyExpr = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityName), fd.PropertyName);
                CodePropertyReferenceExpression tmpEntityPropExpr = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("tempEntity"), fd.PropertyName);
                CodeAssignStatement assignStmt = new CodeAssignStatement(propertyExpr, tmpEntityPropExpr);
                isEntityExsist.TrueStatements.Add(assignStmt);
            }
            isEntityExsist.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));
            // When IgnoreCache is set, the lookup is skipped and the generated code goes straight
            // to the query.
            CodeConditionStatement ifIgnoreIm = new CodeConditionStatement();
            ifIgnoreIm.Condition = new CodeSnippetExpression("!IgnoreCache");
            ifIgnoreIm.TrueStatements.Add(imInvokeState);
            ifIgnoreIm.TrueStatements.Add(isEntityExsist);
            method.Statements.Add(ifIgnoreIm);

            //cmdText
            SqlStruct sql = GetSqlGenerator().GenerateSql(meta.EntityType, OperationType.SelectByKey, null);
            string sqlStr = "";
            if (ApplicationConfiguration.CommandType == CommandType.Text)
            {
                sqlStr = sql.SqlString;
            }
            else
            {
                sqlStr = "sp_" + meta.MapTable + "_" + OperationType.SelectByKey.ToString();
            }
            CodeVariableDeclarationStatement varSql = new CodeVariableDeclarationStatement(
                typeof(System.String),
                "cmdText",
                new CodePrimitiveExpression(sqlStr));
            method.Statements.Add(varSql);
            //qpc
            CodeVariableDeclarationStatement varQpc = new CodeVariableDeclarationStatement(typeof(QueryParameterCollection),
                "qpc",
                new CodeObjectCreateExpression(typeof(QueryParameterCollection))
                );
            method.Statements.Add(varQpc);
            // As in Delete, the parameters come from the argument's key fields named in
            // ParamFields, in that order.
            for (int i = 0; i < sql.ParamFields.Length; i++)
            {
                //生成参数赋值语句
                string fieldName = sql.ParamFields[i].FieldName;
                FieldMetaData fieldMeta = meta.FieldMetaDatas[fieldName];

                method.Statements.Add(AssignParameter(fieldMeta, entityName));
            }
            // Open is emitted before dao.ExecuteReader. The matching this.Close further down runs
            // only when autoClose is set; otherwise closing is left to the caller.
            CodeMethodInvokeExpression invokeOpen=new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Open"    
                );
            method.Statements.Add(invokeOpen);
            CodeVariableDeclarationStatement varReader=new CodeVariableDeclarationStatement(typeof(System.Data.IDataReader),
                "reader",
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                new CodeVariableReferenceExpression("dao"),
                "ExecuteReader"),
                new CodeSnippetExpression("CommandType." + ApplicationConfiguration.CommandType.ToString()),
                new CodeVariableReferenceExpression("cmdText"),
                new CodeVariableReferenceExpression("qpc")
                
                )
                );

            method.Statements.Add(varReader);
            CodeVariableDeclarationStatement varIsFind = new CodeVariableDeclarationStatement(typeof(bool), "isFind", new CodePrimitiveExpression(false));
            method.Statements.Add(varIsFind);
            // Only the first row is read, and GenerateReadEntity's statements copy it into the
            // argument. If no row comes back, isFind stays false and the argument keeps its
            // previous values.
            CodeConditionStatement ifIsfind=new CodeConditionStatement();
            ifIsfind.Condition=new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("reader"),
                "Read"
                );
           CodeAssignStatement assignIsFind=new CodeAssignStatement(
               new CodeVariableReferenceExpression("isFind"),
               new CodePrimitiveExpression(true));
           ifIsfind.TrueStatements.Add(assignIsFind);
           foreach (CodeStatement st in GenerateReadEntity(entityName))
               ifIsfind.TrueStatements.Add(st);

            method.Statements.Add(ifIsfind);
            // The reader is closed before this.Close, so it is finished before the manager closes.
            CodeMethodInvokeExpression invokeReaderClose=new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("reader"),
                "Close"
                );
            method.Statements.Add(invokeReaderClose);
            CodeConditionStatement ifAutoClose = new CodeConditionStatement();
            ifAutoClose.Condition = new CodeSnippetExpression("autoClose");
            CodeMethodInvokeExpression invokeClose = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "Close"
                );
            ifAutoClose.TrueStatements.Add(invokeClose);
            method.Statements.Add(ifAutoClose);
            CodeMethodInvokeExpression cacheInvoke = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("CacheProxy"),
                "CacheEntity"),
                new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BuildKey",
                new CodeArgumentReferenceExpression(entityName)),
                new CodeArgumentReferenceExpression(entityName));
            CodeConditionStatement ifImage = new CodeConditionStatement();
            ifImage.Condition = new CodeSnippetExpression("!IgnoreCache");
            ifImage.TrueStatements.Add(cacheInvoke);
            // Only a found entity is cached, keyed by BuildKey of the argument, so a miss adds
            // nothing and the next call queries again.
            CodeConditionStatement ifIsEntityExsist = new CodeConditionStatement();
            ifIsEntityExsist.Condition = new CodeVariableReferenceExpression("isFind");
            ifIsEntityExsist.TrueStatements.Add(ifImage);
            method.Statements.Add(ifIsEntityExsist);
            CodeMethodReturnStatement stmt = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("isFind"));
            method.Statements.Add(stmt);

            return method;
        }

    }
}
