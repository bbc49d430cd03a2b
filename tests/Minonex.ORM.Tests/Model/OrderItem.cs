/*
 * Maps ORDER_ITEMS rows whose ORDER_ID is mapped as a reference to the parent Order object, not as
 * a number.
 */
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    [TableMap("ORDER_ITEMS")]
    public class OrderItem
    {
        [ColumnMap("ITEM_ID", PrimaryKey = true, AutoIncrease = true)]
        public int ItemId { get; set; }

        [ColumnMap("PRODUCT")]
        public string Product { get; set; }

        [ColumnMap("ORDER_ID")]
        public Order Order { get; set; }
    }
}
