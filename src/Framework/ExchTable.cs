/*
 * Holds one table's rows on the client, with a cursor, an edit mode, and the table, key and SQL
 * descriptions that travel with it. Rows arrive through the DataTable setter or Pack, both of
 * which reset the cursor. DBMove moves the cursor, and the indexer, GetString, ValueList and
 * AssignToDataTable read or write the row under it. PreInsert and PreUpdate change DataEditMode,
 * and Pack sets it back to Browser.
 */
using System;
using System.Data;
using ApServerProvider;

namespace Garravik.Framework
{
    /// <summary>
    /// 客户端与服务器交换的一个表的资料: 资料行、当前行与处理状态
    /// </summary>
    [Serializable]
    public class ExchTable
    {
        private DataTable _dataTable;
        /// <summary>
        /// Index into _dataTable.Rows: -1 is before the first row and Count is past the last, and
        /// Eof reports both.
        /// </summary>
        private int _row = -1;

        public DataTable DataSchema { get; set; }
        public string SqlString { get; set; }
        public SqlSplit SqlSplit { get; set; }
        public string TableName { get; set; }
        public string TableView { get; set; }
        public string TableHKey { get; set; }
        public string TableKeys { get; set; }
        public string TabSeqKey { get; set; }
        public string TabSeqNo { get; set; }
        public string TabSysId { get; set; }
        public string TabSysCode { get; set; }
        public string TabSysDate { get; set; }
        public string TabSysKey { get; set; }
        public string TabSysNo { get; set; }
        public TagEditMode DataEditMode { get; set; }

        public ExchTable()
        {
            // Starts with a SqlSplit fixed to the MSSql type, which uses block reads of 50 rows;
            // only assigning a new SqlSplit changes the type.
            SqlSplit = new SqlSplit(RemotingProxy.DatabaseTypes.MSSql);
        }

        public ExchTable(string tableName, string keyList) : this()
        {
            TableName = tableName;
            TableKeys = keyList;
        }

        /// <summary>
        /// 资料表,设置后第一行为当前行
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                // Count is read after the assignment, so it sees the new table; an empty or null
                // table leaves no current row.
                _row = Count > 0 ? 0 : -1;
            }
        }

        /// <summary>
        /// 资料行数
        /// </summary>
        public int Count
        {
            get { return _dataTable == null ? 0 : _dataTable.Rows.Count; }
        }

        /// <summary>
        /// 没有当前行
        /// </summary>
        public bool Eof
        {
            get { return _row < 0 || _row >= Count; }
        }

        /// <summary>
        /// 当前行的栏位值
        /// </summary>
        public object this[string column]
        {
            // Both accessors need a current row, because Rows[_row] throws while Eof is true. A
            // null written here is stored as DBNull.
            get { return _dataTable.Rows[_row][column]; }
            set { _dataTable.Rows[_row][column] = value ?? DBNull.Value; }
        }

        public string GetString(string column)
        {
            return this[column].ToString();
        }

        /// <summary>
        /// 当前行的多个栏位值,以逗号分隔
        /// </summary>
        public string ValueList(string keys)
        {
            // Keys are split on commas without trimming. "prog_no,form_no" gives
            // "EXAMPLE,frmOrder" on such a row, but "prog_no, form_no" looks for a column named "
            // form_no".
            return string.Join(",", Array.ConvertAll(keys.Split(','), k => GetString(k)));
        }

        /// <summary>
        /// 打包服务器读取的资料,供浏览
        /// </summary>
        public void Pack(DataTable dt)
        {
            Pack(dt, TagDBMoveMethod.First);
        }

        /// <summary>
        /// 打包按记录移动读取的区块: 向前移动时最后一行为当前行
        /// </summary>
        public void Pack(DataTable dt, TagDBMoveMethod method)
        {
            DataTable = dt;
            DataEditMode = TagEditMode.Browser;
            // SqlSplit returns backward blocks re-sorted ascending, so the last row is the one
            // nearest the starting key. Last sets the cursor to that row as well.
            if (method == TagDBMoveMethod.Prev || method == TagDBMoveMethod.Last)
            {
                DBMove(TagDBMoveMethod.Last);
            }
        }

        /// <summary>
        /// 新增一行为当前行
        /// </summary>
        public void PreInsert()
        {
            _dataTable.Rows.Add(_dataTable.NewRow());
            _row = Count - 1;
            DataEditMode = TagEditMode.Insert;
        }

        /// <summary>
        /// 当前行准备修改
        /// </summary>
        public void PreUpdate()
        {
            DataEditMode = TagEditMode.Edit;
        }

        /// <summary>
        /// 把DataRow中同名栏位的值复制到当前行
        /// </summary>
        public void AssignToDataTable(DataRow dr)
        {
            // Only columns that exist in both tables are copied, each through the indexer, so a
            // current row is required.
            foreach (DataColumn dc in dr.Table.Columns)
            {
                if (_dataTable.Columns.Contains(dc.ColumnName))
                {
                    this[dc.ColumnName] = dr[dc];
                }
            }
        }

        /// <summary>
        /// 记录移动;已保存的资料接受为当前资料
        /// </summary>
        public void DBMove(TagDBMoveMethod method)
        {
            // First and Last both give -1 on an empty table. Next stops at Count and Prev stops at
            // -1, so a cursor moved past an end stays there with Eof true. With 3 rows, Next from
            // row 2 gives min(3,3) = 3, and a second Next gives 3 again. Server2App and
            // CurrentSaveAndReFresh accept pending changes and leave the cursor unchanged.
            switch (method)
            {
                case TagDBMoveMethod.First:
                    _row = Count > 0 ? 0 : -1;
                    break;
                case TagDBMoveMethod.Last:
                    _row = Count - 1;
                    break;
                case TagDBMoveMethod.Next:
                    _row = Math.Min(_row + 1, Count);
                    break;
                case TagDBMoveMethod.Prev:
                    _row = Math.Max(_row - 1, -1);
                    break;
                default:
                    _dataTable.AcceptChanges();
                    break;
            }
        }
    }
}
