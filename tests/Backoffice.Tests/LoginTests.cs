/*
 * Drives Initconnection and CCMInitconnection of Velmera.ldclasslibrary against the test database
 * and checks the session fields and messages they leave. Rights rows in fmparameter, subhomaster,
 * partymaster and vms are inserted before a login and deleted in finally blocks. vparameter and
 * vuserlogon are changed and restored the same way, so a failing assertion leaves no state for
 * other tests in the "db" collection. A successful login shows as an open gcConn with its fields
 * filled. A refusal shows as the returned string, gcErrormessage and, in most cases, a closed
 * connection.
 */
using System;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class LoginTests
    {
        /// <summary>
        /// The result string is passed out alongside the session so that refusal tests can check
        /// both. A null password falls back to Db.Password.
        /// </summary>
        private static Velmera.ldclasslibrary Session(out string result, string password = null, bool oleclass = false, string branch = "")
        {
            var session = new Velmera.ldclasslibrary();
            result = session.Initconnection(Db.Source, Db.User, password ?? Db.Password, Db.Firm, Db.Year, "", "", 1, DateTime.Today, branch, oleclass, "127.0.0.1", 0);
            return session;
        }

        [Fact]
        public void Initconnection_logs_in_and_records_the_session()
        {
            var session = Db.Login();
            Assert.Equal("", session.gcErrormessage);
            Assert.Equal(System.Data.ConnectionState.Open, session.gcConn.State);
            Assert.Equal("127.0.0.1", session.gcLoginipaddress);
            // The "/tmp" value comes from vparameter.oracledmpdir, which the refusal test clears
            // and then puts back to exactly this value.
            Assert.Equal("/tmp", session.gcOracledmpdir);
            Assert.Equal(2026, session.gnFinancialyear);
            Assert.Equal("*", session.gcBranchid);
            // A login writes user_applications rows for the firm and user; they are counted
            // directly in the database.
            Assert.True(Convert.ToInt32(Db.Scalar("SELECT count(*) FROM user_applications WHERE firmid = 'F001' AND user_id = $1", Db.User)) > 0);
        }

        [Fact]
        public void Initconnection_with_rights_builds_the_branch_and_client_lists()
        {
            Db.Exec("INSERT INTO fmparameter VALUES ('F001', $1, 1, 0, 0, 0, 0, 0, 0, 1, 0, 0)", Db.User);
            // Two sub head offices exist, but vms links only V1 to the user, so only subho 1
            // reaches the branch lists.
            Db.Exec("INSERT INTO subhomaster (firmname, subho, vmscode) VALUES ('F001', 1, 'V1'), ('F001', 2, 'V2')");
            // The clients are inserted as P2 then P1 but come back as P1, P2, so the client list
            // is ordered. Every list ends with an empty string.
            Db.Exec("INSERT INTO partymaster (firmname, partycode, subho, vmscode) VALUES ('F001', 'P2', 1, 'V1'), ('F001', 'P1', 1, 'V1')");
            Db.Exec("INSERT INTO vms (firmname, vmscode, username) VALUES ('F001', 'V1', $1)", Db.User);
            try
            {
                var session = Db.Login(oleclass: true, branch: "S1");
                Assert.Equal(1, session.gnSubho);
                Assert.Equal("S1", session.gcBranchid);
                Assert.Equal(1, session.gnIndividuallogin);
                Assert.Equal(1, session.gnFamilyfilter);
                Assert.Equal(1, session.gnClientfilter);
                Assert.Equal(new[] { "1", "" }, session.gaSubbranchcode);
                Assert.Equal(new[] { "1", "" }, session.gaSubbranchho);
                Assert.Equal(new[] { "P1", "P2", "" }, session.gaSubbranchclient);
                Assert.Equal(new[] { "1", "1", "" }, session.gaRegionfilter);
                Assert.Equal(new[] { "1", "" }, session.gaZonalfilter);

                // The same user with no clients of his own is refused.
                Db.Exec("DELETE FROM partymaster");
                // With the same rights and no partymaster rows, the login returns null and closes
                // the connection.
                var refused = Session(out string result, oleclass: true, branch: "S1");
                Assert.Null(result);
                Assert.Equal("You do not have access to Family clients, Kindly contact Administrator", refused.gcErrormessage);
                Assert.Equal(System.Data.ConnectionState.Closed, refused.gcConn.State);
            }
            finally
            {
                // This clears all four tables even when an assertion fails. The missing-rights
                // check in the refusal test needs fmparameter to be empty.
                Db.Exec("DELETE FROM fmparameter; DELETE FROM subhomaster; DELETE FROM partymaster; DELETE FROM vms");
            }
        }

        [Theory]
        [InlineData(1, 0)]   // dispatch role
        [InlineData(0, 1)]   // finance role
        public void Initconnection_gives_VSLVSM_without_branch_rows_the_two_fixed_branches(int dispatch, int finance)
        {
            Db.Exec("INSERT INTO fmparameter VALUES ('VSLVSM', $1, 1, 0, $2, $3, 0, 0, 0, 0, 0, 0)", Db.User, dispatch, finance);
            try
            {
                var session = new Velmera.ldclasslibrary();
                session.Initconnection(Db.Source, Db.User, Db.Password, "VSLVSM", Db.Year, "", "", 1, DateTime.Today, "H1", true, "127.0.0.1", 0);
                Assert.Equal(new[] { "VS", "VSLH", "" }, session.gaSubbranchho);
                // The filter built on t.subho is appended to WHERE 1=1 over three literal rows. It
                // keeps VS and VSLH and drops V1, so the count is 2, a long because count(*) is
                // bigint.
                string filter = session.Loginoperatorfilter("t", "subho", 0, true);
                Assert.Equal(2L, Db.Scalar("SELECT count(*) FROM (VALUES ('VS'), ('VSLH'), ('V1')) t (subho) WHERE 1=1" + filter));
            }
            finally
            {
                Db.Exec("DELETE FROM fmparameter");
            }
        }

        [Fact]
        public void Initconnection_refuses_bad_password_missing_rights_session_and_directory()
        {
            // A wrong password gives an empty string, unlike the null returned by the later
            // refusals.
            var session = Session(out string result, password: "wrong");
            Assert.Equal("", result);
            Assert.Contains("Invalid UserName or Password", session.gcErrormessage);

            // The password is correct, but there is no fmparameter row for this oleclass branch
            // login, so the result is null.
            session = Session(out result, oleclass: true, branch: "S1");
            Assert.Null(result);
            Assert.Equal("User rights not found for the Firm and user", session.gcErrormessage);

            // A branch of a single space is refused with "Error" and a closed connection. The same
            // session still answers a later call, here with "" for a bad password.
            session = Session(out result, oleclass: true, branch: " ");
            Assert.Equal("Error", result);
            Assert.Equal("Please select a valid Branch !!", session.gcErrormessage);
            Assert.Equal(System.Data.ConnectionState.Closed, session.gcConn.State);
            Assert.Equal("", session.Initconnection(Db.Source, Db.User, "wrong", Db.Firm, Db.Year, "", "", 1, DateTime.Today, "", false, "127.0.0.1", 0));
            Assert.Equal("Invalid UserName or Password", session.gcErrormessage);

            // Clearing the dump directory makes an otherwise good login fail. The finally block
            // restores "/tmp", which the first test asserts.
            Db.Exec("UPDATE vparameter SET oracledmpdir = NULL");
            try
            {
                session = Session(out result);
                Assert.Null(result);
                Assert.Equal("Data directory not Found.", session.gcErrormessage);
            }
            finally
            {
                Db.Exec("UPDATE vparameter SET oracledmpdir = '/tmp'");
            }

            // A datasessionid of -1 in vuserlogon is refused as an expired session. The finally
            // block sets it back to 1 for the other tests.
            Db.Exec("UPDATE vuserlogon SET datasessionid = -1");
            try
            {
                session = Session(out result);
                Assert.Null(result);
                Assert.Equal("Session of the tcUserid has expired", session.gcErrormessage);
            }
            finally
            {
                Db.Exec("UPDATE vuserlogon SET datasessionid = 1");
            }
        }

        [Fact]
        public void CCMInitconnection_logs_in_and_refuses()
        {
            var session = new Velmera.ldclasslibrary();
            // CCMInitconnection returns codes instead of null or empty: "OK" on success. The
            // branch "S12" leaves "12" as the branch code.
            Assert.Equal("OK", session.CCMInitconnection(Db.Source, Db.User, Db.Password, Db.Firm, Db.Year, "", "", 1, DateTime.Today, "S12", false, "127.0.0.1", 0));
            Assert.Equal("12", session.gcBranchcode);
            Assert.Equal(System.Data.ConnectionState.Open, session.gcConn.State);

            var oleclass = new Velmera.ldclasslibrary();
            // The oleclass flag with an empty branch gives CCME085 and leaves the connection
            // closed.
            Assert.Equal("CCME085", oleclass.CCMInitconnection(Db.Source, Db.User, Db.Password, Db.Firm, Db.Year, "", "", 1, DateTime.Today, "", true, "127.0.0.1", 0));
            Assert.Equal(System.Data.ConnectionState.Closed, oleclass.gcConn.State);

            var refused = new Velmera.ldclasslibrary();
            // A wrong password gives CCME084 on a new session as well.
            Assert.Equal("CCME084", refused.CCMInitconnection(Db.Source, Db.User, "wrong", Db.Firm, Db.Year, "", "", 1, DateTime.Today, "", false, "127.0.0.1", 0));
            Assert.Contains("Oracle User ID error", refused.gcErrormessage);

            // A refusal after a login on the same session gives only its own message.
            Assert.Equal("CCME084", session.CCMInitconnection(Db.Source, Db.User, "wrong", Db.Firm, Db.Year, "", "", 1, DateTime.Today, "", false, "127.0.0.1", 0));
            // The message must match exactly, leading space included.
            Assert.Equal(" Oracle User ID error, please try again.", session.gcErrormessage);

            // A password holding the separator ';' is passed whole.
            Db.Exec("DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ldbo_semicolon') THEN CREATE ROLE ldbo_semicolon LOGIN PASSWORD 'pass;word'; END IF; END $$");
            // The DO block above creates the role only when pg_roles lacks it, so repeated runs
            // against the same database do not fail on CREATE ROLE.
            Assert.Equal("OK", new Velmera.ldclasslibrary().CCMInitconnection(Db.Source, "ldbo_semicolon", "pass;word", Db.Firm, Db.Year, "", "", 1, DateTime.Today, "S12", false, "127.0.0.1", 0));
        }
    }
}
