/*
 * Holds what MetaDataManager works out for one mapped property. Plain properties use ColumnName
 * and DbType, while references and child lists also fill the relation fields.
 */
using System;
using System.Data;
using System.Reflection;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：一个映射属性的元数据。
    /// 引用对象：ColumnName、ForeignKey 为本表外键列，PrimaryKey 为被引用类型的主键属性；
    /// 子对象集合：ForeignKey 为子表外键列，PrimaryKey 为本类型的主键属性。
    /// </summary>
    public class FieldMetaData
    {
        public string PropertyName { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// For a reference this is the referenced key's type, and for a child list it is this
        /// type's key type; for example, both give Int32 for Book.
        /// </summary>
        public DbType DbType { get; set; }

        public PropertyInfo PropertyInfo { get; set; }

        public bool AutoIncrease { get; set; }

        public bool IsReferenceObject { get; set; }

        public Type ReferenceType { get; set; }

        public bool IsSubObject { get; set; }

        public Type SubObjectType { get; set; }

        public string ForeignKey { get; set; }

        public string PrimaryKey { get; set; }
    }
}
