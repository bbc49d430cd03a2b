/*
 * Handles Access databases by reusing the MySQL generator unchanged, except that it records
 * DatabaseType.ACCESS in the constructor and returns the Access SQL generator.
 */
using System;
using Minonex.Data;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：AccessPersitenceManagerGenerator
    /// 功能描述：Access 生成器；与 MySQL 一样在同一连接上以第二条语句（SELECT @@IDENTITY）读取新键
    /// </summary>
    internal class AccessPersitenceManagerGenerator : MysqlPersistenceManagerGenerator
    {
        public AccessPersitenceManagerGenerator(Type entityType)
            : base(entityType)
        {
            dbType = DatabaseType.ACCESS;
        }

        protected override SqlGenerator GetSqlGenerator()
        {
            return SqlGenerator.Instance(DatabaseType.ACCESS);
        }
    }
}
