/*
 * Checks the header and line tables built on TableBase against the shared database fixture of the
 * "server" collection, so these tests run one at a time. Each test builds rows with
 * ClientLib.ExecuteExchTable and PreInsert, or inserts them through Server. It then reads, saves
 * or deletes them through the table and checks the stored result with Server.Scalar or
 * Server.Query. The database outlives each test, so every test keeps to its own document numbers
 * (D19, D20, E21 and so on). Two tests also depend on files: the tbxml description folder and
 * c:\DBAccessError.Log.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Garravik.Framework;
using Xunit;

namespace ApServerProvider.Tests
{
    /// <summary>
    /// TableBase: reading, saving with numbers and sequences, deleting.
    /// </summary>
    [Collection("server")]
    public class TableBaseTests
    {
        /// <summary>
        /// The assertions compare this with comma-joined seq_no values such as "0059,0060", in the
        /// returned row order.
        /// </summary>
        private static string Seqs(ExchTable ext)
        {
            return Server.Column(ext.DataTable, "seq_no");
        }

        /// <summary>
        /// Arguments alternate column name and value, so an odd count throws at the i + 1 read. For
        /// example, ("tst_doc", "doc_no", "D20", "cust", "C20") sets doc_no to D20 and cust to C20
        /// on the row that PreInsert opened.
        /// </summary>
        private static ExchTable NewRow(string table, params string[] columnsAndValues)
        {
            ExchTable ext = ClientLib.ExecuteExchTable(table);
            ext.PreInsert();
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                ext[columnsAndValues[i]] = columnsAndValues[i + 1];
            }
            return ext;
        }

        [Fact]
        public void TablesAreReadInOrderBlockByBlock()
        {
            // Sixty lines get seq_no values 0001 to 0060. The four-digit padding keeps text order
            // the same as number order.
            ClientLib.ApProxy.ExecuteNonQuery("insert into tst_line (doc_no, seq_no, item) values " +
                string.Join(", ", Enumerable.Range(1, 60).Select(i => "('D19', '" + i.ToString("0000") + "', 'I" + i + "')")));
            LineTable lines = new LineTable();
            Assert.Equal(60, lines.GetData("D19", null, null, TagDBMoveMethod.First).Count);
            Assert.Equal("0002", Seqs(lines.GetData("D19", null, "item = 'I2'", TagDBMoveMethod.First)));
            // The key is doc_no and seq_no joined by a comma. "D19,0000" lies before every line,
            // so First returns 0001 to 0050.
            ExchTable first = lines.GetData("D19", "D19,0000", null, TagDBMoveMethod.First);
            Assert.Equal(string.Join(",", Enumerable.Range(1, 50).Select(i => i.ToString("0000"))), Seqs(first));
            // Next from 0050 returns the remaining ten rows, and the current row is the first of
            // them, 0051.
            ExchTable next = lines.GetData("D19", "D19,0050", null, TagDBMoveMethod.Next);
            Assert.Equal(string.Join(",", Enumerable.Range(51, 10).Select(i => i.ToString("0000"))), Seqs(next));
            Assert.Equal("0051", next.GetString("seq_no"));
            // Prev from 0051 returns the same 50-row block as first, with the current row on 0050,
            // the one just before the key.
            ExchTable prev = lines.GetData("D19", "D19,0051", null, TagDBMoveMethod.Prev);
            Assert.Equal(Seqs(first), Seqs(prev));
            Assert.Equal("0050", prev.GetString("seq_no"));
            Assert.Equal("0060", lines.GetData("D19", "D19,0000", null, TagDBMoveMethod.Last).GetString("seq_no"));
            // This order replaces the ascending one for later reads on lines, so First now starts
            // at the highest seq_no.
            lines.TableOrder = "seq_no desc";
            Assert.Equal("0060", lines.GetData("D19", null, null, TagDBMoveMethod.First).GetString("seq_no"));

            // With the last argument true, browsing stops at 50 rows. With it false, all 60 come
            // back, and the generated select wraps the filter in parentheses.
            Assert.Equal(50, lines.GetBrow("", "doc_no = 'D19'", TagDBMoveMethod.First, true).Count);
            ExchTable brow = lines.GetBrow(null, "doc_no = 'D19'", TagDBMoveMethod.First, false);
            Assert.Equal(60, brow.Count);
            Assert.Equal("select * from tst_line where (doc_no = 'D19')", brow.SqlSplit.SqlSelect);
            ClientLib.ApProxy.ExecuteNonQuery("create or replace view tst_line_v as select * from tst_line");
            lines.TableView = "tst_line_v";
            Assert.Equal("0059,0060", Seqs(lines.GetBrow(null, "tl.doc_no = 'D19' and tl.seq_no > 58.5", TagDBMoveMethod.First, false)));
            lines.TableView = "";
            ExchTable key = lines.GetKeyVal("D19,0007");
            Assert.Equal("I7", key.GetString("item"));

            // TableSchema adds the column before rows are filled, and TableRowPack fills it for
            // each row. Read by guid, item I7 comes back with item_lower i7.
            lines.TableSchema += (sender, ext) => ext.DataTable.Columns.Add("item_lower");
            lines.TableRowPack += (sender, row) => row["item_lower"] = row["item"].ToString().ToLower();
            Assert.Equal("i7", lines.GetGuid(key.GetString("guid")).GetString("item_lower"));
        }

        [Fact]
        public void SaveDataInsertsUpdatesAndStopsOnAFailedCheck()
        {
            DocTable docs = new DocTable();
            // An insert stamps rtd_user with the session user TESTER. The later update changes
            // cust and stamps rtd_luser.
            docs.SaveData(NewRow("tst_doc", "doc_no", "D20", "cust", "C20"));
            Assert.Equal("TESTER", Server.Scalar("select rtd_user from tst_doc where doc_no = 'D20'"));
            ExchTable saved = docs.GetKeyVal("D20");
            saved["cust"] = "C20b";
            docs.SaveData(saved);
            Assert.Equal("C20b", Server.Scalar("select cust from tst_doc where doc_no = 'D20'"));
            Assert.Equal("TESTER", Server.Scalar("select rtd_luser from tst_doc where doc_no = 'D20'"));

            // Browser is only the starting value. Seeing Edit afterwards proves that the handler
            // ran and was given the edit mode for an existing row.
            TagEditMode checkedMode = TagEditMode.Browser;
            docs.TableRowCheck += (sender, e) =>
            {
                checkedMode = e.EditMode;
                // Setting VailDataOK to false for cust BAD makes SaveData return null and leaves
                // the stored cust at C20b.
                e.VailDataOK = e.DataRow["cust"].ToString() != "BAD";
            };
            saved["cust"] = "BAD";
            Assert.Null(docs.SaveData(saved));
            Assert.Equal(TagEditMode.Edit, checkedMode);
            Assert.Equal("C20b", Server.Scalar("select cust from tst_doc where doc_no = 'D20'"));
        }

        [Fact]
        public void SaveDataRefusesARepeatedKey()
        {
            UniqueDocTable docs = new UniqueDocTable();
            docs.SaveData(NewRow("tst_doc", "doc_no", "D20U", "cust", "C1"));
            // The second row repeats doc_no D20U, so SaveData throws a plain Exception whose
            // message starts with the label UniqueDocTable registered. group_concat then shows
            // that only the first row, C1, was stored.
            Exception e = Assert.Throws<Exception>(() => docs.SaveData(NewRow("tst_doc", "doc_no", "D20U", "cust", "C2")));
            Assert.Equal("单号:不可重复!", e.Message);
            Assert.Equal("C1", Server.Scalar("select group_concat(cust) from tst_doc where doc_no = 'D20U'"));
        }

        [Fact]
        public void TheTablesDescriptionAddsLookedUpAndExpressionColumns()
        {
            Server.Run("create table tst_cust (cust_no varchar(30), cust_name varchar(30), city varchar(30))");
            ClientLib.ApProxy.ExecuteNonQuery("insert into tst_cust values ('C1', 'Acme', 'Oslo'), ('C2', 'Zen', 'Rome')");
            Server.Run("create table tst_price (p_cust varchar(30), p_date varchar(10), price varchar(10))");
            ClientLib.ApProxy.ExecuteNonQuery("insert into tst_price values ('C1', 'd1', '9'), ('C2', 'd2', '8')");
            // X19c names customer C9, which has no tst_cust row. X19b is dated d1, but C2's only
            // price is dated d2, so only X19a matches a price.
            ClientLib.ApProxy.ExecuteNonQuery("insert into tst_doc (doc_no, cust, doc_date) values ('X19a', 'C1', 'd1'), ('X19b', 'C2', 'd1'), ('X19c', 'C9', 'd1')");
            Directory.CreateDirectory("tbxml");
            // Each fk entry matches keys on tst_doc to tblKeys on the lookup table and copies the
            // vals columns into the row. The exp entry adds a computed label column.
            File.WriteAllText(Path.Combine("tbxml", "tb.tst_doc.xml"), "<table><keyref><fk keys=\"cust\" table=\"tst_cust\" " +
                "vals=\"cust_name,city\" tblKeys=\"cust_no\" fkbFilter=\"\" fkaFilter=\"\" /><fk keys=\"cust,doc_date\" table=\"tst_price\" " +
                "vals=\"price\" tblKeys=\"p_cust,p_date\" fkbFilter=\"\" fkaFilter=\"\" /></keyref><keyexp>" +
                "<exp keys=\"label\" vals=\"doc_no + '/' + cust_name\" /></keyexp></table>");
            try
            {
                DataTable docs = new DocTable().GetData(null, null, "doc_no like 'X19%'", TagDBMoveMethod.First).DataTable;
                // Rows with no match get empty looked-up values. The third label is empty as well,
                // because its cust_name is missing.
                Assert.Equal("Acme,Zen,", string.Join(",", docs.Rows.Cast<DataRow>().Select(r => r["cust_name"])));
                Assert.Equal("Oslo,Rome,", string.Join(",", docs.Rows.Cast<DataRow>().Select(r => r["city"])));
                Assert.Equal("X19a/Acme,X19b/Zen,", string.Join(",", docs.Rows.Cast<DataRow>().Select(r => r["label"])));
                Assert.Equal("9,,", string.Join(",", docs.Rows.Cast<DataRow>().Select(r => r["price"])));
            }
            finally
            {
                // The folder is removed even when an assertion fails, so other tests never read
                // this description of tst_doc.
                Directory.Delete("tbxml", true);
            }
        }

        [Fact]
        public void SqlErrorsReachTheCallerWithMariaDbsMessage()
        {
            // The unknown column reaches the caller as an Exception carrying the database's own
            // text, and the same text is appended to c:\DBAccessError.Log.
            Exception e = Assert.Throws<Exception>(() => new DocTable().GetData(null, null, "colour = 'red'", TagDBMoveMethod.First));
            Assert.Contains("Unknown column 'colour'", e.Message);
            Assert.Contains("Unknown column 'colour'", File.ReadAllText(Path.Combine("c:", "DBAccessError.Log")));
        }

        [Fact]
        public void TableBaseExecuteUpdateSavesSeveralRows()
        {
            ExchTable ext = NewRow("tst_doc", "doc_no", "E13a");
            // A second PreInsert adds another new row, so ExecuteUpdate saves both E13a and E13b,
            // each stamped with org_no ORG1.
            ext.PreInsert();
            ext["doc_no"] = "E13b";
            new DocTable().ExecuteUpdate(ext);
            Assert.Equal(2, Server.Query("select * from tst_doc where doc_no in ('E13a', 'E13b') and org_no = 'ORG1'").Rows.Count);
        }

        [Fact]
        public void SaveDataNumbersNewRows()
        {
            DocTable docs = new DocTable();
            // When doc_no is left empty on save, it is built from the code SO, the doc_date digits
            // and a counter. For 2026/12/01 that gives SO20261201 followed by 0001, and then 0002.
            docs.TabSysNo = "doc_no";
            docs.TabSysKey = "doc_no";
            docs.TabSysDate = "doc_date";
            docs.TabSysCode = "SO";
            docs.TabSysId = "S14";
            Assert.Equal("SO202612010001", docs.SaveData(NewRow("tst_doc", "doc_date", "2026/12/01")).GetString("doc_no"));
            Assert.Equal("SO202612010002", docs.SaveData(NewRow("tst_doc", "doc_date", "2026/12/01")).GetString("doc_no"));
        }

        [Fact]
        public void SequenceNumbersStayInOrderWhenARowIsDeleted()
        {
            LineTable lines = new LineTable();
            for (int i = 0; i < 3; i++)
            {
                // Lines saved without seq_no get the next number in their document: 0001, 0002 and
                // 0003.
                Assert.Equal((i + 1).ToString("0000"), lines.SaveData(NewRow("tst_line", "doc_no", "D15S", "item", "I" + i)).GetString("seq_no"));
            }
            // Deleting 0002 renumbers what is left, so item I2 moves from 0003 to 0002.
            Assert.True(lines.Delete(lines.GetKeyVal("D15S,0002").GetString("guid")));
            Assert.Equal("0001,0002", Seqs(lines.GetData("D15S", null, null, TagDBMoveMethod.First)));
            Assert.Equal("0002", Server.Scalar("select seq_no from tst_line where doc_no = 'D15S' and item = 'I2'"));
        }

        [Fact]
        public void DeleteRemovesRowsAndDetailsAndRecordsThem()
        {
            string guid = Server.Insert("tst_doc", "doc_no", "'E21'");
            Server.Insert("tst_line", "doc_no, seq_no", "'E21', '0001'");
            DocTable docs = new DocTable();
            // With TabDetail set, deleting the header also removes tst_line rows that have its
            // doc_no. The delete is logged in mesres01h with the table name and the guid.
            docs.TabDetail = "tst_line";
            string deleted = null;
            docs.TableRowDelete += (sender, e) => deleted = e.DeleteGuid;
            Assert.True(docs.Delete(guid));
            Assert.Equal(guid, deleted);
            Assert.Null(Server.Scalar("select guid from tst_line where doc_no = 'E21'"));
            Assert.Equal("tst_doc", Server.Scalar("select tab_name from mesres01h where tab_vals = '" + guid + "'"));

            // The other overloads delete by an ExchTable, by a guid given after a null, or by a
            // table, key columns and comma-joined values. The last form logs the key columns in
            // tab_keys.
            Assert.True(docs.Delete(docs.GetGuid(Server.Insert("tst_doc", "doc_no", "'E21b'"))));
            Assert.True(docs.Delete(null, Server.Insert("tst_doc", "doc_no", "'E21c'")));
            Server.Insert("tst_doc", "doc_no", "'E21e'");
            Assert.True(docs.Delete(docs.GetKeyVal("E21e"), null));
            Server.Insert("tst_doc", "doc_no, cust", "'E21d', 'C21'");
            docs.Delete("tst_doc", "doc_no,cust", "E21d,C21");
            Assert.Null(Server.Scalar("select guid from tst_doc where doc_no like 'E21%'"));
            Assert.Equal("doc_no,cust", Server.Scalar("select tab_keys from mesres01h where tab_vals = 'E21d,C21'"));
        }

        [Fact]
        public void DeleteIsRefusedByAClosedPeriodAUsedRowOrTheDeleteEvent()
        {
            // Period S21 runs from 2026/11/30 to 2026/12/31. A line is checked against its
            // header's date through TableH, and 2026/11/15 falls before the period, so the delete
            // is refused.
            ClientLib.ApProxy.ExecuteNonQuery("insert into maesys18h values ('S21', '2026/11/30', '2026/12/31')");
            Server.Insert("tst_doc", "doc_no, doc_date", "'D21C', '2026/11/15'");
            string line = Server.Insert("tst_line", "doc_no, seq_no", "'D21C', '0001'");
            LineTable lines = new LineTable();
            lines.TableH = new DocTable();
            lines.TableH.TabSysId = "S21";
            lines.TableH.TabSysDate = "doc_date";
            Assert.Equal("系统已关帐单据不可异动!!", Assert.Throws<Exception>(() => lines.Delete(line)).Message);
            Assert.Contains("系统已关帐单据不可异动!!", File.ReadAllText(Path.Combine("c:", "DBAccessError.Log")));
            DocTable closing = new DocTable();
            closing.TabSysId = "S21";
            closing.TabSysDate = "doc_date";
            DataTable dates = new DataTable();
            dates.Columns.Add("doc_date");
            // ChkClsd returns false for a date inside the period and throws for 2027/01/05, which
            // falls after it.
            Assert.False(closing.ChkClsd(dates.Rows.Add("2026/12/10")));
            Assert.Throws<Exception>(() => closing.ChkClsd(dates.Rows.Add("2027/01/05")));
            string closed = Server.Insert("tst_doc", "doc_no, doc_date", "'D21H', '2026/11/15'");
            Assert.Equal("系统已关帐单据不可异动!!", Assert.Throws<Exception>(() => closing.Delete(closed)).Message);

            // This row marks tst_doc.cust as used by tst_line.item. The line holding item C21F
            // therefore blocks deleting the document whose cust is C21F.
            ClientLib.ApProxy.ExecuteNonQuery("insert into messys12d3 values ('tst_doc', 'cust', 'tst_line', 'item')");
            Server.Insert("tst_line", "doc_no, item", "'D21X', 'C21F'");
            string used = Server.Insert("tst_doc", "doc_no, cust", "'D21F', 'C21F'");
            DocTable docs = new DocTable();
            Assert.Equal("此笔资料有使用不得删除!!", Assert.Throws<Exception>(() => docs.Delete(used)).Message);
            Assert.Contains("此笔资料有使用不得删除!!", File.ReadAllText(Path.Combine("c:", "DBAccessError.Log")));

            string kept = Server.Insert("tst_doc", "doc_no", "'D21K'");
            // A delete handler that clears VailDataOK makes Delete return false without throwing.
            // The count of four and the surviving line show that no refused delete removed
            // anything.
            docs.TableRowDelete += (sender, e) => e.VailDataOK = false;
            Assert.False(docs.Delete(kept));
            Assert.Equal(4, Convert.ToInt32(Server.Scalar("select count(*) from tst_doc where doc_no in ('D21C', 'D21F', 'D21K', 'D21H')")));
            Assert.NotNull(Server.Scalar("select guid from tst_line where guid = '" + line + "'"));
        }
    }
}
