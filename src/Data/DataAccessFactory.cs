/*
 * Picks the connection class for a DatabaseProperty's type and wraps it in a DataAccess that is
 * not yet open. MYSQL and any unlisted value get the MySqlConnector connection.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using Minonex.ORM.Base;
using MySqlConnector;

namespace Minonex.Data
{
    /// <summary>
    /// 功能描述：按数据库类型创建 DataAccess
    /// </summary>
    public class DataAccessFactory
    {
        /// <summary>
        /// 为数据库属性创建一个（未打开的）DataAccess
        /// </summary>
        public static DataAccess CreateDataAccess(DatabaseProperty pp)
        {
            switch (pp.DatabaseType)
            {
                case DatabaseType.SQLSERVER:
                    return new DataAccess(new SqlConnection(pp.ConnectionString));
                case DatabaseType.ACCESS:
                    return new DataAccess(new OleDbConnection(pp.ConnectionString));
                case DatabaseType.Oracle:
#pragma warning disable 618
                    return new DataAccess(new System.Data.OracleClient.OracleConnection(pp.ConnectionString));
#pragma warning restore 618
                default:
                    return new DataAccess(new MySqlConnection(pp.ConnectionString));
            }
        }
    }
}
