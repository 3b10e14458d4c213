/*
 * Tests the logging, query, file and filtering methods of the object returned by Db.Login, each
 * against rows a test inserts with Db.Exec just before the call. Logging tests tag their call with
 * a fresh GUID query and read back only the log entry that follows it. Most query tests then reuse
 * the same object to check its failure path and the message left in gcErrormessage. Several tests
 * expect the method to leave gcConn closed on success and on failure alike, and the filter test
 * checks its SQL fragments by running them through Rows.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one at a time, so these tests do not overlap on
    /// shared rows, registry keys or the thread culture.
    /// </summary>
    [Collection("db")]
    public class VelmeraTests
    {
        // This call's entry, from its query on (the files grow from run to run); the path as the
        // code joins it, MONO_IOMAP mapping its backslashes.
        private static string Log(string path, string query)
        {
            string text = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + path);
            // LastIndexOf gives the start of the newest entry for this query, and the text from
            // there to the end is kept; if the query is absent it returns -1 and Substring throws.
            return text.Substring(text.LastIndexOf(query, StringComparison.Ordinal));
        }

        [Fact]
        public void WriteToErrorLog_writes_every_line_with_the_registry_values()
        {
            var session = Db.Login();
            // A new GUID makes the query unique, so Log finds this run's entry and not an earlier
            // one.
            string query = "select '" + Guid.NewGuid() + "'";
            session.WriteToErrorLog("msg", "trace", "title", Db.Firm, "user", query);
            string text = Log("logs/Errorlogs.log", query);
            Assert.Contains("Windows Version :         Mono on Linux", text);
            Assert.Contains("Current IE Version :      6.3", text);
            // An empty gcErrormessage is what the test takes as the call having succeeded.
            Assert.Equal("", session.gcErrormessage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]   // a host without the Oracle client: the values are empty, the entry whole
        public void WriteToSqlLog_writes_each_oracle_registry_value(bool oracleClient)
        {
            // The host's part: the Oracle client's keys, as a Windows host holds them.
            foreach (var (key, tag) in new[] { ("Software\\ORACLE", "A"), ("Software\\Wow6432Node\\Oracle", "B") })
            {
                // The false argument stops a missing key from throwing, and deleting first keeps
                // keys from an earlier case out of the false case.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false);
                if (!oracleClient) continue;
                using (var reg = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
                {
                    reg.SetValue("ORA_CRYPTO_HASH", "hash" + tag);
                    reg.SetValue("ORA_CRYPTO_ITERATIONS", "iterations" + tag);
                }
            }
            var session = Db.Login();
            string query = "select '" + Guid.NewGuid() + "'";
            session.WriteToSqlLog("msg ", "", "title", Db.Firm, "user", query);
            string text = Log("/ldLogErrors/Sqlerrorlog.txt", query), nl = Environment.NewLine;
            // Each value is expected to end its own line, and with no client the label is still
            // written with nothing after it.
            Assert.Contains("ORA_CRYPTO_ITERATIONS from registry: " + (oracleClient ? "iterationsA" : "") + nl, text);
            Assert.Contains("ORA_CRYPTO_HASH from wow6432node registry: " + (oracleClient ? "hashB" : "") + nl, text);
            Assert.Contains("ORA_CRYPTO_ITERATIONS from wow6432node registry: " + (oracleClient ? "iterationsB" : "") + nl, text);
            // The entry must close with the dashed separator, so no text follows it in the file.
            Assert.EndsWith("-----" + nl, text);
            Assert.Equal("", session.gcErrormessage);
        }

        [Fact]
        public void Closingmarketrate_reads_each_source_by_angle_and_derivatives()
        {
            // Three rows spread over two firms and three dates, so each mode can be told apart by
            // which rows it keeps.
            Db.Exec("INSERT INTO closingmarketrate (processdate, firmnumber, instname, rate) VALUES ('2026-12-01', 'F001', 'OLD', 1), ('2026-12-02', 'F001', 'NEW', 2), ('2026-12-03', 'F002', 'OTHER', 3)");
            Db.Exec("INSERT INTO closingmarketrateotc (processdate, firmnumber, otcinstname, bidrate) VALUES ('2026-12-02', 'F001', 'OTC1', 5), ('2026-12-02', 'F002', 'OTC2', 6)");

            var session = Db.Login();
            DataTable all = session.Closingmarketrate(1, false, 1);
            // With mode 1 all three names come back whatever their firm; the result's column name
            // is upper case.
            Assert.Equal(new[] { "NEW", "OLD", "OTHER" }, all.Rows.Cast<DataRow>().Select(r => (string)r["INSTNAME"]).OrderBy(s => s));
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);
            Assert.Equal("Records are Imported Successfully 3", session.gcErrormessage);

            DataTable otc = Db.Login().Closingmarketrate(1, true, 1);
            Assert.Equal(2, otc.Rows.Count);
            // PROCESSDATE is compared with a string, so the column is expected to come back as
            // text.
            Assert.Equal("2026-12-02", otc.Rows[0]["PROCESSDATE"]);

            DataTable latest = Db.Login().Closingmarketrate(1, false, 2);
            // Mode 2 keeps only NEW, dropping both the other firm's row and the earlier OLD row.
            Assert.Equal("NEW", Assert.Single(latest.Rows.Cast<DataRow>())["INSTNAME"]);

            DataTable firmotc = Db.Login().Closingmarketrate(1, true, 2);
            Assert.Equal("OTC1", Assert.Single(firmotc.Rows.Cast<DataRow>())["OTCINSTNAME"]);

            // The connection was closed by the first call, so the reused object returns null
            // instead of reopening it.
            Assert.Null(session.Closingmarketrate(1, false, 2));
            Assert.Equal("Connection is not open", session.gcErrormessage);
        }

        [Fact]
        public void Getsetupparameterschkrmkr_reads_the_active_row_under_its_column_names()
        {
            // The padded exchange and field values test trimming; the row with is_active 0 must
            // not come back.
            Db.Exec("INSERT INTO ldmaster (is_active, ld_client_code, ld_fin_year, ld_ucc_exch_code, ld_nslb_fim_field, ld_caption) VALUES (1, $1, $2, ' NSE ', ' X ', 'Active'), (0, $1, $2, 'BSE', '', 'Inactive')", Db.Firm, Db.Year);
            var session = Db.Login();
            DataRow row = Assert.Single(session.getsetupparameterschkrmkr(1, 1).Rows.Cast<DataRow>());
            Assert.Equal("NSE", row["LD_UCC_EXCH_CODE"]);
            Assert.Equal("X", row["LD_NSLB_FIM_FIELD"]);
            Assert.Equal("Active", row["LD_CAPTION"]);
            Assert.Equal("Total Records := 1", session.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);

            // The connection closed by the previous call gives a null and a message starting
            // "Connection failed".
            Assert.Null(session.getsetupparameterschkrmkr(1, 1));
            Assert.StartsWith("Connection failed", session.gcErrormessage);

            session = Db.Login();
            session.gcFinancialyear = "2001-2002";
            // A financial year with no row gives an empty table, not null.
            Assert.Empty(session.getsetupparameterschkrmkr(1, 1).Rows);
            Assert.Equal("No records found while getting Setup Parameters", session.gcErrormessage);
        }

        [Fact]
        public void SetUserImportFilesstat_records_the_file_and_returns_the_document_number()
        {
            Db.Exec("INSERT INTO usermaster VALUES ('op', 'PUNE', '10.1.1.9', 1)");
            Db.Exec("INSERT INTO exorbitusers VALUES ('MAIN', 'CUST1')");
            Db.Exec("INSERT INTO transettings VALUES ('PA', '2026-12-17', 'DDPI', 'f.csv', 'NSE', 'BK', 7, 42)");
            var session = Db.Login();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, dates formatted by the current culture would differ, so the stored
            // values show which formatting the method uses; the finally block restores the culture
            // for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Total Records := 42", session.setUserImportFilesstat(new DateTime(2026, 12, 17), "DDPI", "f'.csv", "NSE", "BK", 7, 10, 8, 512, new DateTime(2026, 12, 16, 15, 4, 5)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // The quote is gone from the file name, and failed_records of 2 is 10 total minus 8,
            // with location, user and IP taken from the inserted rows.
            Assert.Equal("2026-12-17 00:00:00|f.csv|2|2026-12-16 15:04:05|PUNE|CUST1|512|10.1.1.9", Db.Scalar(
                "SELECT concat_ws('|', transaction_date, file_name, failed_records, file_date, location_name, user_id, file_size, ip_address) FROM ldtempapprovedtrades"));

            session.gcConn.Close();
            // With the connection closed the call returns null and leaves an "error := " message.
            Assert.Null(session.setUserImportFilesstat(DateTime.Today, "DDPI", "g.csv", "NSE", "BK", 7, 1, 1, 1, DateTime.Today));
            Assert.StartsWith("error := ", session.gcErrormessage);
        }

        [Fact]
        public void Createdirectory_makes_the_path_or_reports_it()
        {
            var session = Db.Login();
            string dir = Path.Combine(Path.GetTempPath(), "bo_h3_dir", Guid.NewGuid().ToString("N"));
            // The surrounding spaces are expected to be trimmed, since the directory must exist at
            // the bare path.
            Assert.True(session.Createdirectory(" " + dir + " "));
            Assert.True(Directory.Exists(dir));

            string file = Path.Combine(dir, "file");
            File.WriteAllText(file, "");
            // A directory cannot be made under a plain file, so the call returns false and reports
            // the path.
            Assert.False(session.Createdirectory(Path.Combine(file, "sub")));
            Assert.StartsWith("Failed on creating temporary path: ", session.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);
        }

        /// <summary>
        /// Builds four party rows with NAME capped at 8 characters; AcceptChanges marks them
        /// Unchanged, so a later Delete leaves them in Rows as Deleted instead of removing them.
        /// </summary>
        private static DataTable Caller()
        {
            var table = new DataTable();
            table.Columns.Add("PARTYCODE").MaxLength = 5;
            table.Columns.Add("NAME").MaxLength = 8;
            foreach (var code in new[] { "P1", "P2", "P3", "P4" }) table.Rows.Add(code, code == "P2" ? "Bea" : "");
            table.AcceptChanges();
            return table;
        }

        [Fact]
        public void ClientSecurity_deletes_or_masks_the_rows_the_users_security_view_holds()
        {
            // Only C1, C2 and C4 match both this firm and user; C3 has another user and C5 another
            // firm.
            Db.Exec("INSERT INTO filvw VALUES ($1, $2, 'C1', 'P1'), ($1, $2, 'C2', 'P2'), ($1, $2, 'C4', 'P4'), ($1, 'other', 'C3', 'P3'), ('F009', $2, 'C5', 'P3')", Db.Firm, Db.User);
            var session = Db.Login();
            DataTable caller = Caller();
            DataTable secured = session.ClientSecurity(caller, 1, 1, "test", 1, "PARTYCODE", false, 1, " AND CL1SECVW.CHEQINO <> 'C4'");
            Assert.Equal(2, secured.Rows.Count);
            Assert.Equal("Total Rows: 2", session.gcErrormessage);
            // P1 and P2 are deleted; P4 survives because the extra clause excludes C4, and P3
            // because no row for this firm and user names it.
            Assert.Equal(new[] { DataRowState.Deleted, DataRowState.Deleted, DataRowState.Unchanged, DataRowState.Unchanged }, caller.Rows.Cast<DataRow>().Select(r => r.RowState).ToArray());

            caller = Caller();
            session.ClientSecurity(caller, 1, 2, "test", 1, "PARTYCODE", false, 1, "");
            // Mode 2 masks instead of deleting: P1 and P4 get eight tildes, the column's
            // MaxLength, while P2's name and P3's blank stay as they were.
            Assert.Equal(new[] { "~~~~~~~~", "Bea", "", "~~~~~~~~" }, caller.Rows.Cast<DataRow>().Select(r => (string)r["NAME"]));
            Assert.Equal("P1", caller.Rows[0]["PARTYCODE"]);

            session.gcConn.Close();
            Assert.Null(session.ClientSecurity(caller, 1, 1, "test", 1, "PARTYCODE", false, 1, ""));
            // A closed connection gives null and "Oracle not connected".
            Assert.Equal("Oracle not connected", session.gcErrormessage);
        }

        [Fact]
        public void Ld_Datatable_returns_the_rows_and_reports_failures()
        {
            var session = Db.Login();
            DataTable rows = session.Ld_Datatable("select username, loginipaddress from vuserlogon");
            // Column names come back in upper case, with the single logged-on row for Db.User.
            Assert.Equal(Db.User, Assert.Single(rows.Rows.Cast<DataRow>())["USERNAME"]);
            Assert.Equal("Total Rows: 1", session.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);

            Assert.Null(session.Ld_Datatable("select 1"));
            Assert.Equal("Oracle not connected", session.gcErrormessage);

            session = Db.Login();
            Assert.Null(session.Ld_Datatable("select * from no_such_table"));
            // A query error leaves the driver's code in the message and still closes the
            // connection.
            Assert.Contains("ORA-00942", session.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);
        }

        // The fragment put behind a query that has every column the filters name.
        private static long Rows(string fragment) => Convert.ToInt64(Db.Scalar(
            "SELECT count(*) FROM (VALUES ('B1', 'C1', 'C1', 'X')) t (branch, faminscode, fisctrns, tminscod)" + fragment));

        [Fact]
        public void Loginoperatorfilter_builds_a_well_formed_fragment_for_each_login()
        {
            // The fmparameter row is only there while Db.Login runs, then removed so it cannot
            // affect the later calls.
            Db.Exec("INSERT INTO fmparameter VALUES ($1, $2, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0)", Db.Firm, Db.User);
            var session = Db.Login(true, "H7");
            Db.Exec("DELETE FROM fmparameter");
            // With the fourth argument true the fragment compares t.branch with '7', the login's
            // branch.
            Assert.Equal(" AND t.branch = '7'", session.Loginoperatorfilter("t", "branch", 0, true));

            session.gnSubho = 1;
            // The quote in B'2 must be escaped and the empty string ends the list, or the fragment
            // would not parse.
            session.gaSubbranchho = new[] { "B1", "B'2", "" };
            Assert.Equal(1, Rows(session.Loginoperatorfilter("t", "branch", 0, false)));

            // Over 75 branches: the ratecode of the login's hierarchy (CONNECT BY), as the front end runs it.
            Db.Exec("INSERT INTO insurer_corp VALUES ($1, 'TOP', 'ho', 'R1', $2), ('K1', $1, 'a', 'R1 ', $2), ('K2', 'K1', 'a', 'R1', $2), ('Z', 'Q', 'ho', 'R2', $2), ('K3', $1, 'a', 'R3', 'F009')", Db.User, Db.Firm);
            Db.Exec("INSERT INTO ppindvw (insurer_code, partycode) VALUES ('R1', 'P1'), ('R2', 'P2'), ('R3', 'P3')");
            // Eighty branches plus the empty terminator take the over-75 path.
            session.gaSubbranchho = Enumerable.Range(0, 80).Select(i => "B" + i).Concat(new[] { "" }).ToArray();
            var reader = Db.Login();
            DataTable tree = reader.Ld_Datatable("select partycode from ppindvw t" + session.Loginoperatorfilter("t", "insurer_code", 0, false));
            Assert.True(tree != null, reader.gcErrormessage);
            // Only P1 survives: R2 sits outside the login's hierarchy and R3 belongs to another
            // firm.
            Assert.Equal("P1", Assert.Single(tree.Rows.Cast<DataRow>())["PARTYCODE"]);

            session.gaSubbranchho = new[] { "B1", "" };
            session.gnIndividuallogin = 1;
            session.gaSubbranchcode = new[] { "C9", "C1", "" };
            session.gnCrossdealerfilter = 1;
            // With individual login and the cross-dealer flag, modes 1 and 2 both keep the row
            // whose codes are C1.
            Assert.Equal(1, Rows(session.Loginoperatorfilter("t", "branch", 1, false)));
            Assert.Equal(1, Rows(session.Loginoperatorfilter("t", "branch", 2, false)));
        }
    }
}
