/*
 * Runs ClientLib's static calls against the live server through the shared ClientLib.ApProxy,
 * which Server sets up with user TESTER, org ORG1 and language GB. Each test seeds its own rows
 * with plain SQL or Server.Insert, calls ClientLib, and then reads the results back through
 * Server.Query, Scalar and Column. The tests share tables, so each one keys its rows by its own
 * program code (P06, P07, ...) or document prefix (D11, D12, ...). Tests that switch the proxy's
 * Language set it back to GB, because later tests read captions with the same proxy.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Garravik.Framework;
using Xunit;

namespace ApServerProvider.Tests
{
    /// <summary>
    /// The static calls of ClientLib that the forms use.
    /// </summary>
    [Collection("server")]
    public class ClientLibTests
    {
        /// <summary>
        /// Builds an untyped table: one string column per comma-separated name, and one row per
        /// object array, filled in column order. For example, ("a,b", {1, 2}) gives one row with a
        /// = "1" and b = "2".
        /// </summary>
        private static DataTable Rows(string columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(','))
            {
                table.Columns.Add(column);
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        [Fact]
        public void FormLayoutIsSavedAndReadBackByLanguage()
        {
            // The guid is set explicitly, so the second save below refers to the same row.
            DataTable layout = Rows("guid,prog_no,form_no,obj_no,gb,en", new object[] { Guid.NewGuid().ToString(), "P06", "F1", "txtA", "甲", "A" });
            Assert.True(ClientLib.SaveSYS03H(layout));
            layout.Rows[0]["en"] = "A2";
            // The second save's result is not asserted. The English read-back is exactly "A2".
            // Column joins every row, so a second row would have given "A,A2". The save therefore
            // updated the row in place.
            ClientLib.SaveSYS03H(layout);
            // FormControlsGet takes its caption column from the proxy's Language: "en" reads the
            // en column and "GB" reads the gb column.
            ClientLib.ApProxy.Language = "en";
            DataTable english = ClientLib.FormControlsGet("P06", "F1");
            ClientLib.ApProxy.Language = "GB";
            Assert.Equal("A2", Server.Column(english, "caption"));
            Assert.Equal("甲", Server.Column(ClientLib.FormControlsGet("P06", "F1"), "caption"));
            // Saving stamps rtd_luser with the proxy's UserNo.
            Assert.Equal("TESTER", Server.Scalar("select rtd_luser from messys03h where prog_no = 'P06'"));

            DataTable grid = Rows("guid,prog_no,form_no,obj_no,col_index,gb", new object[] { "", "P06", "F1", "dg1", "1", "客户" });
            Assert.True(ClientLib.SaveSYS03D1(grid));
            Assert.Equal("客户", Server.Scalar("select gb from messys03d1 where prog_no = 'P06'"));
        }

        [Fact]
        public void RightsGridStyleAndQueryFieldsComeFromTheProcedures()
        {
            // Seeds two controls directly. txtCust has map_name 'cust' and enable 'Y'. btnSave has
            // an empty map_name and enable 'N'.
            ClientLib.ApProxy.ExecuteNonQuery("insert into messys03h (prog_no, form_no, obj_no, map_name, enable, tabindex) values " +
                "('P07', 'F1', 'txtCust', 'cust', 'Y', 1), ('P07', 'F1', 'btnSave', '', 'N', 2)");
            ClientLib.ApProxy.ExecuteNonQuery("insert into messys03d1 (prog_no, form_no, obj_no, col_index, map_name, gb, en) values " +
                "('P07', 'F1', 'dg1', 2, 'item', '品名', 'Item'), ('P07', 'F1', 'dg1', 1, 'cust', '客户', 'Customer'), " +
                "('P07', 'F1', 'dg2', 1, 'x', 'x', 'x')");
            // The rights come back with each control's enable flag, and user_no is filled from the
            // proxy's UserNo.
            DataTable rights = ClientLib.RoleRigthGet("P07", "F1");
            Assert.Equal("txtCust,btnSave", Server.Column(rights, "obj_no"));
            Assert.Equal("Y,N", Server.Column(rights, "enable"));
            Assert.Equal("TESTER", rights.Rows[0]["user_no"]);
            // btnSave, with its empty map_name and enable 'N', is not among the query fields. Only
            // cust is returned.
            Assert.Equal("cust", Server.Column(ClientLib.FormQueryFldGet("P07", "F1"), "map_name"));
            ClientLib.ApProxy.Language = "EN";
            // Only dg1's columns come back, ordered by col_index. They were inserted as item (2)
            // then cust (1), so "Customer,Item" shows the ordering. Language "EN" in capitals
            // still selects the en column.
            DataTable grid = ClientLib.FormGridStyleGet("P07", "F1", "dg1");
            ClientLib.ApProxy.Language = "GB";
            Assert.Equal("Customer,Item", Server.Column(grid, "caption"));
        }

        [Fact]
        public void SavedQueryConditionsKeepTheCheckedOnes()
        {
            // The first save passes one checked and one unchecked condition. The cust value
            // contains a quote, which the read-back expects to survive unchanged.
            ClientLib.RoleQuerySet("P08", "F1", new[]
            {
                new FormQueryObj { Qulnk = "and", Qufld = "cust", Qurem = "kept", Quval = "O'Neil", Quchk = true },
                new FormQueryObj { Qulnk = "and", Qufld = "doc_no", Qurem = "dropped", Quval = "D1", Quchk = false }
            });
            // This condition leaves Quchk unset, so it keeps the bool default of false. The test
            // then expects three things: cust still present from the first save, doc_no gone, and
            // item present with Quchk false.
            ClientLib.RoleQuerySet("P08", "F1", new[] { new FormQueryObj { Qulnk = "or", Qufld = "item", Qurem = "new", Quval = "I1" } });
            // Sorted by field name, so the assertions do not depend on the order the rows are
            // returned in.
            FormQueryObj[] read = ClientLib.RoleQueryGet("P08", "F1").OrderBy(q => q.Qufld).ToArray();
            Assert.Equal(new[] { "cust", "item" }, read.Select(q => q.Qufld));
            Assert.True(read[0].Quchk);
            Assert.Equal("O'Neil", read[0].Quval);
            Assert.False(read[1].Quchk);
        }

        [Fact]
        public void ServerTimeComesInApDateTimeFormats()
        {
            APDateTime time = ClientLib.GetAPTime();
            // DateYmd is the server date as yyyy/MM/dd. The other fields are its prefixes: the
            // first 7 characters (yyyy/MM) form DateYM and the first 4 form Year.
            Assert.Equal(Server.Scalar("select date_format(now(), '%Y/%m/%d')"), time.DateYmd);
            Assert.Equal(time.DateYmd.Substring(0, 7), time.DateYM);
            Assert.Equal(time.DateYmd.Substring(0, 4), time.Year);
            // TimeHms is hh:mm:ss with two digits each, and TimeHM is its first five characters.
            // Week is the English DayOfWeek name of DateYmd.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", time.TimeHms);
            Assert.Equal(time.TimeHms.Substring(0, 5), time.TimeHM);
            Assert.Equal(DateTime.Parse(time.DateYmd).DayOfWeek.ToString(), time.Week);
        }

        [Fact]
        public void SystemParametersGiveEmptyForAMissingKey()
        {
            // Values go in messys10h's column order: key, then value.
            ClientLib.ApProxy.ExecuteNonQuery("insert into messys10h values ('P10A', 'one'), ('P10B', 'two')");
            Assert.Equal("one", ClientLib.PBValueOne("P10A"));
            Assert.Equal("", ClientLib.PBValueOne("P10X"));
            // The comma list is answered in the same order, with "" for the missing P10X. So
            // "P10B,P10X,P10A" gives two, "", one.
            Assert.Equal(new[] { "two", "", "one" }, ClientLib.PBValueList("P10B,P10X,P10A"));
        }

        [Fact]
        public void QueriesAddKeyConditionsBeforeTheOrder()
        {
            ClientLib.ApProxy.ExecuteNonQuery("insert into messys17h values ('status', '1', 'Open'), ('status', '2', 'Closed'), ('kind', '1', 'A')");
            Assert.Equal(2, ClientLib.ExecuteQuery("select * from messys17h where enmkey = 'status'").Rows.Count);
            Hashtable p = new Hashtable();
            p["key"] = "kind";
            // The parameter is named "key" without the @, and it still binds to @key in the SQL.
            Assert.Equal("A", Server.Column(ClientLib.ExecuteQuery("select enmvalue from messys17h where enmkey = @key", p), "enmvalue"));
            // The upper-case "STATUS" still finds the row stored with enmkey 'status'.
            Assert.Equal("Closed", Server.Column(ClientLib.GetEnmValue("STATUS", "2"), "enmvalue"));
            // Codes 1 and 2 match three rows, because kind has a code 1 too. The added enmkey =
            // 'status' condition cuts this to two rows, still in descending code order, giving
            // "2,1" rather than "2,1,1".
            Assert.Equal("2,1", Server.Column(ClientLib.GetDataValue("select * from messys17h where enmcode in ('1', '2') order by enmcode desc", "enmkey", "status"), "enmcode"));
            // Comma lists of keys and values pair up by position: enmkey = 'kind' and enmcode =
            // '1'. The query has no where clause and only an order by, and the conditions still
            // apply, leaving "A".
            Assert.Equal("A", Server.Column(ClientLib.GetDataValue("select enmvalue from messys17h order by enmvalue", "enmkey,enmcode", "kind,1"), "enmvalue"));
        }

        [Fact]
        public void IsRecordExistLeavesOutTheRowsOwnGuidAndReportsDifferentCounts()
        {
            string guid = Server.Insert("tst_doc", "doc_no, cust", "'D11', 'C1'");
            // With a null guid, any row with doc_no D11 counts.
            Assert.True(ClientLib.IsRecordExist("tst_doc", "doc_no", "D11", null).IsRecordExist);
            // Passing the row's own guid leaves that row out. Only one D11 row exists, so nothing
            // is found, which is the case a row being edited needs.
            Assert.False(ClientLib.IsRecordExist("tst_doc", "doc_no", "D11", guid).IsRecordExist);
            // Two keys take two values in the same order. An empty guid, like null, leaves nothing
            // out.
            Assert.True(ClientLib.IsRecordExist("tst_doc", "doc_no,cust", "D11,C1", "").IsRecordExist);
            // Two keys with one value give false, with a message saying the key and value counts
            // differ.
            RecordExist differ = ClientLib.IsRecordExist("tst_doc", "doc_no,cust", "D11", null);
            Assert.False(differ.IsRecordExist);
            Assert.Contains("Keys与Values不同", differ.MsgString);
        }

        [Fact]
        public void ExchTablesLoadWithRowsSqlAndSchema()
        {
            string guid = Server.Insert("tst_doc", "doc_no, cust", "'D12a', 'C1'");
            Server.Insert("tst_doc", "doc_no, cust", "'D12b', 'C1'");
            string sql = "select * from tst_doc where doc_no like 'D12%' order by doc_no";
            // With Last, both D12 rows load and the cursor sits on the last one, D12b. The table
            // also keeps the SQL text and a schema table that lists every column, including
            // doc_date.
            ExchTable last = ClientLib.ExecuteExchTable("tst_doc", "doc_no", sql, TagDBMoveMethod.Last);
            Assert.Equal(2, last.Count);
            Assert.Equal("D12b", last.GetString("doc_no"));
            Assert.Equal(sql, last.SqlString);
            Assert.Contains("doc_date", Server.Column(last.DataSchema, "column_name").Split(','));
            // Loads by key column and key value rather than by SQL.
            ExchTable byKey = ClientLib.ExecuteExchTable("tst_doc", "doc_no", "D12a", "");
            Assert.Equal(guid, byKey.GetString("guid"));
            // Without a move method, the cursor starts on the first row, D12a.
            Assert.Equal("D12a", ClientLib.ExecuteExchTable("tst_doc", "doc_no", sql).GetString("doc_no"));
            Assert.Equal("D12a", ClientLib.ExecuteExchTable("tst_doc", guid).GetString("doc_no"));
            Assert.Equal("D12a", ClientLib.ExecuteExchTable("tst_doc", guid, last.DataSchema).GetString("doc_no"));
            // Given only the table name, no rows are loaded even though tst_doc has rows. Passing
            // a schema still gives a table with the real columns.
            ExchTable empty = ClientLib.ExecuteExchTable("tst_doc");
            Assert.True(empty.Eof);
            Assert.True(ClientLib.ExecuteExchTable("tst_doc", last.DataSchema).DataTable.Columns.Contains("cust"));

            ExchTable update = ClientLib.AssignToExchTable("tst_doc", last.DataTable.Rows[1]);
            Assert.NotEqual(TagEditMode.Insert, update.DataEditMode);
            last.DataTable.Rows[1]["guid"] = Guid.NewGuid().ToString();
            ExchTable insert = ClientLib.AssignToExchTable("tst_doc", last.DataTable.Rows[1]);
            Assert.Equal(TagEditMode.Insert, insert.DataEditMode);
            Assert.Equal("D12b", insert.GetString("doc_no"));
        }

        [Fact]
        public void ExecuteUpdateStampsInsertedAndUpdatedRows()
        {
            // Starts from the empty table form. Each PreInsert adds a new current row, and the
            // following assignment fills that row. One ExecuteUpdate then writes both rows.
            ExchTable ext = ClientLib.ExecuteExchTable("tst_doc");
            ext.PreInsert();
            ext["doc_no"] = "D13a";
            ext.PreInsert();
            ext["doc_no"] = "D13b";
            ClientLib.ExecuteUpdate(ext);
            DataTable rows = Server.Query("select * from tst_doc where doc_no like 'D13%' order by doc_no");
            // Inserted rows are stamped with the proxy's UserNo and OrgID and with the server date
            // that GetAPTime reports.
            Assert.Equal("TESTER,TESTER", Server.Column(rows, "rtd_user"));
            Assert.Equal("ORG1,ORG1", Server.Column(rows, "org_no"));
            Assert.Equal(ClientLib.GetAPTime().DateYmd, rows.Rows[1]["rtd_ymd"]);

            ExchTable one = ClientLib.ExecuteExchTable("tst_doc", "doc_no", "D13a", "");
            // PreUpdate marks the loaded row for update. Saving it sets rtd_luser, and rtd_ltime
            // gets an 8-character hh:mm:ss time.
            one.PreUpdate();
            one["cust"] = "C13";
            ClientLib.ExecuteUpdate(one);
            DataRow row = Server.Query("select * from tst_doc where doc_no = 'D13a'").Rows[0];
            Assert.Equal("C13", row["cust"]);
            Assert.Equal("TESTER", row["rtd_luser"]);
            Assert.Equal(8, row["rtd_ltime"].ToString().Length);
        }

        [Fact]
        public void AutoNumbersAreNewEachCall()
        {
            // The number is built from the prefix PO, the date's digits without slashes, and a
            // four-digit counter. The second call gets 0002 even though 0001 was never written to
            // tst_doc.
            string first = ClientLib.AutoNOA("2026/12/14", "S1", "PO", "tst_doc", "doc_no", "");
            Assert.Equal("PO202612140001", first);
            Assert.Equal("PO202612140002", ClientLib.AutoNOA("2026/12/14", "S1", "PO", "tst_doc", "doc_no", ""));
        }

        [Fact]
        public void SeqReindexRenumbersInOneTransaction()
        {
            // Each entry is {old seq_no, new seq_no, guid}. The loop makes 0001→0003 for I0,
            // 0002→0002 for I1 and 0003→0001 for I2. Ordered by the new seq_no, that reads
            // I2,I1,I0.
            ArrayList seqList = new ArrayList();
            string[] guids = new string[3];
            for (int i = 0; i < 3; i++)
            {
                guids[i] = Guid.NewGuid().ToString();
                ClientLib.ApProxy.ExecuteNonQuery("insert into tst_line (guid, doc_no, seq_no, item) values ('" + guids[i] + "', 'D15', '000" + (i + 1) + "', 'I" + i + "')");
                seqList.Add(new[] { "000" + (i + 1), "000" + (3 - i), guids[i] });
            }
            Assert.True(ClientLib.SeqReindex("tst_line", "seq_no", seqList));
            Assert.Equal("I2,I1,I0", Server.Column(Server.Query("select item from tst_line where doc_no = 'D15' order by seq_no"), "item"));
        }

        [Fact]
        public void AttachmentsAreSavedReadAndDeleted()
        {
            // A code and key with no attachments give an empty table, which is then used for the
            // insert.
            ExchTable files = ClientLib.FilesDataGet("C16", "K1");
            Assert.True(files.Eof);
            files.PreInsert();
            files["code_no"] = "C16";
            files["code_key"] = "K1";
            files["file_name"] = "a.txt";
            files["file_path"] = @"c:\docs\a.txt";
            Assert.True(ClientLib.FilesDataSave(files));
            // Reading through a new mespbfile on the same proxy finds the same saved row as
            // ClientLib does.
            ExchTable read = new mespbfile(ClientLib.ApProxy).FilesDataGet("C16", "K1");
            Assert.Equal(1, read.Count);
            Assert.Equal(@"c:\docs\a.txt", read.GetString("file_path"));
            // Deleting by guid leaves the code and key with no attachments again.
            Assert.True(ClientLib.FilesDataDel(read.GetString("guid")));
            Assert.True(ClientLib.FilesDataGet("C16", "K1").Eof);
        }

        [Fact]
        public void FormFilePathIsInsertedThenUpdated()
        {
            ClientLib.FormFilePathSet("P17", "F1", "xls", "/tmp/a.xls");
            // The second call, with the same program, form and kind, replaces the path. Column
            // expects exactly one row with b.xls, and it carries TESTER in rtd_luser.
            ClientLib.FormFilePathSet("P17", "F1", "xls", "/tmp/b.xls");
            DataTable rows = Server.Query("select * from messys06d3 where prog_no = 'P17'");
            Assert.Equal("/tmp/b.xls", Server.Column(rows, "file_ph"));
            Assert.Equal("TESTER", rows.Rows[0]["rtd_luser"]);
        }

        [Fact]
        public void DoSureConfirmsAndUndoes()
        {
            string a = Server.Insert("tst_doc", "doc_no, cust", "'D18a', 'C1'");
            string b = Server.Insert("tst_doc", "doc_no, cust", "'D18b', 'C1'");
            // Confirming returns "Y" at [0]. It writes rtd_sure 'Y', the proxy's user into
            // rtd_suser, and the returned [2] and [3] into rtd_symd and rtd_stime.
            string[] sure = ClientLib.DoSure("tst_doc", a, false);
            Assert.Equal("Y", sure[0]);
            DataRow row = Server.Query("select * from tst_doc where guid = '" + a + "'").Rows[0];
            Assert.Equal(new object[] { "Y", "TESTER", sure[2], sure[3] }, new[] { row["rtd_sure"], row["rtd_suser"], row["rtd_symd"], row["rtd_stime"] });
            // Undoing returns and stores "U".
            Assert.Equal("U", ClientLib.DoSure("tst_doc", a, true)[0]);
            Assert.Equal("U", Server.Scalar("select rtd_sure from tst_doc where guid = '" + a + "'"));
            // Confirming a batch sets both rows to 'Y', including row a, which had just been
            // undone.
            ClientLib.LotDoSure("tst_doc", new[] { a, b });
            Assert.Equal("Y,Y", Server.Column(Server.Query("select rtd_sure from tst_doc where doc_no like 'D18%'"), "rtd_sure"));

            RemotingProxy program = ClientLib.ApProxy;
            // With no shared proxy, DoSure still works and reports ADMIN as the user. Afterwards
            // ClientLib.ApProxy is set again, so the finally block disposes that proxy. It then
            // restores the TESTER proxy that later tests use.
            ClientLib.ApProxy = null;
            try
            {
                Assert.Equal("ADMIN", ClientLib.DoSure("tst_doc", a, true)[1]);
            }
            finally
            {
                ClientLib.ApProxy.Dispose();
                ClientLib.ApProxy = program;
            }
        }
    }
}
