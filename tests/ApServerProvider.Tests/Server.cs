/*
 * Points ClientLib.ApProxy at the server named by AP_HOST, or the local host if AP_HOST is unset.
 * It then drops and recreates the caller tables tst_doc, tst_line and tst_app. Its static helpers
 * run SQL through that shared proxy and return results in forms the assertions compare easily. The
 * assembly attribute turns off parallel test runs, because every test class uses the one static
 * proxy and the same tables. Dispose disposes the shared proxy.
 */
using System;
using System.Data;
using System.Linq;
using ApServerProvider;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApServerProvider.Tests
{
    /// <summary>
    /// Joins ClientLib to the running stand-in as a program does, and makes the caller's tables the tests use.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// AP_HOST overrides the server address, which otherwise defaults to 127.0.0.1.
        /// </summary>
        public static readonly string Host = Environment.GetEnvironmentVariable("AP_HOST") ?? "127.0.0.1";
        /// <summary>
        /// Stamp columns that ClientLib fills. rtd_ymd, rtd_time, rtd_user and org_no are set on
        /// insert, and the rtd_l columns on update. The time columns hold eight characters, as in
        /// hh:mm:ss.
        /// </summary>
        private const string Stamps = "rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30), " +
            "rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)";

        public Server()
        {
            ClientLib.ApProxy = NewProxy();
            // The guid defaults to uuid(), so rows inserted without a guid still get a key.
            Run("create table tst_doc (guid varchar(36) not null default uuid() primary key, doc_no varchar(20), " +
                "doc_date varchar(10), cust varchar(30), rtd_sure varchar(1), rtd_suser varchar(30), rtd_symd varchar(10), " +
                "rtd_stime varchar(8), " + Stamps + ")");
            Run("create table tst_line (guid varchar(36) not null default uuid() primary key, doc_no varchar(20), " +
                "seq_no varchar(4), item varchar(30), " + Stamps + ")");
            // id is the auto-increment key that BaseApp uses as PK_NAME. enabled defaults to 'Y',
            // so new rows count as enabled. The create_ and update_ columns are what
            // NeedAppendSystemCols fills.
            Run("create table tst_app (id int auto_increment primary key, name varchar(30), enabled varchar(1) default 'Y', " +
                "guid varchar(36), create_userid int, create_ymd varchar(10), create_hms varchar(8), " +
                "update_userid int, update_ymd varchar(10), update_hms varchar(8))");
        }

        /// <summary>
        /// The tests expect these values back: TESTER in the user stamps, 7 in create_userid and
        /// ORG1 in org_no. GB selects the gb caption columns.
        /// </summary>
        public static RemotingProxy NewProxy()
        {
            RemotingProxy proxy = new RemotingProxy(Host, RemotingProxy.DatabaseTypes.MSSql);
            proxy.UserNo = "TESTER";
            proxy.UserID = 7;
            proxy.OrgID = "ORG1";
            proxy.Language = "GB";
            return proxy;
        }

        public static void Run(string sql)
        {
            // The table name is taken as the third space-separated word. "create table tst_plain
            // (k ..." splits to "tst_plain". The SQL must therefore begin with "create table name
            // ".
            ClientLib.ApProxy.ExecuteNonQuery("drop table if exists " + sql.Split(' ')[2]);
            ClientLib.ApProxy.ExecuteNonQuery(sql);
        }

        public static DataTable Query(string sql)
        {
            return ClientLib.ApProxy.GetDataTable(sql);
        }

        public static object Scalar(string sql)
        {
            return ClientLib.ApProxy.GetScalar(sql);
        }

        /// <summary>
        /// Inserts a row with a new guid and returns the guid.
        /// </summary>
        public static string Insert(string table, string columns, string values)
        {
            string guid = Guid.NewGuid().ToString();
            // The values must already be SQL literals with their own quotes, such as "'D11',
            // 'C1'". The guid is put in front of them.
            ClientLib.ApProxy.ExecuteNonQuery("insert into " + table + " (guid, " + columns + ") values ('" + guid + "', " + values + ")");
            return guid;
        }

        /// <summary>
        /// One column's values, joined by commas.
        /// </summary>
        public static string Column(DataTable table, string column)
        {
            // Each value goes through ToString, so a database null becomes an empty string between
            // commas.
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        public void Dispose()
        {
            // Disposes the proxy that the constructor installed in ClientLib.ApProxy.
            ClientLib.ApProxy.Dispose();
        }
    }
}
