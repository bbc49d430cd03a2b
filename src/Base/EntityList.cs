using System.Collections.Generic;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：查询返回的实体列表
    /// </summary>
    public class EntityList<T> : List<T>
    {
    }
}
