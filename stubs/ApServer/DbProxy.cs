// Stand-in for the application server's database proxy: runs the client's SQL Server SQL on MariaDB.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using ApServerProvider;
using Common;
using DbCommon;
using Garravik.Framework;
using IRemoteObject;
using MySqlConnector;

namespace ApServer
{
    /// <summary>
    /// 数据库代理类: 一个 MariaDB 连接,实现三种数据库代理接口
    /// </summary>
    public class DbProxy : MarshalByRefObject, IMSSqlDbProxy, IOracleDbProxy, IMySqlDbProxy
    {
        public static string ConnectionString;

        private readonly MySqlConnection _conn;
        private readonly RemotingProxy.DatabaseTypes _dbType;
        private MySqlTransaction _trans;

        public PCInformation PCInformation { get; private set; }

        public DbProxy(PCInformation pcInformation) : this(pcInformation, RemotingProxy.DatabaseTypes.MSSql)
        {
        }

        public DbProxy(PCInformation pcInformation, RemotingProxy.DatabaseTypes dbType)
        {
            PCInformation = pcInformation;
            _dbType = dbType;
            _conn = new MySqlConnection(ConnectionString);
            _conn.Open();
            Command("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", null).ExecuteNonQuery();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Dispose()
        {
            _conn.Dispose();
            RemotingServices.Disconnect(this);
        }

        public DateTime GetServerTime()
        {
            return (DateTime)Command("select now()", null).ExecuteScalar();
        }

        public int ExecuteNonQuery(string SqlString)
        {
            return ExecuteNonQuery(SqlString, null);
        }

        public int ExecuteNonQuery(string SqlString, Hashtable Parameters)
        {
            return Command(SqlString, Parameters).ExecuteNonQuery();
        }

        public bool ExecuteSqlTransaction(ArrayList SqlStrings)
        {
            return ExecuteSqlTransaction(SqlStrings.Cast<string>().ToList(), null);
        }

        public bool ExecuteSqlTransaction(List<string> SqlStrings, List<Hashtable> Parameters)
        {
            BeginTrans();
            try
            {
                for (int i = 0; i < SqlStrings.Count; i++)
                {
                    ExecuteNonQuery(SqlStrings[i], Parameters == null ? null : Parameters[i]);
                }
                Commit();
                return true;
            }
            catch (MySqlException)
            {
                Rollback();
                return false;
            }
        }

        public object GetScalar(string SqlString)
        {
            return GetScalar(SqlString, null);
        }

        public object GetScalar(string SqlString, Hashtable Parameters)
        {
            object value = Command(SqlString, Parameters).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        public bool Exists(string SqlString)
        {
            return Exists(SqlString, null);
        }

        public bool Exists(string SqlString, Hashtable Parameters)
        {
            using (MySqlDataReader reader = Command(SqlString, Parameters).ExecuteReader())
            {
                return reader.Read();
            }
        }

        public DataTable GetDataTable(string SqlString)
        {
            return GetDataTable(SqlString, null);
        }

        public DataTable GetDataTable(string SqlString, Hashtable Parameters)
        {
            DataTable table = new DataTable("Table");
            new MySqlDataAdapter(Command(SqlString, Parameters)).Fill(table);
            return table;
        }

        public DataSet GetDataSet(string SqlString)
        {
            return GetDataSet(SqlString, null);
        }

        public DataSet GetDataSet(string SqlString, Hashtable Parameters)
        {
            DataSet set = new DataSet();
            new MySqlDataAdapter(Command(SqlString, Parameters)).Fill(set);
            return set;
        }

        public bool Insert(string TableName, Hashtable Cols)
        {
            MySqlCommand cmd = Command("", null);
            cmd.CommandText = InsertSql(TableName, Cols.Keys.Cast<string>(), Cols.Values.Cast<object>(), v => Parameter(cmd, v));
            return cmd.ExecuteNonQuery() > 0;
        }

        public string Insert(string TableName, Hashtable Cols, bool ToLower)
        {
            return InsertSql(Name(TableName, ToLower), Cols.Keys.Cast<string>().Select(k => Name(k, ToLower)), Cols.Values.Cast<object>(), Literal);
        }

        public bool Update(string TableName, Hashtable Cols, string Where)
        {
            MySqlCommand cmd = Command("", null);
            cmd.CommandText = UpdateSql(TableName, Cols.Keys.Cast<string>(), Cols.Values.Cast<object>(), Where, v => Parameter(cmd, v));
            return cmd.ExecuteNonQuery() > 0;
        }

        public string Update(string TableName, Hashtable Cols, string Where, bool ToLower)
        {
            return UpdateSql(Name(TableName, ToLower), Cols.Keys.Cast<string>().Select(k => Name(k, ToLower)), Cols.Values.Cast<object>(), Where, Literal);
        }

        public Hashtable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters)
        {
            Hashtable outputs = new Hashtable();
            ExecuteSotreProcedure(SpName, Parameters, ref outputs);
            return outputs;
        }

        public DataTable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters, ref Hashtable OutParameters)
        {
            MySqlCommand cmd = Command(SpName, null);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (StoreProcedureParameter p in Parameters)
            {
                MySqlParameter mp = cmd.Parameters.AddWithValue("@" + p.Name, p.Value ?? DBNull.Value);
                mp.DbType = p.DbType;
                mp.Direction = p.Direction;
                mp.Size = p.Size;
            }
            DataTable table = new DataTable("Table");
            new MySqlDataAdapter(cmd).Fill(table);
            if (OutParameters == null)
            {
                OutParameters = new Hashtable();
            }
            foreach (MySqlParameter mp in cmd.Parameters)
            {
                if (mp.Direction != ParameterDirection.Input)
                {
                    OutParameters[mp.ParameterName.TrimStart('@')] = mp.Value;
                }
            }
            return table;
        }

        public void BeginTrans()
        {
            _trans = _conn.BeginTransaction();
        }

        public void BeginTrans(IsolationLevel iso)
        {
            _trans = _conn.BeginTransaction(iso);
        }

        public void Rollback()
        {
            _trans.Rollback();
            _trans = null;
        }

        public void Commit()
        {
            _trans.Commit();
            _trans = null;
        }

        public string GetQuerySQL(string winSource, string keysList, string valsList, TagDBMoveMethod method)
        {
            SqlSplit split = new SqlSplit(_dbType);
            split.SqlSelect = winSource;
            split.AddWhereForMove(keysList, valsList, method);
            return split.SqlStr;
        }

        public string getUpdateSQLString(ExchTable exTable, int row)
        {
            return ExchTableSql(exTable, row, Literal);
        }

        public DataTable ExecuteSchema(string TableName)
        {
            Hashtable parameters = new Hashtable();
            parameters["table_name"] = TableName;
            return GetDataTable("select column_name, data_type, character_maximum_length, is_nullable, column_default" +
                " from information_schema.columns where table_schema = database() and table_name = @table_name" +
                " order by ordinal_position", parameters);
        }

        public bool UpdateExchTable(ExchTable ExTable, int Row)
        {
            MySqlCommand cmd = Command("", null);
            cmd.CommandText = ExchTableSql(ExTable, Row, v => Parameter(cmd, v));
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// 命令: SQL Server 语法转为 MariaDB,参数名可有可无 @
        /// </summary>
        private MySqlCommand Command(string sql, Hashtable parameters)
        {
            MySqlCommand cmd = new MySqlCommand(ToMariaDb(sql), _conn, _trans);
            if (parameters != null)
            {
                foreach (DictionaryEntry p in parameters)
                {
                    string name = p.Key.ToString();
                    cmd.Parameters.AddWithValue(name.StartsWith("@") ? name : "@" + name, Flag(p.Value));
                }
            }
            return cmd;
        }

        /// <summary>
        /// SQL Server 的 "select top N" 与 "delete 表 where" 转为 MariaDB 的写法
        /// </summary>
        private static string ToMariaDb(string sql)
        {
            sql = Regex.Replace(sql, @"^(\s*delete\s+)(?!from\s)", "$1from ", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            while (top.Success)
            {
                int end = top.Index + top.Length;
                int depth = 0;
                bool quoted = false;
                for (; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'')
                    {
                        quoted = !quoted;
                    }
                    else if (!quoted && c == '(')
                    {
                        depth++;
                    }
                    else if (!quoted && c == ')' && depth-- == 0)
                    {
                        break;
                    }
                }
                sql = sql.Substring(0, top.Index) + "select " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " limit " + top.Groups[1].Value + sql.Substring(end);
                top = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            }
            return sql;
        }

        /// <summary>
        /// ExchTable 一行的保存语句: 新增时略过空栏位,否则按关键字(没有时 guid)修改
        /// </summary>
        private string ExchTableSql(ExchTable ext, int row, Func<object, string> value)
        {
            DataRow dr = ext.DataTable.Rows[row];
            HashSet<string> tableColumns = new HashSet<string>(
                ExecuteSchema(ext.TableName).Rows.Cast<DataRow>().Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
            List<DataColumn> columns = ext.DataTable.Columns.Cast<DataColumn>().Where(c => tableColumns.Contains(c.ColumnName)).ToList();
            if (ext.DataEditMode == TagEditMode.Insert)
            {
                columns = columns.Where(c => !(dr[c] is DBNull) && dr[c].ToString().Length > 0).ToList();
                return InsertSql(ext.TableName, columns.Select(c => c.ColumnName), columns.Select(c => dr[c]), value);
            }
            string[] keys = (string.IsNullOrEmpty(ext.TableKeys) ? "guid" : ext.TableKeys).Split(',');
            columns = columns.Where(c => !keys.Contains(c.ColumnName, StringComparer.OrdinalIgnoreCase)).ToList();
            string where = " where " + string.Join(" and ", keys.Select(k => k + " = " + value(dr[k])));
            return UpdateSql(ext.TableName, columns.Select(c => c.ColumnName), columns.Select(c => dr[c]), where, value);
        }

        private static string InsertSql(string table, IEnumerable<string> columns, IEnumerable<object> values, Func<object, string> value)
        {
            return "insert into " + table + " (" + string.Join(", ", columns) + ") values (" + string.Join(", ", values.Select(value)) + ")";
        }

        private static string UpdateSql(string table, IEnumerable<string> columns, IEnumerable<object> values, string where, Func<object, string> value)
        {
            return "update " + table + " set " + string.Join(", ", columns.Zip(values, (c, v) => c + " = " + value(v))) + " " + where;
        }

        private static string Name(string name, bool toLower)
        {
            return toLower ? name.ToLower() : name;
        }

        private static string Parameter(MySqlCommand cmd, object value)
        {
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, Flag(value));
            return name;
        }

        /// <summary>
        /// 参数值: bool 为 "Y"/"N", null 为 DBNull
        /// </summary>
        private static object Flag(object value)
        {
            return value is bool ? ((bool)value ? "Y" : "N") : value ?? DBNull.Value;
        }

        /// <summary>
        /// 值的SQL文字: 引号加倍, bool 为 'Y'/'N'
        /// </summary>
        private static string Literal(object value)
        {
            value = Flag(value);
            if (value is DBNull)
            {
                return "null";
            }
            if (value is DateTime)
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (value is string || !(value is IConvertible))
            {
                return "'" + value.ToString().Replace("'", "''") + "'";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
