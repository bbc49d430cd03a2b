/*
 * Describes one configured database: its type, its connection string and the credentials supplied
 * for it.
 */
using Minonex.Data;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：一个数据库的配置（dbproperty 配置段的一项）
    /// </summary>
    public class DatabaseProperty
    {
        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// 连接字符串，{0}、{1} 已替换为用户名和密码
        /// </summary>
        public string ConnectionString { get; set; }

        public string UserID { get; set; }

        public string Password { get; set; }
    }
}
