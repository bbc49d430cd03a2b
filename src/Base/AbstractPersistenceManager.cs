/*
 * Serves as the shared base for per-entity managers. It holds a DatabaseProperty and a DataAccess
 * and opens the connection around each command, closing it afterwards only while autoClose is
 * true. For relationship queries, AddRoleStruct walks a QueryRole tree depth first into
 * RoleSqlStruct entries. BuildRoleSql then turns those entries into one nested LEFT JOIN
 * statement. QueryObjects reads that statement's rows, keeps one root entity per root key and
 * passes every row to the abstract PopulateEntity. The table name, primary key and mapping
 * dictionaries are only declared here and are left for derived classes to fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Minonex.Data;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 前 缀：AbstractPersistenceManager
    /// 功能描述：生成的持久化管理器的基类：映射状态、连接与命令辅助方法、关联查询
    /// </summary>
    public abstract class AbstractPersistenceManager<T> : PersistenceManager<T>
    {
        protected DatabaseProperty pp;
        protected DataAccess dao;
        /// <summary>
        /// While true, every helper closes the connection after its command. With false, the
        /// connection stays open across calls until Close or Dispose is called.
        /// </summary>
        protected bool autoClose = true;
        protected bool ignoreCache;
        protected string tableName;
        /// <summary>
        /// This holds the primary key property name, not the column name; BuildKey embeds it in
        /// every cache key.
        /// </summary>
        protected string primaryKey;

        /// <summary>
        /// 属性名 -> 列名（引用对象为外键列）
        /// </summary>
        protected Dictionary<string, string> columnMaps = new Dictionary<string, string>();

        /// <summary>
        /// 外键列 -> 被引用类型
        /// </summary>
        protected Dictionary<string, Type> referenceMaps = new Dictionary<string, Type>();

        /// <summary>
        /// 子对象集合属性名 -> 子表外键列
        /// </summary>
        protected Dictionary<string, string> subMaps = new Dictionary<string, string>();

        #region 构造函数

        /// <summary>
        /// This leaves pp and dao null. BuildKey dereferences pp and Open dereferences dao, so both
        /// must be assigned before either is used.
        /// </summary>
        protected AbstractPersistenceManager()
        {
        }

        protected AbstractPersistenceManager(DatabaseProperty pp)
            : this(pp, DataAccessFactory.CreateDataAccess(pp))
        {
        }

        protected AbstractPersistenceManager(DatabaseProperty pp, DataAccess dao)
        {
            this.pp = pp;
            this.dao = dao;
        }

        #endregion

        public override bool AutoClose
        {
            get { return autoClose; }
            set { autoClose = value; }
        }

        public override bool IgnoreCache
        {
            get { return ignoreCache; }
            set { ignoreCache = value; }
        }

        /// <summary>
        /// 与生成的 BuildKey(实体) 相同的键：数据库类型+实体名::主键属性:值
        /// </summary>
        public override string BuildKey(object key)
        {
            // For example, on ACCESS with T = Book, primaryKey "BookId" and key 7, the key is
            // "ACCESSBook::BookId:7". The database type and entity name are joined with no
            // separator, and a null key yields "ACCESSBook::BookId:".
            return pp.DatabaseType.ToString() + typeof(T).Name + "::" + primaryKey + ":" + key;
        }

        public override void Dispose()
        {
            Close();
        }

        #region 连接与命令

        protected void Open()
        {
            dao.Open();
        }

        protected void Close()
        {
            // The null check lets Dispose run on a manager built with the parameterless
            // constructor.
            if (dao != null)
                dao.Close();
        }

        /// <summary>
        /// 执行命令，有行受影响时返回 true
        /// </summary>
        protected bool Execute(CommandType commandType, string cmdText, QueryParameterCollection qpc)
        {
            // A statement that matches no rows reports false.
            return ExecuteNonQuery(commandType, cmdText, qpc) > 0;
        }

        protected int ExecuteNonQuery(string cmdText, QueryParameterCollection qpc)
        {
            return ExecuteNonQuery(CommandType.Text, cmdText, qpc);
        }

        protected int ExecuteNonQuery(CommandType commandType, string cmdText, QueryParameterCollection qpc)
        {
            // Open sits outside the try, so if opening throws, the finally block and Close are
            // never reached.
            Open();
            try
            {
                return dao.ExecuteNonQuery(commandType, cmdText, qpc);
            }
            finally
            {
                if (autoClose)
                    Close();
            }
        }

        protected object ExecuteScaler(string cmdText, QueryParameterCollection qpc)
        {
            Open();
            try
            {
                return dao.ExecuteScalar(cmdText, qpc);
            }
            finally
            {
                if (autoClose)
                    Close();
            }
        }

        #endregion

        #region 按条件统计与删除

        public override int QueryObjectCount(string filter, QueryParameterCollection qpc)
        {
            // For example, the filter "PRICE >= @minimum" on BOOKS gives "SELECT COUNT(*) FROM
            // BOOKS WHERE PRICE >= @minimum". Convert.ToInt32 accepts the scalar whether the
            // provider returns it as an int or a long.
            return Convert.ToInt32(ExecuteScaler("SELECT COUNT(*) FROM " + tableName + Where(filter), qpc));
        }

        /// <summary>
        /// 按选项删除每个符合条件的实体
        /// </summary>
        public override bool Delete(string filter, QueryParameterCollection qpc, PersistOptions options)
        {
            // The matching entities are first collected into a list and then deleted one at a time
            // with the given options. The result is true whatever each individual Delete returns.
            foreach (T entity in QueryObjects(filter, qpc))
            {
                Delete(entity, options);
            }
            return true;
        }

        #endregion

        #region 关联查询

        /// <summary>
        /// 一条关联查询装配根实体：每个根键一个实体，后续同键的行只追加子对象
        /// </summary>
        public override EntityList<T> QueryObjects(QueryRole queryRole, string filter, QueryParameterCollection qpc)
        {
            EntityList<T> list = new EntityList<T>();
            // Maps BuildKey(root key) to an entity for this call only, and is also handed to
            // PopulateEntity so that it can share the lookup.
            Dictionary<string, object> cachedTable = new Dictionary<string, object>();
            MetaData md = MetaDataManager.GetMetadata(queryRole.Type);
            // Only the first primary key is used. For alias "b" and key column BOOK_ID the reader
            // column is "_b_BOOK_ID", the same alias AddRoleStruct gives that column.
            string keyColumn = "_" + queryRole.Alias + "_" + md.FieldMetaDatas[md.PrimaryKeys[0]].ColumnName;

            Open();
            IDataReader reader = dao.ExecuteReader(BuildRoleSql(queryRole, filter), qpc);
            while (reader.Read())
            {
                string key = BuildKey(reader[keyColumn]);
                object cached;
                // A book joined to three chapters comes back as three rows with the same
                // _b_BOOK_ID. The first row creates the entity and adds it to the list, and the
                // next two rows only populate that same entity, so the list holds one book. The
                // list keeps the order in which roots first appear.
                if (cachedTable.TryGetValue(key, out cached))
                {
                    PopulateEntity(cachedTable, (T)cached, reader, queryRole);
                }
                else
                {
                    // The role type needs a public parameterless constructor, and it must be
                    // assignable to T for the cast to succeed.
                    T entity = (T)Activator.CreateInstance(queryRole.Type);
                    PopulateEntity(cachedTable, entity, reader, queryRole);
                    cachedTable.Add(key, entity);
                    list.Add(entity);
                }
            }
            reader.Close();
            // With autoClose false, the connection stays open after the reader is closed.
            if (autoClose)
                Close();
            return list;
        }

        /// <summary>
        /// 关联查询的结果行，列名为 _别名_列名
        /// </summary>
        public override DataTable QueryTable(QueryRole queryRole, string filter, QueryParameterCollection qpc)
        {
            // The DataTable is named after the role type, and its columns keep the aliases from
            // BuildRoleSql, for example "_b_TITLE".
            DataTable table = new DataTable(queryRole.Type.Name);
            Open();
            IDataReader reader = dao.ExecuteReader(BuildRoleSql(queryRole, filter), qpc);
            table.Load(reader);
            reader.Close();
            if (autoClose)
                Close();
            return table;
        }

        public override void GetRoleStruct(List<RoleSqlStruct> sqlStructs, QueryRole queryRole)
        {
            // A null join condition marks the root role; BuildRoleSql relies on this to start the
            // FROM clause.
            AddRoleStruct(sqlStructs, queryRole, null);
        }

        /// <summary>
        /// 由读取器当前行装配一个角色类型的新实体
        /// </summary>
        public override object PopulateEntity(IDataReader reader, QueryRole queryRole)
        {
            T entity = (T)Activator.CreateInstance(queryRole.Type);
            // Each call gets a fresh lookup dictionary, so nothing is shared between separate
            // calls.
            PopulateEntity(new Dictionary<string, object>(), entity, reader, queryRole);
            return entity;
        }

        /// <summary>
        /// 引用角色连接父角色的外键列，子对象角色以子表外键连接父角色的主键；
        /// Oracle 不接受以 _ 开头的未加引号别名，故为其加双引号
        /// </summary>
        private void AddRoleStruct(List<RoleSqlStruct> sqlStructs, QueryRole queryRole, string joinCondition)
        {
            MetaData md = MetaDataManager.GetMetadata(queryRole.Type);
            // For example, on Oracle a column becomes b.TITLE AS "_b_TITLE", and on other
            // databases b.TITLE AS _b_TITLE.
            string quote = pp.DatabaseType == DatabaseType.Oracle ? "\"" : "";
            RoleSqlStruct roleStruct = new RoleSqlStruct();
            roleStruct.TableName = md.MapTable;
            roleStruct.Alias = queryRole.Alias;
            roleStruct.JoinCondition = joinCondition;
            foreach (FieldMetaData fm in md.FieldMetaDatas.Values)
            {
                // A child list's column belongs to the child table, so it is left out here. A
                // reference's foreign key column, such as AUTHOR_ID, is kept because it lives in
                // this table.
                if (!fm.IsSubObject)
                    roleStruct.Columns.Add(queryRole.Alias + "." + fm.ColumnName + " AS " + quote + "_" + queryRole.Alias + "_" + fm.ColumnName + quote);
            }
            sqlStructs.Add(roleStruct);

            string keyColumn = md.FieldMetaDatas[md.PrimaryKeys[0]].ColumnName;
            foreach (QueryRole relationRole in queryRole.RelationRoles)
            {
                // PropertyInRealton must name a mapped property of the parent type, or the
                // dictionary lookup throws KeyNotFoundException.
                FieldMetaData fm = md.FieldMetaDatas[relationRole.PropertyInRealton];
                string join;
                if (relationRole.IsReference)
                {
                    MetaData refMd = MetaDataManager.GetMetadata(relationRole.Type);
                    // For example, an Author role "a" under Book role "b" joins on
                    // a.AUTHOR_ID=b.AUTHOR_ID.
                    join = relationRole.Alias + "." + refMd.FieldMetaDatas[refMd.PrimaryKeys[0]].ColumnName + "=" + queryRole.Alias + "." + fm.ForeignKey;
                }
                else
                {
                    // For example, a Chapter role "c" under Book role "b" joins on
                    // c.BOOK_ID=b.BOOK_ID.
                    join = relationRole.Alias + "." + fm.ForeignKey + "=" + queryRole.Alias + "." + keyColumn;
                }
                // Because recursion happens after the parent is added, the list is in depth-first
                // order with the root first.
                AddRoleStruct(sqlStructs, relationRole, join);
            }
        }

        /// <summary>
        /// 每个连接都把它之前的连接括起来：((A a LEFT JOIN B b ON …) LEFT JOIN C c ON …)，
        /// 有两个以上连接时 Access 只接受这种写法
        /// </summary>
        private string BuildRoleSql(QueryRole queryRole, string filter)
        {
            List<RoleSqlStruct> sqlStructs = new List<RoleSqlStruct>();
            // This goes through the overridable GetRoleStruct, so a derived class can change the
            // entries.
            GetRoleStruct(sqlStructs, queryRole);
            List<string> columns = new List<string>();
            StringBuilder from = new StringBuilder();
            foreach (RoleSqlStruct roleStruct in sqlStructs)
            {
                columns.AddRange(roleStruct.Columns);
                // Tracing Book b with Author a and Chapters c: "BOOKS b" becomes "(BOOKS b LEFT
                // JOIN AUTHORS a ON …)", which then becomes "((BOOKS b LEFT JOIN AUTHORS a ON …)
                // LEFT JOIN CHAPTERS c ON c.BOOK_ID=b.BOOK_ID)". Because the joins are LEFT joins,
                // roots without related rows are kept, with nulls in the related columns.
                if (roleStruct.JoinCondition == null)
                    from.Append(roleStruct.TableName).Append(" ").Append(roleStruct.Alias);
                else
                    from.Insert(0, "(").Append(" LEFT JOIN ").Append(roleStruct.TableName).Append(" ").Append(roleStruct.Alias).Append(" ON ").Append(roleStruct.JoinCondition).Append(")");
            }
            // The filter is appended unchanged, so it refers to columns through role aliases such
            // as b.PRICE.
            return "SELECT " + string.Join(",", columns.ToArray()) + " FROM " + from + Where(filter);
        }

        private static string Where(string filter)
        {
            // The IsNullOrEmpty test comes first so that Trim is never called on null. Null, empty
            // or whitespace-only filters produce no WHERE clause; any other filter is appended
            // untrimmed.
            return string.IsNullOrEmpty(filter) || filter.Trim().Length == 0 ? "" : " WHERE " + filter;
        }

        #endregion
    }
}
