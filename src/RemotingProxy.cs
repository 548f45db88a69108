/*
 * Client gateway that obtains a database proxy from a remote factory over .NET Remoting TCP and
 * forwards data operations to it. The first data call runs CheckIsValid, which registers the TCP
 * channel once, gets the factory, and builds a PCInformation snapshot of the user and machine. It
 * then asks the factory for a proxy matching DatabaseType. Most forwarding methods retry once with
 * a freshly created proxy when the failure is a RemotingException or SocketException, and other
 * errors go to the caller. Insert and Update can also stamp audit columns using server time. Clone
 * copies session settings but not the live connection.
 */
using System;
using Garravik.Framework;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Common;
using IRemoteObject;
using DbCommon;

namespace ApServerProvider
{
    /// <summary>
    ///类名：RemotingProxy
    ///功能： 远程工厂代理
    /// </summary>
    /// 
    public class RemotingProxy : IDisposable, IDatabaseProxy, ICloneable
    {
        #region 枚举对象
        /// <summary>
        /// 数据库类型枚举
        /// </summary>
        public enum DatabaseTypes
        {
            Oracle,
            MSSql,
            MySql
        }
        /// <summary>
        /// Selects which Enabled filter fragment GetStatusString returns.
        /// </summary>
        public enum RecordStatus
        {
            Enable,
            Disable,
            All
        }
        #endregion
        #region 属性
        /// <summary>
        /// 数据库类型
        /// </summary>
        private DatabaseTypes _database;
        public DatabaseTypes DatabaseType
        {
            get { return _database; }
            set { _database = value; }
        }
        /// <summary>
        /// 当前组织ID
        /// </summary>
        private string _orgID;
        public string OrgID
        {
            get { return _orgID; }
            set { _orgID = value; }
        }
        private int _userID;
        public int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }
        private string _userNo;
        public string UserNo
        {
            get { return _userNo; }
            set { _userNo = value; }
        }
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        private string _language;
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        private string _roleNo;
        public string RoleNo
        {
            get { return _roleNo; }
            set { _roleNo = value; }
        }
        /// <summary>
        /// When true, every Insert and Update overload stamps create or update audit columns into
        /// the caller's hashtable before sending it.
        /// </summary>
        private bool _appendSystemCols = false;
        public bool NeedAppendSystemCols
        {
            get { return _appendSystemCols; }
            set { _appendSystemCols = value; }
        }
        private string _hostIP;
        ///<summary>
        ///服务器IPAddress
        ///</summary>
        public string HostIP
        {
            get { return _hostIP; }
            set { _hostIP = value; }
        }
        #endregion
        /// <summary>
        /// Cached remote factory, set by the first CheckIsValid.
        /// </summary>
        private IFactory _factory = null;
        /// <summary>
        /// Current database proxy, created lazily and replaced whenever a call fails with a lost
        /// connection.
        /// </summary>
        private IDatabaseProxy _dbProxy = null;
        /// <summary>
        /// Built once, then passed to every proxy this instance creates and shared with clones.
        /// </summary>
        private PCInformation _pcInformation = null;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="HostIP"></param>
        public RemotingProxy(string HostIP)
        {
            this.HostIP = HostIP;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="HostIP"></param>
        /// <param name="DbType"></param>
        public RemotingProxy(string HostIP, DatabaseTypes DbType)
        {
            this.HostIP = HostIP;
            this.DatabaseType = DbType;
        }
        /// <summary>
        /// 对象销毁
        /// </summary>
        ~RemotingProxy()
        {
            // Runs only when Dispose was not called or found no proxy; it is skipped during
            // process shutdown and swallows errors, since the remote object may already be
            // unreachable.
            if (_dbProxy != null && !Environment.HasShutdownStarted)
            {
                try
                {
                    _dbProxy.Dispose();
                }
                catch
                {
                }
            }
        }

        #region IDatabaseObject 接口

        /// <summary>
        /// 销毁IDatabaseObject
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed only when a proxy exists; _dbProxy is not cleared, so a
            // later call would reuse the disposed proxy rather than create a new one.
            if (_dbProxy != null)
            {
                _dbProxy.Dispose();
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// 获取服务器当前时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerTime()
        {
            // Unlike the data methods, this call is not retried on a lost connection.
            this.CheckIsValid();
            return _dbProxy.GetServerTime();
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="SqlString"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string SqlString)
        {
            // The -1 is only a placeholder, because every successful path overwrites it with the
            // proxy's result and every failure throws. BaseApp compares the returned row count
            // with 1.
            int iReturn = -1;
            this.CheckIsValid();
            try
            {
                // First attempt on the current proxy; the filter means only transport failures
                // reach the retry below.
                iReturn = this._dbProxy.ExecuteNonQuery(SqlString);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    // The DatabaseProxy getter creates a new remote proxy and already stores it in
                    // _dbProxy, so later calls also use the replacement.
                    this._dbProxy = this.DatabaseProxy;
                    iReturn = this._dbProxy.ExecuteNonQuery(SqlString);
                }
                catch (Exception ex)
                {
                    // A second failure of any kind, including another connection loss, goes to the
                    // caller; there is no further retry.
                    throw ex;
                }
            }
            return iReturn;
        }

        public int ExecuteNonQuery(string SqlString, Hashtable Parameters)
        {
            int iReturn = -1;
            this.CheckIsValid();
            try
            {
                iReturn = this._dbProxy.ExecuteNonQuery(SqlString, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    iReturn = this._dbProxy.ExecuteNonQuery(SqlString, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return iReturn;
        }
        /// <summary>
        /// 以事务 方式执行 多条SQL
        /// </summary>
        /// <param name="SqlStrings"></param>
        /// <returns></returns>
        public bool ExecuteSqlTransaction(ArrayList SqlStrings)
        {
            bool blnReturn = false;
            this.CheckIsValid();
            try
            {
                blnReturn = this._dbProxy.ExecuteSqlTransaction(SqlStrings);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    blnReturn = this._dbProxy.ExecuteSqlTransaction(SqlStrings);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// Same retry pattern with parameter tables; SqlStrings and Parameters are passed as given,
        /// so any pairing between them is left to the remote proxy.
        /// </summary>
        public bool ExecuteSqlTransaction(List<string> SqlStrings, List<Hashtable> Parameters)
        {
            bool blnReturn = false;
            this.CheckIsValid();
            try
            {
                blnReturn = this._dbProxy.ExecuteSqlTransaction(SqlStrings, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    blnReturn = this._dbProxy.ExecuteSqlTransaction(SqlStrings, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blnReturn;
        }
        /// <summary>
        /// 执行命令 返回第一行第一列
        /// </summary>
        /// <param name="SqlString"></param>
        /// <returns></returns>
        public object GetScalar(string SqlString)
        {
            object objReturn = null;
            this.CheckIsValid();
            try
            {
                objReturn = this._dbProxy.GetScalar(SqlString);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    objReturn = this._dbProxy.GetScalar(SqlString);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return objReturn;
        }

        public object GetScalar(string SqlString, Hashtable Parameters)
        {
            object objReturn = null;
            this.CheckIsValid();
            try
            {
                objReturn = this._dbProxy.GetScalar(SqlString, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    objReturn = this._dbProxy.GetScalar(SqlString, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return objReturn;
        }
        /// <summary>
        /// 判断是否存在相应记录
        /// </summary>
        /// <param name="SqlString"></param>
        /// <returns></returns>
        public bool Exists(string SqlString)
        {
            bool Returns = false;
            this.CheckIsValid();
            try
            {
                Returns = this._dbProxy.Exists(SqlString);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    Returns = this._dbProxy.Exists(SqlString);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return Returns;
        }

        public bool Exists(string SqlString, Hashtable Parameters)
        {
            bool Returns = false;
            this.CheckIsValid();
            try
            {
                Returns = this._dbProxy.Exists(SqlString, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    Returns = this._dbProxy.Exists(SqlString, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return Returns;
        }
        /// <summary>
        /// 执行一条查询的SQL语句
        /// </summary>
        /// <param name="SqlString"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string SqlString)
        {
            DataTable returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.GetDataTable(SqlString);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.GetDataTable(SqlString);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }

        public DataTable GetDataTable(string SqlString, Hashtable Parameters)
        {
            DataTable returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.GetDataTable(SqlString, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.GetDataTable(SqlString, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }

        /// <summary>
        /// 将 多条SQL语句包装到DataSet中
        /// </summary>
        /// <param name="SqlString"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string SqlString)
        {
            DataSet returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.GetDataSet(SqlString);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.GetDataSet(SqlString);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }
        /// <summary>
        /// 将 多条SQL语句包装到DataSet中
        /// </summary>
        /// <param name="SqlString"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string SqlString, Hashtable Parameters)
        {
            DataSet returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.GetDataSet(SqlString, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.GetDataSet(SqlString, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }

        #endregion

        /// <summary>
        /// 检测远程对象确定使用那种方式或创建数据库代理类
        /// </summary>
        private void CheckIsValid()
        {
            // Only an empty HostIP is rejected here; the factory and proxy are then created on
            // first use and reused by later calls.
            if (this.HostIP == string.Empty)
                throw new Exception("Remoting Host IP is NULL");

            if (_factory == null)
                _factory = this.FactoryObject;

            if (_dbProxy == null)
            {
                // Requires the PCInformation snapshot and DatabaseType to be set beforehand,
                // because the getter consumes both.
                _dbProxy = this.DatabaseProxy;
            }
        }
        /// <summary>
        /// 远程连接失效(服务器不可达或远程对象已不在)时才换新的数据库代理重试,数据库的错误直接抛给调用者
        /// </summary>
        private static bool IsConnectionLost(Exception e)
        {
            return e is RemotingException || e is System.Net.Sockets.SocketException;
        }
        /// <summary>
        /// 返回远程工厂对象
        /// </summary>
        private IFactory FactoryObject
        {
            get
            {
                string sPath = "tcp://" + this.HostIP + ":8866/ApFactory";
                //客户端通道监听
                if (ChannelServices.GetChannel("LightningMES") == null)
                {
                    IDictionary ht = new Hashtable();
                    ht["name"] = "LightningMES";
                    IChannel cc = new TcpChannel(ht, new BinaryClientFormatterSinkProvider(),
                          new BinaryServerFormatterSinkProvider());
                    ChannelServices.RegisterChannel(cc, false);
                }
                // Activator.GetObject only builds a transparent proxy and does not contact the
                // server, so an unreachable host shows up on the first remote call instead.
                IFactory remoteClass = (IFactory)Activator.GetObject(
                typeof(IFactory), sPath);
                return remoteClass;
            }
        }
        /// <summary>
        /// 获取客户端计算机信息
        /// 放在数据库代理类创建前
        /// </summary>
        private void GetPCInformation()
        {
            // The snapshot is taken once, so changes to OrgID, UserID, UserNo or UserName after
            // the first proxy creation do not reach later proxies; Language and RoleNo are not
            // sent at all.
            if (_pcInformation == null)
            {
                LocalPCInformation localinfo = LocalPCInformation.Instance();
                _pcInformation = new PCInformation();
                _pcInformation.OrgID = this.OrgID;
                _pcInformation.UserID = this.UserID;
                _pcInformation.UserNo = this.UserNo;
                _pcInformation.UserName = this.UserName;
                _pcInformation.CpuID = localinfo.CpuID;
                _pcInformation.MacAddress = localinfo.MacAddress;
                _pcInformation.DiskID = localinfo.DiskID;
                _pcInformation.IpAddress = localinfo.IpAddress;
                _pcInformation.LoginUserName = localinfo.LoginUserName;
                _pcInformation.ComputerName = localinfo.ComputerName;
                _pcInformation.SystemType = localinfo.SystemType;
                _pcInformation.TotalPhysicalMemory = localinfo.TotalPhysicalMemory;
            }
        }

        /// <summary>
        /// Goes straight to a new factory reference, so it skips CheckIsValid and the HostIP check
        /// and has no retry.
        /// </summary>
        public object CreateInstance(string assemblyName, Type type, params object[] args)
        {
            return this.FactoryObject.CreateInstance(assemblyName, type, args);
        }
        /// <summary>
        /// 返回从服务器工厂激活（创建）的数据库代理类
        /// </summary>
        private IDatabaseProxy DatabaseProxy
        {
            get
            {
                // Ensures the snapshot exists before it becomes the single constructor argument of
                // the remote proxy.
                GetPCInformation();
                Type typeReturn = null;
                // MSSql, Oracle and MySql map to their own proxy interfaces, and the factory
                // creates the object that implements the chosen one.
                if (this.DatabaseType == DatabaseTypes.MSSql)
                {
                    typeReturn = typeof(IMSSqlDbProxy);
                }
                else if (this.DatabaseType == DatabaseTypes.Oracle)
                {
                    typeReturn = typeof(IOracleDbProxy);
                }
                else if (this.DatabaseType == DatabaseTypes.MySql)
                {
                    typeReturn = typeof(IMySqlDbProxy);
                }
                // Each read of this property creates a new remote object and overwrites _dbProxy,
                // which is why retries call it to reconnect.
                this._dbProxy = (IDatabaseProxy)this.FactoryObject.CreateInstance(typeReturn, new object[] { _pcInformation });
                return _dbProxy;
            }
        }

        public void AppendSystemCols(Hashtable Cols, bool isAddNew)
        {
            // A null table returns before the server-time round trip.
            if (Cols == null)
                return;
            // The server clock is used, not the local one; a server time of 14:05:09 gives
            // "14:05:09" for the hms column, with the date in yyyy-MM-dd form.
            DateTime dt = this.GetServerTime();
            // Updates get only update_* columns, while inserts get create_* columns plus a new
            // guid; keys the caller already set are never overwritten.
            if (!isAddNew)
            {
                if (!Cols.ContainsKey("update_userid"))
                    Cols.Add("update_userid", this.UserID);
                if (!Cols.ContainsKey("update_ymd"))
                    Cols.Add("update_ymd", dt.ToString("yyyy-MM-dd"));
                if (!Cols.ContainsKey("update_hms"))
                    Cols.Add("update_hms", dt.ToString("HH:mm:ss"));
            }
            else
            {
                if (!Cols.ContainsKey("create_userid"))
                    Cols.Add("create_userid", this.UserID);
                if (!Cols.ContainsKey("create_ymd"))
                    Cols.Add("create_ymd", dt.ToString("yyyy-MM-dd"));
                if (!Cols.ContainsKey("create_hms"))
                    Cols.Add("create_hms", dt.ToString("HH:mm:ss"));
                if (!Cols.ContainsKey("guid"))
                    Cols.Add("guid", System.Guid.NewGuid().ToString());
            }
        }

        public bool Insert(string TableName, Hashtable Cols)
        {
            bool blnReturn = false;
            this.CheckIsValid();
            // Stamping happens before the try, so a retry resends the same already-stamped
            // hashtable, and the ContainsKey guards would keep the values anyway.
            if (_appendSystemCols)
                this.AppendSystemCols(Cols, true);
            try
            {
                blnReturn = this._dbProxy.Insert(TableName, Cols);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    blnReturn = this._dbProxy.Insert(TableName, Cols);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Cols"></param>
        /// <param name="Where"></param>
        /// <returns></returns>
        public bool Update(string TableName, Hashtable Cols, string Where)
        {
            bool blnReturn = false;
            this.CheckIsValid();
            // The caller's hashtable is modified in place, so after the call it also holds the
            // update_* columns.
            if (_appendSystemCols)
                this.AppendSystemCols(Cols, false);
            try
            {
                blnReturn = this._dbProxy.Update(TableName, Cols, Where);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    blnReturn = this._dbProxy.Update(TableName, Cols, Where);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blnReturn;
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="SpName"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        public Hashtable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters)
        {
            Hashtable returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.ExecuteSotreProcedure(SpName, Parameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.ExecuteSotreProcedure(SpName, Parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }

        /// <summary>
        /// On retry the same OutParameters reference is passed again, so it holds whatever the
        /// second call sets.
        /// </summary>
        public DataTable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters, ref System.Collections.Hashtable OutParameters)
        {
            DataTable returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.ExecuteSotreProcedure(SpName, Parameters, ref OutParameters);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.ExecuteSotreProcedure(SpName, Parameters, ref OutParameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }
        /// <summary>
        /// 克隆当前对象属性
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // HostIP and DatabaseType go through the constructor, so the clone has no factory or
            // proxy yet and creates its own connection on first use.
            RemotingProxy rp = new RemotingProxy(this.HostIP, this.DatabaseType);
            rp._appendSystemCols = this._appendSystemCols;
            rp.OrgID = this.OrgID;
            rp.UserID = this.UserID;
            rp.UserName = this.UserName;
            rp.UserNo = this.UserNo;
            rp.Language = this.Language;
            rp.RoleNo = this.RoleNo;
            // The snapshot object itself is shared, not copied, so the clone sends the original
            // identity even if its own user fields change later.
            rp._pcInformation = this._pcInformation;
            return rp;
        }

        /// <summary>
        /// Returns the string produced by the remote proxy instead of a success flag; ToLower is
        /// passed through as given.
        /// </summary>
        public string Insert(string TableName, Hashtable Cols, bool ToLower)
        {
            string strReturn = string.Empty;
            this.CheckIsValid();
            if (_appendSystemCols)
                this.AppendSystemCols(Cols, true);
            try
            {
                strReturn = this._dbProxy.Insert(TableName, Cols, ToLower);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    strReturn = this._dbProxy.Insert(TableName, Cols, ToLower);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Stamps update columns into Cols when enabled, then returns the proxy's string result,
        /// with one retry on connection loss.
        /// </summary>
        public string Update(string TableName, Hashtable Cols, string Where, bool ToLower)
        {
            string strReturn = string.Empty;
            this.CheckIsValid();
            if (_appendSystemCols)
                this.AppendSystemCols(Cols, false);
            try
            {
                strReturn = this._dbProxy.Update(TableName, Cols, Where, ToLower);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    strReturn = this._dbProxy.Update(TableName, Cols, Where, ToLower);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Not retried, so a lost connection here goes straight to the caller; the transaction is
        /// opened on whichever proxy is current at this moment.
        /// </summary>
        public void BeginTrans()
        {
            this.CheckIsValid();
            this._dbProxy.BeginTrans();
        }

        public void BeginTrans(System.Data.IsolationLevel iso)
        {
            this.CheckIsValid();
            this._dbProxy.BeginTrans(iso);
        }

        public void Rollback()
        {
            // Skips CheckIsValid, so it needs a proxy created earlier, in practice by BeginTrans;
            // it acts on whatever _dbProxy holds now, which a retry in between may have replaced.
            this._dbProxy.Rollback();
        }

        public void Commit()
        {
            // Like Rollback, it needs an existing proxy and targets the current _dbProxy without
            // any retry.
            this._dbProxy.Commit();
        }

        /// <summary>
        /// Asks the remote proxy to build query text from the given source, key and value lists and
        /// movement method; nothing is executed here.
        /// </summary>
        public string GetQuerySQL(string winSource, string keysList, string valsList, TagDBMoveMethod method)
        {
            string strReturn = string.Empty;
            this.CheckIsValid();
            try
            {
                strReturn = this._dbProxy.GetQuerySQL(winSource, keysList, valsList, method);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    strReturn = this._dbProxy.GetQuerySQL(winSource, keysList, valsList, method);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return strReturn;

        }

        /// <summary>
        /// Returns the update statement that the remote proxy builds for the given row index of the
        /// exchange table.
        /// </summary>
        public string getUpdateSQLString(ExchTable exTable, int row)
        {
            string strReturn = string.Empty;
            this.CheckIsValid();
            try
            {
                strReturn = this._dbProxy.getUpdateSQLString(exTable, row);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    strReturn = this._dbProxy.getUpdateSQLString(exTable, row);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Retried once on connection loss; the schema table comes from the remote proxy.
        /// </summary>
        public DataTable ExecuteSchema(string TableName)
        {
            DataTable returns = null;
            this.CheckIsValid();
            try
            {
                returns = this._dbProxy.ExecuteSchema(TableName);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    returns = this._dbProxy.ExecuteSchema(TableName);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return returns;
        }

        /// <summary>
        /// Writes the given row of the exchange table through the remote proxy and returns its
        /// success flag, retrying once on connection loss.
        /// </summary>
        public bool UpdateExchTable(ExchTable ExTable, int Row)
        {
            bool blnReturn = false;
            this.CheckIsValid();
            try
            {
                blnReturn = this._dbProxy.UpdateExchTable(ExTable, Row);
            }
            catch (Exception e) when (IsConnectionLost(e))
            {
                try
                {
                    this._dbProxy = this.DatabaseProxy;
                    blnReturn = this._dbProxy.UpdateExchTable(ExTable, Row);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blnReturn;
        }

        public string GetStatusString(RecordStatus status)
        {
            string enableString = string.Empty;
            // Each fragment starts with a space so it can follow "where" or "and" directly; All
            // matches only the values Y and N, and an unlisted status returns an empty string.
            switch (status)
            {
                case RecordStatus.Enable:
                    enableString = " Enabled='Y'";
                    break;
                case RecordStatus.Disable:
                    enableString = " Enabled='N'";
                    break;
                case RecordStatus.All:
                    enableString = " Enabled in ('Y','N')";
                    break;
            }
            return enableString;
        }
    }
}
