/*
 * Drops and recreates the model's tables in the "default" and "second" databases before any member
 * of this class is first used. Raw SQL helpers create a new data access object for each call and
 * close it even when the statement throws. Manager hands out persistence managers with IgnoreCache
 * switched on. NewOrder uses Manager to store a customer first and then an order that refers to
 * it.
 */
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// Creates the model's tables once per run in both configured databases, and gives tests their
    /// managers and raw SQL.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// One string holds every statement and is sent through Execute as a single command. Each
        /// table is dropped first, so auto-increment keys restart on every run.
        /// </summary>
        private const string Schema =
            "DROP TABLE IF EXISTS ORDER_NOTES, ORDER_ITEMS, ORDERS, CUSTOMERS, TAGS, PAYMENTS, ACCOUNTS;" +
            "CREATE TABLE CUSTOMERS (CUSTOMER_ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(100));" +
            "CREATE TABLE ORDERS (ORDER_ID INT AUTO_INCREMENT PRIMARY KEY, TITLE VARCHAR(100), QUANTITY INT, TOTAL DECIMAL(10,2), PAID TINYINT(1), CREATED DATETIME, CUSTOMER_ID INT);" +
            "CREATE TABLE ORDER_ITEMS (ITEM_ID INT AUTO_INCREMENT PRIMARY KEY, PRODUCT VARCHAR(100), ORDER_ID INT);" +
            "CREATE TABLE ORDER_NOTES (NOTE_ID INT AUTO_INCREMENT PRIMARY KEY, ORDER_ID INT, NOTE_TEXT VARCHAR(200));" +
            "CREATE TABLE TAGS (CODE VARCHAR(20) PRIMARY KEY, LABEL VARCHAR(100));" +
            "CREATE TABLE ACCOUNTS (ACCOUNT_ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(100));" +
            "CREATE TABLE PAYMENTS (PAYMENT_ID INT AUTO_INCREMENT PRIMARY KEY, FROM_ACCOUNT_ID INT, TO_ACCOUNT_ID INT);";

        static TestDatabase()
        {
            // If either call throws, the static constructor fails, and every later use of this
            // class throws TypeInitializationException for the rest of the run.
            Execute("default", Schema);
            Execute("second", Schema);
        }

        public static PersistenceManager<T> Manager<T>()
        {
            // Each call returns a new manager, so setting IgnoreCache on it does not affect other
            // managers.
            PersistenceManager<T> pm = PersistenceManagerFactory.Instance.Create<T>();
            pm.IgnoreCache = true;
            return pm;
        }

        public static object Scalar(string database, string sql)
        {
            DataAccess dao = DataAccessFactory.CreateDataAccess(ApplicationConfiguration.GetDatabaseProperty(database));
            dao.Open();
            try
            {
                return dao.ExecuteScalar(sql, null);
            }
            finally
            {
                // Closing in finally releases the connection even when the SQL fails.
                dao.Close();
            }
        }

        public static void Execute(string database, string sql)
        {
            DataAccess dao = DataAccessFactory.CreateDataAccess(ApplicationConfiguration.GetDatabaseProperty(database));
            dao.Open();
            try
            {
                dao.ExecuteNonQuery(CommandType.Text, sql, null);
            }
            finally
            {
                dao.Close();
            }
        }

        /// <summary>
        /// Returns a new collection holding one Int32 parameter, so callers cannot share or mutate
        /// each other's parameters.
        /// </summary>
        public static QueryParameterCollection Parameter(string name, int value)
        {
            QueryParameterCollection qpc = new QueryParameterCollection();
            qpc.Add(name, value, DbType.Int32);
            return qpc;
        }

        /// <summary>
        /// An order of a new customer, stored with its two notes.
        /// </summary>
        public static Order NewOrder(string title)
        {
            Customer customer = new Customer();
            customer.Name = "customer of " + title;
            // The customer is stored before the order, so the order's Customer already has a
            // stored identity when the order is persisted.
            Manager<Customer>().PersistNew(customer);

            Order order = new Order();
            order.Title = title;
            order.Quantity = 3;
            order.Total = 12.5m;
            order.Paid = true;
            order.Created = new System.DateTime(2010, 8, 16, 10, 30, 0);
            order.Customer = customer;
            order.Items = new System.Collections.Generic.List<OrderItem>();
            order.Notes = new System.Collections.Generic.List<OrderNote>();
            order.Notes.Add(new OrderNote());
            order.Notes.Add(new OrderNote());
            // IncludeChildren also stores the two blank notes, while the empty Items list adds no
            // rows.
            Manager<Order>().PersistNew(order, PersistOptions.IncludeChildren);
            return order;
        }
    }
}
