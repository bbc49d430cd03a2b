/*
 * Describes one entity type and its table alias in a joined query as a node in a tree of roles.
 * Each role lists the roles joined under it and flags whether it fills a reference property or a
 * child collection of its parent.
 */
using System;
using System.Collections.Generic;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：关联查询中的一个角色：一个实体类型及其别名，以及它关联的角色
    /// </summary>
    public class QueryRole
    {
        /// <summary>
        /// Created with the role and exposed only through a getter, so callers add child roles to
        /// this list instead of replacing it.
        /// </summary>
        private List<QueryRole> relationRoles = new List<QueryRole>();

        public QueryRole(Type type, string alias)
        {
            Type = type;
            Alias = alias;
        }

        public Type Type { get; set; }

        /// <summary>
        /// 表别名；列以 _别名_列名 选出
        /// </summary>
        public string Alias { get; set; }

        public List<QueryRole> RelationRoles
        {
            get { return relationRoles; }
        }

        /// <summary>
        /// 本角色是父角色的引用对象
        /// </summary>
        public bool IsReference { get; set; }

        /// <summary>
        /// 本角色是父角色的子对象集合
        /// </summary>
        public bool IsSub { get; set; }

        /// <summary>
        /// 同一行数据只装配一个实例
        /// </summary>
        public bool IsCached { get; set; }

        /// <summary>
        /// 本角色所填充的父实体属性名
        /// </summary>
        public string PropertyInRealton { get; set; }
    }
}
