using System.Collections.Generic;
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    /// <summary>
    /// Two child collections of one child type, each on its own foreign key.
    /// </summary>
    [TableMap("ACCOUNTS")]
    public class Account : INamed
    {
        [ColumnMap("ACCOUNT_ID", PrimaryKey = true, AutoIncrease = true)]
        public int AccountId { get; set; }

        [ColumnMap("NAME")]
        public string Name { get; set; }

        [ColumnMap("FROM_ACCOUNT_ID")]
        public List<Payment> Outgoing { get; set; }

        [ColumnMap("TO_ACCOUNT_ID")]
        public List<Payment> Incoming { get; set; }
    }
}
