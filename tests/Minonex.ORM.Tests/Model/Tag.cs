using Minonex.ORM.Base;

namespace Minonex.ORM.Tests.Model
{
    /// <summary>
    /// A key given by the caller, without auto-increment.
    /// </summary>
    [TableMap("TAGS")]
    public class Tag
    {
        [ColumnMap("CODE", PrimaryKey = true)]
        public string Code { get; set; }

        [ColumnMap("LABEL")]
        public string Label { get; set; }
    }
}
