/*
 * Sets up and reaches the PostgreSQL database that the test classes share. DbFixture runs once for
 * the "db" collection: it rebuilds the database through Db.Create and writes two registry values.
 * Every test class marked [Collection("db")] then seeds and checks rows with Db.Exec and
 * Db.Scalar, and opens a session the way the front end does with Db.Login. Each Exec or Scalar
 * call opens and closes its own connection, so no connection is held between calls.
 */
using System;
using System.IO;
using Npgsql;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// The PostgreSQL that .ci/run started, reached as the front end would reach the Oracle server
    /// ("Data Source=host:port/database"). Settings come from BO_PGHOST, BO_PGPORT, BO_DB,
    /// BO_PGUSER and BO_PGPASSWORD.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Each setting is read once, when the class is first used. An unset variable takes the
        /// fallback, while a variable set to an empty string is kept as empty.
        /// </summary>
        public static readonly string Host = Setting("BO_PGHOST", "127.0.0.1");
        public static readonly string Port = Setting("BO_PGPORT", "5432");
        public static readonly string Name = Setting("BO_DB", "backoffice_test");
        public static readonly string User = Setting("BO_PGUSER", "ldbo");
        public static readonly string Password = Setting("BO_PGPASSWORD", "ldbo");
        public const string Firm = "F001";
        public const string Year = "2026-2027";

        /// <summary>
        /// Joins host, port and database as host:port/name, the form Initconnection takes; with all
        /// defaults it ends in :5432/backoffice_test.
        /// </summary>
        public static string Source => Host + ":" + Port + "/" + Name;

        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>
        /// Pooling is off, so closing a connection ends its server session instead of keeping it
        /// idle in a pool attached to the database.
        /// </summary>
        private static string ConnectionString(string database) =>
            $"Host={Host};Port={Port};Database={database};Username={User};Password={Password};Pooling=false";

        /// <summary>Runs test SQL straight on PostgreSQL: rows the tests put in, and checks.</summary>
        public static void Exec(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnectionString(Name)))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    // Values bind by position to $1, $2 and so on, in the order given; a null is
                    // sent as DBNull so it reaches SQL as NULL.
                    foreach (object value in values) cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnectionString(Name)))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    foreach (object value in values) cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    // Returns the first column of the first row, as ExecuteScalar does: null when
                    // there are no rows, DBNull for a SQL NULL.
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>A session logged in with Initconnection, as the front end does.</summary>
        public static Velmera.ldclasslibrary Login(bool oleclass = false, string branch = "")
        {
            var session = new Velmera.ldclasslibrary();
            string result = session.Initconnection(Source, User, Password, Firm, Year, "", "", 1, DateTime.Today, branch, oleclass, "127.0.0.1", 0);
            // Initconnection can report failure through its return value or through
            // gcErrormessage, so both must be empty; the message is shown if the assertion fails.
            Assert.True(result == "" && session.gcErrormessage == "", "login failed: " + session.gcErrormessage);
            return session;
        }

        internal static void Create()
        {
            // Drop and create run on the postgres maintenance database, since a database cannot be
            // dropped from a connection to itself; WITH (FORCE) ends any sessions still on it.
            using (var conn = new NpgsqlConnection(ConnectionString("postgres")))
            {
                conn.Open();
                foreach (string sql in new[] { $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)", $"CREATE DATABASE \"{Name}\"" })
                {
                    using (var cmd = new NpgsqlCommand(sql, conn)) cmd.ExecuteNonQuery();
                }
            }
            // Order matters: orafce comes first, then a database-level search_path that each later
            // fresh connection picks up, so schema.sql, read from the test output folder, resolves
            // names in the oracle schema before public.
            Exec("CREATE EXTENSION orafce");
            Exec($"ALTER DATABASE \"{Name}\" SET search_path = oracle, public, pg_catalog");
            Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            Exec("INSERT INTO vuserlogon VALUES (1, $1, '127.0.0.1')", User);
            Exec("INSERT INTO vparameter (oracledmpdir) VALUES ('/tmp')");
        }
    }

    /// <summary>
    /// Makes a fresh database once for all tests, and the registry keys that the host's Windows
    /// would hold (the error and SQL logs read them).
    /// </summary>
    public sealed class DbFixture
    {
        public DbFixture()
        {
            // xUnit builds this fixture once, before the first test of the "db" collection, so the
            // database is rebuilt once per run and the collection's tests share it.
            Db.Create();
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                key.SetValue("ProductName", "Mono on Linux");
                key.SetValue("CurrentVersion", "6.3");
            }
        }
    }

    [CollectionDefinition("db")]
    public sealed class DbCollection : ICollectionFixture<DbFixture> { }
}
