/*
 * Holds one foreign-key link as six public, writable strings. The constructor copies them from its
 * arguments in order, with no parsing or checks.
 */
namespace Garravik.Framework
{
    /// <summary>
    /// 外键关联表的描述(tbxml 中的 keyref)
    /// </summary>
    public class FKeyTbl
    {
        public string FKeys;
        public string FKTable;
        public string FKval;
        public string TblKeys;
        public string FKbfilter;
        public string FKafilter;

        public FKeyTbl(string keys, string table, string vals, string tblKeys, string fkbFilter, string fkaFilter)
        {
            FKeys = keys;
            FKTable = table;
            FKval = vals;
            TblKeys = tblKeys;
            FKbfilter = fkbFilter;
            FKafilter = fkaFilter;
        }
    }
}
