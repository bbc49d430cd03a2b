/*
 * Implementations return the compiled assembly that holds the generated persistence manager types.
 */
using System.Reflection;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 功能描述：持久化管理器生成器：生成、编译并返回持久化管理器程序集
    /// </summary>
    public interface IPersistenceManagerGenerator
    {
        Assembly GeneratorPersistenceManager();
    }
}
