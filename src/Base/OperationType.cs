/*
 * Names seven kinds of SQL statement a persistence manager issues, from single-row writes to key
 * lookups and counts.
 */
namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：SQL 操作类型；名称也用于存储过程名 sp_&lt;表&gt;_&lt;操作&gt;
    /// </summary>
    public enum OperationType
    {
        Insert,
        Update,
        Delete,
        DeleteSub,
        SelectByKey,
        SimpleSelect,
        SelectCountByID
    }
}
