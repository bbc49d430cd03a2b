/*
 * Runs PersistenceManager<Order> and related managers against the default database. A helper
 * builds and stores an order graph under a chosen option, and each test checks the result with raw
 * COUNT and SELECT queries. The tests cover which parts of the graph PersistNew, Persist,
 * FindByPrimaryKey and Delete write, read or remove for each option; the explicit loaders
 * GetChildren, GetChild and GetReference; managers for related types; two child lists of one type
 * on different keys; and the MinonexException thrown for types that are not related. Each test
 * stores its own rows, so tests do not depend on one another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Tests.Model;
using Xunit;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// Children, references, options and cascades on MariaDB: an order with three items (which map
    /// the order back), notes (which hold its key) and a customer.
    /// </summary>
    public class RelationTests
    {
        /// <summary>
        /// Builds an order with a new customer, three items that point back at it and one empty
        /// note, then stores it under the given option. The returned order has its key set, which
        /// the tests use in their queries.
        /// </summary>
        private static Order NewOrderWithItems(string title, PersistOptions option)
        {
            Customer customer = new Customer();
            customer.Name = "customer of " + title;
            // The order row is written before a cascaded reference gets its key, so a reference
            // that the order's foreign key must point at is stored first.
            if (option == PersistOptions.IncludeChildren)
                TestDatabase.Manager<Customer>().PersistNew(customer);
            Order order = new Order();
            order.Title = title;
            order.Customer = customer;
            order.Items = new List<OrderItem>();
            for (int i = 0; i < 3; i++)
            {
                OrderItem item = new OrderItem();
                item.Product = title + " " + i;
                item.Order = order;
                order.Items.Add(item);
            }
            order.Notes = new List<OrderNote>();
            // The note is given neither text nor ORDER_ID; the count checks expect the stored note
            // to carry the parent's key.
            order.Notes.Add(new OrderNote());
            Assert.True(TestDatabase.Manager<Order>().PersistNew(order, option));
            return order;
        }

        /// <summary>
        /// Converts the scalar to long; int expected values such as 3 widen to long, so the
        /// comparisons hold.
        /// </summary>
        private static long Count(string sql)
        {
            return Convert.ToInt64(TestDatabase.Scalar("default", sql));
        }

        [Fact]
        public void PersistNewAndPersistWriteChildrenAndReferenceByOption()
        {
            // IncludeChildren writes all three items and the one note for the new order key.
            Order children = NewOrderWithItems("children", PersistOptions.IncludeChildren);
            Assert.Equal(3, Count("SELECT COUNT(*) FROM ORDER_ITEMS WHERE ORDER_ID=" + children.OrderId));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM ORDER_NOTES WHERE ORDER_ID=" + children.OrderId));

            // IncludeReference writes the customer but no items, so the item count for this order
            // is 0.
            Order reference = NewOrderWithItems("reference", PersistOptions.IncludeReference);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ORDER_ITEMS WHERE ORDER_ID=" + reference.OrderId));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM CUSTOMERS WHERE CUSTOMER_ID=" + reference.Customer.CustomerId));

            // Full writes both; a customer key above 0 shows the reference was inserted.
            Order full = NewOrderWithItems("full", PersistOptions.Full);
            Assert.Equal(3, Count("SELECT COUNT(*) FROM ORDER_ITEMS WHERE ORDER_ID=" + full.OrderId));
            Assert.True(full.Customer.CustomerId > 0);

            full.Items[0].Product = "changed item";
            full.Customer.Name = "changed customer";
            // Persist with Full updates the changed item and the changed customer in the same
            // call.
            Assert.True(TestDatabase.Manager<Order>().Persist(full, PersistOptions.Full));
            Assert.Equal("changed item", TestDatabase.Scalar("default", "SELECT PRODUCT FROM ORDER_ITEMS WHERE ITEM_ID=" + full.Items[0].ItemId));
            Assert.Equal("changed customer", TestDatabase.Scalar("default", "SELECT NAME FROM CUSTOMERS WHERE CUSTOMER_ID=" + full.Customer.CustomerId));
        }

        [Fact]
        public void FindByPrimaryKeyFillsChildrenAndReferenceByOption()
        {
            Order stored = NewOrderWithItems("find with option", PersistOptions.IncludeChildren);
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            Order children = new Order();
            children.OrderId = stored.OrderId;
            // IncludeChildren fills Items, but Customer is left with only its key, so its Name
            // stays null.
            pm.FindByPrimaryKey(children, PersistOptions.IncludeChildren);
            Assert.Equal(3, children.Items.Count);
            Assert.Null(children.Customer.Name);

            Order full = new Order();
            full.OrderId = stored.OrderId;
            pm.FindByPrimaryKey(full, PersistOptions.Full);
            Assert.Equal(3, full.Items.Count);
            Assert.Single(full.Notes);
            Assert.Equal("customer of find with option", full.Customer.Name);

            Order missing = new Order();
            missing.OrderId = -1;
            // A key with no row returns false and leaves the child list null, even under Full.
            Assert.False(pm.FindByPrimaryKey(missing, PersistOptions.Full));
            Assert.Null(missing.Items);
        }

        [Fact]
        public void GetChildrenAndGetChildLoadChildrenPointingBackAtTheParent()
        {
            Order stored = NewOrderWithItems("get children", PersistOptions.IncludeChildren);
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            Order order = new Order();
            order.OrderId = stored.OrderId;
            // Each loaded item's Order is the instance passed in, not a copy, and each note
            // receives the key as a plain int.
            Assert.True(pm.GetChildren(order));
            Assert.Equal(3, order.Items.Count);
            Assert.Same(order, order.Items[2].Order);
            Assert.Equal(stored.OrderId, order.Notes[0].OrderId);

            order.Items = null;
            // GetChild with a type reloads only the collection of that child type.
            Assert.True(pm.GetChild(order, typeof(OrderItem)));
            Assert.Equal(3, order.Items.Count);

            // The generic form returns the same list it assigns to Items.
            List<OrderItem> items = (List<OrderItem>)pm.GetChild<OrderItem>(order);
            Assert.Same(order.Items, items);
            Assert.Same(order, items[0].Order);

            // Customer is a reference of Order, not a child collection, and Tag is not related at
            // all, so both requests throw.
            Assert.Throws<MinonexException>(delegate { pm.GetChild(order, typeof(Customer)); });
            Assert.Throws<MinonexException>(delegate { pm.GetChild<Tag>(order); });
        }

        [Fact]
        public void GetReferenceLoadsTheReferencedRowByForeignKey()
        {
            Order stored = NewOrderWithItems("get reference", PersistOptions.IncludeChildren);
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            // Each GetReference form starts from a freshly found order, so the customer name seen
            // afterwards comes from that call.
            Order order = Find(pm, stored.OrderId);
            Assert.True(pm.GetReference(order));
            Assert.Equal("customer of get reference", order.Customer.Name);
            order = Find(pm, stored.OrderId);
            Assert.True(pm.GetReference(order, typeof(Customer)));
            Assert.Equal("customer of get reference", order.Customer.Name);
            Customer customer = (Customer)pm.GetReference<Customer>(Find(pm, stored.OrderId));
            Assert.Equal("customer of get reference", customer.Name);

            // Tag is not referenced by Order, so both forms throw.
            Assert.Throws<MinonexException>(delegate { pm.GetReference(order, typeof(Tag)); });
            Assert.Throws<MinonexException>(delegate { pm.GetReference<Tag>(order); });
        }

        /// <summary>
        /// Returns the order even when no row matches, because FindByPrimaryKey's result is not
        /// checked.
        /// </summary>
        private static Order Find(PersistenceManager<Order> pm, int orderId)
        {
            Order order = new Order();
            order.OrderId = orderId;
            pm.FindByPrimaryKey(order);
            return order;
        }

        [Fact]
        public void GetPersistenceManagerGivesTheRelatedTypesManager()
        {
            Order stored = NewOrderWithItems("related manager", PersistOptions.IncludeChildren);
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            PersistenceManager<OrderItem> items = pm.GetPersistenceManager<OrderItem>();
            // A filter with no parameters takes a null collection; the key is written into the
            // filter text.
            Assert.Equal(3, items.QueryObjects("ORDER_ID=" + stored.OrderId, null).Count);
            PersistenceManager<Customer> customers = pm.GetPersistenceManager<Customer>();
            Assert.True(customers.IsExsist(stored.Customer));

            // Only types related to Order get a manager; Tag throws.
            Assert.Throws<MinonexException>(delegate { pm.GetPersistenceManager<Tag>(); });
        }

        [Fact]
        public void TwoCollectionsOfOneChildTypeKeepToTheirOwnForeignKeys()
        {
            Account account = new Account();
            account.Name = "two collections";
            account.Outgoing = new List<Payment>();
            account.Outgoing.Add(new Payment());
            account.Incoming = new List<Payment>();
            account.Incoming.Add(new Payment());
            account.Incoming.Add(new Payment());
            // Each payment's key is set by the ColumnMap of the list that holds it, so the two
            // Incoming payments get TO_ACCOUNT_ID and the one Outgoing payment gets
            // FROM_ACCOUNT_ID.
            Assert.True(TestDatabase.Manager<Account>().PersistNew(account, PersistOptions.IncludeChildren));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM PAYMENTS WHERE TO_ACCOUNT_ID=" + account.AccountId));

            Account loaded = new Account();
            loaded.AccountId = account.AccountId;
            Assert.True(TestDatabase.Manager<Account>().GetChildren(loaded));
            // Loading fills each list by its own column, so Outgoing holds only the payment stored
            // through it.
            Assert.Equal(account.Outgoing[0].PaymentId, Assert.Single(loaded.Outgoing).PaymentId);
            Assert.Equal(2, loaded.Incoming.Count);
        }

        [Fact]
        public void DeleteChildAndCascadingDeletes()
        {
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();
            Order order = NewOrderWithItems("delete child", PersistOptions.IncludeChildren);
            // DeleteChild returns the number of rows removed: 3 items. A customer has no OrderItem
            // children, so the second call returns 0.
            Assert.Equal(3, pm.DeleteChild(order, typeof(OrderItem)));
            Assert.Equal(0, TestDatabase.Manager<Customer>().DeleteChild(order.Customer, typeof(OrderItem)));

            Order children = NewOrderWithItems("delete children", PersistOptions.IncludeChildren);
            // With the items' foreign key enforced, they must go before their order.
            TestDatabase.Execute("default", "SET foreign_key_checks=0; ALTER TABLE ORDER_ITEMS ADD CONSTRAINT ITEMS_ORDER FOREIGN KEY (ORDER_ID) REFERENCES ORDERS (ORDER_ID); SET foreign_key_checks=1");
            try
            {
                Assert.True(pm.Delete(children, PersistOptions.IncludeChildren));
            }
            finally
            {
                // The constraint is dropped even if the delete fails. This matters for the
                // IncludeReference case below, which leaves items behind after deleting their
                // order.
                TestDatabase.Execute("default", "ALTER TABLE ORDER_ITEMS DROP FOREIGN KEY ITEMS_ORDER");
            }
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ORDERS WHERE ORDER_ID=" + children.OrderId));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ORDER_NOTES WHERE ORDER_ID=" + children.OrderId));
            // IncludeChildren does not cascade to the reference, so the customer row remains.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM CUSTOMERS WHERE CUSTOMER_ID=" + children.Customer.CustomerId));

            Order reference = NewOrderWithItems("delete reference", PersistOptions.IncludeChildren);
            // IncludeReference removes the order and its customer but leaves its three items.
            Assert.True(pm.Delete(reference, PersistOptions.IncludeReference));
            Assert.Equal(3, Count("SELECT COUNT(*) FROM ORDER_ITEMS WHERE ORDER_ID=" + reference.OrderId));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM CUSTOMERS WHERE CUSTOMER_ID=" + reference.Customer.CustomerId));

            Order first = NewOrderWithItems("delete by filter", PersistOptions.IncludeChildren);
            Order second = NewOrderWithItems("delete by filter", PersistOptions.IncludeChildren);
            QueryParameterCollection qpc = new QueryParameterCollection();
            qpc.Add("@title", "delete by filter", DbType.String);
            // Both orders share the title, so the filter matches two roots; Full removes their
            // items and their customers too.
            Assert.True(pm.Delete("TITLE=@title", qpc, PersistOptions.Full));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ORDERS WHERE TITLE='delete by filter'"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ORDER_ITEMS WHERE ORDER_ID IN (" + first.OrderId + "," + second.OrderId + ")"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM CUSTOMERS WHERE CUSTOMER_ID IN (" + first.Customer.CustomerId + "," + second.Customer.CustomerId + ")"));
        }
    }
}
