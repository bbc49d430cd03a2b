/*
 * Singleton that chooses a persistence manager generator for an entity type from the database
 * type: SQL Server, Access, Oracle or MySQL.
 */
using System;
using Minonex.ORM.Base;
using Minonex.Data;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：PersistenceManagerGeneratorFactory
    /// 功能说明：创建持久化生成器
    /// 建立时间： 2010-8-11
    /// 版 本：Minonex.ORM V1.0
    /// </summary>
    public class PersistenceManagerGeneratorFactory
    {
        private PersistenceManagerGeneratorFactory()
        {

        }

        /// <summary>
        /// The single shared instance returned by Instance(); the private constructor keeps other
        /// code from creating one.
        /// </summary>
        private static PersistenceManagerGeneratorFactory m_PersistenceManagerFactory = new PersistenceManagerGeneratorFactory();



        /// <summary>
        /// 取得默认PersistenceManagerGeneratorFactory对象
        /// </summary>
        public static PersistenceManagerGeneratorFactory Instance()
        {
            return m_PersistenceManagerFactory;
        }

        public IPersistenceManagerGenerator CreatePersistenceManagerGenerator(Type entityType, DatabaseType db)
        {
            if (db == DatabaseType.SQLSERVER)
            {
                return new SqlServerPersistenceManagerGenerator(entityType);
            }
            if (db == DatabaseType.ACCESS)
            {
                return new AccessPersitenceManagerGenerator(entityType);
            }
            if (db == DatabaseType.Oracle)
            {
                return new OraclePersistenceManagerGenerator(entityType);
            }
            if (db == DatabaseType.MYSQL)
            {
                return new MysqlPersistenceManagerGenerator(entityType);
            }
            // Any other DatabaseType value falls back to the SQL Server generator instead of
            // failing.
            return new SqlServerPersistenceManagerGenerator(entityType);

        }

    }
}
