/*
 * Tests for the Shortdelivery methods that write: SaveProvauctiondr books an auction XML file into
 * the stock tables in two passes inside one transaction; ShortageTradefile writes one file per
 * trade; and Notionaldematfile writes one order file per depository, DP and settlement. The static
 * constructor seeds the exchange, merchant, scrip and client masters that all three need. Helpers
 * build the input file or trade rows, call the method with fixed dates and a fresh output folder,
 * and return the rows, the table of written files and the session's message. Assertions then read
 * the database tables or the written files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class ShortageIVTests
    {
        /// <summary>
        /// The same date is passed as both date arguments of SaveProvauctiondr.
        /// </summary>
        private static readonly DateTime Reversal = new DateTime(2026, 6, 30);

        /// <summary>
        /// A static constructor runs once, before the class is first used. These master rows
        /// therefore go in once, however many tests run.
        /// </summary>
        static ShortageIVTests()
        {
            // 'VW' here comes back as the sohist_docnumber of every sohistory row written by the
            // save.
            Db.Exec("INSERT INTO intbal VALUES ('F001', 0, 'VW')");
            // These rows map the file's STOCKEXCHANGE codes NS and BS to NSE and BSE, which the
            // stock tables store.
            Db.Exec("INSERT INTO stockexchangemaster VALUES ('F001', 'NS', 'NSE'), ('F001', 'BS', 'BSE')");
            Db.Exec("INSERT INTO merchanthierarchy VALUES ('M1', 'F001', 'FIN', 'N')");
            Db.Exec("INSERT INTO gen_exc VALUES ('NSE', 'N1')");
            // The scrip names are used in messages, such as "Check the Client Status :Scrip B".
            Db.Exec("INSERT INTO gen_seg VALUES ('A', 'NSE', 'Scrip A'), ('B', 'NSE', 'Scrip B'), ('C', 'NSE', 'Scrip C')");
            // Client C1 is active; its family FAM77 keeps trades of family 77 out of the files.
            Db.Exec("INSERT INTO client_status VALUES ('C1', 'U1', 'A', NULL, NULL), ('C9', 'U9', 'I', NULL, NULL)");
            Db.Exec("INSERT INTO client_master_dp (ucc_code, pan_no, family_id, dp_id, beneficiary_id) VALUES ('U1', 'PAN1', 'FAM77', 'DP1', 'BEN1'), ('U9', 'PAN9', 'FAM9', 'DP9', 'BEN9')");
        }

        // The auction file as the front end writes it: one row a stock.
        private static string AuctionXml(string name, bool withIndicator, params object[][] rows)
        {
            // Builds the auction table with every column as a string. When withIndicator is false
            // the INDICATOR column is left out, which the rollback test uses to make the second
            // pass fail.
            var table = new DataTable("Auction");
            foreach (string column in new[] { "STOCKEXCHANGE", "UNIQUENO", "MERCHNUMBER", "LOCATIONCODE", "MERCHQUANTITY", "DEFECTIVEQUANTITY", "TRACKINGNO", "INVENTITEM", "INDICATOR" })
            {
                if (column != "INDICATOR" || withIndicator) table.Columns.Add(column);
            }
            // Without an indicator the last value of each row is dropped, so the row fits the
            // shorter column list.
            foreach (object[] row in rows) table.Rows.Add(withIndicator ? row : row.Take(row.Length - 1).ToArray());
            // The file name depends only on name, so a later run overwrites the file of an earlier
            // one.
            string path = Path.Combine(Path.GetTempPath(), "h7_" + name + ".xml");
            // WriteSchema puts the column schema into the file along with the rows.
            table.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        private static string Save(string xml, string booktype, int byExchange)
        {
            var session = Db.Login();
            // A successful save returns "Done". Anything else fails here with the session's error
            // message.
            string result = new Shortage.Shortdelivery().SaveProvauctiondr(session, xml, booktype, byExchange, Reversal, Reversal);
            Assert.True(result == "Done", session.gcErrormessage);
            return result;
        }

        /// <summary>
        /// count(*) comes back as a 64-bit integer, and Convert.ToInt64 makes the comparison with
        /// long literals exact.
        /// </summary>
        private static long Count(string sql, params object[] values) => Convert.ToInt64(Db.Scalar(sql, values));

        [Fact]
        public void SaveProvauctiondr_writes_both_passes_each_row_on_its_own_exchange()
        {
            // S1 on NSE has entry id 11 and warehouse status V1, and S2 on BSE has 12 and V2. The
            // assertions below check that neither row takes the other's values.
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'S1', 11, '2026-01-01', 'NSE', 'V1'), ('F001', 'S2', 12, '2026-01-01', 'BSE', 'V2')");
            string xml = AuctionXml("save", true,
                new object[] { "NS", "S1", "M1", "LOC1", "10", "1", "7", "1", "1" },
                new object[] { "BS", "S2", "M1", "LOC1", "20", "2", "8", "2", "2" });
            Save(xml, "1REV", 1);

            // Two history rows per stock: one from each pass.
            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOC1' AND sth_stockexchange = 'NSE' AND sth_stoentryid = 11"));
            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOC1' AND sth_stockexchange = 'BSE' AND sth_stoentryid = 12"));
            // The book types are the passed "1REV" and the two rows' INDICATOR values, 1 and 2.
            Assert.Equal("1,1REV,2", Db.Scalar("SELECT string_agg(DISTINCT sth_booktype, ',') FROM stkbalhistory WHERE sth_setupby = 'LOC1'"));
            // Each row's own virtual warehouse status and docnumber, in both passes.
            Assert.Equal(4L, Count("SELECT count(*) FROM sohistory WHERE sohist_setupby = 'LOC1' AND sohist_docnumber = 'VW' AND sohist_virtwhstat IN ('V1', 'V2')"));
            Assert.Equal(2L, Count("SELECT count(*) FROM dncontent WHERE dnc_stockid IN ('S1', 'S2') AND dnc_stockexchange IN ('NSE', 'BSE')"));
            Assert.Equal(2L, Count("SELECT count(*) FROM dncontenthistory WHERE dnc_stockid IN ('S1', 'S2')"));
            // The two passes leave one tracking row each, one with status N and one with Y.
            Assert.Equal("N,Y", Db.Scalar("SELECT string_agg(tsbstatus, ',' ORDER BY tsbstatus) FROM trkstkbal WHERE tsblocationcode = 'LOC1'"));
            Assert.Equal(4L, Count("SELECT count(*) FROM icstkbal WHERE icsetupby = 'LOC1' AND icstockid IN ('S1', 'S2')"));
        }

        [Fact]
        public void SaveProvauctiondr_on_FIN_books_every_FIN_merchant_not_yet_reversed()
        {
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'F1', 31, '2026-01-01', 'FIN', 'V1')");
            // M2 is not yet reversed and M3 already is ('Y'), so only M1 and M2 get booked.
            Db.Exec("INSERT INTO merchanthierarchy VALUES ('M2', 'F001', 'FIN', 'N'), ('M3', 'F001', 'FIN', 'Y')");
            Save(AuctionXml("fin", true, new object[] { "NS", "F1", "M1", "LOCF", "5", "0", "3", "4", "9" }), "0REV", 0);

            // Stock F1 is on exchange FIN, so the history rows carry FIN rather than the file's
            // NS.
            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOCF' AND sth_stockexchange = 'FIN'"));
            Assert.Equal("M1,M2", Db.Scalar("SELECT string_agg(tsbmerchnumber, ',' ORDER BY tsbmerchnumber) FROM trkstkbal WHERE tsblocationcode = 'LOCF' AND tsbstatus = 'Y'"));
            // INDICATOR 9 has no book type: the second pass writes no history of its DN content.
            Assert.Equal(0L, Count("SELECT count(*) FROM dncontenthistory WHERE dnc_stockid = 'F1'"));
        }

        [Fact]
        public void SaveProvauctiondr_rolls_back_the_first_pass_when_the_second_fails()
        {
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'R1', 41, '2026-01-01', 'NSE', 'V1')");
            // The file has no INDICATOR column, so the first pass can run while the second fails
            // on the missing column.
            string xml = AuctionXml("rollback", false, new object[] { "NS", "R1", "M1", "LOCR", "5", "0", "1", "1", "1" });
            var session = Db.Login();
            Assert.Null(new Shortage.Shortdelivery().SaveProvauctiondr(session, xml, "1REV", 1, Reversal, Reversal));
            Assert.Contains("INDICATOR", session.gcErrormessage);
            // All three counts are zero, so the first pass's rows were rolled back with the failed
            // second pass.
            Assert.Equal(0L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOCR'"));
            Assert.Equal(0L, Count("SELECT count(*) FROM dncontent WHERE dnc_stockid = 'R1'"));
            Assert.Equal(0L, Count("SELECT count(*) FROM trkstkbal WHERE tsblocationcode = 'LOCR'"));

            session = Db.Login();
            // A path with no file makes the call return null with a "could not be located"
            // message.
            Assert.Null(new Shortage.Shortdelivery().SaveProvauctiondr(session, "/tmp/h7_none.xml", "1REV", 1, Reversal, Reversal));
            Assert.Contains("could not be located", session.gcErrormessage);
        }

        /// <summary>
        /// Inserts an open trade dated 2026-12-01 in book D and branch '1'. The ISIN is IN followed
        /// by the scrip, and the exchange and delivery references are X and D followed by the trade
        /// number. Callers change trd_brn afterwards where a test needs other branches.
        /// </summary>
        private static void Trade(string no, string client, string family, string scrip, string bs, int qty, decimal rate) =>
            Db.Exec("INSERT INTO fac_trades (trd_no, trd_date, trd_firm, trd_fy, trd_book, trd_brn, trd_code, trd_fam, trd_scrip, trd_isin, trd_bs, trd_qty, trd_rate, trd_exc_ref, trd_dlv_ref, trd_status) " +
                "VALUES ($1, '2026-12-01', 'F001', '2026-2027', 'D', '1', $2, $3, $4, 'IN' || $4, $5, $6, $7, 'X' || $1, 'D' || $1, 'OPEN')", no, client, family, scrip, bs, qty, rate);

        private static DataTable Tradefile(string filter, out DataTable files, out string error)
        {
            var session = Db.Login();
            // A new folder per call, named with a Guid, keeps files from other calls out of the
            // list that is read back.
            string dir = Path.Combine(Path.GetTempPath(), "h7_trades_" + Guid.NewGuid().ToString("N"));
            // The run date 2026-12-03 is the date that appears in the written lines.
            DataTable rows = new Shortage.Shortdelivery().ShortageTradefile(0, "", "", dir, filter, session, new LdAddon.ldclasslibrary(), out files, 0, new DateTime(2026, 12, 3));
            error = session.gcErrormessage;
            return rows;
        }

        [Fact]
        public void ShortageTradefile_writes_one_file_a_trade_with_its_lines()
        {
            // T1 has two buy lines, scrips A and C, and T2 one sell line. T3 is of family 77,
            // which is left out, so two files are written.
            Trade("T1", "C1", "88", "A", "B", 5, 12.5m);
            Trade("T2", "C1", "88", "B", "S", -3, 10m);
            Trade("T1", "C1", "88", "C", "B", 2, 1m);
            Trade("T3", "C1", "77", "A", "B", 4, 1m);
            Assert.NotNull(Tradefile(" and c.trd_no in ('T1','T2','T3')", out DataTable files, out string error));
            // Files are listed as buy first and then sell; the two lines below read them by index.
            Assert.True(files.Rows.Count == 2, error);
            string[] buy = File.ReadAllLines(Convert.ToString(files.Rows[0]["RECEIPTNO"]));
            string[] sell = File.ReadAllLines(Convert.ToString(files.Rows[1]["RECEIPTNO"]));
            // The buy file ends in .SBM and the sell file in .SSM, each named from the trade
            // number and trade date.
            Assert.EndsWith("T1N120261201_ldbo.SBM", Convert.ToString(files.Rows[0]["RECEIPTNO"]));
            Assert.EndsWith("T2N120261201_ldbo.SSM", Convert.ToString(files.Rows[1]["RECEIPTNO"]));
            // The lines are fixed-width text compared whole, so any change in padding or field
            // order breaks these assertions.
            Assert.Equal(new[] { "DP100BEN100202612031001250000052002026120300INA00B2012026120312040000003XT1",
                "DP100BEN10020261203200100000022002026120300INC00B2012026120322040000003XT1" }, buy);
            Assert.StartsWith("2026120300000018600DP100DP100BEN120020000SETTLED00300DT2201INB00OPEN20120261203Request Exchange", Assert.Single(sell));
        }

        [Fact]
        public void ShortageTradefile_keeps_to_the_branches_and_families_of_a_subbranch_login()
        {
            // A family (VMS) user of sub-branches 1 and 2, as Initconnection's rights block leaves
            // it: trades of branch 1 or 2 whose branch is also an active client of family 1 or 2.
            Db.Exec("INSERT INTO client_status VALUES ('1', 'UF1', 'A', NULL, NULL), ('2', 'UF2', 'A', NULL, NULL)");
            Db.Exec("INSERT INTO client_master_dp (ucc_code, pan_no, family_id) VALUES ('UF1', 'PANF1', '1'), ('UF2', 'PANF2', '2')");
            Trade("T4", "C1", "88", "A", "B", 1, 1m);
            Trade("T5", "C1", "88", "A", "B", 1, 1m);
            Trade("T6", "C1", "88", "A", "B", 1, 1m);
            Db.Exec("UPDATE fac_trades SET trd_brn = '2' WHERE trd_no = 'T5'");
            // T5 moves to branch 2 and T6 to branch 3. T6 is outside the sub-branches 1 and 2 and
            // writes no file.
            Db.Exec("UPDATE fac_trades SET trd_brn = '3' WHERE trd_no = 'T6'");
            var session = Db.Login();
            session.gcBranchid = "H1";
            session.gnSubho = session.gnFamilyfilter = 1;
            session.gaSubbranchho = session.gaSubbranchcode = new[] { "1", "2", "" };
            new Shortage.Shortdelivery().ShortageTradefile(0, "", "", Path.GetTempPath(), " and c.trd_no in ('T4','T5','T6')", session, new LdAddon.ldclasslibrary(), out DataTable files, 0, DateTime.Today);
            Assert.True(files != null, session.gcErrormessage);
            // Backslashes become slashes so Path.GetFileName splits the path on any platform. The
            // first two characters of each file name are the trade number.
            Assert.Equal(new[] { "T4", "T5" }, files.Rows.Cast<DataRow>().Select(r => Path.GetFileName(Convert.ToString(r["RECEIPTNO"]).Replace('\\', '/')).Substring(0, 2)).ToArray());
        }

        [Fact]
        public void ShortageTradefile_stops_on_a_client_not_active_and_on_no_trades()
        {
            // C9 has status 'I', so the run stops with null and names the scrip from gen_seg in
            // the message.
            Trade("T7", "C9", "88", "B", "B", 1, 1m);
            Assert.Null(Tradefile(" and c.trd_no = 'T7'", out DataTable files, out string error));
            Assert.Equal("Check the Client Status :Scrip B", error);
            Assert.Null(Tradefile(" and c.trd_no = 'none'", out files, out error));
            Assert.Equal("No Shortages Available", error);
            // An empty internal filter is refused before any query is run.
            Assert.Null(Tradefile("", out files, out error));
            Assert.StartsWith("Internal Filter Is Blank", error);
        }

        private static DataTable Demat(string criteria, int settlement, out DataTable files, out string error, string[] branches = null, string family = null)
        {
            var session = Db.Login();
            if (branches != null)
            {
                session.gcBranchid = "H1";
                session.gnSubho = 1;
                session.gaSubbranchho = branches;
                // A null family leaves the family filter off. gaSubbranchcode is still set, but
                // with a null entry.
                session.gnFamilyfilter = family == null ? 0 : 1;
                session.gaSubbranchcode = new[] { family, "" };
            }
            string dir = Path.Combine(Path.GetTempPath(), "h7_demat_" + Guid.NewGuid().ToString("N"));
            // criteria "S" is accepted and "A" is refused. The fixed date 2026-12-04 is the one
            // written into the order lines.
            DataTable rows = new Shortage.Shortdelivery().Notionaldematfile(0, 1, "", "", "", criteria, "NSE", "N", settlement, " and opm.exchange = 'NSE'",
                " and opm.bs in ('B','S')", " and opm.isin like 'IN%'", session, " and opm.settlement_date is not null", new LdAddon.ldclasslibrary(), out files, dir, new DateTime(2026, 12, 4));
            error = session.gcErrormessage;
            return rows;
        }

        [Fact]
        public void Notionaldematfile_writes_one_file_a_depository_dp_and_settlement()
        {
            Db.Exec("INSERT INTO settlementmaster VALUES ('NSE', 'N', 2026101)");
            // Parties 1001 and 1003 are on CDSL with DPs TA and TC, and 1002 is on NSDL with TB.
            // 1004 has no depository row and goes to the file named only by settlement.
            Db.Exec("INSERT INTO cdsl.depmaster VALUES ('F001', '1001', 'DPA', 'BA', 'CDSL', 'E', 7, 'Active'), ('F001', '1002', 'DPB', 'BB', 'NSDL', 'E', 9, 'Active'), ('F001', '1003', 'DPC', 'BC', 'CDSL', 'E', 8, 'Active')");
            Db.Exec("INSERT INTO cdsldp.drec VALUES ('DPA', 'BA', 'TA'), ('DPB', 'BB', 'TB'), ('DPC', 'BC', 'TC')");
            foreach (string party in new[] { "1001", "1002", "1003", "1004" })
            {
                Db.Exec("INSERT INTO isettlements.order_processing_history (firm_no, order_id, party_code, isin, branchcode, client_type, settlement_date, settlement_no, order_time, bs, company_code, exchange, status) " +
                    "VALUES ('F001', 'O' || $1, $1, 'INE' || $1, '1', 'R', '2026-12-02', '2026101', '2026-12-01 10:11:12', 'S', 'CO', 'NSE', 'N')", party);
            }
            DataTable rows = Demat("S", 2026101, out DataTable files, out string error);
            Assert.True(rows != null, error);
            // One row per order: the four parties.
            Assert.Equal(4, rows.Rows.Count);
            // The first row is the SELECT's own empty file name.
            Assert.Equal(new[] { "", "CDSLTA2026101_ldbo.txt", "CDSLTC2026101_ldbo.txt", "NSDLTB2026101_ldbo.txt", "2026101_ldbo.txt" },
                files.Rows.Cast<DataRow>().Select(r => Path.GetFileName(Convert.ToString(r["FILE_NAME"]).Replace('\\', '/'))).ToArray());
            // Each file holds the orders of its own DP: 1001's through DP TA, 1003's through TC.
            Assert.Equal(new[] { "1", "2" }, new[] { 1, 2 }.Select(i => Assert.Single(File.ReadAllLines(Convert.ToString(files.Rows[i]["FILE_NAME"]))).Split(',')[0]));
            Assert.Equal(new[] { "3,CR12012026101112O1002CONSE000000000000009N72026101261202000000261201101112,2026101,S,3,20261204,1002,INE1002,1002," },
                File.ReadAllLines(Convert.ToString(files.Rows[3]["FILE_NAME"])));
            Assert.Equal(new[] { "4,CR12012026101112O1004CONSEY72026101261202000000261201101112,2026101,S,4,20261204,1004,INE1004,1004," },
                File.ReadAllLines(Convert.ToString(files.Rows[4]["FILE_NAME"])));

            // A sub-branch login exports its branches' orders only, and of those only its families'.
            Db.Exec("INSERT INTO isettlements.order_processing_history (firm_no, order_id, party_code, isin, branchcode, client_type, settlement_date, settlement_no, order_time, bs, company_code, exchange, status) " +
                "VALUES ('F001', 'O1005', '1005', 'INE1005', '2', 'R', '2026-12-02', '2026101', '2026-12-01 10:11:12', 'S', 'CO', 'NSE', 'N')");
            string[] Parties(DataTable table) => table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["RANDOM_PARTY_CODE"])).ToArray();
            // Sub-branch 2 keeps only party 1005, the one order with branchcode 2.
            Assert.Equal(new[] { "1005" }, Parties(Demat("S", 2026101, out files, out error, new[] { "2", "" })));
            // Branches 1 and 2 with family 1003 keep only party 1003.
            Assert.Equal(new[] { "1003" }, Parties(Demat("S", 2026101, out files, out error, new[] { "1", "2", "" }, "1003")));

            Assert.Null(Demat("A", 2026101, out files, out error));
            Assert.Equal("Please used Notional De Mat Handler for Auction...", error);
            // A settlement missing from settlementmaster gives null and the same "111;" message as
            // Shortagedeliveries.
            Assert.Null(Demat("S", 999, out files, out error));
            Assert.StartsWith("111;Settlement 999 not found", error);
        }
    }
}
