/*
 * Declares what a remote database proxy offers: SQL execution, scalar, existence and table reads,
 * Insert and Update from column Hashtables, stored procedures, explicit transactions, and block
 * queries and ExchTable saves. Most operations come in pairs, one without and one with a Hashtable
 * of parameters. IDisposable lets the client release the proxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DbCommon;
using Garravik.Framework;

namespace IRemoteObject
{
    /// <summary>
    /// 数据库代理接口: 服务器端执行SQL、存储过程与ExchTable的保存
    /// </summary>
    public interface IDatabaseProxy : IDisposable
    {
        DateTime GetServerTime();
        int ExecuteNonQuery(string SqlString);
        int ExecuteNonQuery(string SqlString, Hashtable Parameters);
        bool ExecuteSqlTransaction(ArrayList SqlStrings);
        bool ExecuteSqlTransaction(List<string> SqlStrings, List<Hashtable> Parameters);
        object GetScalar(string SqlString);
        object GetScalar(string SqlString, Hashtable Parameters);
        bool Exists(string SqlString);
        bool Exists(string SqlString, Hashtable Parameters);
        DataTable GetDataTable(string SqlString);
        DataTable GetDataTable(string SqlString, Hashtable Parameters);
        DataSet GetDataSet(string SqlString);
        DataSet GetDataSet(string SqlString, Hashtable Parameters);
        bool Insert(string TableName, Hashtable Cols);
        string Insert(string TableName, Hashtable Cols, bool ToLower);
        bool Update(string TableName, Hashtable Cols, string Where);
        string Update(string TableName, Hashtable Cols, string Where, bool ToLower);
        Hashtable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters);
        DataTable ExecuteSotreProcedure(string SpName, List<StoreProcedureParameter> Parameters, ref Hashtable OutParameters);
        void BeginTrans();
        void BeginTrans(IsolationLevel iso);
        void Rollback();
        void Commit();
        /// <summary>
        /// Takes the same inputs as SqlSplit.AddWhereForMove, comma lists of keys and values and a
        /// move direction, plus the base query.
        /// </summary>
        string GetQuerySQL(string winSource, string keysList, string valsList, TagDBMoveMethod method);
        /// <summary>
        /// This method and UpdateExchTable both pick one ExchTable row by its index in the
        /// DataTable rows.
        /// </summary>
        string getUpdateSQLString(ExchTable exTable, int row);
        DataTable ExecuteSchema(string TableName);
        bool UpdateExchTable(ExchTable ExTable, int Row);
    }
}
