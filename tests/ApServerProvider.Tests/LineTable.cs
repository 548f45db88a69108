namespace ApServerProvider.Tests
{
    /// <summary>
    /// The caller's detail table: lines numbered 0001, 0002, ... within a document.
    /// </summary>
    public class LineTable : TableBase
    {
        public LineTable() : base(ClientLib.ApProxy)
        {
            TableName = "tst_line";
            TableKeys = "doc_no,seq_no";
            TableHKey = "doc_no";
            TabSeqKey = "doc_no";
            TabSeqNo = "seq_no";
        }
    }
}
