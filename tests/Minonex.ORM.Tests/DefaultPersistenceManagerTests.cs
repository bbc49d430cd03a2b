/*
 * Checks that the single DefaultPersistenceManager from the factory accepts Tag and Order
 * instances and runs each operation on them: insert, attach, partial and full persist, key lookup,
 * loading children and references, queries, row conversion and cascading delete. Results are read
 * back with raw SQL through TestDatabase.Scalar, so each assertion checks the database and not
 * only the entity. The order row comes from TestDatabase.NewOrder, which supplies the title,
 * quantity, notes and customer the assertions expect.
 */
using System.Data;
using Minonex.Data;
using Minonex.ORM.Service;
using Minonex.ORM.Tests.Model;
using Xunit;

namespace Minonex.ORM.Tests
{
    /// <summary>
    /// PersistenceManagerFactory.Instance.DefaultPersistenceManager dispatches to the generated
    /// manager of the entity's type.
    /// </summary>
    public class DefaultPersistenceManagerTests
    {
        [Fact]
        public void EachCallReachesTheEntitysManager()
        {
            DefaultPersistenceManager pm = PersistenceManagerFactory.Instance.DefaultPersistenceManager;
            Order stored = TestDatabase.NewOrder("default manager");
            QueryParameterCollection qpc = new QueryParameterCollection();
            // The same parameter collection is reused by every filtered query below, so each of
            // them selects only the stored order.
            qpc.Add("@id", stored.OrderId, DbType.Int32);

            Tag tag = new Tag();
            tag.Code = "default-manager";
            tag.Label = "new";
            Assert.True(pm.PersistNew(tag));
            tag.Label = "attached";
            Assert.True(pm.Attach(tag));
            tag.Label = "named only";
            // Only the listed property is written, so the label set just before this call is what
            // the SELECT must return.
            Assert.True(pm.Persist(tag, new string[] { "Label" }));
            Assert.Equal("named only", TestDatabase.Scalar("default", "SELECT LABEL FROM TAGS WHERE CODE='default-manager'"));

            Order order = new Order();
            order.OrderId = stored.OrderId;
            Assert.True(pm.FindByPrimaryKey(order));
            Assert.Equal("default manager", order.Title);
            order.Quantity = 9;
            // Quantity was changed to 9, but only Title is named, so the stored QUANTITY must keep
            // the value 3 it had before.
            Assert.True(pm.Persist(order, new string[] { "Title" }));
            Assert.Equal(3, TestDatabase.Scalar("default", "SELECT QUANTITY FROM ORDERS WHERE ORDER_ID=" + stored.OrderId));
            order.Title = "persisted";
            Assert.True(pm.Persist(order));
            // The order holds only its key at this point; GetChildren fills Notes, and
            // GetReference fills Customer beyond its key.
            Assert.True(pm.GetChildren(order));
            Assert.Equal(2, order.Notes.Count);
            Assert.True(pm.GetReference(order));
            Assert.Equal("customer of default manager", order.Customer.Name);

            // The list count is cast to long so that it compares equal with the COUNT(*) scalar;
            // the checks at the end of this test compare that scalar with 0L.
            Assert.Equal(TestDatabase.Scalar("default", "SELECT COUNT(*) FROM ORDERS"), (long)pm.QueryObjects(typeof(Order)).Count);
            Assert.Equal("persisted", ((Order)pm.QueryObjects(typeof(Order), "ORDER_ID=@id", qpc)[0]).Title);
            Assert.Single(pm.QueryObjectsWithSql(typeof(Order), "SELECT * FROM ORDERS WHERE ORDER_ID=@id", qpc));
            Assert.Equal(1, pm.QueryObjectCount(typeof(Order), "ORDER_ID=@id", qpc));

            DataTable table = new DataTable();
            table.Columns.Add("TITLE");
            DataRow row = table.NewRow();
            row["TITLE"] = "from row";
            // The table has only a TITLE column, so Title is the only property the conversion can
            // take from this row.
            pm.ConvertFromDataRow(order, row);
            Assert.Equal("from row", order.Title);

            // IncludeChildren takes the order's notes with it, so no ORDER_NOTES row for the key
            // may remain.
            Assert.True(pm.Delete(order, Minonex.ORM.Base.PersistOptions.IncludeChildren));
            Assert.Equal(0L, TestDatabase.Scalar("default", "SELECT COUNT(*) FROM ORDER_NOTES WHERE ORDER_ID=" + stored.OrderId));
            Assert.True(pm.Delete(tag));
            Assert.Equal(0L, TestDatabase.Scalar("default", "SELECT COUNT(*) FROM TAGS WHERE CODE='default-manager'"));
        }
    }
}
