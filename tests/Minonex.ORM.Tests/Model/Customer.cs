/*
 * Maps CUSTOMERS rows with an auto-increment key; Order references a customer through CUSTOMER_ID.
 */
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    [TableMap("CUSTOMERS")]
    public class Customer
    {
        [ColumnMap("CUSTOMER_ID", PrimaryKey = true, AutoIncrease = true)]
        public int CustomerId { get; set; }

        [ColumnMap("NAME")]
        public string Name { get; set; }
    }
}
