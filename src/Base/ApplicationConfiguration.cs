/*
 * Holds process-wide settings in static properties. The static constructor sets the defaults and
 * loads the named database properties once, from the dbproperty configuration section, before any
 * member is used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Minonex.Data;
using Minonex.Data.Configuration;

namespace Minonex.ORM.Base
{
    /// <summary>
    /// 功能描述：应用配置，由 dbproperty 配置段（DataPropertyConfigurationHandler）填充
    /// </summary>
    public static class ApplicationConfiguration
    {
        private static Dictionary<string, DatabaseProperty> databaseProperties;

        static ApplicationConfiguration()
        {
            CommandType = CommandType.Text;
            PersistenceManagerType = PersistenceManagerType.DynamicGenerated;
            // The "as" cast yields null when the section is absent or has another type. The empty
            // dictionary that replaces it makes every lookup throw a MinonexException naming the
            // missing entry.
            databaseProperties = ConfigurationManager.GetSection("dbproperty") as Dictionary<string, DatabaseProperty>;
            if (databaseProperties == null)
                databaseProperties = new Dictionary<string, DatabaseProperty>();
        }

        /// <summary>
        /// 生成的命令类型：Text 或 StoredProcedure
        /// </summary>
        public static CommandType CommandType { get; set; }

        public static bool OutPutSourceCode { get; set; }

        public static string SourceCodePath { get; set; }

        public static PersistenceManagerType PersistenceManagerType { get; set; }

        /// <summary>
        /// StoragedAssembley 时加载的程序集路径
        /// </summary>
        public static string PersistenceMangerAssembly { get; set; }

        /// <summary>
        /// 没有名称的配置项 default
        /// </summary>
        public static DatabaseProperty DefaultDatabaseProperty
        {
            get { return GetDatabaseProperty("default"); }
        }

        public static DatabaseProperty GetDatabaseProperty(string name)
        {
            DatabaseProperty pp;
            // Names are matched with the dictionary's default comparer, so "Default" and "default"
            // are different entries.
            if (!databaseProperties.TryGetValue(name, out pp))
                throw new MinonexException("no DatabaseProperty named " + name + " in the dbproperty section");
            return pp;
        }

        /// <summary>
        /// 把配置中的数据库类型文本（不区分大小写）转换为 DatabaseType
        /// </summary>
        public static DatabaseType GetDataBaseType(string text)
        {
            // For example, " oracle " is trimmed and matched without regard to case, giving
            // DatabaseType.Oracle. Unknown text throws an ArgumentException from Enum.Parse, and
            // null text throws on Trim.
            return (DatabaseType)Enum.Parse(typeof(DatabaseType), text.Trim(), true);
        }
    }
}
