/*
 * Builds one SELECT that reads a table a block at a time. SqlSelect supplies the base query, and
 * AddWhereForMove and AddSqlWhere add conditions. SqlStr assembles the final text on every read in
 * this order: the conditions, an ORDER BY on the move keys, the row limit for the database type,
 * and, for backward moves, an outer query that restores ascending order.
 */
using System;
using System.Collections.Generic;
using ApServerProvider;

namespace Garravik.Framework
{
    /// <summary>
    /// 区块读取的查询语句: 按关键字值移动记录,按数据库类型取一区块
    /// </summary>
    [Serializable]
    public class SqlSplit
    {
        private RemotingProxy.DatabaseTypes _dbType;
        private string _keys = "";
        private TagDBMoveMethod _method = TagDBMoveMethod.First;
        /// <summary>
        /// Conditions are only ever added. Each AddSqlWhere call and each Next or Prev move adds
        /// one more for the object's lifetime; First and Last add none.
        /// </summary>
        private List<string> _wheres = new List<string>();

        /// <summary>
        /// 基本查询语句
        /// </summary>
        public string SqlSelect { get; set; }
        /// <summary>
        /// 是否区块读取
        /// </summary>
        public bool IsBlock { get; set; }
        /// <summary>
        /// 区块大小, -1 不限
        /// </summary>
        public int BlockSize { get; set; }

        public SqlSplit(RemotingProxy.DatabaseTypes dbType)
        {
            _dbType = dbType;
            IsBlock = true;
            BlockSize = 50;
        }

        /// <summary>
        /// 按关键字值移动: First/Last 第一/最后区块, Next/Prev 键值之后/之前的区块
        /// </summary>
        public void AddWhereForMove(string keys, string values, TagDBMoveMethod method)
        {
            _keys = keys;
            _method = method;
            if (method != TagDBMoveMethod.Next && method != TagDBMoveMethod.Prev)
            {
                return;
            }
            // Builds a key-order comparison on quoted string values. Keys "a,b" with values "1,x"
            // and Next give "(a > '1') or (a = '1' and b > 'x')". Quotes inside a value are
            // doubled, and extra keys or values are ignored.
            string op = method == TagDBMoveMethod.Next ? " > '" : " < '";
            string[] ks = keys.Split(',');
            string[] vs = values.Split(',');
            string equal = "";
            List<string> ors = new List<string>();
            for (int i = 0; i < ks.Length && i < vs.Length; i++)
            {
                string val = vs[i].Replace("'", "''");
                ors.Add("(" + equal + ks[i] + op + val + "')");
                equal += ks[i] + " = '" + val + "' and ";
            }
            AddSqlWhere(string.Join(" or ", ors));
        }

        /// <summary>
        /// 加入查询条件
        /// </summary>
        public void AddSqlWhere(string where)
        {
            _wheres.Add(where);
        }

        /// <summary>
        /// 按数据库类型组合的完整查询语句
        /// </summary>
        public string SqlStr
        {
            get
            {
                string sql = SqlSelect;
                if (_wheres.Count > 0)
                {
                    // A " where " found after position 0, in any letter case, gets the conditions
                    // joined with and; otherwise a new where clause is opened.
                    sql += (sql.ToLower().IndexOf(" where ") > 0 ? " and (" : " where (") + string.Join(") and (", _wheres) + ")";
                }
                int size = IsBlock ? BlockSize : -1;
                // A move counts as backward only when the block size is positive. In that case
                // keys "a,b" are ordered "a desc,b desc".
                bool backward = size > 0 && (_method == TagDBMoveMethod.Prev || _method == TagDBMoveMethod.Last);
                if (_keys.Length > 0)
                {
                    sql += " order by " + (backward ? _keys.Replace(",", " desc,") + " desc" : _keys);
                }
                if (size > 0)
                {
                    switch (_dbType)
                    {
                        case RemotingProxy.DatabaseTypes.MSSql:
                            // SqlSelect must begin with select. Its first six characters after
                            // leading spaces are replaced, so "select * from t" becomes "select
                            // top 50 * from t".
                            sql = "select top " + size + sql.TrimStart().Substring("select".Length);
                            break;
                        case RemotingProxy.DatabaseTypes.MySql:
                            sql += " limit " + size;
                            break;
                        default:
                            sql += " fetch first " + size + " rows only";
                            break;
                    }
                }
                if (backward && _keys.Length > 0)
                {
                    // The inner query took the block nearest the key in descending order, and this
                    // wrapper sorts it ascending again.
                    sql = "select * from (" + sql + ") b order by " + _keys;
                }
                return sql;
            }
        }
    }
}
