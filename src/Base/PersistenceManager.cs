/*
 * Defines the contract a manager for entity type T fulfils. It covers writes, key lookups and
 * filtered queries, loading related objects, joined relationship queries and DataRow conversion.
 * Entities are passed in and filled or read in place. Most operations report success as a bool,
 * and lists come back as EntityList<T>. Connection lifetime follows AutoClose, and IgnoreCache
 * covers use of the entity cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Minonex.Data;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 前 缀：PersistenceManager
    /// 功能描述：一个实体类型的持久化管理器，客户端程序员通过 PersistenceManagerFactory 取得
    /// </summary>
    public abstract class PersistenceManager<T>
    {
        /// <summary>
        /// 每次操作后关闭连接（默认 true）
        /// </summary>
        public abstract bool AutoClose { get; set; }

        /// <summary>
        /// 不读写实体缓存
        /// </summary>
        public abstract bool IgnoreCache { get; set; }

        /// <summary>
        /// 由主键值生成缓存键
        /// </summary>
        public abstract string BuildKey(object key);

        #region 增删改

        public abstract bool PersistNew(T entity);

        public abstract bool PersistNew(T entity, PersistOptions option);

        public abstract bool Persist(T entity);

        /// <summary>
        /// Properties are named by property name, as Program's "Price" shows.
        /// </summary>
        public abstract bool Persist(T entity, string[] properties);

        public abstract bool Persist(T entity, PersistOptions option);

        public abstract bool Attach(T entity);

        public abstract bool Delete(T entity);

        public abstract bool Delete(T entity, PersistOptions option);

        public abstract bool Delete(string filter, QueryParameterCollection qpc);

        public abstract bool Delete(string filter, QueryParameterCollection qpc, PersistOptions options);

        public abstract int DeleteChild(T entity, Type subType);

        #endregion

        #region 查询

        /// <summary>
        /// The instance supplies the key and receives the loaded values, as Program does with a
        /// Book that holds only BookId.
        /// </summary>
        public abstract bool FindByPrimaryKey(T entity);

        public abstract bool FindByPrimaryKey(T entity, PersistOptions option);

        public abstract bool IsExsist(T entity);

        public abstract EntityList<T> QueryObjects();

        public abstract EntityList<T> QueryObjects(string filter, QueryParameterCollection qpc);

        public abstract EntityList<T> QueryObjectsWithSql(string cmdText, QueryParameterCollection qpc);

        public abstract int GetRecordCount(string filter, QueryParameterCollection qpc);

        public abstract int QueryObjectCount(string filter, QueryParameterCollection qpc);

        #endregion

        #region 关联对象

        public abstract bool GetReference(T entity);

        public abstract bool GetReference(T entity, Type refType);

        public abstract object GetReference<K>(T entity);

        public abstract bool GetChildren(T entity);

        public abstract bool GetChild(T entity, Type childType);

        public abstract object GetChild<K>(T entity);

        /// <summary>
        /// Program uses this to count chapters through the book's manager.
        /// </summary>
        public abstract PersistenceManager<K> GetPersistenceManager<K>();

        #endregion

        #region 关联查询

        /// <summary>
        /// The filter is placed after WHERE of the joined statement, so it uses role aliases.
        /// </summary>
        public abstract EntityList<T> QueryObjects(QueryRole queryRole, string filter, QueryParameterCollection qpc);

        public abstract DataTable QueryTable(QueryRole queryRole, string filter, QueryParameterCollection qpc);

        public abstract void GetRoleStruct(List<RoleSqlStruct> sqlStructs, QueryRole queryRole);

        /// <summary>
        /// AbstractPersistenceManager.QueryObjects calls this once per row, passing the same root
        /// entity for repeated keys and one dictionary shared across the whole read.
        /// </summary>
        public abstract void PopulateEntity(Dictionary<string, object> cachedTable, T entity, IDataReader reader, QueryRole queryRole);

        public abstract object PopulateEntity(IDataReader reader, QueryRole queryRole);

        #endregion

        #region DataRow

        public abstract void ConvertFromDataRow(T entity, DataRow row);

        public abstract void ConvertToDataRow(T entity, DataRow row);

        #endregion

        /// <summary>
        /// The class does not implement IDisposable, so this is called directly and cannot be
        /// triggered by a using block.
        /// </summary>
        public abstract void Dispose();
    }
}
