namespace ApServerProvider.Tests
{
    /// <summary>
    /// The caller's header table that refuses a document number it already holds.
    /// </summary>
    public class UniqueDocTable : DocTable
    {
        public UniqueDocTable()
        {
            TabRecordExist.Add(new[] { "doc_no", "单号" });
        }
    }
}
