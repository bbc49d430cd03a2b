using System;
using System.Collections.Generic;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：PersistenceManagerDictionary
    /// 功能描述：PersistenceManager字典
    /// 建立时间：2008-3-12
    /// 版 本：V2.0
    /// </summary>
    internal class PersistenceManagerDictionary : Dictionary<Type, object>
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        public PersistenceManagerDictionary()
        {
        }
    }
}
