/*
 * Gives an entity class its table name. It applies only to classes, once per class, and subclasses
 * do not inherit it.
 */
using System;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：把实体类映射到数据表
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TableMapAttribute : Attribute
    {
        private string tableName;

        public TableMapAttribute(string tableName)
        {
            this.tableName = tableName;
        }

        public string TableName
        {
            get { return tableName; }
        }
    }
}
