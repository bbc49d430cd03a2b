/*
 * Ordered parameters, read by index. DataAccess builds commands and copies output values back by
 * index, so the order of Add calls is the order the parameters reach the command.
 */
using System.Collections.Generic;
using System.Data;

namespace Minonex.Data
{
    /// <summary>
    /// 功能描述：命令参数集合
    /// </summary>
    public class QueryParameterCollection
    {
        private List<QueryParameter> parameters = new List<QueryParameter>();

        /// <summary>
        /// This overload always makes an Input parameter.
        /// </summary>
        public void Add(string parameterName, object value, DbType dbType)
        {
            QueryParameter p = new QueryParameter();
            p.ParameterName = parameterName;
            p.Value = value;
            p.DbType = dbType;
            parameters.Add(p);
        }

        public void Add(QueryParameter parameter)
        {
            parameters.Add(parameter);
        }

        public QueryParameter this[int index]
        {
            get { return parameters[index]; }
        }

        public int Count
        {
            get { return parameters.Count; }
        }
    }
}
