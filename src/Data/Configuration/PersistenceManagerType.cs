namespace Minonex.Data.Configuration
{
    /// <summary>
    /// 功能描述：持久化管理器的来源
    /// </summary>
    public enum PersistenceManagerType
    {
        /// <summary>
        /// 运行时生成并编译（默认）
        /// </summary>
        DynamicGenerated,

        /// <summary>
        /// 从已编译的程序集 PersistenceMangerAssembly 加载
        /// </summary>
        StoragedAssembley
    }
}
