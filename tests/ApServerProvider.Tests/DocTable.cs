namespace ApServerProvider.Tests
{
    /// <summary>
    /// The caller's header table: documents numbered by date, confirmed by DoSure.
    /// </summary>
    public class DocTable : TableBase
    {
        public DocTable() : base(ClientLib.ApProxy)
        {
            TableName = "tst_doc";
            TableKeys = "doc_no";
            TableHKey = "doc_no";
        }
    }
}
