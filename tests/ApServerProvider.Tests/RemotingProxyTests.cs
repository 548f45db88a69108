/*
 * Tests RemotingProxy on its own: connecting, cloning, plain SQL with named parameters, statements
 * built from column tables, transactions and stored procedures. Most steps use the shared proxy
 * that Server installs in ClientLib.ApProxy. The test that turns on NeedAppendSystemCols uses a
 * fresh proxy from Server.NewProxy, so the setting does not stay on the shared one. Tables made
 * here go through Server.Run, which drops them first, so each run starts from empty tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Common;
using DbCommon;
using IRemoteObject;
using Xunit;

namespace ApServerProvider.Tests
{
    /// <summary>
    /// Connecting, plain SQL, inserts and updates by columns, transactions, stored procedures.
    /// </summary>
    [Collection("server")]
    public class RemotingProxyTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this field reads ClientLib.ApProxy again
        /// at the start of every test.
        /// </summary>
        private readonly RemotingProxy _proxy = ClientLib.ApProxy;

        [Fact]
        public void ConnectHandsOutDatabaseProxies()
        {
            // A proxy made from the host alone reaches the server. Its server time is expected
            // within a minute of the local clock.
            RemotingProxy proxy = new RemotingProxy(Server.Host, RemotingProxy.DatabaseTypes.MySql);
            Assert.InRange(proxy.GetServerTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // A clone keeps the original's UserNo and runs queries on its own.
            RemotingProxy clone = (RemotingProxy)_proxy.Clone();
            Assert.Equal("TESTER", clone.UserNo);
            Assert.Equal(1, Convert.ToInt32(clone.GetScalar("select 1")));
            clone.Dispose();

            PCInformation pc = new PCInformation();
            pc.UserNo = "TESTER";
            // CreateInstance hands back a database proxy for the IMySqlDbProxy type, carrying the
            // given PCInformation.
            IDatabaseProxy db = (IDatabaseProxy)proxy.CreateInstance("ApServer", typeof(IMySqlDbProxy), pc);
            Assert.Equal(2, Convert.ToInt32(db.GetScalar("select 2")));
            db.Dispose();

            proxy.Dispose();
            // After Dispose, the proxy still answers a query. It is then disposed a second time
            // without error.
            Assert.Equal(3, Convert.ToInt32(proxy.GetScalar("select 3")));
            proxy.Dispose();
        }

        [Fact]
        public void PlainSqlGivesRowsCountsAndValues()
        {
            Server.Run("create table tst_plain (k varchar(10), v int)");
            // ExecuteNonQuery returns the number of affected rows: two for the two-row insert.
            Assert.Equal(2, _proxy.ExecuteNonQuery("insert into tst_plain values ('a', 1), ('b', null)"));
            Hashtable p = new Hashtable();
            p["k"] = "c";
            // Parameter names bind with or without the leading @, so both "k" and "@v" work.
            p["@v"] = 3;
            Assert.Equal(1, _proxy.ExecuteNonQuery("insert into tst_plain values (@k, @v)", p));
            Assert.Equal(3, Convert.ToInt32(_proxy.GetScalar("select v from tst_plain where k = @k", p)));
            // Both a SQL NULL and a query with no row give null, not DBNull.
            Assert.Null(_proxy.GetScalar("select v from tst_plain where k = 'b'"));
            Assert.Null(_proxy.GetScalar("select v from tst_plain where k = 'none'"));
            Assert.True(_proxy.Exists("select * from tst_plain where k = 'a'"));
            Assert.False(_proxy.Exists("select * from tst_plain where k = @k and v = 4", p));
            Assert.Equal(3, _proxy.GetDataTable("select * from tst_plain").Rows.Count);
            Assert.Equal("c", _proxy.GetDataTable("select k from tst_plain where v = @v", p).Rows[0][0]);
            // Each statement gives its own table. The values are 1, null and 3, so no row has v >
            // 3 and the count is 0.
            DataSet set = _proxy.GetDataSet("select * from tst_plain; select count(*) from tst_plain where v > @v", p);
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal(0, Convert.ToInt32(set.Tables[1].Rows[0][0]));
            Assert.Equal(1, _proxy.GetDataSet("select * from tst_plain where k = 'a'").Tables[0].Rows.Count);
            // The status fragment starts with a space so that it can be appended to a where
            // clause.
            Assert.Equal(" Enabled='N'", _proxy.GetStatusString(RemotingProxy.RecordStatus.Disable));
        }

        [Fact]
        public void InsertAndUpdateByColumnsAppendSystemColumnsWhenAsked()
        {
            RemotingProxy proxy = Server.NewProxy();
            proxy.NeedAppendSystemCols = true;
            Hashtable cols = new Hashtable();
            cols["name"] = "O'Brien";
            // The quote in O'Brien is stored intact. With NeedAppendSystemCols on, create_userid
            // gets the proxy's UserID 7 and guid gets a 36-character value.
            Assert.True(proxy.Insert("tst_app", cols));
            DataRow row = proxy.GetDataTable("select * from tst_app where name = 'O''Brien'").Rows[0];
            Assert.Equal(7, row["create_userid"]);
            Assert.Equal(36, row["guid"].ToString().Length);
            Hashtable set = new Hashtable();
            set["enabled"] = "N";
            Assert.True(proxy.Update("tst_app", set, "where id = " + row["id"]));
            // The update stamps update_ymd with today's date as yyyy-MM-dd.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), proxy.GetScalar("select update_ymd from tst_app where enabled = 'N'"));
            proxy.Dispose();

            Hashtable text = new Hashtable();
            text["Name"] = "Text";
            // With true, the statement text is returned instead of run. "TST_APP" and "Name" come
            // out lower-cased. This proxy does not append system columns, so only name appears.
            string sql = _proxy.Insert("TST_APP", text, true);
            Assert.Equal("insert into tst_app (name) values ('Text')", sql);
            _proxy.ExecuteNonQuery(sql);
            text["Name"] = "Text2";
            _proxy.ExecuteNonQuery(_proxy.Update("tst_app", text, "where name = 'Text'", true));
            Assert.True(_proxy.Exists("select * from tst_app where name = 'Text2'"));
        }

        [Fact]
        public void TransactionsAreAllOrNothing()
        {
            Server.Run("create table tst_trans (k varchar(10) primary key)");
            // The second insert breaks the primary key. The call returns false, and the first
            // insert is rolled back too, leaving the table empty.
            ArrayList failing = new ArrayList { "insert into tst_trans values ('a')", "insert into tst_trans values ('a')" };
            Assert.False(_proxy.ExecuteSqlTransaction(failing));
            Assert.Null(_proxy.GetScalar("select k from tst_trans"));
            Hashtable p = new Hashtable();
            p["k"] = "b";
            // Each statement pairs with the parameter table at the same index. An empty Hashtable
            // stands for a statement with no parameters.
            Assert.True(_proxy.ExecuteSqlTransaction(new List<string> { "insert into tst_trans values ('a')", "insert into tst_trans values (@k)" },
                new List<Hashtable> { new Hashtable(), p }));

            // After Rollback, 'c' is gone. After Commit, 'd' stays.
            _proxy.BeginTrans();
            _proxy.ExecuteNonQuery("insert into tst_trans values ('c')");
            _proxy.Rollback();
            _proxy.BeginTrans(IsolationLevel.ReadCommitted);
            _proxy.ExecuteNonQuery("insert into tst_trans values ('d')");
            _proxy.Commit();
            _proxy.BeginTrans();
            _proxy.ExecuteNonQuery("insert into tst_trans values ('e')");
            // The duplicate key reaches the client as a DataException, and the transaction stays
            // open. The Commit that follows keeps 'e', so the final list is a,b,d,e.
            Assert.Throws<DataException>(() => _proxy.ExecuteNonQuery("insert into tst_trans values ('e')"));
            _proxy.Commit();
            Assert.Equal("a,b,d,e", string.Join(",", Array.ConvertAll(Server.Query("select k from tst_trans order by k").Select(), r => r[0])));
        }

        [Fact]
        public void StoredProceduresGiveOutputsByName()
        {
            // The procedure is dropped first so that create works on every run.
            _proxy.ExecuteNonQuery("drop procedure if exists tst_sp");
            _proxy.ExecuteNonQuery("create procedure tst_sp(IN a int, OUT b int) begin select a * 10 as v; set b = a * 2; end");
            List<StoreProcedureParameter> paras = new List<StoreProcedureParameter>();
            paras.Add(new StoreProcedureParameter(DbType.Int32, ParameterDirection.Input, "a", 3));
            paras.Add(new StoreProcedureParameter(DbType.Int32, ParameterDirection.Output, "b", 4));
            // The outputs come back by parameter name. b = 3 * 2 = 6, not the 4 passed in.
            Assert.Equal(6, Convert.ToInt32(_proxy.ExecuteSotreProcedure("tst_sp", paras)["b"]));
            Hashtable outputs = new Hashtable();
            // This overload returns the procedure's result set, where v = 3 * 10 = 30, and fills
            // the outputs through the ref table.
            DataTable table = _proxy.ExecuteSotreProcedure("tst_sp", paras, ref outputs);
            Assert.Equal(30, Convert.ToInt32(table.Rows[0]["v"]));
            Assert.Equal(6, Convert.ToInt32(outputs["b"]));
        }
    }
}
