/*
 * Wraps one DbConnection. Open and Close change its state only when needed, and each Execute call
 * builds a fresh command from a QueryParameterCollection. ExecuteScalar and ExecuteNonQuery run
 * the command and then copy the values of non-input parameters back into the collection, matched
 * by position.
 */
using System.Data;
using System.Data.Common;

namespace Minonex.Data
{
    /// <summary>
    /// 功能描述：一个数据库的一个连接，执行命令并把 QueryParameterCollection 转为提供程序的参数
    /// </summary>
    public class DataAccess
    {
        private DbConnection connection;

        public DataAccess(DbConnection connection)
        {
            this.connection = connection;
        }

        public void Open()
        {
            // Calling Open on a connection that is already open would throw, so repeated calls to
            // this Open are harmless.
            if (connection.State != ConnectionState.Open)
                connection.Open();
        }

        public void Close()
        {
            if (connection.State != ConnectionState.Closed)
                connection.Close();
        }

        /// <summary>
        /// Returns the reader still open, so the caller reads and closes it; output parameter
        /// values are not copied back here.
        /// </summary>
        public IDataReader ExecuteReader(CommandType commandType, string cmdText, QueryParameterCollection qpc)
        {
            return CreateCommand(commandType, cmdText, qpc).ExecuteReader();
        }

        public IDataReader ExecuteReader(string cmdText, QueryParameterCollection qpc)
        {
            return ExecuteReader(CommandType.Text, cmdText, qpc);
        }

        public object ExecuteScalar(string cmdText, QueryParameterCollection qpc)
        {
            DbCommand command = CreateCommand(CommandType.Text, cmdText, qpc);
            object result = command.ExecuteScalar();
            CopyOutputValues(command, qpc);
            return result;
        }

        public int ExecuteNonQuery(CommandType commandType, string cmdText, QueryParameterCollection qpc)
        {
            DbCommand command = CreateCommand(commandType, cmdText, qpc);
            int rows = command.ExecuteNonQuery();
            CopyOutputValues(command, qpc);
            return rows;
        }

        #region 参数转换

        /// <summary>
        /// 创建命令；qpc 为 null 表示没有参数，null 值以 DBNull 传给数据库
        /// </summary>
        private DbCommand CreateCommand(CommandType commandType, string cmdText, QueryParameterCollection qpc)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = cmdText;
            if (qpc != null)
            {
                for (int i = 0; i < qpc.Count; i++)
                {
                    DbParameter p = command.CreateParameter();
                    p.ParameterName = qpc[i].ParameterName;
                    p.DbType = qpc[i].DbType;
                    p.Direction = qpc[i].Direction;
                    // A null value becomes DBNull.Value, because a null Value is not sent as SQL
                    // NULL.
                    p.Value = qpc[i].Value == null ? System.DBNull.Value : qpc[i].Value;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        /// <summary>
        /// Matches command.Parameters to qpc by index, which holds because CreateCommand added them
        /// in qpc order. Output, InputOutput and ReturnValue parameters are all copied.
        /// </summary>
        private void CopyOutputValues(DbCommand command, QueryParameterCollection qpc)
        {
            if (qpc == null)
                return;
            for (int i = 0; i < qpc.Count; i++)
            {
                if (qpc[i].Direction != ParameterDirection.Input)
                    qpc[i].Value = command.Parameters[i].Value;
            }
        }

        #endregion
    }
}
