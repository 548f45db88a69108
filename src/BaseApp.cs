/*
 * Builds SQL for one table, named by TABLE_NAME and keyed by the integer column PK_NAME, and hands
 * it to a shared RemotingProxy to run. Reads add the proxy's Enabled filter. Inserts and updates
 * pass column hashtables straight to the proxy. Deletes and status changes read the key from a
 * DataRow and bind it as a parameter. TABLE_NAME and PK_NAME must be set before any call, because
 * every statement is built from them.
 */
using System;
using System.Data;
using Garravik.Framework;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;

namespace ApServerProvider
{
    /// <summary>
    /// 操作基类
    /// </summary>
    public class BaseApp
    {
        #region 常量
        /// <summary>
        /// 错误信息
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }
        /// <summary>
        /// 表名称
        /// </summary>
        private string _tableName;
        /// <summary>
        /// 主键名称
        /// </summary>
        private string _pkName;
        public string TABLE_NAME
        {
            get { return _tableName; }
            set { _tableName = value; }
        }
        public string PK_NAME
        {
            get { return _pkName; }
            set { _pkName = value; }
        }
        #endregion
        /// <summary>
        /// Shared with callers through ApProxy, so session settings and the live database proxy are
        /// those of whoever created it.
        /// </summary>
        protected RemotingProxy _remotingProxy = null;

        public BaseApp(RemotingProxy remotingProxy)
        {
            this._remotingProxy = remotingProxy;
        }

        public RemotingProxy ApProxy
        {
            get { return this._remotingProxy; }
        }

        /// <summary>
        /// The status filter is the only condition, so Enable yields "select * from T where
        /// Enabled='Y'".
        /// </summary>
        public virtual DataTable GetAll(RemotingProxy.RecordStatus status)
        {
            string strWhere = " where ";
            string sql = "select * from " + this.TABLE_NAME + strWhere + this._remotingProxy.GetStatusString(status);
            return this._remotingProxy.GetDataTable(sql);
        }

        /// <summary>
        /// wheres must already contain its own "where" clause, because " and" and the status
        /// fragment are appended directly; "where a=1" with Disable gives "... where a=1 and
        /// Enabled='N'".
        /// </summary>
        public virtual DataTable GetWhere(string wheres, RemotingProxy.RecordStatus status)
        {
            string strSql = "select * from " + TABLE_NAME + " " + wheres + " and" + this._remotingProxy.GetStatusString(status);
            return this._remotingProxy.GetDataTable(strSql);
        }

        public bool Insert(Hashtable values)
        {
            return this._remotingProxy.Insert(this.TABLE_NAME, values);
        }

        /// <summary>
        /// A null or empty condition returns false without contacting the proxy, so this overload
        /// cannot update every row at once.
        /// </summary>
        public bool Update(Hashtable values, string wheres)
        {
            if (string.IsNullOrEmpty(wheres))
                return false;

            return this._remotingProxy.Update(this.TABLE_NAME, values, wheres);
        }

        public bool Update(Hashtable values, int id)
        {
            // The integer id is concatenated into the condition, giving "Where PK=5" for id 5;
            // audit stamping still happens inside the proxy when enabled.
            return this._remotingProxy.Update(this.TABLE_NAME, values, "Where " + PK_NAME + "=" + id);

        }

        /// <summary>
        /// Returns false when wheres is empty or when no row was affected; wheres must start with
        /// its own "where".
        /// </summary>
        public bool Delete(string wheres)
        {
            if (string.IsNullOrEmpty(wheres))
                return false;

            string sSql = "delete from " + this.TABLE_NAME + " " + wheres;
            if (this._remotingProxy.ExecuteNonQuery(sSql) < 1)
                return false;

            return true;
        }

        public bool Delete(DataRow row)
        {
            string sSql = "delete from " + this.TABLE_NAME + " where " + this.PK_NAME + "=@" + this.PK_NAME;

            Hashtable Parameters = new Hashtable(1);
            // The key is read from the row as text and converted to int, so a non-numeric or
            // DBNull key throws here before any SQL is sent.
            Parameters.Add(this.PK_NAME, Convert.ToInt32(row[PK_NAME].ToString()));

            // Succeeds only when exactly one row is deleted; zero or several affected rows both
            // give false.
            if (this._remotingProxy.ExecuteNonQuery(sSql, Parameters) != 1)
                return false;

            return true;
        }
        /// <summary>
        /// 修改记录Enable状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public bool ChangeStatus(bool status, DataRow row)
        {
            // Maps true to "Y" and false to "N", the same values GetStatusString filters on.
            string enabled = "N";
            string sql;
            if (status) enabled ="Y";
            sql = "update " + TABLE_NAME + " set enabled=@enabled where " + PK_NAME + "=@" + PK_NAME;
            Hashtable Parameters = new Hashtable(2);
            Parameters.Add("@enabled", enabled);
            Parameters.Add(PK_NAME, Convert.ToInt32(row[PK_NAME].ToString()));
            // As with Delete(DataRow), only exactly one updated row counts as success.
            if (this._remotingProxy.ExecuteNonQuery(sql, Parameters) != 1)
                return false;

            return true;

        }

    }
    
}
