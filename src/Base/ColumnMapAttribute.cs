/*
 * Marks a property as mapped, with a column name and optional PrimaryKey and AutoIncrease flags
 * that both default to false. MetaDataManager reads the attribute and decides from the property's
 * type whether the name is this table's column, a foreign key or a child table's column.
 */
using System;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：把实体属性映射到列。
    /// 普通属性：本表的列；类型为映射实体的属性（引用对象）：本表的外键列；
    /// 映射实体的 List（子对象集合）：子表中指向本表主键的外键列。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ColumnMapAttribute : Attribute
    {
        private string columnName;
        private bool primaryKey;
        private bool autoIncrease;

        /// <summary>
        /// The name is kept exactly as given and later placed into SQL text.
        /// </summary>
        public ColumnMapAttribute(string columnName)
        {
            this.columnName = columnName;
        }

        public string ColumnName
        {
            get { return columnName; }
        }

        /// <summary>
        /// 是否主键
        /// </summary>
        public bool PrimaryKey
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }

        /// <summary>
        /// 是否由数据库自动增长
        /// </summary>
        public bool AutoIncrease
        {
            get { return autoIncrease; }
            set { autoIncrease = value; }
        }
    }
}
