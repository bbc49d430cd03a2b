/*
 * Singleton factory that returns a persistence manager instance for an entity type. Every public
 * Create overload funnels into one of two private Create methods. Each first makes sure the static
 * pmAssembly exists, loaded from a configured file or generated through a database-specific
 * generator. It then scans that assembly for the type whose generic base type argument is the
 * entity type and constructs it with a database property, plus a DataAccess in one path. The
 * assembly is held statically and shared by all callers.
 */
using System;
using Minonex.Data;
using Minonex.ORM.Base;
using System.Reflection;
using System.CodeDom.Compiler;
using Minonex.Data.Configuration;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 工厂方法:为域对象创建一个必工久管理器
    /// 功能描述：PersistenceManager创建工具类
    /// 前 缀：PersistenceManagerFactory
    /// 功能描述： 为特定实体类型创建持久化管理器
    /// 建立时间： 2008-8-10
    /// 版  本：Evrerel.NETSharp V1.0
    /// 修 改： 考虑自定义持久化管理器
    /// </summary>
    public class PersistenceManagerFactory
    {

        /// <summary>
        /// 被封装的具体数据持久化管理器，为客户端程序员获取系统
        /// 提供的类库中的具体数据持久化管理器对象。 
        /// </summary>
        private DefaultPersistenceManager defaultPersistenceManager = new DefaultPersistenceManager();


        private static PersistenceManagerDictionary sqlserverPersistenceManagers = new PersistenceManagerDictionary();

        private static PersistenceManagerDictionary accessPersistenceManagers = new PersistenceManagerDictionary();

        private static PersistenceManagerDictionary oraclePersistenceManagers = new PersistenceManagerDictionary();

        private static PersistenceManagerDictionary mysqlPersistenceManagers = new PersistenceManagerDictionary();

        private static PersistenceManagerDictionary pmInstances = new PersistenceManagerDictionary();

        /// <summary>
        /// Shared holder of the assembly containing manager types. CreatePersistenceManagerAssembly
        /// sets it and both private Create methods read it.
        /// </summary>
        private static Assembly pmAssembly = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        private PersistenceManagerFactory()
        {
        }

        /// <summary>
        /// Created once at type initialization; the private constructor leaves Instance as the only
        /// way to reach the factory.
        /// </summary>
        private static PersistenceManagerFactory m_PersistenceManagerFactory = new PersistenceManagerFactory();


        /// <summary>
        /// 取得默认PersistenceManagerFactory对象
        /// </summary>
        public static PersistenceManagerFactory Instance
        {
            get { return m_PersistenceManagerFactory; }
        }

        /// <summary>
        /// 创建一个持久化管理器
        /// </summary>
        /// <param name="dbProperty"></param>
        /// <returns></returns>
        public PersistenceManager<T> Create<T>(string dbProperty)
        {

            // Resolves the named DatabaseProperty through ApplicationConfiguration before building
            // the manager.
            return p_Create<T>(ApplicationConfiguration.GetDatabaseProperty(dbProperty));
        }
        /// <summary>
        /// 创建数据持久化管理对象，工厂方法
        /// </summary>
        public PersistenceManager<T> Create<T>()
        {
            return p_Create<T>(ApplicationConfiguration.DefaultDatabaseProperty);
        }
        /// <summary>
        /// 创建一个持久化管理器
        /// </summary>
        /// <param name="pp"></param>
        /// <returns></returns>
        public PersistenceManager<T> Create<T>(DatabaseProperty pp)
        {
            return p_Create<T>(pp);
        }

        /// <summary>
        /// 创建持久化管理器
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dao"></param>
        /// <returns></returns>
        public PersistenceManager<T> Create<T>(DataAccess dao)
        {
            Type entityType = typeof(T);

            // The as cast yields null when no manager type matches T, because the private Create
            // returns null in that case.
            return Create(entityType, dao) as PersistenceManager<T>;
        }


        /// <summary>
        /// 创建持久化管理器
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pp"></param>
        /// <returns></returns>
        private PersistenceManager<T> p_Create<T>(DatabaseProperty pp)
        {
            Type entityType = typeof(T);

            return Create(entityType, pp) as PersistenceManager<T>;

        }


        //创建PersistenceManager程序集
        private void CreatePersistenceManagerAssembly(Type entityType, DatabaseProperty pp)
        {
            Assembly assembly = null;

            // In stored-assembly mode the configured file is loaded on every call and replaces
            // pmAssembly. A load failure is rethrown as MinonexException naming the path.
            if (ApplicationConfiguration.PersistenceManagerType == PersistenceManagerType.StoragedAssembley)
            {
                try
                {
                    assembly = Assembly.LoadFrom(ApplicationConfiguration.PersistenceMangerAssembly);
                }
                catch (Exception e)
                {
                    throw new MinonexException("can't load PersistenceMangerAssembly " + ApplicationConfiguration.PersistenceMangerAssembly + " to create PersistenceManager", e);
                }

                if (assembly == null)
                {
                    throw new MinonexException("can't load PersistenceMangerAssembly " + ApplicationConfiguration.PersistenceMangerAssembly + " to create PersistenceManager");
                }

                pmAssembly = assembly;
            }

            else
            {
                // In generated mode the assembly is built on the first call only. The entity's
                // assembly is validated, and a generator chosen by pp.DatabaseType emits the
                // assembly. Later calls reuse it whatever entity type or database property they
                // pass.
                if (pmAssembly == null)
                {
                    MetaDataManager.Validate(entityType.Assembly);

                    IPersistenceManagerGenerator generator =
                       PersistenceManagerGeneratorFactory.Instance().
                        CreatePersistenceManagerGenerator(entityType, pp.DatabaseType);

                    pmAssembly = assembly = generator.GeneratorPersistenceManager();

                }
                else
                    assembly = pmAssembly;

            }

        }

        /// <summary>
        /// 为实体创建持久化管理器
        /// </summary>
        /// <param name="entityType"></param>
        /// <returns></returns>
        public object Create(Type entityType)
        {
            // Uses the default database property from ApplicationConfiguration.
            return Create(entityType, ApplicationConfiguration.DefaultDatabaseProperty);
        }

        private object Create(Type entityType, DatabaseProperty pp)
        {
            CreatePersistenceManagerAssembly(entityType, pp);
            // Every type in pmAssembly is taken to have a generic base type, and its first type
            // argument is compared with the entity type. The first match is constructed with pp as
            // its only constructor argument; no match returns null.
            Type[] types = pmAssembly.GetTypes();

            foreach (Type type in types)
            {
                Type entityArgument = type.BaseType.GetGenericArguments()[0];
                if (entityArgument.Equals(entityType))
                {

                    return Activator.CreateInstance(type, pp);
                }
            }

            return null;
        }


        /// <summary>
        /// 为实体创建持久化管理器
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="dao">数据访问对象</param>
        /// <returns></returns>
        private object Create(Type entityType, DataAccess dao)
        {
            // This path uses the default database property twice: to choose the generator and as
            // the first constructor argument, with dao passed second.
            CreatePersistenceManagerAssembly(entityType, ApplicationConfiguration.DefaultDatabaseProperty);
            Type[] types = pmAssembly.GetTypes();

            foreach (Type type in types)
            {

                Type entityArgument = type.BaseType.GetGenericArguments()[0];
                if (entityArgument.Equals(entityType))
                {

                    object[] argValues = { ApplicationConfiguration.DefaultDatabaseProperty, dao };
                    return Activator.CreateInstance(type, argValues);
                }
            }

            return null;
        }

        /// <summary>
        /// 获取创建内置PersistenceManager
        /// </summary>
        public DefaultPersistenceManager DefaultPersistenceManager
        {
            get
            {
                return defaultPersistenceManager;
            }
        }


    }
}
