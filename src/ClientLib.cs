/*
 * Static client-side data-access helpers that send SQL text and stored-procedure calls to the
 * server for form layouts, user permissions, system parameters, generic record loading and saving,
 * audit stamping and sequence renumbering. Every server call goes through the shared proxy held by
 * ApProxy, which builds a default proxy on first use. A few methods read the backing field
 * _apProxy directly; that works because an earlier ApProxy access in the same method has already
 * filled it. Record methods build ExchTable objects that carry the rows, the SQL that produced
 * them and the table schema. ExecuteUpdate stamps audit columns on those rows before turning each
 * one into a statement. User number, language and organisation are read from the proxy at call
 * time, so changing them on ApProxy affects every later query.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using DbCommon;
using Garravik.Framework;

namespace ApServerProvider
{
    #region 公共函数
    /// <summary>
    /// ClientLib 客户端函数库类
    /// </summary>
    public class ClientLib
    {
        /// <summary>
        /// Backing field for ApProxy; it stays null until the getter first runs or a caller assigns
        /// a proxy, and being static it is shared by the whole process.
        /// </summary>
        private static RemotingProxy _apProxy = null;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; null stays null, and concatenating null into the SQL yields the empty
        /// literal ''.
        /// </summary>
        private static string Literal(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Remoting服务器远程对象代理
        /// </summary>
        public static RemotingProxy ApProxy
        {
            // Creates the proxy lazily on first read with fixed defaults (local address, SQL
            // Server type, user ADMIN, language gb); after a null is assigned through the setter,
            // the next read builds a fresh default proxy.
            get
            {
                if (_apProxy == null)
                {
                    _apProxy = new RemotingProxy("127.0.0.1", RemotingProxy.DatabaseTypes.MSSql);
                    _apProxy.UserNo = "ADMIN";
                    _apProxy.Language = "gb";
                }
                return _apProxy;
            }
            // Replaces the shared proxy for every later call in the process, because the field is
            // static.
            set
            {
                _apProxy = value;
            }
        }

        /// <summary>
        /// 取指定表单的所有操作控件对象
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">窗口代号</param>
        /// <returns>DataTable</returns>
        public static DataTable FormControlsGet(string prog_no, string form_no)
        {
            // Fixed column list from messys03h; one more column aliased caption is appended below,
            // so callers read the label for the current language without knowing which language
            // column holds it.
            string FieldNameList = "select guid,gb,tw,en, blank,  cmdbtn, col_index, datadef, datatype,lowerupper,datadig,dsp_name, enable, form_no, heigth, keyintype, lanauage, map_name, obj_bo, obj_left, obj_no, obj_top, obj_ty, prog_no, selectmode, tabindex, width, winkey, winlist, winselectkey, winselectval, winsource, wintitle, winwidth ";
            // Language is matched case-insensitively, and a null or unknown language falls back to
            // the gb column, e.g. "tw" picks tw while "jp" picks gb.
            switch ((ApProxy.Language ?? string.Empty).ToUpper())
            {
                case "GB":
                    FieldNameList += ",gb caption ";
                    break;
                case "TW":
                    FieldNameList += ",tw caption ";
                    break;
                case "EN":
                    FieldNameList += ",en caption";
                    break;
                default:
                    FieldNameList += ",gb caption ";
                    break;
            }
            // Filters on program and form codes only; there is no ORDER BY, so rows come back in
            // whatever order the database returns.
            string sqlString = FieldNameList +
                " from messys03h " +
                " where prog_no='" + Literal(prog_no) + "'" +
                "   and form_no='" + Literal(form_no) + "'";
            return ApProxy.GetDataTable(sqlString);
        }

        /// <summary>
        /// 取用户对指定表单的操作控件权限
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">表单代号</param>
        /// <returns>DataTable schema</returns>
        public static DataTable RoleRigthGet(string prog_no, string form_no)
        {
            #region Stored Procedure Parameters
            List<StoreProcedureParameter> paras = new List<StoreProcedureParameter>();
            // The procedure receives the proxy's current user, so the rights returned depend on
            // whoever ApProxy.UserNo names at call time.
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "user_no", ApProxy.UserNo));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "prog_no", prog_no));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "form_no", form_no));
            #endregion
            // Receives output parameters through the ref argument; the call needs it, but it is
            // discarded and only the result table is returned.
            System.Collections.Hashtable IfReturnParamsTable = new System.Collections.Hashtable();
            DataTable table = ApProxy.ExecuteSotreProcedure("sp_right_user_form", paras, ref IfReturnParamsTable);
            return table;
        }

        /// <summary>
        /// 取某用户对表的某一个窗口的查询权限
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">窗口代号</param>
        /// <returns>qu_lnk,qu_fld,qu_rem,qu_val,qu_chk </returns>
        public static FormQueryObj[] RoleQueryGet(string prog_no, string form_no)
        {
            string user_no = ApProxy.UserNo;
            string strSql = "Select qu_lnk,qu_fld,qu_rem,qu_val,qu_chk " +
                " from messys06d2 " +
                " where user_no='" + Literal(user_no) + "'" +
                "   and prog_no='" + Literal(prog_no) + "'" +
                "   and form_no='" + Literal(form_no) + "'";
            DataTable dt = ApProxy.GetDataTable(strSql);
            List<FormQueryObj> ls = new List<FormQueryObj>(dt.Rows.Count);
            foreach (DataRow dr in dt.Rows)
            {
                FormQueryObj obj = new FormQueryObj();
                // Columns are read by position, so the select list above must stay in the order
                // qu_lnk, qu_fld, qu_rem, qu_val, qu_chk.
                obj.Qulnk = dr[0].ToString();
                obj.Qufld = dr[1].ToString();
                obj.Qurem = dr[2].ToString();
                obj.Quval = dr[3].ToString();
                string chk = dr[4].ToString();
                // Only an exact "Y" counts as checked; "y", "N", an empty value and a database
                // null (whose ToString is empty) all give false.
                obj.Quchk = chk == "Y";
                ls.Add(obj);
            }
            // When no rows match, the result is an empty array, not null.
            return ls.ToArray();
        }


        /// <summary>
        /// 取指定表单的查询控件对象
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">窗口代号</param>
        /// <returns>DataTable</returns>
        public static DataTable FormQueryFldGet(string prog_no, string form_no)
        {
            #region Stored Procedure Parameters
            List<StoreProcedureParameter> paras = new List<StoreProcedureParameter>();
            // Unlike RoleRigthGet, no user number is passed, so the query fields returned are the
            // same for every user of the form.
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "prog_no", prog_no));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "form_no", form_no));
            #endregion
            System.Collections.Hashtable IfReturnParamsTable = new System.Collections.Hashtable();
            DataTable table = ApProxy.ExecuteSotreProcedure("sp_sys03h_getformquery", paras, ref IfReturnParamsTable);
            return table;
        }

        /// <summary>
        /// 取业务服务器当前系统时间
        /// </summary>
        /// <returns>当前系统APTime</returns>
        public static APDateTime GetAPTime()
        {
            APDateTime aptime = new APDateTime();
            // Time comes from the server, so the stamps written by ExecuteUpdate and DoSure follow
            // the server clock rather than the client clock.
            DateTime dt = ApProxy.GetServerTime();
            // In a .NET custom format the slash is the culture's date separator, so the text
            // contains / only under cultures whose separator is /.
            aptime.DateYmd = dt.ToString("yyyy/MM/dd");
            aptime.DateYM = dt.ToString("yyyy/MM");
            // Year, Month and Day are not zero-padded: month 3 gives "3", while DateYM holds it as
            // "03".
            aptime.Year = dt.Year.ToString();
            aptime.Month = dt.Month.ToString();
            aptime.Day = dt.Day.ToString();
            aptime.TimeHms = dt.ToString("HH:mm:ss");	//HH 24小时制
            // Takes the first five characters of the HH:mm:ss text, e.g. 14:05:09 gives 14:05.
            aptime.TimeHM = aptime.TimeHms.Substring(0, 5);
            // DayOfWeek.ToString gives the English enum name, such as Monday, not a localized
            // name.
            aptime.Week = dt.DayOfWeek.ToString();
            return aptime;
        }

        /// <summary>
        /// 保存用户对指定表单的查询权限
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">窗口代号</param>
        /// <param name="QueryObj">查询条件对象数组</param>
        public static void RoleQuerySet(string prog_no, string form_no, FormQueryObj[] QueryObj)
        {
            // sqlList and paramsList are parallel: entry i of paramsList supplies the parameters
            // for statement i, so an empty Hashtable is added alongside every statement.
            List<string> sqlList = new List<string>(2);
            List<Hashtable> paramsList = new List<Hashtable>(2);

            // Reading ApProxy here also makes sure _apProxy is created before the direct field
            // uses further down.
            string user_no = ApProxy.UserNo;
            // Clears this user's query rows for the form except those with qu_chk = 'Y'; those
            // rows survive and end up alongside the newly inserted ones.
            string strSql = "DELETE messys06d2 " +
                " where user_no='" + Literal(user_no) + "'" +
                "   and prog_no='" + Literal(prog_no) + "'" +
                "   and form_no='" + Literal(form_no) + "'" +
                "   and (qu_chk<>'Y' " +
                "   or qu_chk is null)";
            sqlList.Add(strSql);
            paramsList.Add(new Hashtable());

            // With a null array only the delete is queued, so the call just removes the unchecked
            // rows.
            if (QueryObj != null)
            {
                foreach (FormQueryObj obj in QueryObj)
                {
                    // Holds the eight column values for one row; Insert turns the table name and
                    // these values into SQL text, which is queued here rather than run.
                    Hashtable hParams = new Hashtable(8);
                    hParams.Add("user_no", user_no);
                    hParams.Add("prog_no", prog_no);
                    hParams.Add("form_no", form_no);
                    hParams.Add("qu_lnk", obj.Qulnk);
                    hParams.Add("qu_fld", obj.Qufld);
                    hParams.Add("qu_rem", obj.Qurem);
                    hParams.Add("qu_val", obj.Quval);
                    hParams.Add("qu_chk", obj.Quchk);
                    sqlList.Add(_apProxy.Insert("messys06d2", hParams, true));
                    paramsList.Add(new Hashtable());
                }
            }
            // The delete was queued first, so it runs ahead of the inserts; the boolean result of
            // the transaction call is not passed back to the caller.
            _apProxy.ExecuteSqlTransaction(sqlList, paramsList);
        }

        /// <summary>
        /// 取得常用系统的参数值 (messys10h 系统参数问题)
        /// </summary>
        /// <param name="key">单个Key值</param>
        /// <returns>value值</returns>
        public static string PBValueOne(string key)
        {
            string SQLstring = "select pb_value from messys10h where pb_no='" + Literal(key) + "'";
            object value = ApProxy.GetScalar(SQLstring);
            // A missing pb_no gives an empty string rather than null, so callers cannot tell an
            // absent key from an empty value.
            return ((value == null) ? string.Empty : value.ToString());
        }

        /// <summary>
        /// 取得常用系统的参数值数组(messys10h 系统参数问题)
        /// </summary>
        /// <param name="keys">keys值 用','分割的字符串 (P001,P002... ...)</param>
        /// <returns>value值数组</returns>
        public static string[] PBValueList(string keys)
        {
            // Keys are split on commas but not trimmed, so "P001, P002" looks up " P002" with a
            // leading space; a null keys string throws.
            string[] Lst = keys.Split(',');
            string[] sValues = new string[Lst.Length];
            // Runs one scalar query per key and keeps the key order, e.g. "A,B" returns A's value
            // at index 0 and B's at index 1, with empty strings for absent keys.
            for (int i = 0; i < Lst.Length; i++)
            {
                string SQLstring = "select pb_value from messys10h where pb_no='" + Literal(Lst[i]) + "'";
                object value = ApProxy.GetScalar(SQLstring);
                sValues[i] = ((value == null) ? string.Empty : value.ToString());
            }
            return sValues;
        }

        /// <summary>
        /// 取指定表单的DataGridView的样式
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">窗口代号</param>
        /// <param name="dg_name">DataGridView控件名</param>
        /// <returns>DataTable</returns>
        public static DataTable FormGridStyleGet(string prog_no, string form_no, string dg_name)
        {
            string user_no = ApProxy.UserNo;
            // User and language both come from the proxy, so the grid style returned depends on
            // how the proxy is set at call time.
            string lang = ApProxy.Language;
            #region Stored Procedure Parameters
            List<StoreProcedureParameter> paras = new List<StoreProcedureParameter>();
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "user_no", user_no));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "prog_no", prog_no));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "form_no", form_no));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "dg_name", dg_name));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "lang", lang));
            #endregion
            System.Collections.Hashtable IfReturnParamsTable = new System.Collections.Hashtable();
            DataTable table = ApProxy.ExecuteSotreProcedure("sp_right_user_grid", paras, ref IfReturnParamsTable);
            return table;
        }

        /// <summary>
        /// 提交SQL 获取数据 字符串
        /// </summary>
        /// <param name="sqlStrings">查询SQL语句字符串</param>
        /// <returns>结果DataTable</returns>
        public static DataTable ExecuteQuery(string sqlStrings)
        {
            // Sends the text unchanged; unlike the helpers above, no quote doubling is applied to
            // anything inside it.
            return ApProxy.GetDataTable(sqlStrings);
        }

        /// <summary>
        /// 提交SQL 获取数据 字符串
        /// </summary>
        /// <param name="ParamSQL">参数化查询SQL语句字符串</param>
        /// <param name="ParamTable">参数Params数组</param>
        /// <returns>结果DataTable</returns>
        public static DataTable ExecuteQuery(string ParamSQL, Hashtable ParamTable)
        {
            // Parameter values are passed separately in ParamTable instead of being embedded in
            // the SQL text.
            return ApProxy.GetDataTable(ParamSQL, ParamTable);
        }

        /// <summary>
        /// 提交SQL 获取数据打包的方式,获取数据
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <param name="keyList">主关键字</param>
        /// <param name="sqlStrings">查询语句</param>
        /// <param name="LoadMethod">数据交换方式</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable ExecuteExchTable(string tabName, string keyList, string sqlStrings, TagDBMoveMethod LoadMethod)
        {
            // Every ExchTable overload fills three pieces: the rows, the SQL that produced them,
            // and a schema from a separate ExecuteSchema call, so each load makes two server
            // requests.
            ExchTable extable = new ExchTable(tabName, keyList);
            DataTable dt = ApProxy.GetDataTable(sqlStrings);
            // LoadMethod is handed to Pack here; the other keyList overloads call Pack without it.
            extable.Pack(dt, LoadMethod);
            extable.SqlString = sqlStrings;
            extable.DataSchema = ApProxy.ExecuteSchema(tabName);
            return extable;
        }

        /// <summary>
        /// 提交SQL 获取数据 字符串
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <param name="keyList">主关键字</param>
        /// <param name="values">关键字的值String</param>
        /// <param name="sqlStrings">查询语句</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable ExecuteExchTable(string tabName, string keyList, string values, string sqlStrings)
        {
            // keyList and values are paired comma lists given to SqlAddWhere, e.g. keys a,b with
            // values 1,2 become a condition on both columns.
            string strWhere = ValidateUtil.SqlAddWhere(string.Empty, keyList, values);
            ExchTable extable = new ExchTable(tabName, keyList);
            // An empty query falls back to selecting every column of the table; a null query
            // throws here because Length is read.
            if (sqlStrings.Length == 0)
            {
                sqlStrings = " select * from " + tabName;
            }
            // The where clause is always appended, so a supplied query must not already contain
            // WHERE or ORDER BY.
            sqlStrings += " where " + strWhere;
            DataTable dt = ApProxy.GetDataTable(sqlStrings);
            extable.Pack(dt);
            extable.SqlString = sqlStrings;
            extable.DataSchema = ApProxy.ExecuteSchema(tabName);
            return extable;
        }

        /// <summary>
        /// 提交SQL 获取数据 字符串
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <param name="keyList">主关键字</param>
        /// <param name="sqlStrings">查询语句</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable ExecuteExchTable(string tabName, string keyList, string sqlStrings)
        {
            ExchTable extable = new ExchTable(tabName, keyList);
            DataTable dt = ApProxy.GetDataTable(sqlStrings);
            extable.Pack(dt);
            extable.SqlString = sqlStrings;
            extable.DataSchema = ApProxy.ExecuteSchema(tabName);
            return extable;
        }

        public static ExchTable ExecuteExchTable(string tabName, string guid)
        {
            // The schema is fetched first so the three-argument overload can be reused; callers
            // that already hold a schema can call that overload directly and skip this request.
            DataTable schemaTable = ApProxy.ExecuteSchema(tabName);
            return ExecuteExchTable(tabName, guid, schemaTable);
        }

        public static ExchTable ExecuteExchTable(string tabName, string guid, DataTable tabSchema)
        {
            // The key is fixed to guid, and rows are assigned directly instead of packed, unlike
            // the keyList overloads.
            ExchTable extable = new ExchTable(tabName, "guid");
            // An unknown guid returns no rows, which AssignToExchTable detects through Eof.
            string sqlString = " select * from " + tabName + " where guid ='" + Literal(guid) + "'";
            extable.DataTable = ApProxy.GetDataTable(sqlString);
            extable.SqlString = sqlString;
            extable.DataSchema = tabSchema;
            return extable;
        }

        /// <summary>
        /// 打开Schema框
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable ExecuteExchTable(string tabName)
        {
            // The key list is empty here, unlike the overload below, which uses guid.
            ExchTable extable = new ExchTable(tabName, "");
            // The always-false 1=0 condition returns no rows but still gives the table's column
            // structure.
            string sqlString = " select * from " + tabName + " where 1=0 ";
            extable.DataTable = ApProxy.GetDataTable(sqlString);
            extable.SqlString = sqlString;
            extable.DataSchema = ApProxy.ExecuteSchema(tabName);
            return extable;
        }


        /// <summary>
        /// 打开Schema框
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <param name="tabSchema">表的Schema结构</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable ExecuteExchTable(string tabName, DataTable tabSchema)
        {
            // Same empty-structure load, but with key guid, the caller's schema instead of a
            // second request, and no SqlString stored.
            ExchTable extable = new ExchTable(tabName, "guid");
            string sqlString = " select * from " + tabName + " where 1=0";
            extable.DataTable = ApProxy.GetDataTable(sqlString);
            extable.DataSchema = tabSchema;
            return extable;
        }

        /// <summary>
        /// 将DataRow赋值到ExchTable
        /// </summary>
        /// <param name="tabName">表名TableName</param>
        /// <param name="dr">DataRow</param>
        /// <returns>结果ExchTable</returns>
        public static ExchTable AssignToExchTable(string tabName, DataRow dr)
        {
            // The source row must have a guid column; a database null gives an empty guid, which
            // normally matches no stored row and so leads to insert mode.
            string guid = dr["guid"].ToString();
            ExchTable extable = ClientLib.ExecuteExchTable(tabName, guid);
            // No stored row means insert mode, otherwise update mode; the mode is set before the
            // row's values are copied in.
            if (extable.Eof) { extable.PreInsert(); }
            else { extable.PreUpdate(); }
            extable.AssignToDataTable(dr);
            return extable;
        }

        /// <summary>
        /// 取得编号方法 AutoNO
        /// </summary>
        /// <param name="Sys_Date">建立日期</param>
        /// <param name="Sys_Id">识别代号</param>
        /// <param name="Sys_Code">系统别</param>
        /// <param name="TableName">表名称</param>
        /// <param name="KeyCode">栏位名称</param>
        /// <param name="valueList">栏位值</param>
        /// <returns>生成的自动编号autono</returns>
        public static string AutoNOA(string Sys_Date, string Sys_Id, string Sys_Code, string TableName, string KeyCode, string valueList)
        {
            #region Stored Procedure Parameters
            List<StoreProcedureParameter> paras = new List<StoreProcedureParameter>();
            // The output parameter with size 20 receives the generated number; the inputs after
            // valueList are always sent empty.
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "autono", 20));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "sysdate", Sys_Date));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "sysid", Sys_Id));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "syscode", Sys_Code));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "tablename", TableName));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "keycode", KeyCode));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "valueList", valueList));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "cu_no", ""));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "su_no", ""));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "dp_no", ""));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "ch_sort", ""));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "sc_prno", ""));
            paras.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "pa_no", ""));
            #endregion
            // This overload returns the parameter table instead of a result set; if autono is
            // absent, ToString on the null entry throws NullReferenceException.
            Hashtable paramTable = ApProxy.ExecuteSotreProcedure("sp_AutoNOA", paras);
            return paramTable["autono"].ToString();
        }

        /// <summary>
        /// 执行具有加时间和签名的DataTable.Update,处理
        /// </summary>
        /// <param name="ext">ExchTable</param>
        private static void ExecuteUpdateOne(ExchTable ext)
        {
            // Fetching the server time first also makes sure _apProxy is created before the direct
            // field reads below.
            APDateTime aptime = ClientLib.GetAPTime();

            // Only row 0 is stamped and written: inserts get creation date, time, user and
            // organisation, and any other mode gets last-change date, time and user.
            if (ext.DataEditMode == TagEditMode.Insert)
            {
                ext.DataTable.Rows[0]["rtd_ymd"] = aptime.DateYmd;
                ext.DataTable.Rows[0]["rtd_time"] = aptime.TimeHms;
                ext.DataTable.Rows[0]["rtd_user"] = _apProxy.UserNo;
                ext.DataTable.Rows[0]["org_no"] = _apProxy.OrgID;
            }
            else
            {
                ext.DataTable.Rows[0]["rtd_lymd"] = aptime.DateYmd;
                ext.DataTable.Rows[0]["rtd_ltime"] = aptime.TimeHms;
                ext.DataTable.Rows[0]["rtd_luser"] = _apProxy.UserNo;
            }
            // Builds the statement for row 0 from the stamped values and runs it on its own.
            string sqlString = _apProxy.getUpdateSQLString(ext, 0);
            _apProxy.ExecuteNonQuery(sqlString);
        }

        /// <summary>
        /// 执行具有加时间和签名的DataTable.Update,处理
        /// </summary>
        /// <param name="exTable">ExchTable</param>
        /// <returns>成功执行的状态</returns>
        public static ExchTable ExecuteUpdate(ExchTable exTable)
        {
            // A single-row table takes this path, which does not make the DBMove call that follows
            // each row below.
            if (exTable.Count == 1)
            {
                ClientLib.ExecuteUpdateOne(exTable);
            }
            else
            {
                // Rows are written one statement at a time with no transaction call around them,
                // so an error partway leaves earlier rows written; a table with zero rows writes
                // nothing.
                for (int i = 0; i < exTable.Count; i++)
                {
                    // The server time is fetched again for every row, so rows in one call can
                    // carry different times.
                    APDateTime aptime = ClientLib.GetAPTime();
                    // The edit mode belongs to the whole table, so all rows are stamped the same
                    // way, either all as inserts or all as updates.
                    if (exTable.DataEditMode == TagEditMode.Insert)
                    {
                        exTable.DataTable.Rows[i]["rtd_ymd"] = aptime.DateYmd;
                        exTable.DataTable.Rows[i]["rtd_time"] = aptime.TimeHms;
                        exTable.DataTable.Rows[i]["rtd_user"] = _apProxy.UserNo;
                        exTable.DataTable.Rows[i]["org_no"] = _apProxy.OrgID;
                    }
                    else
                    {
                        exTable.DataTable.Rows[i]["rtd_lymd"] = aptime.DateYmd;
                        exTable.DataTable.Rows[i]["rtd_ltime"] = aptime.TimeHms;
                        exTable.DataTable.Rows[i]["rtd_luser"] = _apProxy.UserNo;
                    }
                    string sqlString = _apProxy.getUpdateSQLString(exTable, i);
                    _apProxy.ExecuteNonQuery(sqlString);
                    exTable.DBMove(TagDBMoveMethod.Server2App);
                }
            }
            // Returns the same instance that was passed in, with its rows now stamped.
            return exTable;
        }

        /// <summary>
        /// 序号重排
        /// </summary>
        /// <param name="tabName">表名</param>
        /// <param name="tabSeqno">序号字段</param>
        /// <param name="seqList">记录的List列表string[] seqNo,sortNo, guid</param>
        /// <returns>序号重排结果</returns>
        public static bool SeqReindex(string tabName, string tabSeqno, ArrayList seqList)
        {
            //核打SQL
            List<string> strList = new List<string>(2);
            List<Hashtable> paramsList = new List<Hashtable>(2);

            // Temporary values count down from 9999, e.g. three rows get 9999, 9998 and 9997
            // before receiving their real numbers.
            int iMaxSeqNo = 9999;
            int p = 0;
            for (int i = 0; i < seqList.Count; i++)
            {
                //1.第一次先让SEQ成为不可能值，以防止某些DB不允许唯一索引数值重复的情况。
                int iTempSeqNo = iMaxSeqNo - p;
                // Each entry must be a string array of at least three items: index 2 is the guid,
                // index 1 the target number, and index 0 is not read.
                string[] vars = (string[])seqList[i];
                string pSortNo = iTempSeqNo.ToString("0000");
                string guid = vars[2];
                // tabName and tabSeqno are placed into the SQL as they are, so they must be valid
                // identifiers.
                string strTemp = "update " + tabName + " set " + tabSeqno + "='" + pSortNo + "' where guid='" + Literal(guid) + "'";
                strList.Add(strTemp);
                paramsList.Add(new Hashtable());
                p += 1;
            }

            // Second pass writes the real numbers; when swapping A=1 and B=2, setting A to 2
            // directly would collide with B, but after the first pass the two rows hold 9999 and
            // 9998, so nothing clashes.
            for (int i = 0; i < seqList.Count; i++)
            {
                string[] vars = (string[])seqList[i];
                string pSortNo = vars[1];
                string guid = vars[2];
                string strTemp = "update " + tabName + " set " + tabSeqno + "='" + Literal(pSortNo) + "' where guid='" + Literal(guid) + "'";
                strList.Add(strTemp);
                paramsList.Add(new Hashtable());
            }
            //提交事务处理
            return ApProxy.ExecuteSqlTransaction(strList, paramsList);
        }

        /// <summary>
        /// 取得MesPbFile的ExTable对象  MesPbFile功能 OpFileRec
        /// </summary>
        public static ExchTable FilesDataGet(string CodeNo, string CodeKey)
        {
            // Matches every file for one code_no and code_key pair; the third key column,
            // file_name, tells them apart.
            string sqlString =
            " select * from mespbfile " +
            " where code_no='" + Literal(CodeNo) + "'" +
            "   and code_key='" + Literal(CodeKey) + "'";
            return ExecuteExchTable("mespbfile", "code_no,code_key,file_name", sqlString);
        }

        /// <summary>
        /// 保存MesPbFile的ExTable对象数据  MesPbFile功能 OpFileRec
        /// </summary>
        public static bool FilesDataSave(ExchTable exTable)
        {
            // flag becomes true only after SaveData completes, and any exception is rethrown, so
            // the method either returns true or throws.
            bool flag = false;
            try
            {
                mespbfile mespbfileTable = new mespbfile(ApProxy);
                mespbfileTable.SaveData(exTable);
                flag = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 删除MesPbFile的数据  MesPbFile功能 OpFileRec
        /// </summary>
        public static bool FilesDataDel(string guid)
        {
            // Deletion goes through the mespbfile table object, which receives the guid.
            mespbfile mespbfileTable = new mespbfile(ApProxy);
            return mespbfileTable.Delete(guid);
        }

        /// <summary>
        /// 存取表单文件路径 
        /// </summary>
        /// <param name="prog_no">程序代号</param>
        /// <param name="form_no">表单代号</param>
        /// <param name="file_ty">文件类型</param>
        /// <param name="file_ph">文件路径</param>
        public static void FormFilePathSet(string prog_no, string form_no, string file_ty, string file_ph)
        {
            string user_no = ApProxy.UserNo;
            // Key names and values are comma-joined and paired by position; the empty query makes
            // ExecuteExchTable select every column of messys06d3.
            ExchTable extable = ClientLib.ExecuteExchTable("messys06d3", "user_no,prog_no,form_no,file_ty", user_no + "," + prog_no + "," + form_no + "," + file_ty, "");
            // A missing row is created with its four key columns filled in, while an existing row
            // only has its path changed.
            if (extable.Eof)
            {
                extable.PreInsert();
                extable["user_no"] = user_no;
                extable["prog_no"] = prog_no;
                extable["form_no"] = form_no;
                extable["file_ty"] = file_ty;
            }
            else
            {
                extable.PreUpdate();
            }
            extable["file_ph"] = file_ph;
            // ExecuteUpdate also stamps the audit columns, so messys06d3 must contain them.
            ClientLib.ExecuteUpdate(extable);
        }

        /// <summary>
        /// 保存指定表单的元件描述对象(在AutoCreateTools中先清除该表单相关的资料、后增加资料)
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>保存是否成功</returns>
        public static bool SaveSYS03D1(DataTable table)
        {
            bool result = false;
            try
            {
                // Wraps the rows in a new ExchTable and passes it to SaveData of a messys03d1
                // table object; any failure is rethrown, so the method returns true or throws.
                messys03d1 messys03d1Table = new messys03d1(ApProxy);
                ExchTable tempTable = new ExchTable();
                tempTable.DataTable = table;
                messys03d1Table.SaveData(tempTable);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 保存指定表单的布局描述对象(在AutoCreateTools中先清除该表单相关的资料、后增加资料)
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>保存是否成功</returns>
        public static bool SaveSYS03H(DataTable table)
        {
            // Works like SaveSYS03D1 for messys03h but has no try block; the result is true
            // whenever SaveData returns normally.
            messys03h messys03hTable = new messys03h(ApProxy);
            ExchTable tempTable = new ExchTable();
            tempTable.DataTable = table;
            messys03hTable.SaveData(tempTable);
            return true;
        }

        /// <summary>
        /// 获取枚举值
        /// </summary>
        /// <returns>enmcode enmvalue</returns>
        public static DataTable GetEnmValue(string enmKey, string enmCode)
        {
            // The key is lowercased before matching, but the code is matched as given; a null
            // enmKey throws on ToLower.
            string sqlString = "select enmcode,enmvalue from messys17h where enmkey='" + Literal(enmKey.ToLower())
                             + "' and enmcode='" + Literal(enmCode) + "'";
            return ClientLib.ExecuteQuery(sqlString);
        }

        /// <summary>
        /// 取得数据库某一个字段的值
        /// </summary>
        /// <param name="SQLString">SQLString</param>
        /// <param name="KeyList">主关键字,如果没有主关键字，则此参数为空</param>
        /// <param name="ValueList">主关键字的值</param>
        /// <returns>DataTable</returns>
        public static DataTable GetDataValue(string SQLString, string KeyList, string ValueList)
        {
            DataTable Result = null;
            // An empty condition, e.g. from empty keys, makes the method return null without
            // running any query.
            string whereStr = ValidateUtil.SqlAddWhere(String.Empty, KeyList, ValueList);
            if (whereStr.Length > 0)
            {
                string tmpOrderBy = "";
                // ORDER BY is split off and added back at the end so the extra condition lands
                // before it; the search needs the phrase with a space on each side and ignores
                // case.
                int iOrderVal = SQLString.ToLower().IndexOf(" order by ");
                if (iOrderVal > 0)
                {
                    tmpOrderBy = SQLString.Substring(iOrderVal);
                    SQLString = SQLString.Substring(0, iOrderVal);
                }
                // Any "where " after the first character switches to "and"; e.g. "select a from t
                // order by a" with condition c becomes "select a from t where c order by a".
                if (SQLString.ToLower().IndexOf("where ") > 0)
                {
                    SQLString += " and " + whereStr;
                }
                else
                {
                    SQLString += " where " + whereStr;
                }
                SQLString += tmpOrderBy;
                Result = ClientLib.ExecuteQuery(SQLString);
            }
            return Result;
        }


        /// <summary>
        /// 检查记录是否存在
        /// </summary>
        /// <param name="TableName">TableName</param>
        /// <param name="KeyList">主关键字,如果没有主关键字，则此参数为空</param>
        /// <param name="ValueList">主关键字的值</param>
        /// <param name="guid">guid</param>
        /// <returns>RecordExist</returns>
        public static RecordExist IsRecordExist(string TableName, string KeyList, string ValueList, string guid)
        {
            RecordExist recordExist = new RecordExist();
            // Missing arguments only set a message and the method carries on; a null TableName or
            // KeyList throws on Trim.
            if (TableName.Trim() == "" || KeyList.Trim() == "")
            {
                recordExist.MsgString = "所传参不足：TableName=" + TableName + ";KeyList=" + KeyList;
            }
            string SQLString = "select guid from " + TableName + " ";
            string whereStr = ValidateUtil.SqlAddWhere(String.Empty, KeyList, ValueList);
            // When SqlAddWhere cannot pair keys with values the condition is empty, so the message
            // is extended and no query runs, leaving IsRecordExist unchanged.
            if (whereStr == "")
            {
                recordExist.MsgString += "; Keys与Values不同";
            }
            else
            {
                SQLString += " where " + whereStr;
                // A non-empty guid excludes that record, so a record is not counted as a duplicate
                // of itself.
                if (guid != null)
                {
                    if (guid.Length > 0)
                    {
                        SQLString += " and guid <>'" + Literal(guid) + "'";
                    }
                }
                // Any returned guid marks the record as existing; a null scalar, meaning no row,
                // leaves the flag unchanged.
                object obj = ApProxy.GetScalar(SQLString);
                if (obj != null)
                {
                    recordExist.IsRecordExist = true;
                }
            }
            return recordExist;
        }

        /// <summary>
        /// 单据批量复核
        /// </summary>
        /// <param name="tabName">表名</param>
        /// <param name="guids">guid数组</param>
        public static void LotDoSure(string tabName, string[] guids)
        {
            // Each guid is confirmed with its own statement and its own server time; a failure
            // stops the loop with the earlier ones already written, and a null array throws.
            for (int i = 0; i < guids.Length; i++)
            {
                ClientLib.DoSure(tabName, guids[i], false);
            }
        }


        /// <summary>
        /// 单据及明细记录复核
        /// </summary>
        /// <param name="tabName">表名</param>
        /// <param name="guid">guid</param>
        /// <param name="undo">true取消，false复核</param>
        /// <returns>(flag,suser,symd,stime)</returns>
        public static string[] DoSure(string tabName, string guid, bool undo)
        {
            // Confirming writes Y and undoing writes U; both overwrite the confirming user, date
            // and time with the current values.
            string flag = "Y";
            string suser = ApProxy.UserNo;
            APDateTime aptime = GetAPTime();
            if (undo)
            {
                flag = "U";
            }
            string strSql = " update " + tabName +
                   " Set rtd_sure='" + flag + "',rtd_suser='" + Literal(suser) + "',rtd_symd='" + aptime.DateYmd + "',rtd_stime='" + aptime.TimeHms + "'" +
                   " where guid='" + Literal(guid) + "'";
            ApProxy.ExecuteNonQuery(strSql);
            // Returns the written values in the order flag, user, date, time, so the caller can
            // show them without reloading.
            string[] ret = new string[] { flag, suser, aptime.DateYmd, aptime.TimeHms };
            return ret;
        }

    }
    #endregion
}
