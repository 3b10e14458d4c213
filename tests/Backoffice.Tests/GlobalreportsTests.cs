/*
 * Checks three report queries of globalreports.globaldetails against seeded tables:
 * getClientlisttable's enrolment, request and prospect lists, Futuresnotionalplincl's notional of
 * the day's bought futures, and Globaldigitalclientfilter's digital client mail list. xUnit
 * creates a new instance for each test, so the constructor empties the report tables and reseeds
 * five enrolments before every test. Tables such as enter, family_firmaccess and bocode are not in
 * that list and are emptied by the tests that fill them. Each test logs in through Db.Login,
 * sometimes with a branch or with sub branch, dealer, family or cross dealer settings put on the
 * session. It then asserts the rows, their order, or a null result with its gcErrormessage.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class GlobalreportsTests
    {
        /// <summary>
        /// A fixed report day that matches the seeded futures and digital rows, so results do not
        /// depend on the current date.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 5, 4);
        private readonly globalreports.globaldetails moReports = new globalreports.globaldetails();

        public GlobalreportsTests()
        {
            foreach (string lcTable in new[] { "enrol", "head_office_nfhm", "dealer", "report_request", "report_trigger", "prospect_source",
                "llretail.mtmclientsumm", "llretail.clientaccounts", "llretail.products", "llretail.stfutstf", "llretail.branchview",
                "drstransactiondigital", "bomaster" })
            {
                Db.Exec("DELETE FROM " + lcTable);
            }
            // B1 and B2 are the firm's head office codes; enrolments point at them through
            // nfhm_code.
            Db.Exec("INSERT INTO head_office_nfhm VALUES ('F001','B1'),('F001','B2')");
            // E1 and E4 are the firm's by firm_number||firm, E2 and E5 by firm_number; E3 is another firm's.
            Db.Exec(@"INSERT INTO enrol (firm_number, firm, enrol_number, enrol_date, nfhm_code, opt_status_1, action_type) VALUES
                ('F0','01','E1','2026-05-01','B1','UP','PENSIONS'), ('F001','X','E2','2026-05-02','B2','OC',NULL),
                ('F0','01','E4','2026-05-03','B2',NULL,'ISA'), ('F002',NULL,'E3','2026-05-01','B1','OC','PENSIONS'),
                ('F001','Y','E5','2026-05-01','B1','UP',NULL)");
        }

        /// <summary>
        /// Reads a column as strings in row order, so the assertions also pin the query's sort;
        /// DBNull becomes an empty string.
        /// </summary>
        private static string[] Column(DataTable toTable, string tcColumn) =>
            toTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).ToArray();

        private DataTable Clientlist(Velmera.ldclasslibrary toSession, int tnAngle) =>
            moReports.getClientlisttable(tnAngle, 1, "", "", "", "", "", toSession, "");

        [Fact]
        public void getClientlisttable_lists_the_firms_enrolments_for_head_office()
        {
            var loSession = Db.Login();
            // Angle 5 at head office gives E1, E2 and E4; E3 belongs to F002, and E5, although it
            // is the firm's, is not listed.
            var loTable = Clientlist(loSession, 5);
            Assert.True(loTable != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "E1", "E2", "E4" }, Column(loTable, "ENROL_NUMBER"));
            // Claim references come out per row as DEFAULT for E1 and E4 and NEW for E2.
            Assert.Equal(new[] { "DEFAULT", "NEW", "DEFAULT" }, Column(loTable, "CLAIM_REFERENCE"));

            // A firm filter: the enrolments of the firms that the named user enters, whichever the login's firm.
            Db.Exec("DELETE FROM enter");
            Db.Exec("INSERT INTO enter VALUES ('01','F001','U1'),('01','F002','U2')");
            // With angle 18 and user list 'U2', only E3 comes back: U2 enters F002, so F002's
            // enrolment is listed even though the login is F001's.
            Assert.Equal(new[] { "E3" }, Column(moReports.getClientlisttable(18, 1, "", "", "", "", "", Db.Login(), "'U2'"), "ENROL_NUMBER"));
        }

        [Fact]
        public void getClientlisttable_keeps_to_the_logins_branches()
        {
            // A branch login: its own head office code only.
            var loSession = Db.Login(false, "FF001B1");
            // The branch login narrows angle 5 to E1, the listed enrolment with nfhm_code B1.
            Assert.Equal(new[] { "E1" }, Column(Clientlist(loSession, 5), "ENROL_NUMBER"));

            // A sub head office with a list that has no closing blank, and a dealer filter: both lists hold.
            Db.Exec("INSERT INTO dealer (firm_number, branch_code, dealer_code) VALUES ('F001','D1','F001B2'),('F001','D2','F001B9')");
            loSession = Db.Login(false, "FF001B1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "F001B1", "F001B2" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "F001D1", "F001D2", "" };
            // Worked case: dealer codes F001D1 and F001D2 map through the dealer rows to F001B2
            // and F001B9. Intersected with the sub head office list F001B1, F001B2, that leaves
            // B2, whose enrolments are E2 and E4; the trailing blank adds nothing.
            var loTable = Clientlist(loSession, 5);
            Assert.True(loTable != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "E2", "E4" }, Column(loTable, "ENROL_NUMBER"));

            // More than 75 sub branches: the user's firms from enter stand for the list.
            Db.Exec("DELETE FROM enter");
            Db.Exec("INSERT INTO enter VALUES ('B2', 'F001', 'ldbo')");
            loSession = Db.Login(false, "FF001B1");
            loSession.gnSubho = 1;
            // 76 entries pass the limit of 75, so the list is not used: the enter row gives ldbo
            // branch B2, and the result is E2 and E4 although every entry names B1.
            loSession.gaSubbranchho = Enumerable.Repeat("F001B1", 76).ToArray();
            Assert.Equal(new[] { "E2", "E4" }, Column(Clientlist(loSession, 5), "ENROL_NUMBER"));

            // Case 4 under the branch list, and for head office (no branch list at all).
            loSession = Db.Login(false, "FF001B1");
            // Angle 4 under the B1 branch login lists only E5, marked UPDATED.
            Assert.Equal(new[] { "UPDATED|E5" }, Clientlist(loSession, 4).Rows.Cast<DataRow>().Select(r => r["CLAIM_REFERENCE"] + "|" + r["ENROL_NUMBER"]));
            Assert.Equal(new[] { "NEW|E2", "UPDATED|E5" }, Clientlist(Db.Login(), 4).Rows.Cast<DataRow>().Select(r => r["CLAIM_REFERENCE"] + "|" + r["ENROL_NUMBER"]));
        }

        [Fact]
        public void getClientlisttable_takes_the_angle_without_its_sign()
        {
            // -18 is taken as 18 and lists E1; 22 lists E4 alone.
            Assert.Equal(new[] { "E1" }, Column(Clientlist(Db.Login(), -18), "ENROL_NUMBER"));
            Assert.Equal(new[] { "E4" }, Column(Clientlist(Db.Login(), 22), "ENROL_NUMBER"));
        }

        [Fact]
        public void getClientlisttable_reads_report_urls_and_signed_dates()
        {
            Db.Exec("INSERT INTO report_trigger VALUES ('T1','http://reports/t1')");
            Db.Exec("INSERT INTO report_request VALUES ('T1','2026-05-01','2026-05-01','F0','01','B1','XP')");
            // Angle -38, read as 38, joins the request to its trigger: the row carries the
            // trigger's url, state WAITING, the request's status code and request type KFI.
            var loTable = Clientlist(Db.Login(), -38);
            Assert.Equal("http://reports/t1|WAITING|XP|KFI", string.Join("|", loTable.Rows[0]["REPORT_URL"], loTable.Rows[0]["STATE"], loTable.Rows[0]["STATUS_CODE"], loTable.Rows[0]["REQUEST_TYPE"]));

            Db.Exec(@"INSERT INTO prospect_source (firm_number, prospect_id, prospect_type, date_assigned, pd_pr_status_code, pd_pr_dsp_method, pd_pr_ptp, pd_pr_date_called)
                VALUES ('F001','P1','PENSIONS','2026-05-01','RR','PEN',20260510,0), ('F001','P2','PROTECTION','2026-05-01','RR','PEN',20260510,0)");
            // Angle 19 lists prospects of type PENSIONS only, so just P1. Its numeric yyyymmdd ptp
            // is turned into a date, and a call date of 0 becomes NULL.
            loTable = Clientlist(Db.Login(), 19);
            Assert.Equal(new[] { "P1" }, Column(loTable, "PROSPECT_ID"));
            Assert.Equal(new DateTime(2026, 5, 10), Convert.ToDateTime(loTable.Rows[0]["PTP"]));
            Assert.Equal(DBNull.Value, loTable.Rows[0]["CALL_DATE"]);
        }

        [Fact]
        public void getClientlisttable_reports_a_closed_connection_and_a_failed_query()
        {
            var loSession = Db.Login();
            // With gcConn closed, the call returns null with an "Unable to connect" message
            // instead of throwing.
            loSession.gcConn.Close();
            Assert.Null(Clientlist(loSession, 5));
            Assert.StartsWith("Unable to connect", loSession.gcErrormessage);

            loSession = Db.Login();
            // A filter naming a missing column fails the query: the result is null, the message
            // starts "Error: " and the connection is left closed.
            Assert.Null(moReports.getClientlisttable(5, 1, "", "", " and no_such_column = 1", "", "", loSession, ""));
            Assert.StartsWith("Error: ", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        private void Futures()
        {
            // Seeds both books: client C1 in branch B1 with a GOLD future of 10 on the report day,
            // an option row and a next-day row in mtmclientsumm, plus a stfutstf row of 5 for C2,
            // whom branchview puts in B2.
            Db.Exec("INSERT INTO llretail.products VALUES ('GOLD','FUTURES',NULL),('GOLDOPT','OPTIONS',NULL)");
            Db.Exec("INSERT INTO llretail.clientaccounts VALUES ('C1','G1','B1',NULL,NULL)");
            Db.Exec(@"INSERT INTO llretail.mtmclientsumm VALUES
                ('F001','C1','FO','2026-05-04','NSE','GOLD','2026-06-25','USD','2026-05-04',NULL,0,'<ANALYSIS><DEFAULT><EXPIRYDATE>20260626</EXPIRYDATE></DEFAULT></ANALYSIS>',10,1000,0),
                ('F001','C1','FO','2026-05-04','NSE','GOLDOPT','2026-06-25','USD','2026-05-04',NULL,0,NULL,7,700,0),
                ('F001','C1','FO','2026-05-05','NSE','GOLD','2026-06-25','USD','2026-05-04',NULL,0,NULL,9,900,0)");
            Db.Exec("INSERT INTO llretail.branchview VALUES ('F001','G1','Group',NULL,'G1',NULL),('F001','C2','Client',NULL,'B2',NULL)");
            Db.Exec(@"INSERT INTO llretail.stfutstf (firm, code, booktype, odate, exchangecode, groupcode, product, expiry, fixingcurr, err, buydate, dper, per, buyqty, bqty, buyval, sdate, qty)
                VALUES ('F001','C2','CM','2026-05-04','BSE','G1','GOLD','2026-06-25','USD','G1','2026-05-04','2026-06-25','2026-06-25',5,5,500,'2026-05-04',0)");
        }

        private DataTable Futuresnotional(Velmera.ldclasslibrary toSession, int tnEntire = 1, string tcExchange = "", string tcBooktype = "", string tcClients = "") =>
            moReports.Futuresnotionalplincl(tnEntire, tcExchange, tnEntire, tcBooktype, 0, 0, Day, Day, 0, 1, 1, "", "", "", 0, "", "", false, tcClients, 0, 0, Day, "",
                toSession, "", "", null, 0);

        private static decimal Notional(DataTable toTable) => toTable.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["BNOTIONAL"]));

        [Fact]
        public void Futuresnotionalplincl_sums_the_days_futures_bought_from_both_books()
        {
            Futures();
            var loSession = Db.Login();
            var loTable = Futuresnotional(loSession);
            Assert.True(loTable != null, loSession.gcErrormessage);
            Assert.Equal(1, loTable.Rows.Count);
            // Worked case: the single row's 15 is the 10 from the GOLD future in mtmclientsumm
            // plus the 5 from stfutstf; the GOLDOPT option (7) and the next-day row (9) are left
            // out.
            Assert.Equal("GOLD|G1|USD|15|F001", string.Join("|", new[] { "PRODUCT", "CONTRACTGROUP", "FIXINGCURRENCY", "BNOTIONAL", "FIRM" }.Select(c => loTable.Rows[0][c])));
        }

        [Fact]
        public void Futuresnotionalplincl_filters_by_branch_exchange_booktype_and_client()
        {
            Futures();
            // A B1 branch login keeps only C1's 10, since C2 sits in B2.
            Assert.Equal(10m, Notional(Futuresnotional(Db.Login(false, "SB1"))));
            var loSession = Db.Login(false, "SB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            Assert.Equal(15m, Notional(Futuresnotional(loSession)));
            Db.Exec("DELETE FROM family_firmaccess");
            Db.Exec("INSERT INTO family_firmaccess VALUES ('F001','ldbo','B1','B1')");
            loSession = Db.Login(false, "SB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = Enumerable.Repeat("B2", 76).ToArray();
            // With 76 sub branches, family_firmaccess stands in for the list; it gives ldbo only
            // B1, so the total is 10 although every entry said B2.
            Assert.Equal(10m, Notional(Futuresnotional(loSession)));

            // With tnEntire 0 the exchange and booktype lists filter: NSE with FO keeps the
            // mtmclientsumm 10, and NSE, BSE with CM keeps the stfutstf 5. Client lists work both
            // bare and quoted.
            Assert.Equal(10m, Notional(Futuresnotional(Db.Login(), 0, "'NSE'", "'FO'")));
            Assert.Equal(5m, Notional(Futuresnotional(Db.Login(), 0, "'NSE','BSE'", "'CM'")));
            Assert.Equal(5m, Notional(Futuresnotional(Db.Login(), 1, "", "", "C2, C9")));
            Assert.Equal(10m, Notional(Futuresnotional(Db.Login(), 1, "", "", "'C1'")));
        }

        [Fact]
        public void Futuresnotionalplincl_keeps_to_the_clients_of_the_logins_groups()
        {
            Futures();
            Db.Exec("INSERT INTO llretail.clientaccounts VALUES ('C2','G2','B2',NULL,NULL)");
            var loSession = Db.Login(false, "SB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "G2" };
            // The extra clientaccounts row puts C2 in group G2, so family filter G2 keeps C2's 5
            // and drops C1 of group G1.
            Assert.Equal(5m, Notional(Futuresnotional(loSession)));

            loSession = Db.Login(false, "SB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loSession.gnCrossdealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "G1", "G9" };
            // Cross dealer codes G1 and G9 keep group G1, that is C1's 10.
            var loTable = Futuresnotional(loSession);
            Assert.True(loTable != null, loSession.gcErrormessage);
            Assert.Equal(10m, Notional(loTable));
        }

        [Fact]
        public void Futuresnotionalplincl_reports_a_closed_connection_and_a_failed_query()
        {
            var loSession = Db.Login();
            loSession.gcConn.Close();
            Assert.Null(Futuresnotional(loSession));
            Assert.Equal("Connection problem.", loSession.gcErrormessage);

            loSession = Db.Login();
            Assert.Null(Futuresnotional(loSession, 0, "'NSE'", "no_such_column"));
            // These messages differ from getClientlisttable's: "Connection problem." and "Error :
            // " with a space before the colon.
            Assert.StartsWith("Error : ", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        private DataTable Digital(Velmera.ldclasslibrary toSession, int tnIgnoreeconfirm = 0) =>
            moReports.Globaldigitalclientfilter(Day, toSession, 1, 1, "", "", "MAIL", "/tmp/contracts", 0, 0, null, tnIgnoreeconfirm, 0, 0);

        private void Digitalclients()
        {
            // B1 has a branch mail and B2 none. The five transactions cover a digital client
            // without its own mail, a mailed one, a paper client, a digital client with no mail
            // anywhere, and another firm.
            Db.Exec("INSERT INTO bomaster VALUES ('B1','b1@branch',NULL,'NORTH'),('B2',NULL,NULL,'SOUTH')");
            Db.Exec(@"INSERT INTO drstransactiondigital (gfirm_num, gc_fromaccount, drscode, clientstatusname, emailid, mobile2, gc_branchcode, gl_digital, gl_econfirm, dealer_code) VALUES
                ('F001','B1','D1','One',NULL,'555','B1',1,1,'DL1'), ('F001','B2','D2','Two','two@client',NULL,'B2',1,0,'DL2'),
                ('F001','B2','D3','Paper','three@client',NULL,'B2',0,0,'DL2'), ('F001','B2','D4','No mail',NULL,NULL,'B2',1,0,'DL2'),
                ('F002','B1','D5','Other firm','five@client',NULL,'B1',1,0,'DL1')");
        }

        [Fact]
        public void Globaldigitalclientfilter_lists_the_firms_digital_clients_with_a_mail()
        {
            Digitalclients();
            var loSession = Db.Login();
            var loTable = Digital(loSession);
            Assert.True(loTable != null, loSession.gcErrormessage);
            // D1 and D2 remain: D3 is not digital, D4 and its branch B2 have no mail, and D5 is
            // F002's. D1 has no mail of its own and gets its branch's.
            Assert.Equal(new[] { "D1", "D2" }, Column(loTable, "GL_DRSCODE"));
            var loRow = loTable.Rows[0];
            Assert.Equal("F001|2026-2027|One|b1@branch|555|NORTH|B1|NO", string.Join("|", new[] { "GFIRM_NUM", "GFINYEAR", "C_CLIENTNAME", "GC_EMAILID", "GC_MOBILE", "REGION", "GC_FROMACCOUNT", "ATTACH_EXISTS" }.Select(c => loRow[c])));
            // The attachment path joins the folder, the day as yyyyMMdd and the code plus .pdf
            // with backslashes; ATTACH_EXISTS is NO because no such file exists.
            Assert.Equal("/tmp/contracts\\20260504\\D1.pdf", loRow["CATTACH"]);
            // With tnIgnoreeconfirm 1, D1 is dropped because its gl_econfirm is 1.
            Assert.Equal(new[] { "D2" }, Column(Digital(Db.Login(), 1), "GL_DRSCODE"));
        }

        [Fact]
        public void Globaldigitalclientfilter_keeps_to_the_logins_branches_and_filter()
        {
            Digitalclients();
            Assert.Equal(new[] { "D2" }, Column(Digital(Db.Login(false, "HB2")), "GL_DRSCODE"));

            var loSession = Db.Login(false, "HB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "DL2", "DL9" };
            var loTable = Digital(loSession);
            Assert.True(loTable != null, loSession.gcErrormessage);
            // Dealer codes DL2 and DL9 keep DL2's clients, and of those only D2 has digital set
            // and a mail.
            Assert.Equal(new[] { "D2" }, Column(loTable, "GL_DRSCODE"));

            // More than 75 sub branches: both accounts among the user's branches in bocode.
            Db.Exec("DELETE FROM bocode");
            Db.Exec("INSERT INTO bocode VALUES ('F001','ldbo','B1'),('F001','ldbo','B3')");
            Db.Exec("UPDATE drstransactiondigital SET gc_toaccount = CASE drscode WHEN 'D1' THEN 'B3' ELSE 'B1' END");
            loSession = Db.Login(false, "HB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = Enumerable.Repeat("B2", 76).ToArray();
            // Worked case: bocode gives B1 and B3. D1 goes from B1 to B3, both listed, while D2
            // goes from B2 to B1 and fails on B2, so only D1 remains.
            Assert.Equal(new[] { "D1" }, Column(Digital(loSession), "GL_DRSCODE"));
        }

        [Fact]
        public void Globaldigitalclientfilter_reports_a_closed_connection_and_no_data()
        {
            var loSession = Db.Login();
            loSession.gcConn.Close();
            Assert.Null(Digital(loSession));
            Assert.Equal("Project Level Error Connection was not open", loSession.gcErrormessage);

            loSession = Db.Login();
            Assert.Null(Digital(loSession));
            // The constructor left the digital tables empty, so this call finds nothing, returns
            // null with the no-data message and leaves the connection closed.
            Assert.Equal("No data found in selected criteria", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }
    }
}
