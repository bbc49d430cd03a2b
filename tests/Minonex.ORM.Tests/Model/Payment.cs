/*
 * Maps PAYMENTS rows with two plain int foreign keys; Account maps Outgoing on FROM_ACCOUNT_ID and
 * Incoming on TO_ACCOUNT_ID.
 */
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    [TableMap("PAYMENTS")]
    public class Payment
    {
        [ColumnMap("PAYMENT_ID", PrimaryKey = true, AutoIncrease = true)]
        public int PaymentId { get; set; }

        [ColumnMap("FROM_ACCOUNT_ID")]
        public int FromAccountId { get; set; }

        [ColumnMap("TO_ACCOUNT_ID")]
        public int ToAccountId { get; set; }
    }
}
