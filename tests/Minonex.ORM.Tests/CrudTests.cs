/*
 * Runs the generated managers end to end against the test database. The tests cover inserts with
 * and without auto-increment keys, full and partial updates, deletes, Attach, lookups by key and
 * through the cache, queries and counts, and DataRow conversion. TestDatabase.NewOrder gives a
 * saved order whose Notes and Customer the tests read. Load reads an order back by key and fails
 * the test if it is missing.
 */
using System;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;
using Xunit;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// The generated managers on MariaDB, through PersistenceManagerFactory.Instance.Create&lt;T&gt;().
    /// </summary>
    public class CrudTests
    {
        private static Order Load(int orderId)
        {
            Order order = new Order();
            order.OrderId = orderId;
            Assert.True(TestDatabase.Manager<Order>().FindByPrimaryKey(order));
            return order;
        }

        [Fact]
        public void PersistNewWritesTheNewKeyBackAndHandsItToPlainKeyChildren()
        {
            // The Notes were inserted with the order; each note carrying the order's OrderId shows
            // the new key was copied into the child foreign keys.
            Order order = TestDatabase.NewOrder("persist new");

            Assert.True(order.OrderId > 0);
            Assert.Equal(order.OrderId, order.Notes[0].OrderId);
            Assert.Equal(order.OrderId, order.Notes[1].OrderId);
            Assert.Equal("persist new", TestDatabase.Scalar("default", "SELECT TITLE FROM ORDERS WHERE ORDER_ID=" + order.OrderId));
        }

        [Fact]
        public void PersistNewWithoutAutoIncrementInsertsTheGivenKey()
        {
            Tag tag = new Tag();
            tag.Code = "given-key";
            tag.Label = "label";
            // Tag has no auto-increment key, so the code set here is the row's key.
            Assert.True(TestDatabase.Manager<Tag>().PersistNew(tag));

            Assert.Equal("label", TestDatabase.Scalar("default", "SELECT LABEL FROM TAGS WHERE CODE='given-key'"));
        }

        [Fact]
        public void PersistUpdatesEveryColumnOrOnlyTheNamedOnes()
        {
            Order order = TestDatabase.NewOrder("before");
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            order.Title = "named";
            order.Quantity = 99;
            // The partial update writes only Title, so Quantity stays at the 3 the order was
            // created with; the full Persist after it writes 99.
            Assert.True(pm.Persist(order, new string[] { "Title" }));
            Order loaded = Load(order.OrderId);
            Assert.Equal("named", loaded.Title);
            Assert.Equal(3, loaded.Quantity);

            Assert.True(pm.Persist(order));
            Assert.Equal(99, Load(order.OrderId).Quantity);

            order.Title = "never written";
            // An unknown property name throws, and Title staying "named" shows nothing from that
            // call reached the row.
            Assert.Throws<MinonexException>(delegate { pm.Persist(order, new string[] { "Title", "NoSuchProperty" }); });
            Assert.Equal("named", Load(order.OrderId).Title);
        }

        [Fact]
        public void DeleteRemovesTheEntityOrTheMatchingRowsOnly()
        {
            Order first = TestDatabase.NewOrder("delete one");
            Order second = TestDatabase.NewOrder("delete by filter");
            Order kept = TestDatabase.NewOrder("kept");
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();

            Assert.True(pm.Delete(first));
            // Delete with a filter removes only the rows matching the WHERE text and its
            // parameters.
            Assert.True(pm.Delete("ORDER_ID=@id", TestDatabase.Parameter("@id", second.OrderId)));

            Assert.False(pm.IsExsist(first));
            Assert.False(pm.IsExsist(second));
            Assert.True(pm.IsExsist(kept));
        }

        [Fact]
        public void AttachInsertsAMissingKeyAndUpdatesAPresentOne()
        {
            PersistenceManager<Tag> pm = TestDatabase.Manager<Tag>();
            Tag tag = new Tag();
            tag.Code = "attach";
            tag.Label = "inserted";

            Assert.False(pm.IsExsist(tag));
            // Attach inserts when the key is missing and updates when it is present; a single row
            // with the new label shows the second call updated.
            Assert.True(pm.Attach(tag));
            Assert.True(pm.IsExsist(tag));
            tag.Label = "updated";
            Assert.True(pm.Attach(tag));

            Assert.Equal(1L, TestDatabase.Scalar("default", "SELECT COUNT(*) FROM TAGS WHERE CODE='attach'"));
            Assert.Equal("updated", TestDatabase.Scalar("default", "SELECT LABEL FROM TAGS WHERE CODE='attach'"));
        }

        [Fact]
        public void FindByPrimaryKeyReadsTheRowTheCacheOrNothing()
        {
            Order order = TestDatabase.NewOrder("find");
            Order loaded = Load(order.OrderId);
            Assert.Equal("find", loaded.Title);
            Assert.Equal(order.Customer.CustomerId, loaded.Customer.CustomerId);

            // This manager comes straight from the factory and uses the cache. PersistNew cached
            // the tag, so after its row is deleted directly, FindByPrimaryKey still returns it.
            PersistenceManager<Tag> cached = PersistenceManagerFactory.Instance.Create<Tag>();
            Tag tag = new Tag();
            tag.Code = "cached";
            tag.Label = "from cache";
            cached.PersistNew(tag);
            TestDatabase.Execute("default", "DELETE FROM TAGS WHERE CODE='cached'");
            Tag found = new Tag();
            found.Code = "cached";
            Assert.True(cached.FindByPrimaryKey(found));
            Assert.Equal("from cache", found.Label);

            Order missing = new Order();
            // No row has key -1, so FindByPrimaryKey returns false.
            missing.OrderId = -1;
            Assert.False(TestDatabase.Manager<Order>().FindByPrimaryKey(missing));
        }

        [Fact]
        public void QueriesAndCountsWithAndWithoutFilter()
        {
            Order order = TestDatabase.NewOrder("query");
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();
            int all = Convert.ToInt32(TestDatabase.Scalar("default", "SELECT COUNT(*) FROM ORDERS"));

            // Null, whitespace-only and empty filters all count as no filter, so each returns
            // every row.
            Assert.Equal(all, pm.QueryObjects().Count);
            Assert.Equal(all, pm.QueryObjects(null, null).Count);
            Assert.Equal(all, pm.QueryObjects("  ", null).Count);
            EntityList<Order> filtered = pm.QueryObjects("ORDER_ID=@id", TestDatabase.Parameter("@id", order.OrderId));
            Assert.Equal("query", Assert.Single(filtered).Title);
            // QueryObjectsWithSql takes a complete statement rather than a filter.
            Assert.Single(pm.QueryObjectsWithSql("SELECT * FROM ORDERS WHERE ORDER_ID=@id", TestDatabase.Parameter("@id", order.OrderId)));

            Assert.Equal(all, pm.GetRecordCount(null, null));
            Assert.Equal(1, pm.GetRecordCount("ORDER_ID=@id", TestDatabase.Parameter("@id", order.OrderId)));
            Assert.Equal(all, pm.QueryObjectCount("", null));
            Assert.Equal(1, pm.QueryObjectCount("ORDER_ID=@id", TestDatabase.Parameter("@id", order.OrderId)));
        }

        [Fact]
        public void DataRowRoundTripSkipsMissingColumns()
        {
            Order order = TestDatabase.NewOrder("data row");
            PersistenceManager<Order> pm = TestDatabase.Manager<Order>();
            DataTable table = new DataTable();
            // The table has no QUANTITY column, so ConvertFromDataRow leaves copy.Quantity at 7.
            // CUSTOMER_ID carries the reference object's key in both directions.
            foreach (string column in new string[] { "ORDER_ID", "TITLE", "TOTAL", "PAID", "CUSTOMER_ID" })
                table.Columns.Add(column);
            // Columns added by name are strings; these are typed to match the properties they map
            // to.
            table.Columns["ORDER_ID"].DataType = typeof(int);
            table.Columns["TOTAL"].DataType = typeof(decimal);
            table.Columns["PAID"].DataType = typeof(bool);
            table.Columns["CUSTOMER_ID"].DataType = typeof(int);
            DataRow row = table.NewRow();

            pm.ConvertToDataRow(order, row);
            Order copy = new Order();
            copy.Quantity = 7;
            pm.ConvertFromDataRow(copy, row);

            Assert.Equal(order.OrderId, copy.OrderId);
            Assert.Equal("data row", copy.Title);
            Assert.Equal(12.5m, copy.Total);
            Assert.True(copy.Paid);
            Assert.Equal(order.Customer.CustomerId, copy.Customer.CustomerId);
            Assert.Equal(7, copy.Quantity);
        }

        [Fact]
        public void NullColumnLeavesThePropertyAndTypedValuesComeBackEqual()
        {
            Order order = TestDatabase.NewOrder("typed");
            // NULL in TITLE and QUANTITY must leave the preset "kept" and 5 on the loaded entity.
            // The decimal, bool and DateTime columns must still read back with the values the
            // order was created with.
            TestDatabase.Execute("default", "UPDATE ORDERS SET QUANTITY=NULL, TITLE=NULL WHERE ORDER_ID=" + order.OrderId);

            Order loaded = new Order();
            loaded.OrderId = order.OrderId;
            loaded.Title = "kept";
            loaded.Quantity = 5;
            Assert.True(TestDatabase.Manager<Order>().FindByPrimaryKey(loaded));

            Assert.Equal("kept", loaded.Title);
            Assert.Equal(5, loaded.Quantity);
            Assert.Equal(12.5m, loaded.Total);
            Assert.True(loaded.Paid);
            Assert.Equal(new DateTime(2010, 8, 16, 10, 30, 0), loaded.Created);
        }
    }
}
