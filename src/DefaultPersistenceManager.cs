/*
 * Forwards each persistence, query and conversion operation to a handler object that
 * PersistenceManagerFactory creates for the entity's runtime type, or for the query role's Type.
 * Every public operation packs its arguments into an object array and passes it to Invoke. Invoke
 * creates a new handler, keeps only the handler's public non-generic methods with the requested
 * name, and lets the default binder choose the overload that fits the argument types. The
 * handler's result comes back as object and is cast to the return type the wrapper declares.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Minonex.ORM.Base;
using Minonex.Data;

namespace Minonex.ORM.Service
{
    public class DefaultPersistenceManager : DefaultPersistenceManagerAdapter
    {
        /// <summary>
        /// Argument types are read from the runtime type of each value, so a subclass instance
        /// binds by its actual type. Type.GetTypeArray throws on a null element, so a call with a
        /// null argument fails unless it goes through the overload that takes explicit types.
        /// </summary>
        protected object Invoke(Type entityType, string methodName, object[] parameters)
        {
            return Invoke(entityType, methodName, Type.GetTypeArray(parameters), parameters);
        }
        /// <summary>
        /// A new handler is created for entityType on every call. If no public method matches the
        /// name and types, the binder returns null and the Invoke call fails.
        /// </summary>
        protected object Invoke(Type entityType, string methodName, Type[] paraTypes, object[] parameters)
        {
            var obj = PersistenceManagerFactory.Instance.Create(entityType);

            // Generic methods such as GetReference<K>(T) are left out, or a call to the
            // non-generic overload with the same parameters would be ambiguous.
            List<MethodBase> candidates = new List<MethodBase>();
            foreach (MethodInfo method in obj.GetType().GetMethods())
            {
                if (method.Name == methodName && !method.IsGenericMethodDefinition)
                    candidates.Add(method);
            }
            // The binder picks the most specific candidate whose parameters accept paraTypes. For
            // example, {Order, PersistOptions} matches Persist(object, PersistOptions) but not
            // Persist(object, string[]). It throws AmbiguousMatchException when two overloads fit
            // equally well.
            var mi = (MethodInfo)Type.DefaultBinder.SelectMethod(BindingFlags.Default, candidates.ToArray(), paraTypes, null);

            // Exceptions thrown inside the handler method reach the caller wrapped in
            // TargetInvocationException.
            return mi.Invoke(obj, parameters);
        }
        public override bool PersistNew(object entity)
        {
            object[] os = { entity };
            // The (bool) unbox throws if the handler method returns null or a value of another
            // type, and the same holds for each value-type cast below.
            return (bool)Invoke(entity.GetType(), "PersistNew", os);
        }
        public override bool PersistNew(object entity, PersistOptions options)
        {
            object[] os = { entity, options };
            return (bool)Invoke(entity.GetType(), "PersistNew", os);
        }
        public override bool Persist(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "Persist", os);

        }
        public override bool Persist(object entity, string[] properties)
        {
            object[] os = { entity, properties };
            return (bool)Invoke(entity.GetType(), "Persist", os);
        }
        public override bool Persist(object entity, PersistOptions options)
        {
            object[] os = { entity, options };
            return (bool)Invoke(entity.GetType(), "Persist", os);
        }
        public override bool Delete(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "Delete", os);
        }
        public override int DeleteChild(object entity, Type subType)
        {
            object[] os = { entity,subType };
            return (int)Invoke(entity.GetType(), "DeleteChild", os);
        }
        public override bool Delete(object entity, PersistOptions options)
        {
            object[] os = { entity, options };
            return (bool)Invoke(entity.GetType(), "Delete", os);
        }
        public override bool Attach(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "Attach", os);
        }
        public override bool FindByPrimaryKey(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "FindByPrimaryKey", os);
        }
        public override bool FindByPrimaryKey(object entity, PersistOptions options)
        {
            object[] os = { entity, options };
            return (bool)Invoke(entity.GetType(), "FindByPrimaryKey", os);
        }
        public override bool GetReference(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "GetReference", os);
        }
        public override bool GetReference(object entity, Type refType)
        {
            object[] os = { entity, refType };
            return (bool)Invoke(entity.GetType(), "GetReference", os);
        }
        public override object GetReference<K>(object entity) 
        {
            // This delegates to the non-generic overload with typeof(K), so the object returned is
            // the boxed bool from that call, not the referenced entity.
            return GetReference(entity,typeof(K));
        }
        public override bool GetChildren(object entity)
        {
            object[] os = { entity };
            return (bool)Invoke(entity.GetType(), "GetChildren", os);
        }
        public override bool GetChild(object entity, Type childType)
        {
            object[] os = { entity ,childType};
            return (bool)Invoke(entity.GetType(), "GetChild", os);
        }
        public override object GetChild<K>(object entity) 
        {
            // As with GetReference<K>, the result is the boxed bool from GetChild(entity, Type).
            return GetChild(entity, typeof(K));
        }
        public override object PopulateEntity(IDataReader reader, QueryRole queryRole)
        {
            object[] os = { reader, queryRole };
            // Dispatch goes by the role's Type rather than an entity, because here only a reader
            // row and a role exist.
            return Invoke(queryRole.Type, "PopulateEntity", os);
        }
        public override PersistenceManager<K> GetPersistenceManager<K>() 
        {
            // The as cast gives null when the factory's object for typeof(K) is not a
            // PersistenceManager<K>.
            return PersistenceManagerFactory.Instance.Create(typeof(K)) as PersistenceManager<K>;
        }

        public IList QueryObjects(Type entityType, string filter, QueryParameterCollection qpc)
        {
            object[] os = { filter, qpc };
            return Invoke(entityType, "QueryObjects", os) as IList;
        }
        public IList QueryObjects(Type entityType)
        {
            // An empty array yields an empty type list, so only a parameterless QueryObjects
            // overload on the handler can match.
            object[] os = { };
            return Invoke(entityType, "QueryObjects", os) as IList;
        }
        public IList QueryObjectsWithSql(Type entityType, string cmdText, QueryParameterCollection qpc)
        { 
            object[] os = { cmdText, qpc };
            return Invoke(entityType, "QueryObjectsWithSql", os) as IList;
        }
        public IList QueryObjects(QueryRole queryRole, string filter, QueryParameterCollection qpc)
        {
            object[] os = { queryRole, filter, qpc };
            // The types are listed explicitly, so a null filter or qpc still binds, where
            // GetTypeArray would throw. Declaring the first type as QueryRole keeps this call
            // apart from the (string, QueryParameterCollection) overload.
            Type[] types = {typeof(QueryRole),typeof(string),typeof(QueryParameterCollection)};
            return Invoke(queryRole.Type, "QueryObjects",types,os) as IList;
        }
        public override void ConvertFromDataRow(object entity, System.Data.DataRow row)
        {
            object[] os = { entity, row };
            // Invoke's return value is discarded, so any effect comes through entity or row.
            Invoke(entity.GetType(), "ConvertFromDataRow", os);
        }
        public override void ConvertToDataRow(object entity, System.Data.DataRow row)
        {
            object[] os = { entity, row };
            Invoke(entity.GetType(), "ConvertToDataRow", os);
        }
        public override void GetRoleStruct(List<RoleSqlStruct> sqlStructs, QueryRole queryRole) 
        {
            object[] os = { sqlStructs,  queryRole };
            Invoke(queryRole.Type, "GetRoleStruct", os);
        }
        public override DataTable QueryTable(QueryRole queryRole, string filter, QueryParameterCollection qpc)
        {
            object[] os = { queryRole, filter, qpc };
            // Unlike QueryObjects above, the first type is the role's runtime type. A derived role
            // can therefore bind to an overload declared for that subtype.
            Type[] types = { queryRole.GetType(), typeof(string), typeof(QueryParameterCollection) };
            return Invoke(queryRole.Type, "QueryTable", types, os) as DataTable;
        }
        public int QueryObjectCount(Type entityType, string filter, QueryParameterCollection qpc)
        {
            object[] os = { filter, qpc };
            // The handler's count is unboxed as int, and a non-int result throws.
            return (int)Invoke(entityType, "QueryObjectCount", os);
        }
    }
}
