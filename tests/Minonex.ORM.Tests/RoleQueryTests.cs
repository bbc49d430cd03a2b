/*
 * A static constructor seeds one customer with two orders, the first with two items and the second
 * with one. The tests build a role tree of orders, their customer and their items, then run single
 * joined queries over it. They check the entities returned, grouping and shared reference
 * instances, the raw joined DataTable, the column structs from GetRoleStruct, and PopulateEntity
 * on a reader the caller opened. The tests go through the Order manager and through the
 * DefaultPersistenceManager, and they filter by the stored customer or order key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;
using Xunit;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// One joined query over a role tree: orders (o), their customer (c) and their items (i).
    /// </summary>
    public class RoleQueryTests
    {
        /// <summary>
        /// Set once by the static constructor and used as filter values by every test.
        /// </summary>
        private static int customerId;
        private static int firstOrderId;

        /// <summary>
        /// The customer is stored first, because the orders are stored with IncludeChildren only.
        /// The item loop runs i from 0 to 1-n: n=0 gives "role item 00" and "role item 01", and n=1
        /// gives "role item 10".
        /// </summary>
        static RoleQueryTests()
        {
            Customer customer = new Customer();
            customer.Name = "role customer";
            TestDatabase.Manager<Customer>().PersistNew(customer);
            customerId = customer.CustomerId;
            for (int n = 0; n < 2; n++)
            {
                Order order = new Order();
                order.Title = "role order " + n;
                order.Customer = customer;
                order.Items = new List<OrderItem>();
                for (int i = 0; i <= 1 - n; i++)
                {
                    OrderItem item = new OrderItem();
                    item.Product = "role item " + n + i;
                    item.Order = order;
                    order.Items.Add(item);
                }
                // An empty note list, so no ORDER_NOTES rows are written.
                order.Notes = new List<OrderNote>();
                TestDatabase.Manager<Order>().PersistNew(order, PersistOptions.IncludeChildren);
                if (n == 0)
                    firstOrderId = order.OrderId;
            }
        }

        /// <summary>
        /// Root role o has a reference role c on property Customer and a sub role i on property
        /// Items. cachedCustomer decides whether the reference rows of different roots share one
        /// Customer instance.
        /// </summary>
        private static QueryRole Roles(bool cachedCustomer)
        {
            QueryRole orders = new QueryRole(typeof(Order), "o");
            QueryRole customer = new QueryRole(typeof(Customer), "c");
            customer.IsReference = true;
            customer.IsCached = cachedCustomer;
            customer.PropertyInRealton = "Customer";
            QueryRole items = new QueryRole(typeof(OrderItem), "i");
            items.IsSub = true;
            items.PropertyInRealton = "Items";
            orders.RelationRoles.Add(customer);
            orders.RelationRoles.Add(items);
            return orders;
        }

        [Fact]
        public void RootsComeOnceWithReferenceAndEveryJoinedChild()
        {
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();
            EntityList<Order> orders = pm.QueryObjects(Roles(false), "o.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId));

            // Three joined rows, one per item, collapse into two roots, and each root gets only
            // its own items.
            Assert.Equal(2, orders.Count);
            Assert.Equal("role order 0", orders[0].Title);
            Assert.Equal("role customer", orders[0].Customer.Name);
            Assert.Equal(2, orders[0].Items.Count);
            Assert.Equal("role item 01", orders[0].Items[1].Product);
            Assert.Single(orders[1].Items);
            // Without caching, each root gets its own Customer object even though both rows carry
            // the same customer.
            Assert.NotSame(orders[0].Customer, orders[1].Customer);

            // Filtering by order key yields one root, with its two joined item rows merged into
            // it.
            Assert.Single(pm.QueryObjects(Roles(false), "o.ORDER_ID=@id", TestDatabase.Parameter("@id", firstOrderId)));
        }

        [Fact]
        public void CachedReferenceRoleSharesOneInstance()
        {
            EntityList<Order> orders = TestDatabase.Manager<Order>().QueryObjects(Roles(true), "o.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId));

            // With IsCached set, both orders hold the same Customer instance.
            Assert.Same(orders[0].Customer, orders[1].Customer);
        }

        [Fact]
        public void QueryTableReturnsTheJoinedRows()
        {
            DataTable table = TestDatabase.Manager<Order>().QueryTable(Roles(false), "o.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId));

            // Rows are not grouped: one per item, with the customer columns repeated on each.
            // Columns are named "_alias_COLUMN", so _c_NAME is the customer name.
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("role customer", table.Rows[2]["_c_NAME"]);
            Assert.Equal(firstOrderId, table.Rows[0]["_o_ORDER_ID"]);
            Assert.True(table.Columns.Contains("_i_PRODUCT"));
        }

        [Fact]
        public void PopulateEntityFillsOneEntityFromACallersReader()
        {
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();
            QueryRole role = new QueryRole(typeof(Order), "o");
            List<RoleSqlStruct> structs = new List<RoleSqlStruct>();
            // GetRoleStruct appends one struct for role o; its Columns already carry the o alias.
            pm.GetRoleStruct(structs, role);

            DataAccess dao = DataAccessFactory.CreateDataAccess(ApplicationConfiguration.DefaultDatabaseProperty);
            dao.Open();
            // The FROM alias must be "o" to match the column prefixes from the struct.
            IDataReader reader = dao.ExecuteReader("SELECT " + string.Join(",", structs[0].Columns.ToArray()) + " FROM ORDERS o WHERE o.ORDER_ID=@id", TestDatabase.Parameter("@id", firstOrderId));
            Assert.True(reader.Read());
            Order order = (Order)pm.PopulateEntity(reader, role);
            reader.Close();
            dao.Close();

            Assert.Equal(firstOrderId, order.OrderId);
            Assert.Equal("role order 0", order.Title);
            // The customer is filled with only its key, from CUSTOMER_ID.
            Assert.Equal(customerId, order.Customer.CustomerId);
        }

        [Fact]
        public void DefaultPersistenceManagerReachesTheRoleQueries()
        {
            DefaultPersistenceManager pm = PersistenceManagerFactory.Instance.DefaultPersistenceManager;
            QueryRole roles = Roles(false);

            IList orders = pm.QueryObjects(roles, "o.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId));
            Assert.Equal(2, ((Order)orders[0]).Items.Count);
            Assert.Equal(3, pm.QueryTable(roles, "o.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId)).Rows.Count);

            List<RoleSqlStruct> structs = new List<RoleSqlStruct>();
            pm.GetRoleStruct(structs, roles);
            // One struct per role in tree order: o, c, i. The item join compares the child's
            // foreign key with the parent's key.
            Assert.Equal(3, structs.Count);
            Assert.Equal("i.ORDER_ID=o.ORDER_ID", structs[2].JoinCondition);

            DataAccess dao = DataAccessFactory.CreateDataAccess(ApplicationConfiguration.DefaultDatabaseProperty);
            dao.Open();
            IDataReader reader = dao.ExecuteReader("SELECT " + string.Join(",", structs[1].Columns.ToArray()) + " FROM CUSTOMERS c WHERE c.CUSTOMER_ID=@c", TestDatabase.Parameter("@c", customerId));
            reader.Read();
            // Passing the customer role makes PopulateEntity build a Customer from the "_c_"
            // columns.
            Customer customer = (Customer)pm.PopulateEntity(reader, roles.RelationRoles[0]);
            reader.Close();
            dao.Close();
            Assert.Equal("role customer", customer.Name);
        }
    }
}
