using System;
using System.Data;

namespace example
{
    /// <summary>
    /// Does the front end's part: logs in with Initconnection, runs one job, prints what came back.
    /// Usage: example [host:port/database] [user] [password] [firm] [financial year]
    /// (defaults from BO_SOURCE, BO_PGUSER, BO_PGPASSWORD, BO_FIRM, BO_YEAR).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The positional argument wins whenever args is long enough, even if it is an empty
        /// string; otherwise the environment variable is used, and only if that is unset the
        /// fallback. Example: with two arguments, index 2 reads BO_PGPASSWORD and falls back to
        /// "ldbo" when that variable is missing.
        /// </summary>
        private static string Arg(string[] args, int index, string env, string fallback)
            => args.Length > index ? args[index] : Environment.GetEnvironmentVariable(env) ?? fallback;

        private static int Main(string[] args)
        {
            var session = new Velmera.ldclasslibrary();
            // The string Initconnection returns is kept to judge success; the trailing arguments
            // are passed as fixed values.
            string result = session.Initconnection(Arg(args, 0, "BO_SOURCE", "127.0.0.1:5432/backoffice"), Arg(args, 1, "BO_PGUSER", "ldbo"),
                Arg(args, 2, "BO_PGPASSWORD", "ldbo"), Arg(args, 3, "BO_FIRM", "F001"), Arg(args, 4, "BO_YEAR", "2026-2027"),
                "", "", 1, DateTime.Today, "", false, "127.0.0.1", 0);
            // Login counts as failed when Initconnection returns anything other than an empty
            // string or leaves gcErrormessage set; either way the process exits with code 1.
            if (result != "" || !string.IsNullOrEmpty(session.gcErrormessage))
            {
                Console.WriteLine("Login refused: " + session.gcErrormessage);
                return 1;
            }
            Console.WriteLine("Logged in to firm " + session.gcFirmnumber + ", login address " + session.gcLoginipaddress);
            // A null table, not an exception, signals failure here; the reason is read back from
            // gcErrormessage.
            DataTable rows = session.Ld_Datatable("select username, loginipaddress from vuserlogon");
            if (rows == null)
            {
                Console.WriteLine("Ld_Datatable failed: " + session.gcErrormessage);
                return 1;
            }
            foreach (DataRow row in rows.Rows)
            {
                // ItemArray gives the row's values in column order, so each printed line reads
                // username | loginipaddress.
                Console.WriteLine(string.Join(" | ", row.ItemArray));
            }
            return 0;
        }
    }
}
