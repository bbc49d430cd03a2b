/*
 * Maps ORDER_NOTES rows whose ORDER_ID is a plain int, so a note holds the parent's key as a
 * number.
 */
using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    [TableMap("ORDER_NOTES")]
    public class OrderNote
    {
        [ColumnMap("NOTE_ID", PrimaryKey = true, AutoIncrease = true)]
        public int NoteId { get; set; }

        [ColumnMap("ORDER_ID")]
        public int OrderId { get; set; }

        [ColumnMap("NOTE_TEXT")]
        public string Text { get; set; }
    }
}
