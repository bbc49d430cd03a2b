/*
 * Keeps entities in one static dictionary shared by the whole process, keyed by strings such as
 * those built by BuildKey. Every read and write locks the dictionary, so threads may share it.
 */
using System.Collections.Generic;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：按键缓存实体（进程内）
    /// </summary>
    public static class CacheProxy
    {
        private static Dictionary<string, object> entities = new Dictionary<string, object>();

        public static void CacheEntity(string key, object entity)
        {
            lock (entities)
            {
                // The indexer replaces any entity already stored under the key instead of
                // throwing.
                entities[key] = entity;
            }
        }

        /// <summary>
        /// 取得缓存的实体，没有时返回 null
        /// </summary>
        public static object GetCachedEntity(string key)
        {
            lock (entities)
            {
                object entity;
                entities.TryGetValue(key, out entity);
                return entity;
            }
        }

        public static void RemoveCachedEntity(string key)
        {
            lock (entities)
            {
                // Removing a key that is not present does nothing.
                entities.Remove(key);
            }
        }
    }
}
