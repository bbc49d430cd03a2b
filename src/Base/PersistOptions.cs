/*
 * Selects which related objects the persist, delete and find overloads also handle.
 */
namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：级联选项
    /// </summary>
    public enum PersistOptions
    {
        IncludeChildren,
        IncludeReference,
        Full
    }
}
