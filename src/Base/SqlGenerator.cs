/*
 * Builds SQL text for entity metadata, with one shared generator per database type. GenerateSql
 * chooses a statement by operation. Its helpers add each bound property name to one fields list in
 * the same order as the placeholders in the SQL, so ParamFields lines up with them. A placeholder
 * is the type's prefix plus the property name, or plus the foreign key for reference and child
 * objects. An insert with an auto-increment property gets a second statement, joined by ';', that
 * reads the new key.
 */
using System;
using System.Collections.Generic;
using Minonex.Data;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：按数据库类型为实体生成 SQL。
    /// 占位符与生成器 AssignParameter 的参数名一致：普通属性为 前缀+属性名，
    /// 引用对象与子对象为 前缀+外键列。
    /// </summary>
    public class SqlGenerator
    {
        /// <summary>
        /// One generator per DatabaseType. Instance locks this dictionary, so the first caller for
        /// a type creates the entry and later callers reuse it.
        /// </summary>
        private static Dictionary<DatabaseType, SqlGenerator> instances = new Dictionary<DatabaseType, SqlGenerator>();

        private DatabaseType dbType;
        private string prefix;

        private SqlGenerator(DatabaseType dbType)
        {
            this.dbType = dbType;
            // Oracle binds parameters with ':'; every other type uses '@'.
            prefix = dbType == DatabaseType.Oracle ? ":" : "@";
        }

        /// <summary>
        /// 取得数据库类型的 SqlGenerator
        /// </summary>
        public static SqlGenerator Instance(DatabaseType dbType)
        {
            lock (instances)
            {
                SqlGenerator generator;
                if (!instances.TryGetValue(dbType, out generator))
                {
                    generator = new SqlGenerator(dbType);
                    instances.Add(dbType, generator);
                }
                return generator;
            }
        }

        /// <param name="condition">保留参数，调用者传 null</param>
        public SqlStruct GenerateSql(Type entityType, OperationType operation, object condition)
        {
            return GenerateSql(entityType, operation, condition, null);
        }

        /// <param name="condition">保留参数，调用者传 null</param>
        /// <param name="subType">DeleteSub 时的子对象类型</param>
        public SqlStruct GenerateSql(Type entityType, OperationType operation, object condition, Type subType)
        {
            MetaData md = MetaDataManager.GetMetadata(entityType);
            List<string> fields = new List<string>();
            string sql;

            switch (operation)
            {
                case OperationType.Insert:
                    sql = GenerateInsert(md, fields);
                    break;
                // Sets every column that is neither a child collection nor a primary key, and
                // WhereKeys then appends the keys, so key fields come last. E.g. key Id and field
                // Name give "UPDATE T SET NAME=@Name WHERE ID=@Id" with fields [Name, Id].
                case OperationType.Update:
                    List<string> sets = new List<string>();
                    foreach (FieldMetaData fm in md.FieldMetaDatas.Values)
                    {
                        if (!fm.IsSubObject && Array.IndexOf(md.PrimaryKeys, fm.PropertyName) < 0)
                        {
                            sets.Add(fm.ColumnName + "=" + Placeholder(fm));
                            fields.Add(fm.PropertyName);
                        }
                    }
                    sql = "UPDATE " + md.MapTable + " SET " + string.Join(",", sets.ToArray()) + WhereKeys(md, fields);
                    break;
                case OperationType.Delete:
                    sql = "DELETE FROM " + md.MapTable + WhereKeys(md, fields);
                    break;
                // Uses the first child collection whose element type is subType and deletes that
                // child table's rows by its foreign key. The recorded field is the collection
                // property's name; the placeholder is named after the foreign key. With no match,
                // sql stays null and the call throws.
                case OperationType.DeleteSub:
                    sql = null;
                    foreach (string sub in md.SubObjects)
                    {
                        FieldMetaData fm = md.FieldMetaDatas[sub];
                        if (fm.SubObjectType == subType)
                        {
                            sql = "DELETE FROM " + MetaDataManager.GetMetadata(subType).MapTable + " WHERE " + fm.ForeignKey + "=" + Placeholder(fm);
                            fields.Add(sub);
                            break;
                        }
                    }
                    if (sql == null)
                        throw new MinonexException(subType + " is not sub type of " + md.ClassName);
                    break;
                case OperationType.SelectByKey:
                    sql = "SELECT " + SelectColumns(md) + " FROM " + md.MapTable + WhereKeys(md, fields);
                    break;
                case OperationType.SimpleSelect:
                    sql = "SELECT " + SelectColumns(md) + " FROM " + md.MapTable;
                    break;
                // Any other operation gets a COUNT(*) by primary key.
                default:
                    sql = "SELECT COUNT(*) FROM " + md.MapTable + WhereKeys(md, fields);
                    break;
            }

            SqlStruct sqlStruct = new SqlStruct();
            sqlStruct.SqlString = sql;
            sqlStruct.ParamFields = fields.ConvertAll<ParamField>(delegate(string f) { return new ParamField(f); }).ToArray();
            return sqlStruct;
        }

        #region 辅助方法

        /// <summary>
        /// 有自动增长属性时，SQL Server 用输出参数取回新键，Oracle 用序列，
        /// Access 与 MySQL 在同一连接上以第二条语句（以 ; 分隔）读取新键
        /// </summary>
        private string GenerateInsert(MetaData md, List<string> fields)
        {
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            // The sequence name comes from the table, e.g. table ORDERS uses SEQ_ORDERS.
            string sequence = "SEQ_" + md.MapTable;
            foreach (FieldMetaData fm in md.FieldMetaDatas.Values)
            {
                if (fm.IsSubObject)
                    continue;
                // Auto-increment columns are left out of the insert, except on Oracle, where the
                // value is the sequence's NEXTVAL. Neither case adds a parameter.
                if (fm.AutoIncrease)
                {
                    if (dbType == DatabaseType.Oracle)
                    {
                        columns.Add(fm.ColumnName);
                        values.Add(sequence + ".NEXTVAL");
                    }
                    continue;
                }
                columns.Add(fm.ColumnName);
                values.Add(Placeholder(fm));
                fields.Add(fm.PropertyName);
            }

            string sql = "INSERT INTO " + md.MapTable + " (" + string.Join(",", columns.ToArray()) + ") VALUES (" + string.Join(",", values.ToArray()) + ")";
            if (!md.HasAutoIncreasePorperty)
                return sql;

            switch (dbType)
            {
                // SCOPE_IDENTITY() is assigned to the auto-increment property's own placeholder,
                // so that property is added as the last field to bind it.
                case DatabaseType.SQLSERVER:
                    fields.Add(md.AutoIncreasePorperty);
                    return sql + "; SELECT " + Placeholder(md.FieldMetaDatas[md.AutoIncreasePorperty]) + " = SCOPE_IDENTITY()";
                case DatabaseType.Oracle:
                    // Oracle reads CURRVAL of the same sequence, Access reads @@IDENTITY, and
                    // MYSQL or any other type reads LAST_INSERT_ID().
                    return sql + ";SELECT " + sequence + ".CURRVAL FROM DUAL";
                case DatabaseType.ACCESS:
                    return sql + ";SELECT @@IDENTITY";
                default:
                    return sql + ";SELECT LAST_INSERT_ID()";
            }
        }

        private string Placeholder(FieldMetaData fm)
        {
            // E.g. with prefix '@', property Title binds as @Title, and a reference Customer with
            // foreign key CUSTOMER_ID binds as @CUSTOMER_ID.
            return prefix + (fm.IsReferenceObject || fm.IsSubObject ? fm.ForeignKey : fm.PropertyName);
        }

        /// <summary>
        /// ANDs one condition per primary key in PrimaryKeys order and records each key as a field.
        /// </summary>
        private string WhereKeys(MetaData md, List<string> fields)
        {
            List<string> conditions = new List<string>();
            foreach (string key in md.PrimaryKeys)
            {
                FieldMetaData fm = md.FieldMetaDatas[key];
                conditions.Add(fm.ColumnName + "=" + Placeholder(fm));
                fields.Add(key);
            }
            return " WHERE " + string.Join(" AND ", conditions.ToArray());
        }

        /// <summary>
        /// Selects every column except child collections, in FieldMetaDatas order; reference
        /// objects take part through their own column.
        /// </summary>
        private static string SelectColumns(MetaData md)
        {
            List<string> columns = new List<string>();
            foreach (FieldMetaData fm in md.FieldMetaDatas.Values)
            {
                if (!fm.IsSubObject)
                    columns.Add(fm.ColumnName);
            }
            return string.Join(",", columns.ToArray());
        }

        #endregion
    }
}
