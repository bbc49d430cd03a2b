/*
 * Tests the dbproperty section, managers aimed at named databases, stored procedure generation,
 * loading a prebuilt manager assembly, and CryptService. Several tests change static
 * ApplicationConfiguration settings and restore them in finally blocks. This lets later tests see
 * text commands, dynamic generation and no source output again. The tests use the default and
 * "second" databases and the TAGS and ORDERS tables.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.CSharp;
using Minonex.Data;
using Minonex.Data.Configuration;
using Minonex.ORM.Base;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;
using Xunit;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// The dbproperty section, named databases, stored procedures, a stored manager assembly and
    /// the crypt service.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Wraps the given DatabaseProperty elements in a section that also sets stored procedures,
        /// source output and a stored assembly, then parses it with the handler. In finally, it
        /// checks that those global settings were applied and resets them, even when parsing
        /// throws.
        /// </summary>
        private static Dictionary<string, DatabaseProperty> ReadSection(string databaseProperties)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<dbproperty><SqlCommandType>StoredProcedure</SqlCommandType>"
                + "<OutPutSourceCode SourceCodePath=\"generated\">true</OutPutSourceCode>"
                + "<PersistenceManagerType PersistenceMangerAssembly=\"managers.dll\">StoragedAssembley</PersistenceManagerType>"
                + "<DatabaseProperties>" + databaseProperties + "</DatabaseProperties></dbproperty>");
            try
            {
                return (Dictionary<string, DatabaseProperty>)new DataPropertyConfigurationHandler().Create(null, null, document.DocumentElement);
            }
            finally
            {
                Assert.Equal(CommandType.StoredProcedure, ApplicationConfiguration.CommandType);
                Assert.Equal(PersistenceManagerType.StoragedAssembley, ApplicationConfiguration.PersistenceManagerType);
                Assert.Equal("managers.dll", ApplicationConfiguration.PersistenceMangerAssembly);
                Assert.True(ApplicationConfiguration.OutPutSourceCode);
                Assert.Equal("generated", ApplicationConfiguration.SourceCodePath);
                ApplicationConfiguration.OutPutSourceCode = false;
                ApplicationConfiguration.CommandType = CommandType.Text;
                ApplicationConfiguration.PersistenceManagerType = PersistenceManagerType.DynamicGenerated;
            }
        }

        /// <summary>
        /// A Tag keyed by the given code, with a label built from it.
        /// </summary>
        private static Tag NewTag(string code)
        {
            Tag tag = new Tag();
            tag.Code = code;
            tag.Label = "label of " + code;
            return tag;
        }

        [Fact]
        public void SectionGivesDefaultAndNamedDatabasesWithDecryptedCredentials()
        {
            // An entry without a name is stored under "default". Its encrypted UserID and Password
            // are decrypted and filled into {0} and {1} of the connection string.
            Dictionary<string, DatabaseProperty> properties = ReadSection(
                "<DatabaseProperty><DataBaseType>SqlServer</DataBaseType><ConnectionString>uid={0};pwd={1}</ConnectionString>"
                + "<UserID>" + CryptService.DESEncrypt("sa") + "</UserID><Password>" + CryptService.DESEncrypt("secret") + "</Password></DatabaseProperty>"
                + "<DatabaseProperty name=\"archive\"><DataBaseType>Oracle</DataBaseType><ConnectionString>data source=archive</ConnectionString></DatabaseProperty>");

            Assert.Equal(DatabaseType.SQLSERVER, properties["default"].DatabaseType);
            Assert.Equal("uid=sa;pwd=secret", properties["default"].ConnectionString);
            Assert.Equal(DatabaseType.Oracle, properties["archive"].DatabaseType);
            Assert.Equal("data source=archive", properties["archive"].ConnectionString);

            // Two unnamed entries would both map to "default", and the handler throws.
            string unnamed = "<DatabaseProperty><DataBaseType>MYSQL</DataBaseType><ConnectionString>a</ConnectionString></DatabaseProperty>";
            Assert.ThrowsAny<Exception>(delegate { ReadSection(unnamed + unnamed); });
        }

        [Fact]
        public void NamedDatabasesAndAGivenDataAccessAreWrittenInstead()
        {
            // Managers created by name, by DatabaseProperty and by a DataAccess all write to
            // "second"; the counts show three rows there and none in the default database.
            TestDatabase.Execute("second", "DELETE FROM TAGS");
            DatabaseProperty second = ApplicationConfiguration.GetDatabaseProperty("second");
            PersistenceManagerFactory.Instance.Create<Tag>("second").PersistNew(NewTag("by-name"));
            PersistenceManagerFactory.Instance.Create<Tag>(second).PersistNew(NewTag("by-property"));
            PersistenceManagerFactory.Instance.Create<Tag>(DataAccessFactory.CreateDataAccess(second)).PersistNew(NewTag("by-dao"));

            string count = "SELECT COUNT(*) FROM TAGS WHERE CODE IN ('by-name','by-property','by-dao')";
            // MySQL returns COUNT(*) as a 64-bit integer, hence 3L.
            Assert.Equal(3L, TestDatabase.Scalar("second", count));
            Assert.Equal(0L, TestDatabase.Scalar("default", count));
        }

        [Fact]
        public void StoredProcedureCommandsCallSpTableOperation()
        {
            // Creates a procedure named by the sp_<table>_<operation> rule so the generated
            // FindByPrimaryKey can call it, plus a row for it to read.
            TestDatabase.Execute("default", "DROP PROCEDURE IF EXISTS sp_TAGS_SelectByKey;"
                + "CREATE PROCEDURE sp_TAGS_SelectByKey(IN Code VARCHAR(20)) SELECT CODE, LABEL FROM TAGS WHERE TAGS.CODE = Code;"
                + "INSERT INTO TAGS (CODE, LABEL) VALUES ('procedure', 'read by procedure')");
            Assembly assembly;
            string source;
            // CommandType is global and is read during generation; finally restores Text even if
            // generation throws.
            ApplicationConfiguration.CommandType = CommandType.StoredProcedure;
            try
            {
                source = GenerationTests.Generate(DatabaseType.MYSQL, out assembly);
            }
            finally
            {
                ApplicationConfiguration.CommandType = CommandType.Text;
            }
            Assert.Contains("\"sp_ORDERS_Update\"", source);
            Assert.Contains("ExecuteNonQuery(CommandType.StoredProcedure, cmdText, qpc)", source);

            Type type = assembly.GetType("Minonex.ORM.PersistenceManagerImp.MYSQLTagPersistenceManager");
            // The manager is built straight from the generated assembly with a DatabaseProperty,
            // and IgnoreCache keeps the entity cache out of this lookup.
            PersistenceManager<Tag> pm = (PersistenceManager<Tag>)Activator.CreateInstance(type, ApplicationConfiguration.DefaultDatabaseProperty);
            pm.IgnoreCache = true;
            Tag tag = new Tag();
            tag.Code = "procedure";
            Assert.True(pm.FindByPrimaryKey(tag));
            Assert.Equal("read by procedure", tag.Label);
        }

        [Fact]
        public void StoredAssemblyIsLoadedInsteadOfGenerating()
        {
            Assembly generated;
            // Generate is called here for the source files it writes under the temp folder
            // minonex-src-MYSQL. One of them is compiled into a uniquely named DLL that references
            // the framework and model assemblies.
            GenerationTests.Generate(DatabaseType.MYSQL, out generated);
            string dll = Path.Combine(Path.GetTempPath(), "minonex-stored-" + Guid.NewGuid().ToString("N") + ".dll");
            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Data.dll", "System.Xml.dll",
                typeof(PersistenceManagerFactory).Assembly.Location, typeof(Order).Assembly.Location }, dll);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(parameters,
                Path.Combine(Path.Combine(Path.GetTempPath(), "minonex-src-MYSQL"), "MYSQLOrderPersistenceManager.cs"));
            Assert.Empty(results.Errors);

            // With StoragedAssembley the factory loads managers from PersistenceMangerAssembly:
            // the Tag manager must come from the compiled DLL, and a path that does not exist must
            // raise MinonexException.
            ApplicationConfiguration.PersistenceManagerType = PersistenceManagerType.StoragedAssembley;
            try
            {
                ApplicationConfiguration.PersistenceMangerAssembly = dll;
                PersistenceManager<Tag> pm = PersistenceManagerFactory.Instance.Create<Tag>();
                Assert.Equal(dll, pm.GetType().Assembly.Location);
                Assert.True(pm.PersistNew(NewTag("stored-assembly")));

                ApplicationConfiguration.PersistenceMangerAssembly = dll + ".missing";
                Assert.Throws<MinonexException>(delegate { PersistenceManagerFactory.Instance.Create<Tag>(); });
            }
            finally
            {
                ApplicationConfiguration.PersistenceManagerType = PersistenceManagerType.DynamicGenerated;
            }
        }

        [Fact]
        public void CryptServiceRoundTripsAndHashesLowerCase()
        {
            // The round trip with a non-ASCII character checks UTF-8 on both sides. Md5Encrypt is
            // expected to return dash-separated hex pairs.
            Assert.Equal("Pass Wörd", CryptService.DESDecrypt(CryptService.DESEncrypt("Pass Wörd")));
            Assert.NotEqual("secret", CryptService.DESEncrypt("secret"));
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", CryptService.Md5Encrypt("ABC"));
        }
    }
}
