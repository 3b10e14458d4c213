/*
 * Drives WebRequestput's uploads and downloads against real FTP and SFTP servers on the test host,
 * judging each call by the session's gcErrormessage and by the files themselves. Each test first
 * writes the firm's transfer_server row, and optionally a gocustomer COMMON row, through Server.
 * It then logs in for that firm, because the routines find their server through the session's
 * firm. Uploads start from unique files in the temp folder, and results are read straight from the
 * transfer user's home on disk, which the servers share with the tests.
 */
using System;
using System.IO;
using ftpservertransfer;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// WebRequestput against the servers .ci/run starts on 127.0.0.1: sshd (SFTP, ports 998 and 999, the
    /// user chrooted to its home) and vsftpd (FTP). Settings, as in .ci/run: BO_XFER_USER,
    /// BO_XFER_PASSWORD, BO_XFER_HOME, BO_FTP_PORT. The files land in (and are fetched from) HOME/out.
    /// </summary>
    [Collection("db")]
    public class FtpTransferTests
    {
        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
        private static readonly string User = Setting("BO_XFER_USER", "boxfer");
        private static readonly string Password = Setting("BO_XFER_PASSWORD", "boxfer");
        private static readonly string Home = Setting("BO_XFER_HOME", "/srv/boxfer");
        private static readonly int FtpPort = int.Parse(Setting("BO_FTP_PORT", "2121"));
        private const string Host = "127.0.0.1";
        private const int Ftp = 0; // stands for FtpPort in the cases; the code takes 22/999 and 23/998 as SFTP

        /// <summary>
        /// Unlike Db.Login, this takes the firm to log into, since the transfer row is chosen by
        /// firm; only the return value is checked.
        /// </summary>
        private static Velmera.ldclasslibrary Login(string firm)
        {
            var session = new Velmera.ldclasslibrary();
            Assert.Equal("", session.Initconnection(Db.Source, Db.User, Db.Password, firm, Db.Year, "", "", 1, DateTime.Today, "", false, "127.0.0.1", 0));
            return session;
        }

        /// <summary>
        /// Replaces the firm's transfer_server row and empties gocustomer on every call, so rows
        /// left by earlier cases never decide the outcome. A null password means the real one, and
        /// the Ftp marker becomes FtpPort, so port 0 never reaches the table.
        /// </summary>
        private static void Server(string firm, string customerIp, string serverIp, int port, string password = null, string common = null)
        {
            Db.Exec("DELETE FROM transfer_server WHERE firm = $1", firm);
            Db.Exec("INSERT INTO transfer_server VALUES ($1, $2, $3, $4, $5, $6)", firm, customerIp, serverIp, User, password ?? Password, port == Ftp ? FtpPort : port);
            Db.Exec("DELETE FROM gocustomer");
            if (common != null) Db.Exec("INSERT INTO gocustomer VALUES ('COMMON', $1)", common);
        }

        /// <summary>
        /// A GUID without dashes keeps every name unique, so cases and repeated runs never find or
        /// overwrite each other's files.
        /// </summary>
        private static string NewName() => "bo" + Guid.NewGuid().ToString("N") + ".txt";

        private static string LocalFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), NewName());
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The server-side /out seen on local disk, under the transfer user's home.
        /// </summary>
        private static string Remote(string name) => Path.Combine(Home, "out", name);

        [Theory]
        [InlineData("F001", Ftp, Host, null, null)]
        [InlineData("F001", 998, Host, Host, null)]   // then again to server_ip_addr
        [InlineData("0181", 999, null, Host, Host)]   // firm 018: the address is gocustomer's COMMON
        [InlineData("0051", 999, Host, Host, null)]   // firm 005, no COMMON row: the row's addresses
        public void Serverfileupload_puts_the_file_in_the_output_folder(string firm, int port, string customerIp, string serverIp, string common)
        {
            Server(firm, customerIp, serverIp, port, common: common);
            var session = Login(firm);
            string name = NewName(), text = "trade file " + name;

            WebRequestput.Serverfileupload("/out", LocalFile(text), name, session);

            // Success is signalled by gcErrormessage being set to "OK", not by leaving it empty.
            Assert.Equal("OK", session.gcErrormessage);
            Assert.Equal(text, File.ReadAllText(Remote(name)));
        }

        [Theory]
        [InlineData(Ftp)]   // FtpWebRequest
        [InlineData(998)]   // CopyFileusingSFTPClientDownload (SSH.NET)
        public void Serverfiledownload_fetches_the_remote_file(int port)
        {
            Server("F001", Host, Host, port);
            var session = Login("F001");
            string name = NewName(), local = Path.Combine(Path.GetTempPath(), name);
            // The equality below fails if the transfer changes any byte, such as a line ending.
            byte[] data = { 0x1F, 0x8B, 0x08, 0x00, 0xFF, 0xC3, 0x28, 0x0D, 0x0A, 0x80 };   // a binary file, not UTF-8 text
            File.WriteAllBytes(Remote(name), data);

            WebRequestput.Serverfiledownload("", "out/" + name, "", local, session);

            Assert.Equal("OK", session.gcErrormessage);
            Assert.Equal(data, File.ReadAllBytes(local));
        }

        [Theory]
        [InlineData("F001", 999)]
        [InlineData("0051", 998)]   // firm 005 always goes through downloadftp
        public void Serverfiledownload_through_downloadftp_stops_at_the_refused_licence_unlock(string firm, int port)
        {
            Server(firm, Host, Host, port);
            var session = Login(firm);
            string name = NewName(), local = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(Remote(name), "obligation file");

            WebRequestput.Serverfiledownload("", "out/" + name, "", local, session);

            // The download fails before writing anything useful: the message carries the refused
            // unlock, and the local file is missing or empty.
            Assert.StartsWith("ERROR:", session.gcErrormessage);
            Assert.Contains("not unlocked", session.gcErrormessage);
            Assert.False(File.Exists(local) && new FileInfo(local).Length > 0);
        }

        [Fact]
        public void CopyFileusingSFTP_stops_at_the_refused_licence_unlock()
        {
            var session = Login("F001");
            string name = NewName();

            // The host, user and password are passed directly, without transfer_server, so only
            // the licence unlock stops the call; its message is a fixed text without the ERROR:
            // prefix.
            WebRequestput.CopyFileusingSFTP("/out", LocalFile("x"), "/out/" + name, 999, Host, User, Password, session);

            Assert.Equal("UNLOCK FAILED", session.gcErrormessage);
            Assert.False(File.Exists(Remote(name)));
        }

        [Fact]
        public void Firms_without_a_complete_row_or_address_are_refused()
        {
            // Covers four refusals: the firm's row is removed, firm 0121 never had one, a row
            // lacks the customer address with no COMMON row to fill it, and a direct call gets an
            // empty host.
            Db.Exec("DELETE FROM transfer_server WHERE firm = 'F001'");
            string local = LocalFile("x");
            var session = Login("F001");
            WebRequestput.Serverfileupload("/out", local, NewName(), session);
            Assert.Equal("FIRM NOT SETUP IN TRANSFER SERVER TABLE:", session.gcErrormessage);

            session = Login("0121");
            WebRequestput.Serverfileupload("/out", local, NewName(), session);
            Assert.Equal("FIRM NOT SETUP IN TRANSFER SERVER TABLE:", session.gcErrormessage);

            // The row has a server address but a null customer address, and Server has emptied
            // gocustomer, so upload and download get the same message as a missing row.
            Server("F001", null, Host, 998);
            session = Login("F001");
            WebRequestput.Serverfileupload("/out", local, NewName(), session);
            Assert.Equal("FIRM NOT SETUP IN TRANSFER SERVER TABLE:", session.gcErrormessage);
            WebRequestput.Serverfiledownload("", "out/x", "", local, session);
            Assert.Equal("FIRM NOT SETUP IN TRANSFER SERVER TABLE:", session.gcErrormessage);

            // These helpers take the host as an argument, so an empty one is caught with its own
            // message instead of the table message.
            WebRequestput.CopyFileusingSFTPClient("/out", local, NewName(), 998, "", User, Password, session);
            Assert.Equal("NO IP ADDRESS FOR DESTINATION", session.gcErrormessage);
            WebRequestput.CopyFileusingSFTPClientDownload("out/x", local, "", 998, User, Password, session);
            Assert.Equal("NO IP ADDRESS FOR DESTINATION", session.gcErrormessage);
        }

        [Fact]
        public void A_refused_login_is_reported()
        {
            string local = LocalFile("x"), name = NewName();
            // The wrong password reaches vsftpd, whose 530 reply code must appear in the ERROR:
            // message.
            Server("F001", Host, null, Ftp, "wrong");
            var session = Login("F001");
            WebRequestput.Serverfileupload("/out", local, name, session);
            Assert.StartsWith("ERROR:", session.gcErrormessage);
            Assert.Contains("530", session.gcErrormessage);

            Server("F001", Host, null, 998, "wrong");
            session = Login("F001");
            WebRequestput.Serverfileupload("/out", local, name, session);
            // Over SFTP the same refusal gives a fixed network-error text instead of the server's
            // reply.
            Assert.Equal("NETWORK ERROR:PLEASE CONTACT VALVIVIK", session.gcErrormessage);
        }
    }
}
