namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：生成的 SQL 及其参数对应的属性（按占位符顺序）
    /// </summary>
    public class SqlStruct
    {
        public string SqlString { get; set; }

        public ParamField[] ParamFields { get; set; }
    }

    /// <summary>
    /// 功能描述：SQL 参数对应的实体属性
    /// </summary>
    public class ParamField
    {
        public ParamField(string fieldName)
        {
            FieldName = fieldName;
        }

        /// <summary>
        /// FieldMetaDatas 的键（属性名）
        /// </summary>
        public string FieldName { get; set; }
    }
}
