/*
 * Holds one entity type's mapping as built by MetaDataManager: its table, its key property names,
 * per-property metadata, and the names of its reference and child list properties.
 */
using System;
using System.Collections.Generic;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：一个实体类型的映射元数据
    /// </summary>
    public class MetaData
    {
        private Dictionary<string, FieldMetaData> fieldMetaDatas = new Dictionary<string, FieldMetaData>();
        private List<string> subObjects = new List<string>();
        private List<string> referenceObjects = new List<string>();

        public Type EntityType { get; set; }

        public string ClassName
        {
            // This throws if EntityType has not been set.
            get { return EntityType.Name; }
        }

        public string MapTable { get; set; }

        /// <summary>
        /// 主键属性名
        /// </summary>
        public string[] PrimaryKeys { get; set; }

        /// <summary>
        /// 按属性名，依声明顺序
        /// </summary>
        public Dictionary<string, FieldMetaData> FieldMetaDatas
        {
            get { return fieldMetaDatas; }
        }

        /// <summary>
        /// 子对象集合的属性名
        /// </summary>
        public List<string> SubObjects
        {
            get { return subObjects; }
        }

        /// <summary>
        /// 引用对象的属性名
        /// </summary>
        public List<string> ReferenceObjects
        {
            get { return referenceObjects; }
        }

        public bool HasAutoIncreasePorperty
        {
            // Only one auto-increase property is tracked; when several are flagged,
            // MetaDataManager keeps the last one it meets.
            get { return AutoIncreasePorperty != null; }
        }

        /// <summary>
        /// 自动增长的属性名，没有时为 null
        /// </summary>
        public string AutoIncreasePorperty { get; set; }
    }
}
