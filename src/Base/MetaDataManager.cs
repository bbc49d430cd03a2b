/*
 * Builds MetaData for an entity type from its TableMap and ColumnMap attributes and caches the
 * result per type for the life of the process. Each mapped property is classified as a reference,
 * as a child list or as a plain column. A second pass then copies the entity's first key into
 * every child list entry. GetMetadata is the entry point, and Validate forces a build for every
 * mapped type in an assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：从映射特性读取并缓存实体元数据
    /// </summary>
    public class MetaDataManager
    {
        private static Dictionary<Type, MetaData> metaDatas = new Dictionary<Type, MetaData>();

        /// <summary>
        /// 取得实体类型的元数据（缓存）
        /// </summary>
        public static MetaData GetMetadata(Type entityType)
        {
            // The lock is held during the build, so each type is built once. If a build throws,
            // nothing is cached and the next call tries again.
            lock (metaDatas)
            {
                MetaData md;
                if (!metaDatas.TryGetValue(entityType, out md))
                {
                    md = BuildMetaData(entityType);
                    metaDatas.Add(entityType, md);
                }
                return md;
            }
        }

        /// <summary>
        /// 检查程序集中每个映射类型能否生成持久化管理器
        /// </summary>
        public static void Validate(Assembly assembly)
        {
            // Each mapped type's metadata is built and cached as a side effect; the first type
            // without a key stops the scan with an exception.
            foreach (Type type in assembly.GetTypes())
            {
                if (Attribute.IsDefined(type, typeof(TableMapAttribute))
                    && GetMetadata(type).PrimaryKeys.Length == 0)
                {
                    throw new MinonexException(type.FullName + " has no primary key");
                }
            }
        }

        #region 元数据构建

        private static MetaData BuildMetaData(Type entityType)
        {
            TableMapAttribute table = (TableMapAttribute)Attribute.GetCustomAttribute(entityType, typeof(TableMapAttribute));
            if (table == null)
                throw new MinonexException(entityType.FullName + " is not mapped by TableMapAttribute");

            MetaData md = new MetaData();
            md.EntityType = entityType;
            md.MapTable = table.TableName;
            List<string> keys = new List<string>();

            foreach (PropertyInfo pi in entityType.GetProperties())
            {
                ColumnMapAttribute column = (ColumnMapAttribute)Attribute.GetCustomAttribute(pi, typeof(ColumnMapAttribute));
                // Properties without ColumnMap are ignored entirely.
                if (column == null)
                    continue;

                FieldMetaData fm = new FieldMetaData();
                fm.PropertyName = pi.Name;
                fm.PropertyInfo = pi;
                fm.ColumnName = column.ColumnName;
                fm.AutoIncrease = column.AutoIncrease;
                // The reference test below runs first, so a property whose own type is mapped
                // counts as a reference even when it could also be a list.
                Type subType = GetSubObjectType(pi.PropertyType);

                if (Attribute.IsDefined(pi.PropertyType, typeof(TableMapAttribute)))
                {
                    // For Book.Author: ForeignKey is AUTHOR_ID, PrimaryKey is "AuthorId" and
                    // DbType is Int32, taken from the referenced key. A referenced type without a
                    // key throws here.
                    PropertyInfo referenceKey = GetKeyProperty(pi.PropertyType);
                    fm.IsReferenceObject = true;
                    fm.ReferenceType = pi.PropertyType;
                    fm.ForeignKey = column.ColumnName;
                    fm.PrimaryKey = referenceKey.Name;
                    fm.DbType = GetDbType(referenceKey.PropertyType);
                    md.ReferenceObjects.Add(pi.Name);
                }
                else if (subType != null)
                {
                    // For Book.Chapters: SubObjectType is Chapter and ForeignKey is BOOK_ID.
                    // PrimaryKey and DbType stay unset until the pass after the loop.
                    fm.IsSubObject = true;
                    fm.SubObjectType = subType;
                    fm.ForeignKey = column.ColumnName;
                    md.SubObjects.Add(pi.Name);
                }
                else
                {
                    fm.DbType = GetDbType(pi.PropertyType);
                }

                if (column.PrimaryKey)
                    keys.Add(pi.Name);
                // A later AutoIncrease property overwrites an earlier one.
                if (column.AutoIncrease)
                    md.AutoIncreasePorperty = pi.Name;
                md.FieldMetaDatas.Add(pi.Name, fm);
            }

            md.PrimaryKeys = keys.ToArray();
            // This runs after the loop because the key property may be declared after the list.
            // For Book it sets Chapters.PrimaryKey to "BookId" with DbType Int32. If there is no
            // key, these stay null and the default DbType.
            foreach (string sub in md.SubObjects)
            {
                if (keys.Count > 0)
                {
                    md.FieldMetaDatas[sub].PrimaryKey = keys[0];
                    md.FieldMetaDatas[sub].DbType = md.FieldMetaDatas[keys[0]].DbType;
                }
            }
            return md;
        }

        /// <summary>
        /// 映射实体的泛型列表返回其元素类型，否则返回 null
        /// </summary>
        private static Type GetSubObjectType(Type propertyType)
        {
            // A List<Chapter> property qualifies. A property typed IList<Chapter> does not,
            // because that interface does not derive from the non-generic IList, and arrays are
            // not generic types.
            if (propertyType.IsGenericType && typeof(IList).IsAssignableFrom(propertyType))
            {
                Type itemType = propertyType.GetGenericArguments()[0];
                if (Attribute.IsDefined(itemType, typeof(TableMapAttribute)))
                    return itemType;
            }
            return null;
        }

        private static PropertyInfo GetKeyProperty(Type entityType)
        {
            // The first public property flagged as key wins, so with a composite key only that one
            // is used.
            foreach (PropertyInfo pi in entityType.GetProperties())
            {
                ColumnMapAttribute column = (ColumnMapAttribute)Attribute.GetCustomAttribute(pi, typeof(ColumnMapAttribute));
                if (column != null && column.PrimaryKey)
                    return pi;
            }
            throw new MinonexException(entityType.FullName + " has no primary key");
        }

        private static DbType GetDbType(Type type)
        {
            // Nullable types are unwrapped first, so int? maps like int. Guid is checked before
            // the switch because its type code is Object. Enums take their underlying type's code,
            // for example Int32. Char, unsigned types and byte[] fall through to DbType.Object.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(Guid))
                return DbType.Guid;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String: return DbType.String;
                default: return DbType.Object;
            }
        }

        #endregion
    }
}
