/*
 * Database kinds; the factory and SqlGenerator treat unlisted values like MYSQL.
 */
namespace Minonex.Data
{
    /// <summary>
    /// 功能描述：数据库类型；其名称是生成的持久化管理器类名及缓存键的前缀
    /// </summary>
    public enum DatabaseType
    {
        SQLSERVER,
        ACCESS,
        Oracle,
        MYSQL
    }
}
