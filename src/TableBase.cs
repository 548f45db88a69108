/*
 * Provides the abstract base for table objects that read, save and delete the rows of one database
 * table, or of a view over it, by building SQL strings and sending them through a RemotingProxy or
 * ClientLib. The read methods build a select, fetch an ExchTable, pass it through PackData and
 * copy this object's table metadata onto the result. On its first run, PackData loads lookup
 * definitions from an XML file, then adds lookup and expression columns and fills them row by row.
 * SaveData wraps each incoming row, runs duplicate checks, numbering and the TableRowCheck event,
 * and hands the row to ExecuteUpdate, which stamps audit columns and writes it. Delete by guid
 * raises TableRowDelete, refuses rows in a closed period or referenced elsewhere, removes detail
 * rows, closes sequence gaps and records the main row's removal in mesres01h.
 */
namespace ApServerProvider
{
    using Garravik.Framework;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// 表格空陪模板类,它是所有的表格类或是视图类的基类，其派生类用来与数据库衔接
    /// </summary>
    public abstract class TableBase
    {
        private const int BlockSize = 50;
        private TableRowDeleteEventHander _tableRowDelete;
        private TableBaseErrorEventHander _tableBaseError;
        private TableRowPackEventHander _tableRowPack;
        private TableSchemaEventHander _tableSchema;
        private TableRowCheckEventHander _tableRowCheck;
        /// <summary>
        /// Turns on the per-row lookup filling in PackData. ReadSchema sets it when at least one
        /// keyref entry was loaded, and OnTableSchema sets it whenever a TableSchema handler is
        /// subscribed.
        /// </summary>
        protected bool isPack;
        private string m_tableName;
        private string m_tableView;
        /// <summary>
        /// Comma-separated key columns. They are used for ordering, block moves, key lookups, and
        /// for counting how many blanks an empty ValueList gets in GetBrow.
        /// </summary>
        public string TableKeys;
        public string TableOrder;
        /// <summary>
        /// Stays true until ReadSchema first runs, so the XML schema file is read at most once per
        /// instance, even when reading it fails.
        /// </summary>
        private bool _flgSchema = true;
        //db 元件主键
        private string m_tableHKey;
        //db 元件预设唯一值
        private string m_tabDetakey;
        //db 父表
        private TableBase m_tableH;
        //db 父表间的关联
        private string m_tableHFK;
        //排序字段
        public string TabSeqNo;
        /// <summary>
        /// Columns that group the rows sharing one sequence series; SaveData numbers TabSeqNo
        /// within each group, and DeleteSeq renumbers within it.
        /// </summary>
        public string TabSeqKey;
        //资料日期
        public string TabSysDate;
        //系统序号
        public string TabSysId;
        //单号种类
        public string TabSysCode;
        /// <summary>
        /// Columns that narrow the document-number search passed to ClientLib.AutoNOA; they are
        /// used only when they differ from TabSysNo.
        /// </summary>
        public string TabSysKey;
        //单据编号
        public string TabSysNo;
        public string TabDetail; //db 子表
        //新增动作前，判断数据是否重复
        protected List<string[]> TabRecordExist;
        protected string tabInsertsp;
        protected string tabUpdatesp;
        protected string tabDeletesp;
        protected RemotingProxy _proxy;
        /// <summary>
        /// Holds FKeyTbl lookup definitions loaded by ReadSchema. PackSchema adds their columns,
        /// and PackVal fills them for each row. While this list is non-empty, the read methods
        /// query the base table rather than TableView.
        /// </summary>
        protected System.Collections.ArrayList TableFKLst;
        /// <summary>
        /// Holds strings of the form "column=expression" from the keyexp section of the schema XML;
        /// PackSchema turns each one into a computed DataColumn.
        /// </summary>
        protected System.Collections.ArrayList TableRKLst;
        /// <summary>
        /// Each event below uses explicit accessors marked Synchronized, so adding and removing
        /// handlers locks this instance and concurrent subscriptions cannot lose a handler.
        /// </summary>
        public event TableRowDeleteEventHander TableRowDelete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._tableRowDelete = (TableRowDeleteEventHander)MulticastDelegate.Combine(this._tableRowDelete, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._tableRowDelete = (TableRowDeleteEventHander)MulticastDelegate.Remove(this._tableRowDelete, value);
            }
        }

        public event TableBaseErrorEventHander TableBaseError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._tableBaseError = (TableBaseErrorEventHander)MulticastDelegate.Combine(this._tableBaseError, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._tableBaseError = (TableBaseErrorEventHander)MulticastDelegate.Remove(this._tableBaseError, value);
            }
        }

        public event TableRowPackEventHander TableRowPack
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._tableRowPack = (TableRowPackEventHander)MulticastDelegate.Combine(this._tableRowPack, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._tableRowPack = (TableRowPackEventHander)MulticastDelegate.Remove(this._tableRowPack, value);
            }
        }

        public event TableSchemaEventHander TableSchema
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._tableSchema = (TableSchemaEventHander)MulticastDelegate.Combine(this._tableSchema, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._tableSchema = (TableSchemaEventHander)MulticastDelegate.Remove(this._tableSchema, value);
            }
        }

        public event TableRowCheckEventHander TableRowCheck
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._tableRowCheck = (TableRowCheckEventHander)MulticastDelegate.Combine(this._tableRowCheck, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._tableRowCheck = (TableRowCheckEventHander)MulticastDelegate.Remove(this._tableRowCheck, value);
            }
        }


        private void OnTableRowCheck(TableRowCheckEventArgs e)
        {
            if (this._tableRowCheck != null)
            {
                this._tableRowCheck(this, e);
            }
        }

        private void OnTableRowPack(DataRow dr)
        {
            if (this._tableRowPack != null)
            {
                this._tableRowPack(this, dr);
            }
        }

        /// <summary>
        /// Subscribing a TableSchema handler is enough to switch on per-row packing: isPack is set
        /// here, before the handler runs, and PackData checks it after PackSchema returns.
        /// </summary>
        private void OnTableSchema(ExchTable dt)
        {
            if (this._tableSchema != null)
            {
                isPack = true;
                this._tableSchema(this, dt);
            }
        }

        private void OnTableRowDelete(TableRowDeleteEventArgs e)
        {
            if (this._tableRowDelete != null)
            {
                this._tableRowDelete(this, e);
            }
        }
        /// <summary>
        /// 代表数据库的表名,如:custmer,order,etc..
        /// </summary>
        public string TableName
        {
            get
            {
                return m_tableName;
            }
            set
            {
                m_tableName = value;
            }
        }

        /// <summary>
        /// 代表数据库的视图名
        /// </summary>
        public string TableView
        {
            get
            {
                return m_tableView;
            }
            set
            {
                m_tableView = value;
            }
        }
        /// <summary>
        /// 代表表格的主键
        /// </summary>
        public string TableHKey
        {
            get
            {
                return m_tableHKey;
            }
            // Setting the primary key also fills the detail key and the parent link key when they
            // are still empty. For example, setting TableHKey to "ord_no" on a fresh instance
            // makes TabDetakey and TableHFK "ord_no" as well.
            set
            {
                m_tableHKey = value;

                if (string.IsNullOrEmpty(m_tabDetakey))
                {
                    m_tabDetakey = value;
                }
                if (string.IsNullOrEmpty(m_tableHFK))
                {
                    m_tableHFK = value;
                }
            }
        }
        /// <summary>
        /// 子表间的唯一值
        /// </summary>
        public string TabDetakey
        {
            get
            {
                return m_tabDetakey;
            }
            set
            {
                m_tabDetakey = value;
            }
        }
        /// <summary>
        /// 父表
        /// </summary>
        public TableBase TableH
        {
            get
            {
                return m_tableH;
            }
            set
            {
                m_tableH = value;
            }
        }
        /// <summary>
        /// 父表间的关联
        /// </summary>
        public string TableHFK
        {
            get
            {
                return m_tableHFK;
            }
            set
            {
                m_tableHFK = value;
            }
        }

        /// <summary>
        /// Stores the proxy used for every database call and attaches the internal error logger. It
        /// then turns the string settings that are still null into empty strings, because later
        /// code calls Length or Split on them without null checks.
        /// </summary>
        public TableBase(RemotingProxy proxy)
        {
            _proxy = proxy;
            // tableBase_TableBaseError is attached as a handler here, but OnTableBaseError calls
            // it directly rather than raising this event.
            TableBaseError += new TableBaseErrorEventHander(tableBase_TableBaseError);
            if (TableView == null) TableView = "";
            if (TabDetail == null) TabDetail = "";
            if (TabDetakey == null) TabDetakey = "";
            if (TableKeys == null) TableKeys = "";
            if (TableOrder == null) TableOrder = "";
            if (tabInsertsp == null) tabInsertsp = "";
            if (tabUpdatesp == null) tabUpdatesp = "";
            if (tabDeletesp == null) tabDeletesp = "";
            // Always starts empty; derived classes add [columns, display name] pairs to it for
            // SaveData's duplicate check.
            TabRecordExist = new List<string[]>();
            if (TabSeqKey == null) TabSeqKey = "";
            if (TabSeqNo == null) TabSeqNo = "";
            if (TabSysCode == null) TabSysCode = "";
            if (TabSysDate == null) TabSysDate = "";
            if (TabSysId == null) TabSysId = "";
            if (TabSysKey == null) TabSysKey = "";
            if (TabSysNo == null) TabSysNo = "";

            TableFKLst = new ArrayList();
            TableRKLst = new ArrayList();
        }

        /// <summary>
        /// 获得数据库表格的全部数据,并封装到一个DataTable中
        /// </summary>
        /// <returns>返回数据库表格的全部数据并封装成一个DataTable对象</returns>
        public ExchTable GetBrow(string ValueList, string SqlWhere, TagDBMoveMethod iMethod, bool isBlock)
        {
            // Builds a select on the table or view, optionally rewrites keys and filter to drop
            // table qualifiers, and lets the proxy wrap it for a block move. It then fetches,
            // packs and tags the result. Unlike GetData, it has no try/catch, so exceptions reach
            // the caller directly.
            ExchTable ext = null;
            string sqlSelect = "select * from " + TableName;
            // Falls back to TableOrder as the positioning columns when no key columns are set.
            string strKeys = TableKeys;
            if (strKeys.Length == 0)
            {
                strKeys = TableOrder;
            }
            // ReadSchema runs inside PackData, after the query. On an instance's first fetch the
            // lookup list is therefore still empty, and the view is chosen if one is set.
            if (TableFKLst.Count == 0)
            {
                if (TableView.Length > 0)
                {
                    sqlSelect = "select * from " + TableView;
                    // A view exposes bare column names, so any prefix before a dot is cut off:
                    // keys "h.ord_no,h.line" become "ord_no,line".
                    string[] ss = strKeys.Split(',');
                    string plainKeys = "";
                    for (int i = 0; i < ss.Length; ++i)
                    {
                        string s = ss[i];
                        if (s.IndexOf('.') > -1)
                        {
                            s = s.Substring(s.IndexOf('.') + 1);
                        }
                        plainKeys += s + ",";
                    }
                    strKeys = plainKeys.Substring(0, plainKeys.Length - 1);
                    if (SqlWhere.Length > 0)
                    {
                        // Scans each dot, walks back over letters, digits and underscores to the
                        // start of the word, and removes that word plus the dot. "h.amt > 1.5"
                        // becomes "amt > 1.5": the numeric "1.5" is kept because its word starts
                        // with a digit.
                        int index = SqlWhere.IndexOf('.');
                        while (index > -1)
                        {
                            int start = index;
                            while (start > 0 && (char.IsLetterOrDigit(SqlWhere[start - 1]) || SqlWhere[start - 1] == '_'))
                            {
                                start--;
                            }
                            if (start < index && !char.IsDigit(SqlWhere[start]))
                            {
                                SqlWhere = SqlWhere.Substring(0, start) + SqlWhere.Substring(index + 1);
                                // Moves the scan back to just before the removal point, because
                                // the string has shrunk and the next dot search must restart from
                                // there.
                                index = start - 1;
                            }
                            index = SqlWhere.IndexOf('.', index + 1);
                        }
                    }
                }
            }
            // The base select never has a where clause unless the table or view name itself
            // contains "where ", so the filter normally starts a new where clause in parentheses.
            if (SqlWhere.Length > 0)
            {
                int qIndex = sqlSelect.ToLower().IndexOf("where ");
                if (qIndex > 0)
                {
                    sqlSelect = sqlSelect + " and (" + SqlWhere + ")";
                }
                else
                {
                    sqlSelect = sqlSelect + " where (" + SqlWhere + ")";
                }
            }
            // An empty ValueList is expanded to one blank slot per key column: for TableKeys "a,b"
            // it becomes " , ,". A null ValueList stays null and disables block positioning below.
            if (ValueList != null)
            {
                if (ValueList.Length == 0)
                {
                    int count = TableKeys.Split(',').Length;
                    for (int i = 0; i < count; i++)
                    {
                        ValueList += " ,";
                    }
                }
            }
            string sqlQuery = sqlSelect;
            // Only a block request that has a ValueList is rewritten by the proxy, using the bare
            // keys and the move direction. Otherwise the plain select is sent as is.
            if (isBlock) //区块传输
            {
                if (ValueList != null)
                {
                    sqlQuery = _proxy.GetQuerySQL(sqlSelect, strKeys, ValueList, iMethod);
                }
            }

            ext = ClientLib.ExecuteExchTable(TableName, TableKeys, sqlQuery);
            // Packing runs before the metadata copy, so TableRowPack and TableSchema handlers see
            // the ExchTable without these fields set.
            PackData(ext);

            ext.TableName = TableName;
            ext.TableView = TableView;
            ext.TableHKey = TableHKey;
            ext.TableKeys = TableKeys;
            ext.TabSeqKey = TabSeqKey;
            ext.TabSeqNo = TabSeqNo;
            ext.TabSysId = TabSysId;
            ext.TabSysCode = TabSysCode;
            ext.TabSysDate = TabSysDate;
            ext.TabSysKey = TabSysKey;
            ext.TabSysNo = TabSysNo;
            // Records the select without the block wrapping, so later moves on the ExchTable start
            // from the unpositioned query.
            ext.SqlSplit.SqlSelect = sqlSelect;
            return ext;
        }
        /// <summary>
        /// 设置表格的主健部份,只有表格设置了主健(包含子表)才允许编辑
        /// </summary>
        /// <returns>返回主健部份的SQL语句</returns>
        protected virtual string BeforeMainKey(string sql)
        {
            // Hook that lets a derived class rewrite the base select before the main-key filter
            // and the SqlSplit wrapping are applied; the base version returns it unchanged.
            return sql;
        }
        /// <summary>
        /// 获得数据库表格的全部数据,并封装到一个DataTable中
        /// </summary>
        /// <returns>返回数据库表格的全部数据并封装成一个DataTable对象</returns>
        public virtual ExchTable GetData(string MainKey, string ValueList, string SqlWhere, TagDBMoveMethod LoadMethod)
        {

            ExchTable ext = null;
            // Builds the select in stages (source, hook, main-key filter, move or block settings,
            // extra filter, default ordering), fetches it and attaches the SqlSplit. In this base
            // class, any error goes to OnTableBaseError, which rethrows, so the method returns
            // null only if a derived class overrides the error handler.
            try
            {
                string sqlSelect = "select * from " + TableName;
                if (this.TableFKLst.Count == 0)
                {
                    if (TableView.Length > 0)
                    {
                        sqlSelect = "select * from " + TableView;
                    }
                }
                sqlSelect = BeforeMainKey(sqlSelect);
                if (MainKey != null)
                {
                    // Filters on the parent-key columns. If the number of values in MainKey does
                    // not match the number of TableHKey columns, AddSQLWhere appends " where 1=0 "
                    // and nothing is returned.
                    sqlSelect = AddSQLWhere(sqlSelect, TableHKey, MainKey);
                }
                SqlSplit sqlSplit = new SqlSplit(_proxy.DatabaseType);

                sqlSplit.SqlSelect = sqlSelect;
                // A ValueList asks SqlSplit to position relative to those key values in the
                // LoadMethod direction. Without one, the split is marked as a block with size -1.
                if (ValueList != null)
                {
                    sqlSplit.AddWhereForMove(TableKeys, ValueList, LoadMethod);
                }
                else
                {
                    sqlSplit.IsBlock = true;
                    sqlSplit.BlockSize = -1;
                }
                if (SqlWhere != null)
                {
                    if (SqlWhere.Length > 0)
                    {
                        sqlSplit.AddSqlWhere(SqlWhere);
                    }
                }
                sqlSelect = sqlSplit.SqlStr;
                // Ordering is added only when the built SQL has none: TableOrder takes precedence,
                // then TableKeys. With both empty, no order by is added.
                if (sqlSelect.ToLower().IndexOf(" order by ") < 0)
                {
                    if (TableOrder.Length > 0)
                    {
                        sqlSelect = sqlSelect + " order by " + TableOrder;
                    }
                    else
                    {
                        if (TableKeys.Length > 0)
                        {
                            sqlSelect = sqlSelect + " order by " + TableKeys;
                        }
                    }
                }
                // The move method is forwarded only when positioning by key values; otherwise the
                // plain overload is used.
                if (ValueList != null)
                {
                    ext = ClientLib.ExecuteExchTable(TableName, TableKeys, sqlSelect, LoadMethod);
                }
                else
                {
                    ext = ClientLib.ExecuteExchTable(TableName, TableKeys, sqlSelect);
                }
                PackData(ext);
                // Replaces the ExchTable's SqlSplit with the one built here, so later moves reuse
                // the same base select and filters.
                ext.SqlSplit = sqlSplit;
                ext.TableName = TableName;
                ext.TableView = TableView;
                ext.TableHKey = TableHKey;
                ext.TableKeys = TableKeys;
                ext.TabSeqKey = TabSeqKey;
                ext.TabSeqNo = TabSeqNo;
                ext.TabSysId = TabSysId;
                ext.TabSysCode = TabSysCode;
                ext.TabSysDate = TabSysDate;
                ext.TabSysKey = TabSysKey;
                ext.TabSysNo = TabSysNo;
            }
            catch (Exception e) { OnTableBaseError(e, ""); };
            return ext;
        }
        public virtual ExchTable GetKeyVal(string KeyList)
        {
            ExchTable ext = null;
            // Fetches the rows whose TableKeys columns equal the comma-separated KeyList, matched
            // position by position. Unlike the other reads, it uses TableView whenever one is set,
            // even when lookups are loaded, and it packs after copying the metadata.
            try
            {
                string sqlSelect = "select * from " + TableName;
                if (TableView.Length > 0)
                {
                    sqlSelect = "select * from " + TableView;
                }
                // A KeyList whose count differs from the key columns yields " where 1=0 ", so the
                // result is empty rather than unfiltered.
                sqlSelect = AddSQLWhere(sqlSelect, TableKeys, KeyList);
                ext = ClientLib.ExecuteExchTable(TableName, TableKeys, sqlSelect);
                ext.SqlSplit.SqlSelect = sqlSelect;
                ext.TableName = TableName;
                ext.TableView = TableView;
                ext.TableHKey = TableHKey;
                ext.TableKeys = TableKeys;
                ext.TabSeqKey = TabSeqKey;
                ext.TabSeqNo = TabSeqNo;
                ext.TabSysId = TabSysId;
                ext.TabSysCode = TabSysCode;
                ext.TabSysDate = TabSysDate;
                ext.TabSysKey = TabSysKey;
                ext.TabSysNo = TabSysNo;
                PackData(ext);
            }
            catch (Exception e) { OnTableBaseError(e, ""); };
            return ext;
        }


        public virtual ExchTable GetGuid(string guid)
        {
            ExchTable ext = null;
            try
            {
                string sqlSelect = "select * from " + TableName;
                if (this.TableFKLst.Count == 0)
                {
                    if (TableView.Length > 0)
                    {
                        sqlSelect = "select * from " + TableView;
                    }
                }
                // The guid is embedded as a quoted literal, with any single quote doubled by
                // SqlValue.
                sqlSelect = sqlSelect + "  where guid='" + SqlValue(guid) + "'";
                ext = ClientLib.ExecuteExchTable(TableName, TableKeys, sqlSelect);
                PackData(ext);
                ext.TableName = TableName;
                ext.TableView = TableView;
                ext.TableHKey = TableHKey;
                ext.TableKeys = TableKeys;
                ext.TabSeqKey = TabSeqKey;
                ext.TabSeqNo = TabSeqNo;
                ext.TabSysId = TabSysId;
                ext.TabSysCode = TabSysCode;
                ext.TabSysDate = TabSysDate;
                ext.TabSysKey = TabSysKey;
                ext.TabSysNo = TabSysNo;
                ext.SqlSplit.SqlSelect = sqlSelect;
            }
            catch (Exception e) { OnTableBaseError(e, ""); };
            return ext;
        }

        private void ExecuteUpdateOne(ExchTable ext)
        {
            // Stamps audit columns on row 0 with the time from ClientLib.GetAPTime and the proxy's
            // user. Inserts fill creation date, time, user and org_no. Any other edit mode fills
            // the last-change columns. The row is then sent as row index 0.
            APDateTime apTime = ClientLib.GetAPTime();

            if (ext.DataEditMode == TagEditMode.Insert)
            {
                ext.DataTable.Rows[0]["rtd_ymd"] = apTime.DateYmd;
                ext.DataTable.Rows[0]["rtd_time"] = apTime.TimeHms;
                ext.DataTable.Rows[0]["rtd_user"] = _proxy.UserNo;
                ext.DataTable.Rows[0]["org_no"] = _proxy.OrgID;
            }
            else
            {
                ext.DataTable.Rows[0]["rtd_lymd"] = apTime.DateYmd;
                ext.DataTable.Rows[0]["rtd_ltime"] = apTime.TimeHms;
                ext.DataTable.Rows[0]["rtd_luser"] = _proxy.UserNo;
            }
            _proxy.UpdateExchTable(ext, 0);
        }
        /// <summary>
        /// 资料更新,所有继承此TableBase不必再修改。包含 insert,update,check 但不判断异动
        /// </summary>
        public ExchTable ExecuteUpdate(ExchTable exTable)
        {
            // A single-row table goes through ExecuteUpdateOne. An empty table skips the loop and
            // is returned unchanged.
            if (exTable.Count == 1)
            {
                ExecuteUpdateOne(exTable);
            }
            else
            {
                for (int i = 0; i < exTable.Count; i++)
                {
                    // The time is read again for each row, so rows in one call can carry slightly
                    // different stamps.
                    APDateTime apTime = ClientLib.GetAPTime();

                    // The edit mode is read from the ExchTable as a whole, so every row in one
                    // call gets the same kind of stamp.
                    if (exTable.DataEditMode == TagEditMode.Insert)
                    {
                        exTable.DataTable.Rows[i]["rtd_ymd"] = apTime.DateYmd;
                        exTable.DataTable.Rows[i]["rtd_time"] = apTime.TimeHms;
                        exTable.DataTable.Rows[i]["rtd_user"] = _proxy.UserNo;
                        exTable.DataTable.Rows[i]["org_no"] = _proxy.OrgID;
                    }
                    else
                    {
                        exTable.DataTable.Rows[i]["rtd_lymd"] = apTime.DateYmd;
                        exTable.DataTable.Rows[i]["rtd_ltime"] = apTime.TimeHms;
                        exTable.DataTable.Rows[i]["rtd_luser"] = _proxy.UserNo;
                    }
                    _proxy.UpdateExchTable(exTable, i);
                    // After each row is written, the ExchTable is moved with CurrentSaveAndReFresh
                    // before the next index is processed.
                    exTable.DBMove(TagDBMoveMethod.CurrentSaveAndReFresh);
                }
            }
            return exTable;
        }
        /// <summary>
        /// 保存
        /// </summary>
        public virtual ExchTable SaveData(ExchTable exdt)
        {
            // Saves each row of exdt separately and returns the ExchTable of the last row saved.
            // An empty exdt returns null. A failed TableRowCheck returns null and stops; rows
            // already saved stay saved.
            ExchTable ext = null;
            bool isVailDataOK = true;
            for (int k=0;k< exdt.Count;k++)
            {
                // Wraps the single source row in its own ExchTable for this table, which carries
                // that row's edit mode.
                ext = ClientLib.AssignToExchTable(TableName, exdt.DataTable.Rows[k]);
                if (ext.DataEditMode == TagEditMode.Insert)
                {
                    //业务逻辑重复检核
                    if (TabRecordExist != null)
                    {
                        // Each rule checks whether a row with the same values in all listed
                        // columns already exists. For rule ["cust_no,item_no", "Item"], the query
                        // is select guid … where 1=1 and cust_no='…' and item_no='…'. Any hit
                        // throws "Item:不可重复!".
                        foreach (string[] existChk in TabRecordExist)
                        {
                            string keys = existChk[0];
                            string sit_name = existChk[1];
                            string _sql = "select guid from " + TableName + " where 1=1 ";
                            string[] ssKey = keys.Split(',');
                            foreach (string member in ssKey)
                            {
                                string value = ext[member].ToString();
                                _sql = _sql + " and " + member + "='" + SqlValue(value) + "'";
                            }
                            object is_exist = _proxy.GetScalar(_sql);
                            if (is_exist != null)
                            {
                                FrameError fe = new FrameError(sit_name + ":不可重复!");
                                throw new Exception(fe.Msg);
                            }
                        }
                    }
                    if (isVailDataOK)
                    {
                        // Fills the document-number column when one is configured, using the row's
                        // TabSysDate column value, TabSysId and TabSysCode.
                        if (TabSysNo.Length > 0)
                        {
                            string rcdDate = ext[TabSysDate].ToString();
                            string stkSql = "";
                            // When TabSysKey names other columns, the search is limited to rows
                            // matching this row's values in them.
                            if (!TabSysKey.Equals(TabSysNo))
                            {
                                stkSql = AddSQLWhere("", TabSysKey, ext.ValueList(TabSysKey));
                            }
                            string sNO = ClientLib.AutoNOA(rcdDate, TabSysId, TabSysCode,
                                TableName, TabSysNo, stkSql);
                            ext[TabSysNo] = sNO;
                        }
                        // Numbers the row within its TabSeqKey group, as a four-digit string one
                        // above the current maximum.
                        if (TabSeqKey.Length > 0 && TabSeqNo.Length > 0)
                        {
                            //先取出资料号码栏位
                            string sqlGetArg = "select max(" + this.TabSeqNo + ") from " + this.TableName;
                            string tkeys = ext.ValueList(TabSeqKey);
                            string argKSql = ValidateUtil.SqlAddWhere("", TabSeqKey, tkeys);
                            sqlGetArg = sqlGetArg + " where " + argKSql;
                            // With no existing maximum the first number is "0001".
                            string ovlSys = "0001";
                            object ogetSys = _proxy.GetScalar(sqlGetArg);
                            if (ogetSys != null)
                            {
                                string asrSys = ogetSys.ToString();
                                Int32 nsrSys = System.Convert.ToInt32(asrSys);
                                // Adding 10001 and dropping the first digit zero-pads the next
                                // number: a maximum of 7 gives 10008, which becomes "0008". A
                                // maximum of 9999 gives 20000, which becomes "0000".
                                ovlSys = System.Convert.ToString(10001 + nsrSys).Substring(1);
                            }
                            ext[this.TabSeqNo] = ovlSys;
                        }
                    }
                }
                if (isVailDataOK)
                {
                    //业务逻辑检核
                    DataRow vailDr = ext.DataTable.Rows[0];
                    // Handlers receive the wrapped row and its edit mode and can reject it by
                    // clearing VailDataOK. With no handler the flag keeps its initial value from
                    // the args object.
                    TableRowCheckEventArgs tabCheckArgs = new TableRowCheckEventArgs(vailDr, ext.DataEditMode);
                    this.OnTableRowCheck(tabCheckArgs);
                    isVailDataOK = tabCheckArgs.VailDataOK;
                }
                if (isVailDataOK)
                {
                    ExecuteUpdate(ext);
                    // Re-packs after the write so lookup and expression columns are present on the
                    // returned table.
                    PackData(ext);
                }
                else
                {
                    ext = null;
                    break;
                }
            }
            return ext;
        }
        /// <summary>
        /// 检查外部连接条件,配合表格中所设置元件属性做检验
        /// </summary>
        /// <returns>true代表检验成功，false代表失败</returns>
        public bool ChkForeighKey(DataRow dr)
        {
            // Reads this table's reference definitions from messys12d3 as (own column, referencing
            // table, referencing column) and checks whether any referencing table holds this row's
            // value. It returns false when nothing refers to the row and throws "此笔资料有使用不得删除!!" at
            // the first hit, so it never returns true.
            bool ret = false;
            ArrayList fk = new ArrayList();
            DataTable dt = _proxy.GetDataTable("select fld_name,fk_tab,fk_fld from messys12d3 where tab_name='"
                                            + SqlValue(TableName) + "'");
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr_dt in dt.Rows)
                    {
                        string[] s = new string[3];
                        s[0] = dr_dt[0].ToString();
                        s[1] = dr_dt[1].ToString();
                        s[2] = dr_dt[2].ToString();
                        fk.Add(s);
                    }
                }
            }

            if (fk.Count > 0)
            {
                for (int i = 0; i < fk.Count; i++)
                {
                    string[] sFK = (string[])fk[i];
                    string self_key = sFK[0];
                    string tab_name = sFK[1];
                    string tab_key = sFK[2];
                    string dataVal = dr[self_key].ToString();
                    // "select top 1" limits the probe to one row; only existence matters.
                    string sqlSelect = "select top 1 guid from " + tab_name +
                                    " where " + tab_key + "='" + SqlValue(dataVal) +
                                    "'";
                    Object o = _proxy.GetScalar(sqlSelect);

                    if (o != null)
                    {
                        ret = true;
                        FrameError fe = new FrameError("此笔资料有使用不得删除!!");
                        throw new Exception(fe.Msg);
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }//end checkfk

        public bool ChkClsd(string sys_id, string sys_date)
        {
            bool ret = false;
            string sudat_period = "";
            string sudat_period_end = "";
            // Reads the open period's bounds for sys_id from maesys18h. With no row or an empty
            // start value, the function returns false and no dates are parsed.
            DataTable dt = _proxy.GetDataTable("Select sys_ym,sys_end FROM maesys18h WHERE sys_id='" + SqlValue(sys_id) + "'");
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    sudat_period = dt.Rows[0][0].ToString();
                    sudat_period_end = dt.Rows[0][1].ToString();
                }
            }
            if (sudat_period.Length == 0)
            {
                return ret;
            }
            // DateTime.Parse uses the current culture, and an unparseable date throws here.
            DateTime dData = System.DateTime.Parse(sys_date);
            DateTime dPeriod = System.DateTime.Parse(sudat_period);
            DateTime dPeriod_END = System.DateTime.Parse(sudat_period_end);
            // A date on or before sys_ym, or after sys_end, counts as closed. Only dates strictly
            // after the start and up to the end pass.
            if (dData <= dPeriod)
            {
                ret = true;
            }
            else if (dData > dPeriod_END)
            {
                ret = true;
            }
            // A closed date always throws, so callers see either false or an exception.
            if (ret == true)
            {
                FrameError fe = new FrameError("系统已关帐单据不可异动!!");
                throw new Exception(fe.Msg);
            }
            return ret;
        }
        public bool ChkClsd(DataRow dr)
        {
            // Resolves the system id and record date for a row. When this table has its own
            // TabSysId, the date comes from the row's TabSysDate column. Otherwise the parent's id
            // is used, and the date is read from the parent record matched on the TableHFK
            // columns.
            bool ret = false;
            string sys_id = TabSysId;
            string rcdDate = "";
            if (string.IsNullOrEmpty(sys_id))
            {
                if (m_tableH != null)
                {
                    sys_id = m_tableH.TabSysId;
                }
                if (!string.IsNullOrEmpty(sys_id))
                {
                    // Each TableHFK column is taken from the row and matched against the
                    // same-named column in the parent table.
                    string[] ss_key = this.m_tableHFK.Split(',');
                    string key_sql = " 1=1 ";
                    foreach (string key in ss_key)
                    {
                        key_sql = key_sql + " and " + key + " ='" + SqlValue(dr[key].ToString()) + "'";

                    }
                    string _sql = "select " + m_tableH.TabSysDate + " from " + m_tableH.TableName + " where " + key_sql;
                    rcdDate = Convert.ToString(_proxy.GetScalar(_sql));
                }
            }
            else
            {
                rcdDate = dr[TabSysDate].ToString();
            }
            // With no system id on this table or its parent, no period check is made and false is
            // returned.
            if (!string.IsNullOrEmpty(sys_id))
            {
                ret = ChkClsd(sys_id, rcdDate);
            }
            return ret;
        }
        /// <summary>
        /// 此函数删除参数exTable,guid只对其中之一进行删除
        /// 若exer的delete都会走这
        /// </summary>
        /// <param name="exTable">删除表格中的exTable</param>
        /// <param name="guid">删除表格中的guid</param>
        public virtual bool Delete(ExchTable exTable, string guid)
        {
            // A non-null ExchTable takes precedence; guid is used only when exTable is null.
            bool isOk = true;
            if (exTable != null)
            {
                isOk = Delete(exTable);
            }
            else
            {
                isOk = Delete(guid);
            }
            return isOk;
        }

        public virtual bool Delete(ExchTable exdt)
        {
            bool isOK = true;
            try
            {
                // A derived class can veto the delete through BeforeDelete. The guid is then read
                // from the ExchTable's guid column.
                isOK = BeforeDelete(exdt);
                if (isOK)
                {
                    string guid = exdt.GetString("guid");
                    isOK = Delete(guid);
                }
            }
            catch (Exception e)
            {
                isOK = false;
                OnTableBaseError(e, "");
            };
            return isOK;
        }
        /// <summary>
        /// 按guid删除一笔资料
        /// </summary>
        /// <param name="guid"></param>
        public virtual bool Delete(string guid)
        {
            bool isOK = true;
            try
            {
                // Handlers can veto through VailDataOK, but the row lookup and the closed-period
                // check below still run; only the reference check and the deletions are skipped.
                TableRowDeleteEventArgs args = new TableRowDeleteEventArgs(guid);
                OnTableRowDelete(args);
                isOK = args.VailDataOK;
                DataTable dt = _proxy.GetDataTable(
                                " select * from " + TableName
                           + " where guid='" + SqlValue(guid) + "'"
                    );
                // Throws when no row has this guid; the catch hands that to OnTableBaseError.
                DataRow dr = dt.Rows[0];
                //检查是否有关帐日期
                bool isClsd = false;
                // A table without its own TabSysId takes the closed-period check from its parent
                // record's date. This repeats the lookup done in ChkClsd(DataRow).
                if (string.IsNullOrEmpty(TabSysId))
                {
                    if (m_tableH != null)
                    {
                        if (!string.IsNullOrEmpty(m_tableH.TabSysId))
                        {
                            string[] ss_key = this.m_tableHFK.Split(',');
                            string key_sql = " 1=1 ";
                            foreach (string key in ss_key)
                            {
                                key_sql = key_sql + " and " + key + " ='" + SqlValue(dr[key].ToString()) + "'";

                            }
                            string _sql = "select " + m_tableH.TabSysDate + " from " + m_tableH.TableName + " where " + key_sql;
                            string rcdDate = Convert.ToString(_proxy.GetScalar(_sql));
                            isClsd = ChkClsd(m_tableH.TabSysId, rcdDate);
                        }
                    }
                }
                else
                {
                    isClsd = ChkClsd(dr);
                }
                // ChkClsd throws for a closed period, so this branch is reached with isClsd false
                // in practice.
                if (!isClsd)
                {
                    if (isOK)
                    {
                        // ChkForeighKey throws when the row is referenced, so reaching the next
                        // step means no references were found.
                        isOK = !ChkForeighKey(dr);
                    }
                    if (isOK)
                    {
                        if (this.TabDetail.Length > 0)
                        {
                            string detaKey = "";
                            // Reads the shared detail-key values from this row, joined with commas
                            // in column order, to match the rows in every detail table.
                            string sqlSelect1 = "select " + this.TabDetakey + "  from " + TableName +
                                           " where guid='" + SqlValue(guid) + "'";
                            DataTable dt1 = _proxy.GetDataTable(sqlSelect1);
                            if (dt1 != null)
                            {
                                if (dt1.Rows.Count > 0)
                                {
                                    for (int k = 0; k < dt1.Columns.Count; k++)
                                    {
                                        detaKey = detaKey + dt1.Rows[0][k].ToString() + ",";
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(detaKey))
                            {
                                detaKey = detaKey.Substring(0, detaKey.Length - 1);
                            }
                            // If the values cannot be read, detaKey stays empty and a single-key
                            // TabDetakey yields a key = '' condition. A count mismatch yields "
                            // where 1=0 ", which deletes nothing.
                            string sqlDel1 = AddSQLWhere("", this.TabDetakey, detaKey);
                            // Detail tables are listed comma-separated in TabDetail and are
                            // cleared before the main row. These deletions are not recorded in
                            // mesres01h.
                            string[] ss = this.TabDetail.Split(',');
                            for (int i = 0; i < ss.Length; i++)
                            {
                                string sqlDel = "delete from " + ss[i] + " where " + sqlDel1;
                                _proxy.ExecuteNonQuery(sqlDel);
                            }
                        }
                        if (this.TabSeqNo.Length > 0)
                        {
                            // Column 0 is the row's sequence value and the remaining columns are
                            // its group keys, joined with commas for DeleteSeq.
                            string sqlStr = "select " + TabSeqNo + "," +
                                             TabSeqKey + " from " + TableName +
                                             " where guid='" + SqlValue(guid) + "'";
                            DataTable dtSeq = _proxy.GetDataTable(sqlStr);
                            string seqVal = "";
                            string seqKeyVal = "";
                            if (dtSeq != null)
                            {
                                if (dtSeq.Rows.Count > 0)
                                {
                                    seqVal = dtSeq.Rows[0][0].ToString();
                                    for (int i = 1; i < dtSeq.Columns.Count; i++)
                                    {
                                        seqKeyVal = seqKeyVal + dtSeq.Rows[0][i].ToString() + ",";
                                    }
                                    seqKeyVal = seqKeyVal.Remove(seqKeyVal.Length - 1, 1);
                                }
                            }
                            // A row with a sequence value goes through DeleteSeq so later numbers
                            // in its group close the gap. A blank value falls back to a plain
                            // delete.
                            if (seqVal.Length > 0)
                            {
                                DeleteSeq(guid, this.TabSeqNo, seqVal,
                                    TabSeqKey, seqKeyVal);
                            }
                            else
                            {
                                string sqlTrue = "delete from " + TableName + " where guid='" + SqlValue(guid) + "'";
                                _proxy.ExecuteNonQuery(sqlTrue);
                                UpdateDeleRes(TableName, "guid", guid);
                            }
                        }
                        else
                        {
                            string sqlTrue = "delete from " + TableName + " where guid='" + SqlValue(guid) + "'";
                            _proxy.ExecuteNonQuery(sqlTrue);
                            UpdateDeleRes(TableName, "guid", guid);
                        }
                    }
                }
            }
            catch (Exception e) { isOK = false; OnTableBaseError(e, ""); };
            return isOK;
        }//end Delete

        /// <summary>
        /// 资料删除后不止一笔要 Seq 从小到大往上排
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="SeqKey">当前Sequence的key</param>
        /// <param name="SeqVal">当前Sequence的val</param>
        /// <param name="keys">要搜寻的key</param>
        /// <param name="vals">要搜寻的key，val</param>
        protected bool DeleteSeq(string guid,
            string SeqKey,
            string SeqVal,
            string keys,
            string vals)
        {
            return DeleteSeq(TableName, guid, SeqKey, SeqVal, keys, vals);
        }
        protected bool DeleteSeq(string tbl, string guid,
            string SeqKey,
            string SeqVal,
            string keys,
            string vals)
        {
            // Deletes one row from tbl and shifts every later number in its key group down by one
            // slot. In this base class, errors reach OnTableBaseError, which rethrows.
            string Val = "";
            string keySeqTmp = "";
            bool isOk = true;
            try
            {
                string sqlDel = "Delete from " + tbl + " where guid = '" + SqlValue(guid) + "'";
                // The removal is recorded in mesres01h before the row is deleted, which is the
                // reverse of the order used in Delete(string).
                UpdateDeleRes(tbl, "guid", guid);
                _proxy.ExecuteNonQuery(sqlDel);
                Val = SeqVal;
                string quoSql = AddSQLWhere("select guid," + SeqKey + " from " + tbl, keys, vals);
                // The comparison is on strings, so it relies on zero-padded numbers such as "0003"
                // to order correctly.
                quoSql = quoSql + " and " + SeqKey + ">'" + SqlValue(SeqVal) + "'" +
                                  " order by " + SeqKey;
                DataTable quo = _proxy.GetDataTable(quoSql);
                if (quo != null)
                {
                    if (quo.Rows.Count > 0)
                    {
                        // Each later row takes the previous row's number. After deleting "0002"
                        // with "0003" and "0005" remaining, "0003" becomes "0002" and "0005"
                        // becomes "0003".
                        foreach (DataRow dr in quo.Rows)
                        {
                            keySeqTmp = dr[1].ToString();
                            string trueVal = dr[0].ToString();
                            _proxy.ExecuteNonQuery("update " + tbl + " set " +
                                SeqKey + "='" + SqlValue(Val) +
                                "' where guid='" + SqlValue(trueVal) + "'");
                            Val = keySeqTmp;
                        }

                    }
                }
            }
            catch (Exception e) { isOk = false; OnTableBaseError(e, ""); };

            return isOk;
        }//end deleteSeq
        protected virtual bool BeforeDelete(ExchTable exdt)
        {
            // Hook for Delete(ExchTable): returning false stops the delete without an error.
            return true;
        }
        protected virtual bool BeforeDelete(string guid)
        {
            // Hook that takes a guid; the base version allows everything.
            return true;
        }
        public void Delete(string tab_name, string keys, string vals)
        {
            // Builds "delete tab_name where k1 ='v1' and …". A count mismatch between keys and
            // vals gives " where 1=0 " and deletes nothing, but the attempt is still recorded.
            string delSQL = AddSQLWhere("delete " + tab_name, keys, vals);
            UpdateDeleRes(tab_name, keys, vals);
            _proxy.ExecuteNonQuery(delSQL);
        }
        private void UpdateDeleRes(string tab_name, string keys, string vals)
        {
            // Records one deletion as a new mesres01h row with a fresh guid, the table name, and
            // the key names and values as passed.
            ExchTable ext = ClientLib.ExecuteExchTable("mesres01h");
            ext.PreInsert();
            ext["guid"] = Guid.NewGuid().ToString();
            ext["tab_name"] = tab_name;
            ext["tab_keys"] = keys;
            ext["tab_vals"] = vals;
            ClientLib.ExecuteUpdate(ext);
        }
        protected virtual void OnTableBaseError(Exception e, string msg)
        {
            // Without an exception, the message alone is wrapped in a FrameError and thrown.
            if (e == null)
            {
                FrameError fe = new FrameError(msg);
                throw new Exception(fe.Msg);
            }
            // Passes the exception's own message, so the logged text and any exception thrown by
            // the handler carry that message.
            tableBase_TableBaseError(e, e.Message);
            // Rethrows in every case, so base-class callers of this method never continue past
            // their catch blocks.
            throw new Exception(msg, e);
        }
        private void tableBase_TableBaseError(System.Exception e, string msg)
        {
            // An exception whose message is exactly "SQL" skips logging. OnTableBaseError still
            // rethrows it afterwards.
            if (e.Message != "SQL")
            {
                FrameError fe = new FrameError(e, msg);
                DBAccessErrorLog(e.Message);
                throw new Exception(msg, e);
            }
        }
        private void DBAccessErrorLog(string msg)
        {
            string tmp = "                                   ";
            // Appends to DBAccessError.Log under c: in UTF-8, obtained through WinFile.GetFileSW.
            StreamWriter sw = WinFile.GetFileSW("c:", "DBAccessError.Log", FileMode.Append, Encoding.UTF8);
            string strTime = DateTime.Now.ToString();
            // Pads short timestamps to 15 characters so messages start in a consistent column;
            // longer timestamps are left as they are.
            if (strTime.Length < 15)
            {
                strTime += tmp.Substring(0, 15 - strTime.Length);
            }
            sw.WriteLine(strTime + " " + msg);
            sw.Close();
        }
        private static string SqlValue(string value)
        {
            // Doubles single quotes so a value stays inside its quoted SQL literal: it's becomes
            // it''s. A null value becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }
        protected string AddSQLWhere(string SQLStr, string KeyList, string ValList)
        {
            string TmpWhere = "";
            // Keys and values are split on commas and paired by position, so no key or value can
            // itself contain a comma.
            string[] KeyArray = KeyList.Split(',');
            string[] ValArray = ValList.Split(',');
            // Only equal counts produce a condition. For keys "a,b" and values "1,2", the
            // condition is "a ='1' and b ='2'".
            if (KeyArray.Length == ValArray.Length)
            {
                for (int i = 0; i < KeyArray.Length; i++)
                {
                    if (TmpWhere == "") TmpWhere = KeyArray[i] + " ='" + SqlValue(ValArray[i]) + "'";
                    else TmpWhere = TmpWhere + " and " + KeyArray[i] + " ='" + SqlValue(ValArray[i]) + "'";
                }
            }
            // The lowercased copy is used only to look for an existing " where ".
            string tmpSql = SQLStr.ToLower();
            if (string.IsNullOrEmpty(SQLStr))
            {//没有sql语句
                // With no base SQL, the bare condition is returned. The callers that pass "" embed
                // it after their own where or inside delete statements.
                SQLStr = TmpWhere;
            }
            else if (TmpWhere.Length > 0)
            {//原语句条件加上条件
                // An existing where clause is extended with "and ( … )"; otherwise a new where
                // clause is started.
                if (tmpSql.IndexOf(" where ") > 0) SQLStr = SQLStr + " and (" + TmpWhere + ")";
                else SQLStr = SQLStr + " where " + TmpWhere;
            }
            else
            {
                if (tmpSql.IndexOf(" where ") > 0) { }
                else
                {
                    // When no condition could be built and the SQL has no where clause, " where
                    // 1=0 " makes the statement match nothing rather than every row.
                    SQLStr += " where 1=0 ";
                }
            }
            return SQLStr;
        }
        /// <summary>
        /// 把数据库表格的表原姓变为PT本地数据库表格名
        /// </summary>
        protected ExchTable PackData(ExchTable TableH)
        {
            // Loads the lookup and expression definitions on the first call only; the flag is
            // cleared even when the file is missing.
            if (_flgSchema)
            {
                ReadSchema();
            }
            // Brackets the column additions and row updates in init and load-data mode; EndInit
            // and EndLoadData below close them.
            TableH.DataTable.BeginInit();
            TableH.DataTable.BeginLoadData();

            PackSchema(TableH);
            // Per-row work runs only when lookups were loaded or a TableSchema handler is
            // attached. Each row gets every lookup filled, then TableRowPack is raised for it.
            if (isPack)
            {
                for (int i = 0; i < TableH.DataTable.Rows.Count; i++)
                {
                    DataRow dr = TableH.DataTable.Rows[i];
                    if (TableFKLst != null)
                    {
                        for (int k = 0; k < TableFKLst.Count; k++)
                        {
                            FKeyTbl fkt = (FKeyTbl)TableFKLst[k];
                            PackVal(dr, fkt);
                        }
                    }
                    OnTableRowPack(dr);
                }
            }
            TableH.DataTable.EndInit();
            TableH.DataTable.EndLoadData();
            // Accepting changes returns every row to Unchanged, so the filled lookup values are
            // not seen as user edits.
            TableH.DataTable.AcceptChanges();

            return TableH;
        }
        private void PackSchema(ExchTable tableH)
        {
            // Both loops run only when TableFKLst exists. Every column named in each lookup's
            // select list is added to the target table, using an empty "where 1=0" query to learn
            // the names.
            if (TableFKLst != null)
            {
                for (int k = 0; k < TableFKLst.Count; k++)
                {
                    FKeyTbl fkt = (FKeyTbl)TableFKLst[k];
                    string sqlSelect = "select " + fkt.FKval +
                                   " from " + fkt.FKTable + " where 1=0 ";

                    DataTable dtFK = _proxy.GetDataTable(sqlSelect);
                    foreach (DataColumn dc in dtFK.Columns)
                    {
                        string columnName = dc.ColumnName;
                        // Columns created by name only get the default string type. A name that
                        // already exists in the table makes Add throw.
                        DataColumn dcAdd = new DataColumn(columnName);
                        tableH.DataTable.Columns.Add(dcAdd);
                    }
                    dtFK.Dispose();
                }
                // Each "column=expression" entry becomes a computed column that evaluates
                // expression.
                for (int m = 0; m < TableRKLst.Count; m++)
                {
                    string sRkey = (string)TableRKLst[m];
                    // Only the text before the first "=" becomes the name and the text between the
                    // first and second "=" becomes the expression, so the expression cannot
                    // contain "=".
                    string[] ssR = sRkey.Split('=');
                    string columnName = ssR[0];
                    DataColumn dcAdd = new DataColumn(columnName);
                    tableH.DataTable.Columns.Add(dcAdd);
                    tableH.DataTable.Columns[columnName].Expression = ssR[1];
                }
            }
            // Raised after every column has been added, so a handler can add or adjust columns and
            // thereby turn on isPack.
            OnTableSchema(tableH);
        }
        private void PackVal(DataRow dr, FKeyTbl fkt)
        {
            string KeyWhere = "";
            // Builds the condition that links the row to the lookup table. Multiple key columns
            // are paired with the row's FKeys columns by position and go through AddSQLWhere. A
            // single key is compared directly.
            string[] skeys = fkt.TblKeys.Split(',');
            if (skeys.Length > 1)
            {
                string[] sVals = fkt.FKeys.Split(',');
                string keyval = "";
                for (int i = 0; i < skeys.Length; i++)
                {
                    keyval += dr[sVals[i]].ToString() + ",";
                }
                keyval = keyval.Remove(keyval.Length - 1);
                KeyWhere = AddSQLWhere("", fkt.TblKeys, keyval);
            }
            else
            {
                string tmpval = dr[fkt.FKeys].ToString();
                KeyWhere = fkt.TblKeys + "='" + SqlValue(tmpval) + "'";
            }
            StringBuilder sqlStr = new StringBuilder("select " + fkt.FKval +
                              " from " + fkt.FKTable);
            // The optional before-filter is combined with the key condition, and the optional
            // after-filter is appended with "and". Each part sits in its own parentheses.
            if (fkt.FKbfilter.Length > 0)
            {
                sqlStr.Append(" where (" + fkt.FKbfilter + ") and (" + KeyWhere + ")");
            }
            else
            {
                sqlStr.Append(" where (" + KeyWhere + ")");
            }
            if (fkt.FKafilter.Length > 0)
            {
                sqlStr.Append(" and (" + fkt.FKafilter + ")");
            }

            // For example, a lookup with TblKeys cust_no, FKeys cust_id and FKval cust_name
            // queries select cust_name from the lookup table where (cust_no='value of cust_id').
            DataTable fkVal = _proxy.GetDataTable(sqlStr.ToString());
            if (fkVal != null)
            {
                if (fkVal.Rows.Count > 0)
                {
                    for (int s = 0; s < fkVal.Columns.Count; s++)
                    {
                        // Copies the first matching row's values into same-named columns of the
                        // row; with no match, the lookup columns keep their current values.
                        dr[fkVal.Columns[s].ColumnName] = fkVal.Rows[0][s];
                    }
                }
            }
        }
        private void ReadSchema()
        {
            // Cleared before anything else, so a missing or broken file is not retried on later
            // PackData calls.
            _flgSchema = false;
            // The definitions come from tbxml/tb.<TableName>.xml under the process's current
            // directory, not the application folder.
            string xmlName = "tb." + TableName + ".xml";
            string fileName = Path.Combine(Directory.GetCurrentDirectory(), "tbxml", xmlName);
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;

            if (File.Exists(fileName))
            {
                try
                {
                    doc.Load(fileName);
                    // Only the first keyref element is used. Its child nodes each describe one
                    // lookup through the keys, table, vals, tblKeys, fkbFilter and fkaFilter
                    // attributes, passed to FKeyTbl in that order.
                    XmlNode xNodes = doc.GetElementsByTagName("keyref")[0];

                    XmlNode xn = xNodes == null ? null : xNodes.FirstChild;
                    if (xn != null)
                    {
                        XmlAttributeCollection attrList = xn.Attributes;

                        string keys = attrList["keys"].Value;
                        string table = attrList["table"].Value;
                        string vals = attrList["vals"].Value;
                        string tblKeys = attrList["tblKeys"].Value;
                        string fkbFilter = attrList["fkbFilter"].Value;
                        string fkaFilter = attrList["fkaFilter"].Value;
                        // For SQL Server, "||" string concatenation in the select list is
                        // rewritten to "+"; a "||" at position 0 is left as is.
                        if (_proxy.DatabaseType == RemotingProxy.DatabaseTypes.MSSql)
                        {
                            if (vals.IndexOf("||") > 0)
                            {
                                vals = vals.Replace("||", "+");
                            }
                        }
                        TableFKLst.Add(new FKeyTbl(keys, table, vals,
                                          tblKeys, fkbFilter, fkaFilter));

                        XmlNode xn1 = xn.NextSibling;
                        while (xn1 != null)
                        {
                            attrList = xn1.Attributes;
                            keys = attrList["keys"].Value;
                            table = attrList["table"].Value;
                            vals = attrList["vals"].Value;
                            tblKeys = attrList["tblKeys"].Value;
                            fkbFilter = attrList["fkbFilter"].Value;
                            fkaFilter = attrList["fkaFilter"].Value;
                            if (_proxy.DatabaseType == RemotingProxy.DatabaseTypes.MSSql)
                            {
                                if (vals.IndexOf("||") > 0)
                                {
                                    vals = vals.Replace("||", "+");
                                }
                            }

                            TableFKLst.Add(new FKeyTbl(keys, table, vals, tblKeys,
                                        fkbFilter, fkaFilter));
                            xn1 = xn1.NextSibling;
                        }
                    }
                    // The children of the first keyexp element each supply keys and vals, stored
                    // as "keys=vals" for PackSchema to turn into computed columns.
                    xNodes = doc.GetElementsByTagName("keyexp")[0];
                    if (xNodes != null)
                    {
                        xn = xNodes.FirstChild;
                        if (xn != null)
                        {
                            XmlAttributeCollection attrList = xn.Attributes;

                            string keys = attrList["keys"].Value;
                            string vals = attrList["vals"].Value;

                            TableRKLst.Add(keys + "=" + vals);

                            XmlNode xn1 = xn.NextSibling;
                            while (xn1 != null)
                            {
                                attrList = xn1.Attributes;
                                keys = attrList["keys"].Value;
                                vals = attrList["vals"].Value;

                                TableRKLst.Add(keys + "=" + vals);
                                xn1 = xn1.NextSibling;
                            }
                        }
                    }

                    // Loaded lookups switch on per-row packing for every later PackData call on
                    // this instance.
                    if (TableFKLst.Count > 0)
                    {
                        isPack = true;
                    }
                }
                catch
                {
                    // Any failure, such as a child node without one of the required attributes,
                    // discards all lookups loaded so far. Expression entries already added stay,
                    // and isPack is left unchanged.
                    TableFKLst.Clear();
                };
            }
        }//end ReadSchema

    }//end of TableBase
}
