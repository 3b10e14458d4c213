/*
 * Tests the account list query of LdAddon.ldclasslibrary against a seeded database and checks
 * which rows each login may see. The constructor truncates every table of schema F001 and reseeds
 * it before each test, so no test depends on rows left by another. Each test takes a session from
 * Db.Login, may set its branch and client rights fields, and passes a numbered angle with a
 * FROM/WHERE fragment through List. Column then turns the result into sorted strings for
 * comparison. The fragments end inside an open WHERE parenthesis, so they are partial clauses and
 * not queries on their own.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// Sharing the "db" xUnit collection keeps these tests from running in parallel with the other
    /// classes that reseed and change the same database.
    /// </summary>
    [Collection("db")]
    public class LdAddonTests
    {
        // Two clients with one account each, in branches B1 and B2; user U1 is A1's back office user,
        // A2's user U9 has no profile. Prospect P1 has rep R1 and referral link L1, P2 neither but
        // wholesaler W1. The caller's own table (nao) holds the account opening dates.
        public LdAddonTests()
        {
            // account_opening is created before the truncate loop so that it is listed in
            // pg_tables and cleared with the rest. A2's signature, written as 00:30+02, is 22:30
            // UTC on the previous day, while A1's is 01:00 UTC on the later day; the UTC test
            // depends on that split.
            Db.Exec(@"CREATE TABLE IF NOT EXISTS ""F001"".account_opening (account_number varchar, cancelled_date timestamptz, client_signature_date timestamptz);
DO $$ DECLARE t record; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'F001' LOOP EXECUTE 'TRUNCATE ""F001"".' || t.tablename; END LOOP; END $$;
INSERT INTO ""F001"".client (client_id, last_name) VALUES ('C1', 'Alpha'), ('C2', 'Beta');
INSERT INTO ""F001"".account (account_number, client_id, branch_number, back_office_assignment_user_id) VALUES ('A1', 'C1', 'B1', 'U1'), ('A2', 'C2', 'B2', 'U9');
INSERT INTO ""F001"".account_pts VALUES ('A1'), ('A2');
INSERT INTO ""F001"".user_profile VALUES ('Uma', 'User', 'U1');
INSERT INTO ""F001"".account_type VALUES ('RRSP', '01');
INSERT INTO ""F001"".account_status VALUES ('Open');
INSERT INTO ""F001"".address_relationship VALUES ('Works');
INSERT INTO ""F001"".address (city) VALUES ('Town');
INSERT INTO ""F001"".region VALUES ('ON');
INSERT INTO ""F001"".account_eisa VALUES ('Eisa');
INSERT INTO ""F001"".investment_rep (user_id, first_name, last_name) VALUES ('R1', 'Ivan', 'Rep');
INSERT INTO ""F001"".employer (employer_name) VALUES ('Acme');
INSERT INTO ""F001"".employee DEFAULT VALUES;
INSERT INTO ""F001"".back_office_workflow VALUES ('T1', 'Bob');
INSERT INTO ""F001"".product (cusip_id, brokerage_price) VALUES ('CUSIP1', 12.5);
INSERT INTO ""F001"".wholesaler VALUES ('Will', 'Sale', 'Mr', 'W1');
INSERT INTO ""F001"".prospect (prospect_number, prospect_last_name, referred_by, branch_number, intermediary_dealer_code, referral_link_code, referral_wholesaler)
  VALUES ('P1', 'First', 'Ref1', 'B1', 'D1', 'L1', NULL), ('P2', 'Second', 'Ref2', 'B2', 'D1', NULL, 'W1');
INSERT INTO ""F001"".prospect_details (prospect_number, investment_rep_id) VALUES ('P1', 'R1'), ('P2', 'R9');
INSERT INTO ""F001"".prospect_intermediary_dealer VALUES ('D1', 'Dealer');
INSERT INTO ""F001"".prospect_type VALUES ('Type');
INSERT INTO ""F001"".prospect_status VALUES ('Status');
INSERT INTO ""F001"".prospect_eisa VALUES ('Eisa');
INSERT INTO ""F001"".prospect_sic VALUES ('SIC');
INSERT INTO ""F001"".referral_data VALUES ('L1', 'Link');
INSERT INTO ""F001"".account_opening VALUES ('A1', '2026-03-31 10:00+00', '2026-04-02 01:00+00'), ('A2', '2026-03-31 10:00+00', '2026-04-02 00:30+02');");
        }

        /// <summary>
        /// Shared fragment for the account angles: it refers to acc and cln without declaring them,
        /// so those aliases must come from the query it is placed into.
        /// </summary>
        private const string Accounts = @"""F001"".account mtr WHERE (mtr.account_number = acc.account_number AND acc.client_id = cln.client_id";

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, which the outer-join assertions
        /// expect. The sort makes every comparison independent of row order.
        /// </summary>
        private static string[] Column(DataTable table, string column) =>
            table.Rows.Cast<DataRow>().Select(r => System.Convert.ToString(r[column])).OrderBy(v => v).ToArray();

        /// <summary>
        /// A null table fails the test with the session's error message as the assertion text, so a
        /// failing query shows its cause.
        /// </summary>
        private static DataTable List(Velmera.ldclasslibrary session, int angle, string main, string sub = "")
        {
            var table = new LdAddon.ldclasslibrary().getAccountlisttable(angle, 1, "", "", main, sub, session);
            Assert.True(table != null, session.gcErrormessage);
            return table;
        }

        [Fact]
        public void Account_list_holds_all_accounts_for_head_office_and_the_branch_and_client_rights_for_a_branch_login()
        {
            // Db.Login() with defaults has branch id "*" (see LoginTests), and angle 3 then
            // returns both accounts.
            Assert.Equal(new[] { "A1", "A2" }, Column(List(Db.Login(), 3, Accounts), "ACCOUNT_NUMBER"));

            // Both branches are allowed, but the client list holds only C1, so only A1 passes. The
            // arrays end with an empty string in the same way that Initconnection ends them.
            var branch = Db.Login(false, "YB1");
            branch.gnSubho = 1;
            branch.gaSubbranchho = new[] { "B1", "B2", "" };
            branch.gnClientfilter = 1;
            branch.gaSubbranchclient = new[] { "C1", "" };
            Assert.Equal(new[] { "A1" }, Column(List(branch, 3, Accounts, " AND "), "ACCOUNT_NUMBER"));

            // One branch, no sub branches: angles 47 and 5 filter on their account tables.
            Assert.Equal(new[] { "A2" }, Column(List(Db.Login(false, "YB2"), 47, Accounts, " AND "), "ACCOUNT_NUMBER"));
            // The angle 5 fragment starts from account_pts and refers to the aliases ptsacc and
            // ptsacc1, which the library's query supplies.
            Assert.Equal(new[] { "A1" }, Column(List(Db.Login(false, "YB1"), 5, @"""F001"".account_pts mtr WHERE (mtr.account_number = ptsacc.account_number"
                + " AND ptsacc1.account_number = ptsacc.account_number AND ptsacc.client_id = cln.client_id", " AND "), "ACCOUNT_NUMBER"));
        }

        [Fact]
        public void Prospect_branch_and_outer_joined_angles_keep_a_branch_login_to_its_branches_and_clients()
        {
            // These rows let the joins match. For example, the prospect client id is built as 'C'
            // || substr('P1', 2) = 'C1', so P1 maps to C1 and P2 to C2.
            Db.Exec(@"INSERT INTO ""F001"".intermediary_dealer VALUES ('D1', 'Dealer', 'N1');
UPDATE ""F001"".investment_rep SET main_agency_code = 'D1', main_agency_number = 'N1';
UPDATE ""F001"".prospect_details SET client_id = 'C' || substr(prospect_number, 2);
INSERT INTO ""F001"".branch VALUES ('One', 'B1'), ('Two', 'B2');");
            // The home branch is B1, but the client rights hold only C2, so every angle must
            // return the B2 row.
            var subbranches = Db.Login(false, "YB1");
            subbranches.gnSubho = 1;
            subbranches.gaSubbranchho = new[] { "B1", "B2", "" };
            subbranches.gnClientfilter = 1;
            subbranches.gaSubbranchclient = new[] { "C2", "" };
            // Each login must get exactly one row per angle, so a row leaking in from the other
            // branch or client breaks the equality.
            foreach (var (branch, expected) in new[] { (Db.Login(false, "YB1"), "B1"), (subbranches, "B2") })
                foreach (int angle in new[] { 11, 31, 32, 55, 56, 57 })
                {
                    string main = angle == 11 ? Accounts : angle == 57 ? " (account.branch_number = branch.branch_number" : "prospect.branch_number IS NOT NULL";
                    Assert.Equal(new[] { expected }, Column(List(branch, angle, main, " AND "), "BRANCH_NUMBER"));
                }
        }

        [Fact]
        public void Outer_joined_tables_keep_the_rows_that_have_no_match()
        {
            var session = Db.Login();
            DataTable prospects = List(session, 55, "prospect.branch_number IS NOT NULL");
            Assert.Equal(new[] { "Ref1", "Ref2" }, Column(prospects, "REFERRED"));
            // P2's rep R9 has no investment_rep row, yet P2 stays in the list with a name of a
            // single space instead of being dropped.
            Assert.Equal(new[] { " ", "Ivan Rep" }, Column(prospects, "INVESTMENTI"));

            // Angle 34 returns both prospects. P1 has link L1 and no wholesaler, while P2 has
            // wholesaler W1 and no link, so each outer-joined column is empty on the row that has
            // no match.
            DataTable referrals = List(session, 34, @"""F001"".account mtr WHERE (mtr.account_number = 'A1' AND cln.client_id = 'C1' AND prp.prospect_number = pdet.prospect_number");
            Assert.Equal(new[] { "", "Link" }, Column(referrals, "REFERRALON"));
            Assert.Equal(new[] { "", "Mr" }, Column(referrals, "TITLE"));
        }

        [Fact]
        public void Opening_dates_are_compared_at_utc()
        {
            var session = Db.Login();
            // In the session zone set below, both signatures fall on the later day and neither
            // would match. Only a comparison at UTC puts A2 inside this one-day window.
            session.gcSqldatestampset = "2026-04-01";
            session.gcSqldatestampnext = "2026-04-02";
            // A session zone east of UTC, where A2's signing date is already the 2nd.
            new Oracle.ManagedDataAccess.Client.OracleCommand("SET TIME ZONE 'Asia/Kolkata'", session.gcConn).ExecuteNonQuery();
            DataTable table = List(session, 53, @"""F001"".account mtr, ""F001"".account_opening nao WHERE (mtr.account_number = acc.account_number AND acc.client_id = cln.client_id");
            Assert.Equal(new[] { "A2" }, Column(table, "ACCOUNT"));
        }

        [Fact]
        public void Product_list_reads_the_product_prices()
        {
            DataTable table = List(Db.Login(), 58, Accounts + " AND acc.back_office_assignment_user_id = au.user_id");
            Assert.Equal(new[] { "CUSIP1" }, Column(table, "CUSIP"));
            // The price must come back as the decimal 12.5; a double or string column would fail
            // Assert.Equal.
            Assert.Equal(12.5m, table.Rows[0]["PRICE"]);
        }

        [Fact]
        public void A_failing_list_returns_null_with_the_error_and_closes_the_connection()
        {
            var session = Db.Login();
            // A fragment that names a missing table makes the query fail: the result is null, the
            // message starts with "111;", and the connection is closed.
            Assert.Null(new LdAddon.ldclasslibrary().getAccountlisttable(3, 1, "", "", "no_such_table x WHERE (1 = 1", "", session));
            Assert.StartsWith("111;", session.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, session.gcConn.State);

            // After that failure the same session cannot list again, and it gets this fixed
            // message instead of a table.
            Assert.Null(new LdAddon.ldclasslibrary().getAccountlisttable(3, 1, "", "", Accounts, "", session));
            Assert.Equal("111;New connection object not created", session.gcErrormessage);
        }
    }
}
