/*
 * Builds the banner comment for generated persistence manager code: a framed block naming the
 * entity, wrapped in a CodeDom comment statement that can be attached to generated code.
 */
using System.Text;
using Minonex.ORM.Base;
using System.CodeDom;
using Minonex.Data;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：Abstractor
    /// 功能描述：对PersistenceManager生成器的抽象化实现
    /// 建立时间：2010-7-18
    /// 版 本：Minonex.ORM V1.0
    /// </summary>
    internal abstract partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
        /// <summary>
        /// 生成持久化管理器的注释
        /// </summary>
        /// <returns></returns>
        private CodeCommentStatement GeneratePersistenceManagerComment(string entity)
        {
            StringBuilder comment = new StringBuilder();

            // For entity Order the middle line reads "     Persistence manager of Order". The
            // closing rule uses Append rather than AppendLine, so the text ends without a trailing
            // line break.
            comment.AppendLine("------------------------------------------------------------------------------")
                 .AppendLine(" <PersistenceManagerImp>")
                 .Append("     Persistence manager of ").AppendLine(entity)
                 .AppendLine(" </PersistenceManagerImp>")
                 .Append("------------------------------------------------------------------------------");

            CodeComment cmt = new CodeComment(comment.ToString());

            return new CodeCommentStatement(cmt);
        }
    }
}
