using System;
using System.Collections.Generic;
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    [TableMap("ORDERS")]
    public class Order
    {
        [ColumnMap("ORDER_ID", PrimaryKey = true, AutoIncrease = true)]
        public int OrderId { get; set; }

        [ColumnMap("TITLE")]
        public string Title { get; set; }

        [ColumnMap("QUANTITY")]
        public int Quantity { get; set; }

        [ColumnMap("TOTAL")]
        public decimal Total { get; set; }

        [ColumnMap("PAID")]
        public bool Paid { get; set; }

        [ColumnMap("CREATED")]
        public DateTime Created { get; set; }

        /// <summary>
        /// Many-to-one reference.
        /// </summary>
        [ColumnMap("CUSTOMER_ID")]
        public Customer Customer { get; set; }

        /// <summary>
        /// Children that map the parent back as a reference.
        /// </summary>
        [ColumnMap("ORDER_ID")]
        public List<OrderItem> Items { get; set; }

        /// <summary>
        /// Children that hold the parent's key as a plain property.
        /// </summary>
        [ColumnMap("ORDER_ID")]
        public List<OrderNote> Notes { get; set; }
    }
}
