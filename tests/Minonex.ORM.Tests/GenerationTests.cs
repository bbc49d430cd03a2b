/*
 * Runs the persistence manager generator for Order with source output switched on, then checks the
 * written source and the compiled assembly. One theory row per database type checks the dialect's
 * SQL and parameter form; other tests check that a compiler-made global type and an interface in
 * the model namespace do not break generation, and that Oracle managers convert NUMBER values
 * returned as decimal. Generate sets static ApplicationConfiguration flags that every test in the
 * run shares, and it switches source output off again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minonex.ORM.Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// Each row gives the insert, update and delete text, a fourth fragment (the key SELECT or
        /// the statement that fetches the new identity) and a parameter fragment. Oracle takes its
        /// key from SEQ_CUSTOMERS, prefixes parameters with ':' and adds parameters to qpc without
        /// '@'.
        /// </summary>
        [Theory]
        [InlineData(DatabaseType.SQLSERVER, "INSERT INTO CUSTOMERS (NAME) VALUES (@Name); SELECT @CustomerId = SCOPE_IDENTITY()", "UPDATE CUSTOMERS SET NAME=@Name WHERE CUSTOMER_ID=@CustomerId", "DELETE FROM CUSTOMERS WHERE CUSTOMER_ID=@CustomerId", "SELECT CUSTOMER_ID,NAME FROM CUSTOMERS WHERE CUSTOMER_ID=@CustomerId", "qpc.Add(\"@CustomerId\"")]
        [InlineData(DatabaseType.ACCESS, "INSERT INTO CUSTOMERS (NAME) VALUES (@Name)", "UPDATE CUSTOMERS SET NAME=@Name WHERE CUSTOMER_ID=@CustomerId", "DELETE FROM CUSTOMERS WHERE CUSTOMER_ID=@CustomerId", "ExecuteScalar(\"SELECT @@IDENTITY\"", "qpc.Add(\"@Name\"")]
        [InlineData(DatabaseType.Oracle, "INSERT INTO CUSTOMERS (CUSTOMER_ID,NAME) VALUES (SEQ_CUSTOMERS.NEXTVAL,:Name)", "UPDATE CUSTOMERS SET NAME=:Name WHERE CUSTOMER_ID=:CustomerId", "DELETE FROM CUSTOMERS WHERE CUSTOMER_ID=:CustomerId", "SELECT SEQ_CUSTOMERS.CURRVAL FROM DUAL", "qpc.Add(\"CustomerId\"")]
        [InlineData(DatabaseType.MYSQL, "INSERT INTO CUSTOMERS (NAME) VALUES (@Name)", "UPDATE CUSTOMERS SET NAME=@Name WHERE CUSTOMER_ID=@CustomerId", "DELETE FROM CUSTOMERS WHERE CUSTOMER_ID=@CustomerId", "ExecuteScalar(\"SELECT LAST_INSERT_ID()\"", "SELECT COUNT(*) FROM CUSTOMERS WHERE CUSTOMER_ID=@CustomerId")]
        public void EachDatabaseCompilesManagersWithItsSql(DatabaseType db, string insert, string update, string delete, string select, string parameter)
        {
            Assembly assembly;
            string source = Generate(db, out assembly);

            // Generation starts from Order, yet the assembly holds exactly seven types.
            Assert.Equal(7, assembly.GetTypes().Length);
            // Type names join the namespace, the database type name and the entity name, for
            // example MYSQLOrderItemPersistenceManager, so an OrderItem manager exists even though
            // only Order was requested.
            Assert.NotNull(assembly.GetType("Minonex.ORM.PersistenceManagerImp." + db + "OrderItemPersistenceManager"));
            // Generate has already joined split string literals, so fragments match even where the
            // source splits them across concatenations.
            foreach (string text in new string[] { insert, update, delete, select, parameter })
            {
                Assert.Contains(text, source);
            }
        }

        [Fact]
        public void ACompilerMadeTypeInTheGlobalNamespaceGetsNoImportAndAnInterfaceNoReference()
        {
            // For this initializer the compiler adds <PrivateImplementationDetails> to the global
            // namespace of this assembly, which holds the entities.
            int[] steps = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // Precondition: the model assembly contains a type whose namespace is null. A using
            // directive built from that null namespace would read "using ;".
            Assert.Contains(typeof(Order).Assembly.GetTypes(), delegate(Type type) { return type.Namespace == null; });
            // Precondition: INamed is an interface in the same namespace as the entities.
            Assert.True(typeof(INamed).IsInterface && typeof(INamed).Namespace == typeof(Order).Namespace);

            Assembly assembly;
            // The source must have no empty using directive, and the manager type must still be
            // compiled.
            Assert.DoesNotContain("using ;", Generate(DatabaseType.MYSQL, out assembly));
            Assert.NotNull(assembly.GetType("Minonex.ORM.PersistenceManagerImp.MYSQLOrderPersistenceManager"));
        }

        [Fact]
        public void OracleManagersTakeNumbersAsDecimal()
        {
            Assembly assembly;
            string source = Generate(DatabaseType.Oracle, out assembly);
            // Oracle returns NUMBER values as decimal, so the generated code converts scalars with
            // Convert.ToInt32 rather than casting them.
            Assert.Contains("order.OrderId = Convert.ToInt32(this.ExecuteScaler(cmdText, null));", source);
            Assert.Contains("return (Convert.ToInt32(dao.ExecuteScalar(cmdText, qpc)) > 0);", source);
            // Parameter names keep '@' in caller code; the Oracle manager strips it from each
            // parameter before it runs.
            Assert.Contains("qpc[i].ParameterName = qpc[i].ParameterName.Replace(\"@\", \"\");", source);

            DatabaseProperty oracle = new DatabaseProperty();
            oracle.DatabaseType = DatabaseType.Oracle;
            oracle.ConnectionString = "Data Source=ORCL";
            // The manager is created by reflection from the generated type, with the Oracle
            // DatabaseProperty passed to its constructor.
            PersistenceManager<Order> pm = (PersistenceManager<Order>)Activator.CreateInstance(assembly.GetType("Minonex.ORM.PersistenceManagerImp.OracleOrderPersistenceManager"), oracle);
            QueryRole role = new QueryRole(typeof(Order), "o");
            List<RoleSqlStruct> structs = new List<RoleSqlStruct>();
            pm.GetRoleStruct(structs, role);
            // Select columns take the form alias.COLUMN AS "_alias_COLUMN". For alias o and column
            // ORDER_ID this gives o.ORDER_ID AS "_o_ORDER_ID".
            Assert.Contains("o.ORDER_ID AS \"_o_ORDER_ID\"", structs[0].Columns);

            // Every NUMBER column as System.Data.OracleClient returns it.
            DataTable table = new DataTable();
            // Reader column names follow the "_o_" alias form, so PopulateEntity can find them for
            // role o.
            table.Columns.Add("_o_TITLE");
            table.Columns.Add("_o_CREATED", typeof(DateTime));
            foreach (string column in new string[] { "ORDER_ID", "QUANTITY", "TOTAL", "PAID", "CUSTOMER_ID" })
                table.Columns.Add("_o_" + column, typeof(decimal));
            // Values follow the column order: TITLE, CREATED, then ORDER_ID 7, QUANTITY 3, TOTAL
            // 12.5, PAID 1 and CUSTOMER_ID 5, all as decimal.
            table.Rows.Add("numbers", new DateTime(2010, 8, 16), 7m, 3m, 12.5m, 1m, 5m);
            IDataReader reader = table.CreateDataReader();
            reader.Read();
            Order order = (Order)pm.PopulateEntity(reader, role);

            // Decimal 7 must become int 7, 1m must become Paid true, and CUSTOMER_ID 5 must become
            // a Customer that holds only its key.
            Assert.Equal(7, order.OrderId);
            Assert.Equal(3, order.Quantity);
            Assert.Equal(12.5m, order.Total);
            Assert.True(order.Paid);
            Assert.Equal(5, order.Customer.CustomerId);
        }

        /// <summary>
        /// Generates with source output on and returns the written source, long string literals
        /// joined again.
        /// </summary>
        internal static string Generate(DatabaseType db, out Assembly assembly)
        {
            // Each database type gets its own temp folder, so one dialect's output never
            // overwrites another's.
            string path = Path.Combine(Path.GetTempPath(), "minonex-src-" + db);
            Directory.CreateDirectory(path);
            // These settings are static and shared across the test run. The finally block resets
            // OutPutSourceCode even if generation throws, while SourceCodePath is left set.
            ApplicationConfiguration.OutPutSourceCode = true;
            ApplicationConfiguration.SourceCodePath = path;
            try
            {
                assembly = PersistenceManagerGeneratorFactory.Instance().CreatePersistenceManagerGenerator(typeof(Order), db).GeneratorPersistenceManager();
            }
            finally
            {
                ApplicationConfiguration.OutPutSourceCode = false;
            }
            // The generator writes one file per manager; this reads the one for Order, named after
            // the database type, for example MYSQLOrderPersistenceManager.cs.
            string source = File.ReadAllText(Path.Combine(path, db + "OrderPersistenceManager.cs"));
            // The pattern removes a closing quote, a plus and an opening quote, with any
            // whitespace between them. For example, "UPDATE CUSTOMERS " + "SET" becomes "UPDATE
            // CUSTOMERS SET".
            return Regex.Replace(source, "\"\\s*\\+\\s*\"", "");
        }
    }
}
