using System.Collections.Generic;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：一个查询角色在关联查询中的部分：表、别名、选出的列及与父角色的连接条件
    /// </summary>
    public class RoleSqlStruct
    {
        private List<string> columns = new List<string>();

        public string TableName { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// 形如 别名.列 AS _别名_列
        /// </summary>
        public List<string> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// 与父角色的连接条件；根角色为 null
        /// </summary>
        public string JoinCondition { get; set; }
    }
}
