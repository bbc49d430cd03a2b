/*
 * Provides an abstract persistence manager for plain object entities in which each of the ten
 * query, count, populate, existence and delete overrides throws a plain Exception as soon as it is
 * called. A subclass gets working behaviour here only from members it overrides itself, so it must
 * override any of these members that its callers are expected to reach.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// Because the overrides throw System.Exception rather than NotSupportedException, a catch
    /// written for NotSupportedException will not intercept a call to a member that a subclass left
    /// alone.
    /// </summary>
    public  abstract class DefaultPersistenceManagerAdapter : AbstractPersistenceManager<Object>
    {
        public override EntityList<object> QueryObjects(string filter, QueryParameterCollection qpc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override EntityList<object> QueryObjects()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override EntityList<Object> QueryObjectsWithSql(string cmdText, QueryParameterCollection qpc)
        {

            throw new Exception("The method or operation is not implemented.");
        }

        public override Minonex.ORM.Base.EntityList<object> QueryObjects(Minonex.ORM.Base.QueryRole queryRole, string filter, Minonex.Data.QueryParameterCollection qpc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Throws before using any argument, so the reader is not advanced and the entity and
        /// cached table are left untouched when the call fails.
        /// </summary>
        public override void PopulateEntity(Dictionary<String, Object> cachedTable , Object entity, IDataReader reader, QueryRole queryRole)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override int QueryObjectCount(string filter, QueryParameterCollection qpc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override int GetRecordCount(string filter, QueryParameterCollection qpc)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public override bool IsExsist(Object entity)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both Delete overloads throw before evaluating the filter, so no row is removed and no
        /// PersistOptions are applied.
        /// </summary>
        public override bool Delete(string filter, QueryParameterCollection qpc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Delete(string filter, QueryParameterCollection qpc, PersistOptions options)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
