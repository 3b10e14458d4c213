/*
 * Tests the probable-shortage listing of Shortage.Shortdelivery, its text export, and the notional
 * early pay-in export, using rows inserted once for the whole class. The constructor seeds a
 * financial year, a login entry, settlements 101 and 102, two scrips, a DP, two beneficiary
 * accounts and three obligation rows. The static mlRows flag guards that seeding, because xUnit
 * builds a new instance for each test. Shortages and Notional wrap the long argument lists so that
 * each test varies only the argument it checks. Export input is written as XML with schema to the
 * temp directory, and each test's output goes to a fresh temp folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class ShortageIIITests
    {
        /// <summary>
        /// This is the trade date of settlements 101 and 102. The calls pass Trade plus two days
        /// and plus one day, and the notional file names and header take their date from Trade plus
        /// one day.
        /// </summary>
        private static readonly DateTime Trade = new DateTime(2026, 12, 14);
        /// <summary>
        /// The flag is static, so it outlives the per-test instances. Without it, each test would
        /// insert the seed rows again and duplicate them.
        /// </summary>
        private static bool mlRows;

        public ShortageIIITests()
        {
            if (mlRows) return;
            mlRows = true;
            Db.Exec("INSERT INTO financialsystemmaster (firmnumber, f_name, financial_lock, issystem) VALUES ('F001', '2026-2027', '0', 1)");
            Db.Exec("INSERT INTO loginmaster (firmnumber, financialyear, f_name, f_authorisedby) VALUES ('F001', '2026-2027', 'Login 1', NULL)");
            // Settlement 102 has no obligation rows and is used to reach the no-shortages message;
            // settlement 103 is never inserted.
            Db.Exec("INSERT INTO settlementmaster (exchangecode, booktypecode, settlementno, settlementtype, tradedate) VALUES ('H6E', 'H6B', 101, 'N', $1), ('H6E', 'H6B', 102, 'N', $1)", Trade);
            Db.Exec("INSERT INTO scripmaster (scripcode, scripname, cusipnumber) VALUES ('H6INFY', 'Infosys', 'INE009A01021'), ('H6TCS', 'Tata Consultancy', 'INE467B01029')");
            Db.Exec("INSERT INTO exchangeparameter (bank_code, finyear, dpidno) VALUES ('H6X', '2026-2027', '12')");
            Db.Exec("INSERT INTO dpmaster (bpid, bpblno, bpname, dptype, recordtype) VALUES ('H6BP1', '1', 'Broker One', 2, 1)");
            Db.Exec("INSERT INTO beneficiarymaster (accountno, firmnumber, bpid, f_bpname, f_family, f_stateregistrationnumber, f_categorycode, f_memtype, f_benbranchaccno) VALUES ('H6ACC1', 'F001', 'H6BP1', 'Broker One', NULL, 'F999', '0001', '01', NULL),"
                + " ('H6ACC2', 'F001', 'H6BP2', 'Client Two', NULL, 'F001', '0001', '01', NULL)");
            // Outside clients through a DP (70 and 0 left to deliver), an own client (25 left).
            Db.Exec("INSERT INTO obligationmktmaster (exchangecode, booktypecode, settlementno, scripcode, bpid, bpblno, beneficiaryaccno, clobqty, obqty,"
                + " marginqty, captialbenifitqty, deliveredqty, poatomarketpendingqty, bpcashorderqty, marketdealfor) VALUES ('H6E', 'H6B', 101, 'H6INFY', 'H6BP1', '1', 'H6ACC1', 100, 0, 0, 0, 30, 0, 0, 'CLIENT'),"
                + " ('H6E', 'H6B', 101, 'H6TCS', 'H6BP1', '1', 'H6ACC1', 50, 0, 0, 0, 50, 0, 0, 'CLIENT'),"
                + " ('H6E', 'H6B', 101, 'H6TCS', 'H6BP2', '9', 'H6ACC2', 25, 0, 0, 0, 0, 0, 0, 'CLIENT')");
        }

        /// <summary>
        /// The call uses exchange H6E, book type H6B and a fresh LdAddon instance. Each filter
        /// defaults to " and 1=1", a non-empty condition that matches every row, because an empty
        /// filter is refused.
        /// </summary>
        private static DataTable Shortages(Velmera.ldclasslibrary toVelmera, int tnNonPoa = 0, int tnSettlement = 101,
            string tcNodel = " and 1=1", string tcPhysical = " and 1=1", string tcDemat = " and 1=1", string tcSettlement = " and 1=1")
            => new Shortage.Shortdelivery().ProbableShortagedeliveries(0, 1, "", "", "", "H6E", "H6B", tnSettlement, tcNodel, tcPhysical, tcDemat,
                toVelmera, tcSettlement, new LdAddon.ldclasslibrary(), Trade.AddDays(2), Trade.AddDays(1), 0, "", tnNonPoa, 0, "");

        /// <summary>
        /// WriteXml throws on a DataTable without a name, so the table is named first. Writing the
        /// schema keeps the column definitions in the file, and the GUID keeps each file unique.
        /// </summary>
        private static string Xml(DataTable toTable)
        {
            string lcPath = Path.Combine(Path.GetTempPath(), "h6_" + Guid.NewGuid().ToString("N") + ".xml");
            toTable.TableName = "Data";
            toTable.WriteXml(lcPath, XmlWriteMode.WriteSchema);
            return lcPath;
        }

        /// <summary>
        /// Each call creates a new uniquely named folder, so exports from different tests never
        /// overwrite each other.
        /// </summary>
        private static string Folder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h6_" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ProbableShortagedeliveries_lists_what_is_left_to_deliver()
        {
            var loVelmera = Db.Login();
            DataTable loRows = Shortages(loVelmera);
            Assert.True(loRows != null, loVelmera.gcErrormessage);
            // A successful listing also leaves the session's connection closed.
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
            var loLines = loRows.Rows.Cast<DataRow>().Select(r => $"{r["settlementno"]} {r["scripcode"]} {r["bpid"]} {r["bpname"]} {r["cusipnumber"]} {r["delqty"]} {r["demat"]}")
                .OrderBy(x => x).ToArray();
            // INFY shows 70 left, which is 100 obligated less 30 delivered, and 30 under demat.
            // H6BP1's TCS row, fully delivered, is absent.
            Assert.Equal(new[] { "101 H6INFY H6BP1 Broker One INE009A01021 70 30", "101 H6TCS H6BP2 Client Two INE467B01029 25 0" }, loLines);
            Assert.Equal("{101INVESTOR,INVESTOR'H6INFY'INVESTOR,'H6BP1'INVESTOR,'70INVESTOR','Broker OneINVESTOR',30INVESTOR",
                loRows.Select("scripcode = 'H6INFY'")[0]["result"]);
        }

        [Fact]
        public void ProbableShortagedeliveries_non_poa_blocks_add_the_own_clients()
        {
            foreach (int lnNonPoa in new[] { 1, 2 })
            {
                var loVelmera = Db.Login();
                DataTable loRows = Shortages(loVelmera, lnNonPoa);
                Assert.True(loRows != null, loVelmera.gcErrormessage);
                // Each block adds the own client's 25 once more: 1 adds one, 2 its margin and POA blocks.
                Assert.Equal(1 + lnNonPoa, loRows.Select("bpid = 'H6BP2' and delqty = 25").Length);
                // The outside client's row appears once whatever block setting is used.
                Assert.Single(loRows.Select("bpid = 'H6BP1'"));
            }
        }

        [Fact]
        public void ProbableShortagedeliveries_branch_login_sees_its_own_clients_only()
        {
            var loVelmera = Db.Login(false, "BH6BP2");
            DataTable loRows = Shortages(loVelmera);
            Assert.True(loRows != null, loVelmera.gcErrormessage);
            // H6BP1's row appears for every branch login here. H6BP2's row appears only when the
            // login's branch, or one of its sub branches, is H6BP2.
            Assert.Equal(new[] { "H6BP1", "H6BP2" }, loRows.Rows.Cast<DataRow>().Select(r => r["bpid"].ToString()).OrderBy(x => x));
            loVelmera = Db.Login(false, "BH6BP3");
            Assert.Equal(new[] { "H6BP1" }, Shortages(loVelmera).Rows.Cast<DataRow>().Select(r => r["bpid"].ToString()));
            // A sub-head-office login: the own clients of its branches.
            loVelmera = Db.Login(false, "BH6BP3");
            loVelmera.gnSubho = 1;
            // H6BP4 matches no seeded row, so only H6BP2 in the sub-branch list widens the result.
            loVelmera.gaSubbranchho = new[] { "H6BP4", "H6BP2", "" };
            loRows = Shortages(loVelmera);
            Assert.True(loRows != null, loVelmera.gcErrormessage);
            Assert.Equal(new[] { "H6BP1", "H6BP2" }, loRows.Rows.Cast<DataRow>().Select(r => r["bpid"].ToString()).OrderBy(x => x));
        }

        [Fact]
        public void ProbableShortagedeliveries_refuses_and_reports()
        {
            var loVelmera = Db.Login();
            // Closing the connection before the call makes it refuse with the connection message.
            loVelmera.gcConn.Close();
            Assert.Null(Shortages(loVelmera));
            Assert.Equal(Velmera.constants.connection, loVelmera.gcErrormessage);

            foreach (var (lcMessage, lnEmpty) in new[] { (Velmera.constants.settlementfilternullorempty, 0), (Velmera.constants.nodelfilternullorempty, 1),
                (Velmera.constants.physicalfilternullorempty, 2), (Velmera.constants.dematfilternullorempty, 3) })
            {
                loVelmera = Db.Login();
                // Each pass empties exactly one of the four filters. The call returns null with
                // that filter's own message and closes the connection.
                Assert.Null(Shortages(loVelmera, tcSettlement: lnEmpty == 0 ? "" : " and 1=1", tcNodel: lnEmpty == 1 ? "" : " and 1=1",
                    tcPhysical: lnEmpty == 2 ? "" : " and 1=1", tcDemat: lnEmpty == 3 ? "" : " and 1=1"));
                Assert.Equal(lcMessage, loVelmera.gcErrormessage);
                Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
            }

            // Without the firm's financial year, or without its login entry; each UPDATE run twice restores the row.
            foreach (var (lcMessage, lcHide) in new[] { (Velmera.constants.financialyearnot, "UPDATE financialsystemmaster SET issystem = 1 - issystem"),
                (Velmera.constants.loginnotpresent, "UPDATE loginmaster SET financialyear = reverse(financialyear)") })
            {
                Db.Exec(lcHide);
                try
                {
                    loVelmera = Db.Login();
                    Assert.Null(Shortages(loVelmera));
                    Assert.Equal(lcMessage, loVelmera.gcErrormessage);
                }
                finally { Db.Exec(lcHide); }
            }

            loVelmera = Db.Login();
            // Settlement 102 exists but has no obligations, which gives the no-shortages message.
            Assert.Null(Shortages(loVelmera, tnSettlement: 102));
            Assert.Equal(Velmera.constants.noprobableshortages, loVelmera.gcErrormessage);

            loVelmera = Db.Login();
            // Settlement 103 does not exist. The test checks only the null result and the closed
            // connection, not the message.
            Assert.Null(Shortages(loVelmera, tnSettlement: 103));
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
        }

        [Fact]
        public void ProbableShortageExport_writes_each_row_with_a_quantity()
        {
            var loXml = new DataTable();
            loXml.Columns.Add("PSLUPC1");
            loXml.Columns.Add("PROBSHTQTY");
            loXml.Columns.Add("PSLQUANITY");
            loXml.Rows.Add("INFY", "70", "70");
            // The row whose quantity is 0 must be left out of the file.
            loXml.Rows.Add("WIPRO", "0", "0");
            loXml.Rows.Add("TCS", "25", "25");
            string lcFolder = Folder(), lcXml = Xml(loXml);
            var loVelmera = Db.Login();
            string lcFile = new Shortage.Shortdelivery().ProbableShortageExport(lcXml, loVelmera, lcFolder);
            Assert.Equal("Textfile Exported", loVelmera.gcErrormessage);
            // The file name is Shortdelivery plus today's date as yyyyMMdd plus .txt, inside the
            // given folder. Each line is the three values, each followed by "|".
            Assert.Equal(Path.Combine(lcFolder, "Shortdelivery" + DateTime.Today.ToString("yyyyMMdd") + ".txt"), lcFile);
            Assert.Equal(new[] { "INFY|70|70|", "TCS|25|25|" }, File.ReadAllLines(lcFile));

            // A missing XML path returns null with the path in the message and closes the
            // connection. The next call, even with a valid file, then fails on the connection.
            Assert.Null(new Shortage.Shortdelivery().ProbableShortageExport(lcXml + ".none", loVelmera, lcFolder));
            Assert.Equal("ERROR: File not found : " + lcXml + ".none", loVelmera.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
            Assert.Null(new Shortage.Shortdelivery().ProbableShortageExport(lcXml, loVelmera, lcFolder));
            Assert.Equal(Velmera.constants.connection, loVelmera.gcErrormessage);
        }

        /// <summary>
        /// Trade goes in as the trade date and Trade plus one day as the date that appears in the
        /// file names. Exchange H6X defaults to the seeded exchangeparameter row, whose dpidno is
        /// 12.
        /// </summary>
        private static DataTable Notional(Velmera.ldclasslibrary toVelmera, string tcXml, string tcFolder, string tcOperation, string tcExchange = "H6X")
            => new Shortage.Shortdelivery().NotionalEarlyPayinexport(tcXml, toVelmera, tcFolder, Trade, tcExchange, tcOperation, "", new LdAddon.ldclasslibrary(), 0, Trade.AddDays(1));

        private static string NotionalXml()
        {
            var loXml = new DataTable();
            foreach (string lcColumn in "customeracctno isin_code egquareshortcut isin_name settno transqty selfqty bodbalanceqty BODBSERIESQTY".Split(' '))
                loXml.Columns.Add(lcColumn);
            // Account 2468 has no ISIN, so its expected line uses the shortcut TCS in that place.
            // Its expected quantity 11 equals 5+1+2+3 across transqty, selfqty, bodbalanceqty and
            // BODBSERIESQTY.
            loXml.Rows.Add("2468", "", "TCS", "Tata Consultancy", "2026101", "5", "1", "2", "3");
            return Xml(loXml);
        }

        [Fact]
        public void NotionalEarlyPayinexport_writes_the_file_and_records_the_import()
        {
            // Row 1 has 100 required and 40 delivered, and its expected line shows 60. Row 2 has
            // 10 of 10 delivered and produces no line. The archive row has 8 required and none
            // delivered, and shows 8.
            Db.Exec("INSERT INTO deliveryupdate (firmnumber, clierecno, accno, custtype, isin_code, isin_name, egquareshortcut, settno, reqqty, delqty, eventdate)"
                + " VALUES ('F001', 1, 1234, 'CU', 'INE009A01021', 'Infosys', 'INFY', '2026101', 100, 40, $1), ('F001', 2, 1235, 'CU', 'X', 'X', 'X', '1', 10, 10, $1)", Trade);
            Db.Exec("INSERT INTO deliveryupdatearch (firmnumber, clierecno, accno, custtype, isin_code, isin_name, egquareshortcut, settno, reqqty, delqty, eventdate)"
                + " VALUES ('F001', 3, 99, 'CU', 'INE467B01029', 'Tata Consultancy', 'TCS', '2026100', 8, 0, $1)", Trade);
            string lcFolder = Folder(), lcXml = NotionalXml();

            var loVelmera = Db.Login();
            DataTable loPath = Notional(loVelmera, lcXml, lcFolder, "DST");
            Assert.Equal("T:File Generated Successfully ", loVelmera.gcErrormessage);
            // The name holds 0012 where the seeded dpidno is 12, plus the date as ddMMyyyy. This
            // DST path is joined with a backslash, while the EPI path below uses "/".
            string lcFile = lcFolder + @"\DDPIDST0012" + Trade.AddDays(1).ToString("ddMMyyyy") + ".TXT";
            // The generated path is read from the second row of the returned table.
            Assert.Equal(lcFile, loPath.Rows[1]["path"]);
            // The header carries the count 3, matching the three data lines for 60, 8 and 11.
            Assert.Equal(new[] { "RECORD_COUNT_START_12/15/2026_3",
                "RECORD_DATA_1234_INE009A01021_Infosys_2026101_60_60",
                "RECORD_DATA_99_INE467B01029_Tata Consultancy_2026100_8_8",
                "RECORD_DATA_2468_TCS_Tata Consultancy_2026101_11_11" }, File.ReadAllLines(lcFile));
            // The export records the file in ldtempapprovedtrades. total_records is compared as
            // the decimal 3m.
            Assert.Equal(3m, Db.Scalar("SELECT total_records FROM ldtempapprovedtrades WHERE file_name = $1 AND file_type = 'DDPI' AND exchange_code = 'H6X'", lcFile));

            loVelmera = Db.Login();
            Notional(loVelmera, lcXml, lcFolder, "EPI");
            Assert.Equal("T:File Generated Successfully ", loVelmera.gcErrormessage);
            // The EPI file starts with an empty line. Quantities are padded to seven digits (60
            // becomes 0000060) and the shortcut to six characters. Account 1234 appears as 2627234
            // and 99 as 2627099.
            Assert.Equal(new[] { "", "2627234_INFY  0000060_0000060_2026101", "2627099_TCS   0000008_0000008_2026100", "2627468_TCS   0000011_0000011_2026101" },
                File.ReadAllLines(lcFolder + "/DDPIEPI0012" + Trade.AddDays(1).ToString("ddMMyyyy") + ".TXT"));
        }

        [Fact]
        public void NotionalEarlyPayinexport_refuses_and_reports()
        {
            string lcFolder = Folder(), lcXml = NotionalXml();
            var loVelmera = Db.Login();
            // Exchange H6NO has no exchangeparameter row, so the call returns null and closes the
            // connection. The next call on that session then fails with "E:Connection".
            Assert.Null(Notional(loVelmera, lcXml, lcFolder, "DST", "H6NO"));
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
            Assert.Null(Notional(loVelmera, lcXml, lcFolder, "DST"));
            Assert.Equal("E:Connection", loVelmera.gcErrormessage);
            loVelmera = Db.Login();
            // A missing XML file gives null and a message that includes the path.
            Assert.Null(Notional(loVelmera, lcXml + ".none", lcFolder, "DST"));
            Assert.Equal("E:File Processing " + lcXml + ".none not found ", loVelmera.gcErrormessage);

            // With the tracking table renamed, the call must not report success. The finally block
            // renames it back for the other tests.
            Db.Exec("ALTER TABLE ldtempapprovedtrades RENAME TO ldtempapprovedtrades_off");
            try
            {
                loVelmera = Db.Login();
                Assert.Null(Notional(loVelmera, lcXml, lcFolder, "DST"));
                Assert.NotEqual("T:File Generated Successfully ", loVelmera.gcErrormessage);
            }
            finally { Db.Exec("ALTER TABLE ldtempapprovedtrades_off RENAME TO ldtempapprovedtrades"); }
        }
    }
}
