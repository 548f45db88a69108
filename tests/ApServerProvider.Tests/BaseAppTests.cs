/*
 * Checks BaseApp against tst_app once TABLE_NAME and PK_NAME point it there. It inserts two rows,
 * updates them by where clause and by integer key, disables one through its enabled flag, reads by
 * RecordStatus and deletes them. Each step's bool result is checked, including the false ones for
 * empty clauses and repeated deletes. Only names starting with "B" are compared, so rows other
 * tests leave in tst_app, such as "Text2" or "O'Brien", do not change the expected strings.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace ApServerProvider.Tests
{
    /// <summary>
    /// BaseApp on the caller's table, by its enabled flag.
    /// </summary>
    [Collection("server")]
    public class BaseAppTests
    {
        /// <summary>
        /// Keeps names that start with "B", sorts them and joins them with commas. For example,
        /// rows named B2, Text2 and B1 give "B1,B2", and a table with no B rows gives "".
        /// </summary>
        private static string Names(DataTable table)
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r["name"].ToString()).Where(n => n.StartsWith("B")).OrderBy(n => n));
        }

        /// <summary>
        /// Builds the one-column value table that Insert and Update take, mapping the column "name"
        /// to the given value.
        /// </summary>
        private static Hashtable Name(string name)
        {
            Hashtable values = new Hashtable();
            values["name"] = name;
            return values;
        }

        [Fact]
        public void BaseAppWorksOnTheCallersTableByItsEnabledFlag()
        {
            BaseApp app = new BaseApp(ClientLib.ApProxy);
            app.TABLE_NAME = "tst_app";
            app.PK_NAME = "id";
            Assert.True(app.Insert(Name("B1")));
            Assert.True(app.Insert(Name("B2")));
            // New rows count as enabled because tst_app's enabled column defaults to 'Y' (see
            // Server).
            Assert.Equal("B1,B2", Names(app.GetAll(RemotingProxy.RecordStatus.Enable)));
            Assert.True(app.Update(Name("B1x"), "where name = 'B1'"));
            Assert.False(app.Update(Name("B1y"), ""));

            // The row is read with RecordStatus.All so that it carries its id. Both the key update
            // and the row delete below use that id.
            DataRow row = app.GetWhere("where name = 'B2'", RemotingProxy.RecordStatus.All).Rows[0];
            // After the row is disabled, it drops out of the Enable list and is the only B row
            // under Disable.
            Assert.True(app.ChangeStatus(false, row));
            Assert.Equal("B1x", Names(app.GetAll(RemotingProxy.RecordStatus.Enable)));
            Assert.Equal("B2", Names(app.GetWhere("where 1=1", RemotingProxy.RecordStatus.Disable)));
            // Updating by integer key also reaches a disabled row. Reading with All then shows
            // both renamed rows.
            Assert.True(app.Update(Name("B2x"), (int)row["id"]));
            Assert.Equal("B1x,B2x", Names(app.GetAll(RemotingProxy.RecordStatus.All)));

            Assert.True(app.Delete(row));
            // The row was already deleted, so the second delete matches nothing and is expected to
            // report false.
            Assert.False(app.Delete(row));
            Assert.True(app.Delete("where name = 'B1x'"));
            // An empty where clause gets false, as it does for Update. Only the explicit delete of
            // B1x removes it, which leaves no B rows.
            Assert.False(app.Delete(""));
            Assert.Equal("", Names(app.GetAll(RemotingProxy.RecordStatus.All)));
        }
    }
}
