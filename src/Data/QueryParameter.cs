/*
 * A provider-neutral parameter that DataAccess copies into a real DbParameter. By default it is an
 * Input String parameter with a null value, which is sent as DBNull.
 */
using System.Data;

namespace Minonex.Data
{
    /// <summary>
    /// 功能描述：与数据库无关的命令参数
    /// </summary>
    public class QueryParameter
    {
        private string parameterName;
        private object value;
        /// <summary>
        /// String is the default, so callers set DbType only for other types.
        /// </summary>
        private DbType dbType = DbType.String;
        private ParameterDirection direction = ParameterDirection.Input;

        public QueryParameter()
        {
        }

        public string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value; }
        }

        /// <summary>
        /// 参数值；输出参数在命令执行后写回此处
        /// </summary>
        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public DbType DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }

        public ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }
    }
}
