/*
 * Tests the shortage jobs of Shortage.Shortdelivery against the shared test database. The update
 * and export jobs read XML files that the Xml helper writes with an inline schema.
 * Positioncloseout, Dematreversal and demattransaction are tested on rows that Db.Exec seeds,
 * using positional $n parameters. Each test logs in through Db.Login, calls one job, then checks
 * the returned DataTable, the session's gcErrormessage and, in most tests, that the job left
 * gcConn closed. DematData and the first Demattransaction call insert their rows only once,
 * guarded by static flags, and later tests depend on those same rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so these tests do not race other
    /// "db" tests for the shared tables.
    /// </summary>
    [Collection("db")]
    public class ShortageIITests
    {
        /// <summary>
        /// One job instance is shared by every test, so the jobs are expected to keep no state
        /// between calls.
        /// </summary>
        private static readonly Shortage.Shortdelivery moShort = new Shortage.Shortdelivery();
        /// <summary>
        /// The trailing slash is required because file paths are built by plain concatenation, both
        /// here and in the export job's expected file names.
        /// </summary>
        private static readonly string mcDir = Path.Combine(Path.GetTempPath(), "bo_shortage2_" + Db.Name) + "/";

        // The caller's file, written as the front end writes it: with its inline schema.
        private static string Xml(string tcName, string tcColumns, params object[][] taRows)
        {
            // WriteXml throws if the directory is missing.
            Directory.CreateDirectory(mcDir);
            var loTable = new DataTable("SHORTAGE");
            foreach (string lcColumn in tcColumns.Split(','))
                loTable.Columns.Add(lcColumn, taRows.Length > 0 && taRows[0][loTable.Columns.Count] is long ? typeof(long) : typeof(string));
            // Values are placed by position, so each row must follow the column order in
            // tcColumns.
            foreach (object[] laRow in taRows) loTable.Rows.Add(laRow);
            string lcPath = mcDir + tcName;
            // The inline schema keeps the long columns typed when the job reads the file back.
            loTable.WriteXml(lcPath, XmlWriteMode.WriteSchema);
            return lcPath;
        }

        /// <summary>
        /// The column order must match the array that Line builds.
        /// </summary>
        private const string UpdateColumns = "BILLMONTH,ITEM,QTY,EXTPRICE,UNITPRICE,LINE,CSTCODE,CSTNAME,VRNO,VRTYPE,COMMRATE";

        /// <summary>
        /// Every line uses the same customer C001/AB, voucher type D, qty 10, extprice 1500,
        /// unitprice 150 and commrate 2, and the assertions below check for exactly these values.
        /// </summary>
        private static object[] Line(string tcMonth, string tcItem, long tnLine, long tnVrno)
            => new object[] { tcMonth, tcItem, 10L, 1500L, 150L, tnLine, "C001", "AB", tnVrno, "D", 2L };

        /// <summary>
        /// Only the WHERE fragment is concatenated. The values travel as parameters.
        /// </summary>
        private static long Count(string tcWhere, params object[] taValues)
            => Convert.ToInt64(Db.Scalar("SELECT count(*) FROM mktshortage_fir WHERE " + tcWhere, taValues));

        [Fact]
        public void updateInternalMktShortage_replaces_the_voucher_rows()
        {
            // Voucher 77 has an old row that should be replaced. Voucher 78 is not in the file and
            // must survive.
            Db.Exec("INSERT INTO mktshortage_fir (coid, cstcode, cstname, vrno, item) VALUES ('F001','C001','AB',77,'OLD'), ('F001','C001','AB',78,'KEEP')");
            string lcFile = Xml("upd.xml", UpdateColumns, Line("2026-04-30", "INFY", 1, 77), Line("2026-04-30", "TCS", 2, 77));

            Assert.True(moShort.updateInternalMktShortage(Db.Login(), lcFile, "", new LdAddon.ldclasslibrary(), "", DateTime.Today));

            Assert.Equal(0, Count("item = 'OLD'"));
            Assert.Equal(1, Count("vrno = 78 AND item = 'KEEP'"));
            // Type D is stored as vrname 'Debit Note', and the BILLMONTH text becomes vrdate.
            Assert.Equal(2, Count("coid = 'F001' AND vrno = 77 AND vrname = 'Debit Note' AND vrdate = to_date('2026-04-30','YYYY-MM-DD') " +
                                  "AND qty = 10 AND extprice = 1500 AND unitprice = 150 AND commrate = 2 AND item IN ('INFY','TCS')"));
            // LINE is stored as lineno and comes back as a decimal.
            Assert.Equal(2m, Db.Scalar("SELECT lineno FROM mktshortage_fir WHERE vrno = 77 AND item = 'TCS'"));

            // A file with columns but no rows still succeeds and changes nothing: 2 new rows for
            // 77 plus the kept row for 78 gives 3.
            Assert.True(moShort.updateInternalMktShortage(Db.Login(), Xml("empty.xml", UpdateColumns), "", new LdAddon.ldclasslibrary(), "", DateTime.Today));
            Assert.Equal(3, Count("vrno IN (77, 78)"));
        }

        [Fact]
        public void updateInternalMktShortage_rolls_back_when_a_row_fails()
        {
            Db.Exec("INSERT INTO mktshortage_fir (coid, cstcode, cstname, vrno, item) VALUES ('F001','C001','AB',90,'OLD')");
            // The second row's month cannot be converted to a date, so the job fails on it after
            // the first row.
            string lcFile = Xml("bad.xml", UpdateColumns, Line("2026-04-30", "INFY", 1, 90), Line("not a date", "TCS", 2, 90));
            var loSession = Db.Login();

            // The job reports failure with false, puts its class prefix on the message, and closes
            // the connection.
            Assert.False(moShort.updateInternalMktShortage(loSession, lcFile, "", new LdAddon.ldclasslibrary(), "", DateTime.Today));

            Assert.StartsWith("Class File : shortdelivery", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // Only the old row of voucher 90 remains, so its delete and the INFY insert were both
            // rolled back.
            Assert.Equal(1, Count("vrno = 90"));
            Assert.Equal(1, Count("vrno = 90 AND item = 'OLD'"));
        }

        [Fact]
        public void ExportInternalMktShortage_writes_one_file_per_customer()
        {
            // Rows of type H act as per-customer headers with debit and internal codes. Rows of
            // type D carry the items.
            string lcColumns = "CSTCODE,CSTNAME,VRNO,VRTYPE,EXTPRICE,DEBITCODE,INTERNALCODE,ITEMNO,DOCNO";
            // Customer C001/77 has one header and three details, one of them with extprice 0.
            // Customer C002/78 has a header only.
            string lcFile = Xml("exp.xml", lcColumns,
                new object[] { "C001", "AB", 77L, "H", 3000L, "DB1", "INT1", "", "" },
                new object[] { "C001", "AB", 77L, "D", 1500L, "", "INT1", "INFY", "5" },
                new object[] { "C001", "AB", 77L, "D", 0L, "", "INT1", "WIPRO", "7" },
                new object[] { "C001", "AB", 77L, "D", 1500L, "", "INT1", "TCS", "6" },
                new object[] { "C002", "CD", 78L, "H", 200L, "DB2", "INT2", "", "" });
            var loSession = Db.Login();

            DataTable loResult = moShort.ExportInternalMktShortage(loSession, lcFile, mcDir, "", new LdAddon.ldclasslibrary(), "", DateTime.Today);

            // Export file names join cstcode, cstname, vrno and Db.User under the export
            // directory, for example Shortage_C001AB77 plus the user plus .txt.
            string lcFirst = mcDir + "Shortage_C001AB77" + Db.User + ".txt", lcSecond = mcDir + "Shortage_C002CD78" + Db.User + ".txt";
            // The returned table has one cfilename row per customer, in file order.
            Assert.Equal(new[] { lcFirst, lcSecond }, loResult.Rows.Cast<DataRow>().Select(r => (string)r["cfilename"]));
            Assert.Equal("Document saved2", loSession.gcErrormessage);
            // The header repeats extprice twice. The WIPRO detail with extprice 0 is left out, and
            // the padded running number counts only the written details, so TCS is numbered 2 even
            // though it is the third detail in the file.
            Assert.Equal(new[] {
                "H,3000,3000,DB1,INT1,OUTWARD",
                "D,'1      ',000,'INFY',5,'1500',INT1,'OUTWARD'",
                "D,'2      ',000,'TCS',6,'1500',INT1,'OUTWARD'" }, File.ReadAllLines(lcFirst));
            Assert.Equal(new[] { "H,200,200,DB2,INT2,OUTWARD" }, File.ReadAllLines(lcSecond));

            // A non-empty fourth argument replaces the header's internal code: INT2 becomes X9
            // when the file is rewritten.
            Assert.NotNull(moShort.ExportInternalMktShortage(loSession, lcFile, mcDir, "X9", new LdAddon.ldclasslibrary(), "", DateTime.Today));
            Assert.Equal("H,200,200,DB2,X9,OUTWARD", File.ReadAllText(lcSecond).Trim());
        }

        [Fact]
        public void InternalMktShortage_jobs_refuse_a_closed_connection_and_a_missing_or_malformed_file()
        {
            var loAddon = new LdAddon.ldclasslibrary();
            var loSession = Db.Login();
            // Both jobs must check the connection before touching the file. "x.xml" does not
            // exist, so the connection message proves the check comes first.
            loSession.gcConn.Close();
            Assert.False(moShort.updateInternalMktShortage(loSession, "x.xml", "", loAddon, "", DateTime.Today));
            Assert.Equal("Connect the database first", loSession.gcErrormessage);
            Assert.Null(moShort.ExportInternalMktShortage(loSession, "x.xml", mcDir, "", loAddon, "", DateTime.Today));
            Assert.Equal("Connect the database first", loSession.gcErrormessage);

            loSession = Db.Login();
            // An empty file name is refused, and the job still closes the connection it was given.
            Assert.False(moShort.updateInternalMktShortage(loSession, "", "", loAddon, "", DateTime.Today));
            Assert.Equal("Xml file name is not provide", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);

            loSession = Db.Login();
            Assert.Null(moShort.ExportInternalMktShortage(loSession, mcDir + "none.xml", mcDir, "", loAddon, "", DateTime.Today));
            // The message holds two spaces before the path, and this assertion depends on that
            // exact text.
            Assert.Equal("Xml file  " + mcDir + "none.xml does not exists!", loSession.gcErrormessage);

            Directory.CreateDirectory(mcDir);
            // A truncated document fails to parse. The parse error is reported under the class
            // prefix and the connection is closed.
            File.WriteAllText(mcDir + "broken.xml", "<SHORTAGE><CSTCODE>");
            loSession = Db.Login();
            Assert.Null(moShort.ExportInternalMktShortage(loSession, mcDir + "broken.xml", mcDir, "", loAddon, "", DateTime.Today));
            Assert.StartsWith("Class File : shortdelivery", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// DO1 and DO3 each get a DO row with net quantity 10, a DR transaction of 5 pieces and a
        /// normal power transaction of quantity 2. DO3 also gets a CO transaction, and DO2 gets a
        /// DO row with net quantity 4 and no transactions. The masters hold one item, one dealer
        /// (familycode is set later) and one book type.
        /// </summary>
        private static void PositionData()
        {
            // $1 is the DO number and $2 the net quantity in pieces.
            string lcDo = "INSERT INTO ld.dodomainlist (firmnumber, branchcode, dealercode, donumber, doitemnumber, dodate, dotypecode, itemnumber, sizecode, " +
                "booktypekey, doqtyinpc, orderqtyinpc, quantityinpc, donetqtyinpc, dorate, doratewithmarkup, orderinputtax, orderinputextendedprice) " +
                "VALUES ('F001','B1','DL1',$1,'1',to_date('2026-05-01','YYYY-MM-DD'),'NO','IT1','S','BK',10,10,10,$2,100,110,20,1000)";
            // $1 is the DO number and $2 the transaction type code. Book type 'CB' matches the
            // argument that Positioncloseout passes.
            string lcTrans = "INSERT INTO ld.dotransactions (firmnumber, financialyear, branchcode, dealercode, donumber, doitemnumber, dosubtnnumber, " +
                "transactiontypecode, booktypecode, transactiondate, itemnumber, sizecode, quantityinpc, active) " +
                "VALUES ('F001','2026-2027','B1','DL1',$1,'1','0',$2,'CB',to_date('2026-05-10','YYYY-MM-DD'),'IT1','S',5,'1')";
            // $1 is the DO number.
            string lcNormal = "INSERT INTO ld.powertransactionsnormal (firmnumber, donumber, doitemnumber, dealercode, powtranstype, powactive, normalqty, " +
                "normalextendedprice, normaltax, normalsurcharge, normaladditionaltax) VALUES ('F001',$1,'1','DL1',101,'1',2,1000,300,300,0)";
            foreach (string lcNumber in new[] { "DO1", "DO3" })
            {
                Db.Exec(lcDo, lcNumber, 10);
                Db.Exec(lcTrans, lcNumber, "DR");
                Db.Exec(lcNormal, lcNumber);
            }
            Db.Exec(lcTrans, "DO3", "CO");
            Db.Exec(lcDo, "DO2", 4);
            Db.Exec("INSERT INTO ld.itemmaster VALUES ('F001','IT1','1')");
            Db.Exec("INSERT INTO ld.dealermaster VALUES ('F001','DL1','0')");
            Db.Exec("INSERT INTO ld.booktypemaster VALUES ('F001','BK')");
            // Stock of the branch in another item and in another size: neither is the DOs' stock.
            Db.Exec("INSERT INTO ld.cliostockdetailhistory (firmnumber, clientcode, itemnumber, sizecode, dronhandpc, stocktransdate) VALUES ('F001','B1','IT2','S',3,'2026-05-05'), ('F001','B1','IT1','M',3,'2026-05-05')");
        }

        /// <summary>
        /// Fixes every argument except the session, the two SQL filter fragments and the markup,
        /// which defaults to 50. The period runs from 2026-04-01 to 2026-05-31.
        /// </summary>
        private static DataTable Positioncloseout(Velmera.ldclasslibrary toSession, string tcInternalfilter, string tcCashfilter, double tnMarkup = 50)
            => moShort.Positioncloseout(0, 1, "", "", "", 10, tcInternalfilter, tcCashfilter, toSession, new LdAddon.ldclasslibrary(), tnMarkup,
                                        new DateTime(2026, 5, 31), "CB", new DateTime(2026, 4, 1), 0);

        [Fact]
        public void Positioncloseout_lists_open_positions_that_are_not_closed_out()
        {
            PositionData();
            var loSession = Db.Login();

            // Filters are raw SQL fragments that begin with AND, so they are appended to the job's
            // query.
            DataTable loResult = Positioncloseout(loSession, " AND BRANCHCODE LIKE 'B%'", " AND DOT.ACTIVE = '1'");

            Assert.True(loResult != null, loSession.gcErrormessage);
            // DO3 is absent because of its CO transaction. DO2 is listed even though it has no
            // transactions.
            Assert.Equal(new[] { "DO1", "DO2" }, Numbers(loResult));
            DataRow loTraded = loResult.Rows[0];
            // DO1's row as the job returns it, with the numeric values as decimals.
            Assert.Equal(new object[] { "B1", "1", "IT1", "DL1", 5m, 5m, 2m, 2m, 10m },
                new[] { "BRANCHCODE", "DONITEMNUMBER", "ITEMNUMBER", "DEALERCODE", "QUANTITYINPC", "TRANSQUANTITYINPC", "TRANSNORMALQTY", "ORDERINPUTTAX", "DONETQTYINPC" }
                .Select(c => loTraded[c]).ToArray());
            // Converted rather than compared as a boxed decimal, so the assertion holds whatever
            // numeric type DO2's zero quantity comes back as.
            Assert.Equal(0m, Convert.ToDecimal(loResult.Rows[1]["QUANTITYINPC"]));
            Assert.Equal(4m, loResult.Rows[1]["DONETQTYINPC"]);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);

            // A fractional markup where the culture writes a decimal comma.
            var loCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 50.5 is written with a decimal comma. The same two DOs must come back,
            // and the finally block restores the thread's culture for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Assert.Equal(new[] { "DO1", "DO2" }, Numbers(Positioncloseout(Db.Login(), " AND 1=1", " AND 1=1", 50.5))); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = loCulture; }

            // A branch login: its own DOs, and of the untraded ones those whose dealer is the branch.
            Assert.Null(Positioncloseout(Db.Login(false, "ZB2"), " AND 1=1", " AND 1=1"));
            Assert.Equal(new[] { "DO1" }, Numbers(Positioncloseout(Db.Login(false, "ZB1"), " AND 1=1", " AND 1=1")));
            // A sub-HO login with a family filter: the branch and dealer lists, and the dealers of the family.
            Db.Exec("UPDATE ld.dealermaster SET familycode = 'FAM1' WHERE dealercode = 'DL1'");
            // With FAM1, the dealer's family matches and untraded DO2 comes back. With FAM2, only
            // DO1 remains.
            foreach (var loCase in new[] { ("FAM1", new[] { "DO1", "DO2" }), ("FAM2", new[] { "DO1" }) })
            {
                loSession = Db.Login(false, "ZB1");
                // Both flags are set to 1 by one chained assignment.
                loSession.gnSubho = loSession.gnFamilyfilter = 1;
                loSession.gaSubbranchho = new[] { "B1", "DL1", "" };
                loSession.gaSubbranchcode = new[] { loCase.Item1, "" };
                Assert.Equal(loCase.Item2, Numbers(Positioncloseout(loSession, " AND 1=1", " AND 1=1")));
            }
        }

        /// <summary>
        /// Reads DONUMBER as a string, in row order.
        /// </summary>
        private static string[] Numbers(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["DONUMBER"]).ToArray();

        [Fact]
        public void Positioncloseout_refuses_missing_filters_a_closed_connection_and_no_rows()
        {
            var loSession = Db.Login();
            loSession.gcConn.Close();
            Assert.Null(Positioncloseout(loSession, " AND 1=1", " AND 1=1"));
            // Each refusal returns null with its own message. Every case after the first uses a
            // fresh login because this one is closed.
            Assert.Equal("ORACLE DATABASE ERROR: DATABASE CONNECTION IS NOT OPEN.", loSession.gcErrormessage);

            loSession = Db.Login();
            Assert.Null(Positioncloseout(loSession, "", " AND 1=1"));
            Assert.Equal("ORACLE DATABASE ERROR: NO INTERNAL FILTER IS CONFIGURED.", loSession.gcErrormessage);
            loSession = Db.Login();
            Assert.Null(Positioncloseout(loSession, " AND 1=1", ""));
            Assert.Equal("ORACLE DATABASE ERROR: NO CASHSETTLEMENT FILTER IS CONFIGURED.", loSession.gcErrormessage);

            loSession = Db.Login();
            // No seeded row has firm F999, so the query finds nothing, and the connection is still
            // closed afterwards.
            loSession.gcFirmnumber = "F999";
            Assert.Null(Positioncloseout(loSession, " AND 1=1", " AND 1=1"));
            Assert.Equal("ERROR: NO DATA FOUND FOR THE SPECIFIED FILTER.", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Set on the first DematData call, so later tests skip the inserts and use the rows
        /// already written.
        /// </summary>
        private static bool mlDemat;

        private static void DematData()
        {
            if (mlDemat) return;
            mlDemat = true;
            // $1 is pr_br_accsrno, $2 pr_br_srno and $3 pr_deliveryorder. pr_int_npsno is NPS1 on
            // every row.
            string lcPrimary = "INSERT INTO ah_primarydtl (pr_co_code, pr_br_code, pr_br_accsrno, pr_br_srno, pr_br_branch, pr_br_fullinst, pr_deliveryorder, " +
                "br_type, pr_br_nobtimes, pr_br_fromdate, pr_br_executiondate, pr_br_ex_code, pr_br_business, pr_br_sb_code, pr_br_partialyn, " +
                "pr_br_stlgbasis, pr_tr_nature, pr_internalyn, pr_int_npsno) VALUES ('F001','BR',$1,$2,'BB','FULL',$3,'X',1," +
                "to_date('2026-05-10','YYYY-MM-DD'),to_date('2026-05-01','YYYY-MM-DD'),'E','B','DEMAT','N','W','ETI1','Y','NPS1')";
            // $1 fills the first two columns and $2 is the transfer name. The header quantity is
            // 10.
            string lcTransfer = "INSERT INTO ah_transfer_hdr VALUES ($1,$1,$2,to_date('2026-05-05','YYYY-MM-DD'),10,'0','0')";
            // Branch BB has record rows for accsrno 1, ending in '005', and accsrno 2, ending in
            // '009'. The branch-login tests separate serial 106, which is the only row with
            // accsrno 2.
            Db.Exec("INSERT INTO ah_recorddtl VALUES ('F001','BB',1,'RH','RS','CM','RM','005'), ('F001','BB',2,'RH','RS','CM','RM','009')");
            // Each tuple is serial, transfer number, transfer name and accsrno. Every transfer has
            // a detail row of quantity 8.
            foreach (var loRow in new[] { (101, "T1", "IRTCADIL", 1), (102, "T2", "DPWITHINSALE", 1), (103, "T3", "ESOPTRANSFER", 1), (105, "T5", "DEPOTRANSFER", 1), (106, "T6", "DEPOTRANSFER", 2) })
            {
                Db.Exec(lcPrimary, loRow.Item4, loRow.Item1, loRow.Item2);
                Db.Exec(lcTransfer, loRow.Item2, loRow.Item3);
                Db.Exec("INSERT INTO ah_transfer_dtl VALUES ($1, 8)", loRow.Item2);
            }
            // Serial 105 is listed here and is expected to be left out of the results.
            Db.Exec("INSERT INTO ah_dematreversal_backend VALUES (105)");
            // T2 gets a sales ledger header and detail, and T3 gets an escrow header and detail.
            Db.Exec("INSERT INTO ah_sales_dp_lgr_hdr VALUES ('T2','T2',to_date('2026-05-05','YYYY-MM-DD'),'0','0')");
            Db.Exec("INSERT INTO ah_sales_dp_lgr_dtl VALUES ('T2')");
            Db.Exec("INSERT INTO en_esc_hdr VALUES ('T3',to_date('2026-05-05','YYYY-MM-DD'),'0','0')");
            Db.Exec("INSERT INTO en_esc_dtl VALUES ('T3')");
            // Serial 104 points to DRF4, which has no transfer rows. Its quantity 7 and date
            // 2026-05-12 come from the backend demat detail and ledger balance header below.
            Db.Exec(lcPrimary, 1, 104, "DRF4");
            Db.Exec("INSERT INTO ah_prtbackenddemat_dtl VALUES ('F001','BR','BB',104,1,7,0)");
            Db.Exec("INSERT INTO ah_de_dplgrbal_hdr VALUES ('DRF4',NULL,' ',' ',to_date('2026-05-12','YYYY-MM-DD'),0,5,3,2,'0','0')");
        }

        private static DataTable Dematreversal(Velmera.ldclasslibrary toSession, string tcInternalfilter, string tcDematfilter, string tcInternalcode = "")
            => moShort.Dematreversal(0, 1, "", "", "", tcInternalfilter, tcDematfilter, toSession, new LdAddon.ldclasslibrary(), tcInternalcode);

        /// <summary>
        /// Sorted, so the assertions do not depend on the query's row order.
        /// </summary>
        private static decimal[] Serials(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (decimal)r["PR_BR_SRNO"]).OrderBy(n => n).ToArray();

        [Fact]
        public void Dematreversal_lists_the_transfers_sales_escrow_and_backend_demat_not_yet_reversed()
        {
            DematData();
            var loSession = Db.Login();

            // NPS1 is passed as the internal code and matches pr_int_npsno on the seeded rows.
            DataTable loResult = Dematreversal(loSession, " and a.pr_br_business = 'B'", " and a.pr_br_ex_code = 'E'", "NPS1");

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal(new[] { 101m, 102m, 103m, 104m, 106m }, Serials(loResult));
            DataRow loTransfer = loResult.Select("PR_BR_SRNO = 101")[0], loBackend = loResult.Select("PR_BR_SRNO = 104")[0];
            // For transfer 101, quantity 10 comes from the header, 8 from the detail, and RH from
            // the record row.
            Assert.Equal(new object[] { "IRTCADIL", 10m, 8m, "RH" }, new[] { "TR_NAME", "TR_QUANTITY", "TRD_QUANTITY", "PR_ROHO_CODE" }.Select(c => loTransfer[c]));
            // For backend row 104 there is no transfer name, both quantities are 7, and the date
            // is taken from the ledger balance header.
            Assert.Equal(new object[] { DBNull.Value, 7m, 7m, new DateTime(2026, 5, 12) }, new[] { "TR_NAME", "TR_QUANTITY", "TRD_QUANTITY", "TR_DATE" }.Select(c => loBackend[c]));
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void Dematreversal_keeps_a_branch_login_to_its_own_head_offices()
        {
            DematData();
            // Login 1005 sees the rows whose record code ends in '005', which leaves out 106.
            var loSession = Db.Login(false, "1005");
            Assert.Equal(new[] { 101m, 102m, 103m, 104m }, Serials(Dematreversal(loSession, " and 1=1", " and 1=1")));

            loSession = Db.Login(false, "1005");
            loSession.gnSubho = 1;
            // Adding head office 009 to the sub-HO list brings back 106.
            loSession.gaSubbranchho = new[] { "005", "009", "" };
            Assert.Equal(new[] { 101m, 102m, 103m, 104m, 106m }, Serials(Dematreversal(loSession, " and 1=1", " and 1=1")));

            // A family user of head office 009: the head office and the family filters reach every part.
            DataTable Family(string tcFamily)
            {
                loSession = Db.Login(false, "1005");
                loSession.gnSubho = loSession.gnFamilyfilter = 1;
                loSession.gaSubbranchho = new[] { "009", "" };
                loSession.gaSubbranchcode = new[] { tcFamily, "" };
                return Dematreversal(loSession, " and 1=1", " and 1=1");
            }
            // Family RH matches the record rows, so only 106 (head office 009) is returned. RX
            // matches nothing, which gives null.
            Assert.Equal(new[] { 106m }, Serials(Family("RH")));
            Assert.Null(Family("RX"));
        }

        [Fact]
        public void Dematreversal_refuses_missing_filters_a_closed_connection_and_no_rows()
        {
            var loSession = Db.Login();
            loSession.gcConn.Close();
            Assert.Null(Dematreversal(loSession, " and 1=1", " and 1=1"));
            // The messages use code prefixes: C9900 for the connection, R2000 for missing filters,
            // and R1991 when there are no rows.
            Assert.Equal("C9900 : Database connection is not open.", loSession.gcErrormessage);

            loSession = Db.Login();
            Assert.Null(Dematreversal(loSession, "", " and 1=1"));
            Assert.Equal("R2000 : Internal filter is empty.", loSession.gcErrormessage);
            loSession = Db.Login();
            Assert.Null(Dematreversal(loSession, " and 1=1", ""));
            Assert.Equal("R2000 : Demat settlement filter is empty.", loSession.gcErrormessage);

            loSession = Db.Login();
            // " and 1=2" guarantees no rows, so the no-records path is taken.
            Assert.Null(Dematreversal(loSession, " and 1=2", " and 1=1", "NONE"));
            Assert.Equal("R1991 : No records found.", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        private static bool mlHolding;

        /// <summary>
        /// Seeds the holding data once, runs the job with an EQ segment filter, and checks that
        /// success is reported as "Records Found : " with the row count and that the connection is
        /// closed.
        /// </summary>
        private static DataTable Demattransaction(int tnAngle, string tcStartclient = "", string tcEndclient = "")
        {
            if (!mlHolding)
            {
                mlHolding = true;
                // $1 is the client, $2 the quantity, $3 the days subtracted from sysdate() and $4
                // the last column. CL1 has 1500, 7 days, '55'. CL2 has 1200, 7 days, '56'. CL3 has
                // 1500, 3 days, '55'. CL4 has 900, 7 days, '56'.
                string lcHolding = "INSERT INTO ldm_mstdp_cdslholding VALUES ('S1',$1,'SC1','EQ','eq','INE1','Q',$2,sysdate() - $3,$4)";
                Db.Exec(lcHolding, "CL1", 1500, 7, "55");
                Db.Exec(lcHolding, "CL2", 1200, 7, "56");
                Db.Exec(lcHolding, "CL3", 1500, 3, "55");
                Db.Exec(lcHolding, "CL4", 900, 7, "56");
                foreach (string lcClient in new[] { "CL1", "CL2", "CL3", "CL4" })
                    Db.Exec("INSERT INTO ldm_client_broker (firmnumber, settlementno, clientcode, clientname, tradingaccno, branchcode, regulatoryid) " +
                            "VALUES ('F001','S1',$1,'NAME ' || $1,$1,'MB1','R1')", lcClient);
                Db.Exec("INSERT INTO ldm_scrip_broker VALUES ('S1','SC1','EQ','500001','SCRIP ONE')");
                Db.Exec("INSERT INTO ldm_regulatory VALUES ('R1','REG')");
                Db.Exec("INSERT INTO ldm_branch_dealer (mapincode, accountname, branchcode, maptype) VALUES ('MB1','DEALER ONE','BR1',1)");
                // Only CL1 and CL2 have alias codes, and CL1's UC1 shows up as UCIC.
                Db.Exec("INSERT INTO ldm_alias_code VALUES ('CL1','UC1'), ('CL2','NONUCIC')");
            }
            var loSession = Db.Login();
            DataTable loResult = moShort.demattransaction(" AND STD.SEGMENT = 'EQ'", tnAngle, "", "", loSession, "", "", tcStartclient, tcEndclient, "", "", "", "");
            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("Records Found : " + loResult.Rows.Count, loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            return loResult;
        }

        private static string[] Clients(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["ACCOUNTCODE"]).ToArray();

        [Fact]
        public void demattransaction_lists_holdings_updated_a_week_ago()
        {
            // Of the two '55' holdings, only CL1's is a week old, so angle 5 returns CL1 alone.
            DataTable loResult = Demattransaction(5);
            Assert.Equal(new[] { "CL1" }, Clients(loResult));
            Assert.Equal(new object[] { "DEALER ONE", "BR1", "NAME CL1", "500001", "SCRIP ONE", "EQ", "REG", "BUY", 1500m, "UC1" },
                new[] { "DEALERNAME", "BRANCHCODE", "ACCOUNTNAME", "SCRIPCODE", "SCRIPNAME", "SERIESCODE", "REGULATORYNAME", "BUYSELL", "QUANTITY", "UCIC" }
                .Select(c => loResult.Rows[0][c]));
        }

        [Fact]
        public void demattransaction_angles_pick_reason_and_quantity_and_filter_clients()
        {
            // Angle 7 returns CL2 but not CL4, which differ only in quantity. Angle 6 returns all
            // three week-old holdings.
            Assert.Equal(new[] { "CL2" }, Clients(Demattransaction(7)));
            Assert.Equal(new[] { "CL1", "CL2", "CL4" }, Clients(Demattransaction(6)));
            // The client range keeps CL2 and CL4. A range that matches no client still succeeds,
            // with an empty table.
            Assert.Equal(new[] { "CL2", "CL4" }, Clients(Demattransaction(-6, "CL2", "CL4")));
            Assert.Empty(Demattransaction(6, "CL5", "CL9").Rows);
        }

        [Fact]
        public void demattransaction_reports_a_failing_query()
        {
            var loSession = Db.Login();
            // An unknown column makes the query fail. The job returns null, sets an "Error
            // Description:" message and closes the connection.
            Assert.Null(moShort.demattransaction(" AND STD.NOSUCHCOLUMN = 1", 5, "", "", loSession, "", "", "", "", "", "", "", ""));
            Assert.StartsWith("Error Description:", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }
    }
}
