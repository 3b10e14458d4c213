/*
 * Moves files between this machine and a firm's transfer server, choosing FTP or SFTP from the
 * port stored in the firm's transfer_server row. Serverfileupload and Serverfiledownload read that
 * row through the shared Oracle connection and adapter held on the ldclasslibrary object, pick the
 * address (for firm numbers starting 018, 005 or 012 the server_ip_addr of the gocustomer row
 * named COMMON replaces it when non-blank), then hand off to an SSH.NET SftpClient helper, the
 * Chilkat-based downloadftp, or an FtpWebRequest stream copy. An upload can run twice: first to
 * customer_server_ip_addr, then to server_ip_addr when that column and the user name are filled.
 * Each method catches exceptions raised in its body and reports only through gcErrormessage, which
 * holds "OK" on success and an error text otherwise, so callers must read it after every call.
 */
using System;
using System.Data;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using Microsoft.VisualBasic;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Renci.SshNet;


namespace ftpservertransfer
{
    /// <summary>
    /// All members are static and share no fields of their own; the ldclasslibrary argument carries
    /// the connection, firm number, user details, adapter and the gcErrormessage result slot.
    /// </summary>
    public class WebRequestput
    {
        /// <summary>
        /// Empty constructor; no instance is needed to use the static methods.
        /// </summary>
        public WebRequestput()
        {

        }
        /// <summary>
        /// Uploads tcSourcefile as tcFilename into the tcOutputlocation directory on the firm's
        /// customer server and then, if configured, on its second server. gcErrormessage ends as
        /// "OK" only if every attempted transfer succeeded; a failed SFTP transfer stops the method
        /// before the second destination is tried.
        /// </summary>
        static public void Serverfileupload(string tcOutputlocation, string tcSourcefile, string tcFilename, Velmera.ldclasslibrary loldclasslibrary)
        {
            // These hold the connection settings for the first destination and are overwritten
            // with the second destination's settings later on.
            string lcServeripaddress = string.Empty;
            string lcxferusername = string.Empty;
            string lcxferpassword = string.Empty;
            int lnxferportnumber = 0;
            try
            {
               
                DataTable loerrdt = new DataTable();

                string lcsqlstringsql = string.Empty;

                // The firm number is bound as the :firm parameter; only Rows[0] of the result is
                // ever read.
                lcsqlstringsql = "select customer_server_ip_addr,server_ip_addr,transfer_uname,transfer_pswd,transfer_port";
                lcsqlstringsql = lcsqlstringsql + " from transfer_server where firm = ";
                lcsqlstringsql = lcsqlstringsql + ":firm";


                // Replaces the shared adapter on the library object, so any adapter the caller
                // left there is discarded.
                loldclasslibrary.moDataadapter = new OracleDataAdapter(lcsqlstringsql, loldclasslibrary.gcConn);
                loldclasslibrary.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm", loldclasslibrary.gcFirmnumber));
                int lnresult = loldclasslibrary.moDataadapter.Fill(loerrdt);
                // Substring(0, 3) needs a firm number of at least three characters; a shorter
                // value throws and lands in the catch block. The non-short-circuit | evaluates all
                // three comparisons but gives the same result as ||.
                if (loldclasslibrary.gcFirmnumber.Substring(0, 3) == "018" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "005" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "012")
                {
                    // For 018/005/012 firms the row must have server_ip_addr, a user name and a
                    // non-zero port, while customer_server_ip_addr may be empty because the COMMON
                    // address replaces it below. The empty branch just lets a complete row fall
                    // through.
                    if (loerrdt.Rows.Count > 0 && !string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["server_ip_addr"])) && !string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["transfer_uname"])) && Convert.ToDouble(loerrdt.Rows[0]["transfer_port"]) != 0)
                    {


                    }
                    else
                    {
                       loldclasslibrary.gcErrormessage = "FIRM NOT SETUP IN TRANSFER SERVER TABLE:";
                       return;

                    }
                }
                else
                {
                    // Rows.Count == 0 is tested first so the short-circuit || never reads Rows[0]
                    // of an empty table. Convert.ToString turns a database NULL into an empty
                    // string, so NULL columns count as missing.
                    if (loerrdt.Rows.Count == 0 || string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["customer_server_ip_addr"])) || string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["transfer_uname"])) || string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["transfer_port"])) || Convert.ToDouble(loerrdt.Rows[0]["transfer_port"]) == 0)
                    {
                         loldclasslibrary.gcErrormessage = "FIRM NOT SETUP IN TRANSFER SERVER TABLE:";
                                    return;

                    } 
                }
                

                // Settings are read from the first row; user name and password are trimmed, the
                // address is trimmed later when the URL or client is built.
                lcServeripaddress = Convert.ToString(loerrdt.Rows[0]["customer_server_ip_addr"]);
                lcxferusername = Convert.ToString(loerrdt.Rows[0]["transfer_uname"]).Trim();
                lcxferpassword = Convert.ToString(loerrdt.Rows[0]["transfer_pswd"]).Trim();
                lnxferportnumber = Convert.ToInt32(loerrdt.Rows[0]["transfer_port"]);


                // For these firms the address becomes the COMMON row's server_ip_addr when that
                // row exists and is non-blank; otherwise the customer address read above stays. If
                // both are empty the SFTP helper reports "NO IP ADDRESS FOR DESTINATION".
                if (loldclasslibrary.gcFirmnumber.Substring(0, 3) == "018" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "005" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "012")
                {
                    // A separate table is used here so loerrdt still holds the transfer_server row
                    // for the second destination further down.
                    DataTable locommondt = new DataTable();

                    lcsqlstringsql = "select server_ip_addr from gocustomer where customer_name ='COMMON'";

                    loldclasslibrary.moDataadapter = new OracleDataAdapter(lcsqlstringsql, loldclasslibrary.gcConn);
                    lnresult = loldclasslibrary.moDataadapter.Fill(locommondt);
                    if (locommondt.Rows.Count > 0)
                    {

                        if (Convert.ToString(locommondt.Rows[0]["server_ip_addr"]).Trim() != "")
                        {
                            lcServeripaddress = Convert.ToString(locommondt.Rows[0]["server_ip_addr"]);

                        }
                    }


                }

                // Port chooses the protocol: 22 or 999 goes to the SSH.NET client, 23 or 998 goes
                // to the same client, and any other value, for example 21, uses FtpWebRequest.
                if (lnxferportnumber == 22 | lnxferportnumber == 999)
                {

                    CopyFileusingSFTPClient(tcOutputlocation, tcSourcefile, tcFilename, lnxferportnumber, lcServeripaddress, lcxferusername, lcxferpassword, loldclasslibrary);
                    // CopyFileusingSFTPClient sets gcErrormessage on each of its paths, so there
                    // are at least two characters to compare. Any result other than "OK" is
                    // replaced by a generic network-error text and the method returns without
                    // trying the second destination.
                    if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "OK")
                    {

                        loldclasslibrary.gcErrormessage = "NETWORK ERROR:PLEASE CONTACT VALVIVIK";
                        return;
                    }
                }
                else if (lnxferportnumber == 23 | lnxferportnumber == 998)
                {
                      // Ports 23 and 998 take exactly the same call and check as ports 22 and 999.
                      CopyFileusingSFTPClient(tcOutputlocation, tcSourcefile, tcFilename, lnxferportnumber, lcServeripaddress, lcxferusername, lcxferpassword, loldclasslibrary);
                    if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "OK")
                    {

                        loldclasslibrary.gcErrormessage = "NETWORK ERROR:PLEASE CONTACT VALVIVIK";
                        return;
                    }
                }
                else
                {
                    FtpWebRequest lftp = (FtpWebRequest)System.Net.WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnxferportnumber.ToString() + tcOutputlocation.Trim() + "/" + tcFilename);

                    lftp.Method = WebRequestMethods.Ftp.UploadFile;


                    // 10 * 60 * 1000 = 600000 ms, a ten-minute limit for the request.
                    lftp.Timeout = 10 * 60 * 1000;


                    // Login Info ===========================================
                    lftp.Credentials = new NetworkCredential(lcxferusername, lcxferpassword);
                    // Login Info ===========================================

                    // File Information =====================================
                    using (BinaryReader lobrfile = new BinaryReader(new FileStream(tcSourcefile, FileMode.Open, FileAccess.Read)))
                    {
                        // Reads at most 1024000 bytes per pass, so a 3 MB file goes up in about
                        // three writes plus a final short one.
                        byte[] lcbuffer = new byte[1024000];
                        int lnbytesread;
                        Stream lostream = null;

                        // Get length of file ==================================== 
                        lftp.ContentLength = new FileInfo(tcSourcefile).Length;


                        // Send file to target ==================================
                        lostream = lftp.GetRequestStream();
                        // Read returns 0 only at end of file, which ends the loop; each write
                        // sends exactly the bytes just read.
                        while ((lnbytesread = lobrfile.Read(lcbuffer, 0, lcbuffer.Length)) != 0)
                        {
                            lostream.Write(lcbuffer, 0, lnbytesread);
                        }

                        // The request stream is closed before GetResponse so the upload is
                        // finished; GetResponse then returns the server's reply, and an FTP
                        // failure surfaces as an exception handled by the catch block.
                        lostream.Close();
                        lftp.GetResponse().Close();
                    }
                    // Reached only when the upload and the response completed without an
                    // exception.
                    loldclasslibrary.gcErrormessage = "OK";
                }


                // Second destination: runs only when the row also has server_ip_addr and a user
                // name, using that address with the same credentials and port columns.
                if (!string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["server_ip_addr"])))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["transfer_uname"])))
                    {
                        lcServeripaddress = Convert.ToString(loerrdt.Rows[0]["server_ip_addr"]);
                        lcxferusername = Convert.ToString(loerrdt.Rows[0]["transfer_uname"]).Trim();
                        lcxferpassword = Convert.ToString(loerrdt.Rows[0]["transfer_pswd"]).Trim();
                        lnxferportnumber = Convert.ToInt32(loerrdt.Rows[0]["transfer_port"]);
                        // Same COMMON override as for the first destination, so for these firms
                        // both passes can end up on the same address.
                        if (loldclasslibrary.gcFirmnumber.Substring(0, 3) == "018" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "005" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "012")
                        {
                            // The values above are read before Clear because this query reuses
                            // loerrdt and drops the transfer_server row.
                            loerrdt.Clear();

                            lcsqlstringsql = "select server_ip_addr from gocustomer where customer_name ='COMMON'";

                            loldclasslibrary.moDataadapter = new OracleDataAdapter(lcsqlstringsql, loldclasslibrary.gcConn);
                            lnresult = loldclasslibrary.moDataadapter.Fill(loerrdt);
                            if (loerrdt.Rows.Count > 0)
                            {

                                if (Convert.ToString(loerrdt.Rows[0]["server_ip_addr"]).Trim() != "")
                                {
                                    lcServeripaddress = Convert.ToString(loerrdt.Rows[0]["server_ip_addr"]);

                                }
                            }


                        }
                        // Same port dispatch and failure handling as the first destination.
                        if (lnxferportnumber == 22 | lnxferportnumber == 999)
                        {
                            CopyFileusingSFTPClient(tcOutputlocation, tcSourcefile, tcFilename, lnxferportnumber, lcServeripaddress, lcxferusername, lcxferpassword, loldclasslibrary);
                            if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "OK")
                            {

                                loldclasslibrary.gcErrormessage = "NETWORK ERROR:PLEASE CONTACT VALVIVIK";
                                return;
                            }
                        }
                        else if (lnxferportnumber == 23 | lnxferportnumber == 998)
                        {
                                CopyFileusingSFTPClient(tcOutputlocation, tcSourcefile, tcFilename, lnxferportnumber, lcServeripaddress, lcxferusername, lcxferpassword, loldclasslibrary);
                                if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "OK")
                                {

                                    loldclasslibrary.gcErrormessage = "NETWORK ERROR:PLEASE CONTACT VALVIVIK";
                                    return;
                                }
                        }
                        else
                        {
                            // Same FTP upload as the first destination, built from the second
                            // address.
                            FtpWebRequest lftp = (FtpWebRequest)System.Net.WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnxferportnumber.ToString() + tcOutputlocation.Trim() + "/" + tcFilename);

                            lftp.Method = WebRequestMethods.Ftp.UploadFile;


                            lftp.Timeout = 10 * 60 * 1000;


                            // Login Info ===========================================
                            lftp.Credentials = new NetworkCredential(lcxferusername, lcxferpassword);
                            // Login Info ===========================================

                            // File Information =====================================
                            using (BinaryReader lobrfile = new BinaryReader(new FileStream(tcSourcefile, FileMode.Open, FileAccess.Read)))
                            {
                                byte[] lcbuffer = new byte[1024000];
                                int lnbytesread;
                                Stream lostream = null;

                                // Get length of file ==================================== 
                                lftp.ContentLength = new FileInfo(tcSourcefile).Length;


                                // Send file to target ==================================
                                lostream = lftp.GetRequestStream();
                                while ((lnbytesread = lobrfile.Read(lcbuffer, 0, lcbuffer.Length)) != 0)
                                {
                                    lostream.Write(lcbuffer, 0, lnbytesread);
                                }

                                lostream.Close();
                                lftp.GetResponse().Close();
                            }
                            // For the second destination this replaces the "OK" or SFTP result
                            // left by the first pass.
                            loldclasslibrary.gcErrormessage = "OK";
                        }

                    }
                }

            }
            catch (Exception loe)
            {

                // lnRetVal stays 0 unless a line number can be read from the stack trace.
                int lnRetVal;
                lnRetVal = 0;
              
                // The stack trace carries "line N" entries only when debug symbols are available,
                // so without them this test fails and 0 is reported.
                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    // Index is the position where the word "line" was first found; the test needs
                    // it to lie past the first character.
                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                          lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                    // Builds text such as "ERROR:<message>", a new line, then
                    // "METHOD:ServerfileuploadLINE_NUMBER:147", with no separator between the
                    // method name and the label.
                    loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine +"METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString() ;

                    // Closes the shared connection only if it is open, leaving a closed connection
                    // untouched.
                    if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loldclasslibrary.gcConn.Close();
                    }
                    // Logs under a fixed tag with the stack trace, the message built above, the
                    // firm number and the user id joined to the login address.
                    loldclasslibrary.WriteToErrorLog("WEBREQUSTPUT.Serverfileuplo", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");
            }
        }

        /// <summary>
        /// Downloads lcremotefilepath from an SFTP server into lclocalfilepath using the Chilkat
        /// SFtp component, in the order unlock, connect, authenticate, initialize the SFTP
        /// subsystem, download. A failing step writes its LastErrorText to gcErrormessage but the
        /// later steps still run, so the final value comes from the download step unless an
        /// exception occurs.
        /// </summary>
        private static void downloadftp(string lcremotefilepath, string lclocalfilepath, string lcserveripaddress, int lnportnumberxfer, string lcusernamexfer, string lcpasswordxfer, Velmera.ldclasslibrary loldclasslibrary)
        {


            Chilkat.SFtp sftp = new Chilkat.SFtp();

            try
            {

                // The component has to be unlocked before its other calls are made.
                bool success = sftp.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (success != true)
                {
                    loldclasslibrary.gcErrormessage = "ERROR:" + sftp.LastErrorText;

                }
                // Timeouts are in milliseconds: 500000 ms is about 8.3 minutes to connect and
                // 1000000 ms about 16.7 minutes of idle time.
                sftp.ConnectTimeoutMs = 500000;
                sftp.IdleTimeoutMs = 1000000;
                // An empty address only sets a message here; Connect is still attempted with it.
                if (string.IsNullOrEmpty(lcserveripaddress))
                {
                    loldclasslibrary.gcErrormessage = "NO IP ADDRESS FOR DESTINATION";

                }

                // Connects on whatever port the row gave, not only 22.
                success = sftp.Connect(lcserveripaddress, lnportnumberxfer);
                if (success != true)
                {

                    loldclasslibrary.gcErrormessage = "ERROR:" + sftp.LastErrorText;

                }

                // Authenticate with the SSH server.
                success = sftp.AuthenticatePw(lcusernamexfer, lcpasswordxfer);
                if (success != true)
                {

                    loldclasslibrary.gcErrormessage = "ERROR:" + sftp.LastErrorText;

                }

                // After authenticating, the SFTP subsystem must be initialized:
                success = sftp.InitializeSftp();
                if (success != true)
                {

                    loldclasslibrary.gcErrormessage = "ERROR:" + sftp.LastErrorText;

                }



                // The download result decides the final message: "OK" on success, otherwise
                // Chilkat's last error text.
                success = sftp.DownloadFileByName(lcremotefilepath, lclocalfilepath);
                if (success != true)
                {
                    loldclasslibrary.gcErrormessage = "ERROR:" + sftp.LastErrorText;

                }
                else
                {
                    loldclasslibrary.gcErrormessage = "OK";
                }

            }
            catch (Exception loe)
            {
                // Same stack-trace line lookup and error reporting as in Serverfileupload, logged
                // under the DOWNLOADFTP tag.
                int lnRetVal;
                lnRetVal = 0;
              
                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                          lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);

                    }
                }
                loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine + "METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString();

                if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loldclasslibrary.gcConn.Close();
                }
                loldclasslibrary.WriteToErrorLog("DOWNLOADFTP", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");




            }

        }


        /// <summary>
        /// Downloads tcFilename from the firm's server into tcWritefilename, choosing Chilkat SFTP,
        /// SSH.NET SFTP or FTP by firm prefix and port. Unlike upload, it uses only one destination
        /// and requires every address column to be present.
        /// </summary>
        public static void Serverfiledownload(string tcSourcefile, string tcFilename, string tcFilepath, string tcWritefilename, Velmera.ldclasslibrary loldclasslibrary)
        {

            string lcServeripaddress = string.Empty;
            string lcxferusername = string.Empty;
            string lcxferpassword = string.Empty;
            int lnxferportnumber = 0;
            try
            {

                DataTable loerrdt = new DataTable();

                string lcsqlstringsql = string.Empty;

                // Same transfer_server lookup as Serverfileupload, bound to the firm number.
                lcsqlstringsql = "select customer_server_ip_addr,server_ip_addr,transfer_uname,transfer_pswd,transfer_port";
                lcsqlstringsql = lcsqlstringsql + " from transfer_server where firm = ";
                lcsqlstringsql = lcsqlstringsql + ":firm";

            

                loldclasslibrary.moDataadapter = new OracleDataAdapter(lcsqlstringsql, loldclasslibrary.gcConn);
                loldclasslibrary.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm", loldclasslibrary.gcFirmnumber));
                int lnresult = loldclasslibrary.moDataadapter.Fill(loerrdt);
                // A missing row or empty customer_server_ip_addr fails at once with the not-set-up
                // message.
                if (loerrdt.Rows.Count > 0 && !string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["customer_server_ip_addr"])))
                {

                    // The row must also have server_ip_addr, a user name and a non-zero port
                    // before any transfer starts.
                    if (!string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["server_ip_addr"])) && !string.IsNullOrEmpty(Convert.ToString(loerrdt.Rows[0]["transfer_uname"])) && Convert.ToDouble(loerrdt.Rows[0]["transfer_port"]) != 0)
                    {


                    }
                    else
                    {
                       loldclasslibrary.gcErrormessage = "FIRM NOT SETUP IN TRANSFER SERVER TABLE:";
                       return;

                    }
                }
                else
                {
                    loldclasslibrary.gcErrormessage = "FIRM NOT SETUP IN TRANSFER SERVER TABLE:";
                    return;

                } 
                // The customer address is the default; the branch below may replace it with the
                // COMMON address.
                lcServeripaddress = Convert.ToString(loerrdt.Rows[0]["customer_server_ip_addr"]);
                lcxferusername = Convert.ToString(loerrdt.Rows[0]["transfer_uname"]).Trim();
                lcxferpassword = Convert.ToString(loerrdt.Rows[0]["transfer_pswd"]).Trim();
                lnxferportnumber = Convert.ToInt32(loerrdt.Rows[0]["transfer_port"]);



                // Takes the Chilkat path for a whitespace-only customer address, for any
                // 018/005/012 firm whatever its port, or for port 22 or 999. For example firm
                // "005123" with port 21 lands here, while firm "100123" with port 23 goes to the
                // SSH.NET branch below.
                if (string.IsNullOrWhiteSpace(lcServeripaddress) || (loldclasslibrary.gcFirmnumber.Substring(0, 3) == "018" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "005" | loldclasslibrary.gcFirmnumber.Substring(0, 3) == "012" | lnxferportnumber == 22 | lnxferportnumber == 999))
                {

                    // The transfer_server values were already copied out, so the table can be
                    // cleared and reused for the COMMON query.
                    loerrdt.Clear();

                    lcsqlstringsql = "select server_ip_addr from gocustomer where customer_name ='COMMON'";

                    loldclasslibrary.moDataadapter = new OracleDataAdapter(lcsqlstringsql, loldclasslibrary.gcConn);
                    lnresult = loldclasslibrary.moDataadapter.Fill(loerrdt);
                    if (loerrdt.Rows.Count > 0)
                    {

                        if (Convert.ToString(loerrdt.Rows[0]["server_ip_addr"]).Trim() != "")
                        {
                            lcServeripaddress = Convert.ToString(loerrdt.Rows[0]["server_ip_addr"]);

                        }
                    }

                    // Remote path is tcFilename and local path tcWritefilename; downloadftp sets
                    // gcErrormessage, and this method leaves that value as its own result.
                    downloadftp(tcFilename, tcWritefilename, lcServeripaddress, lnxferportnumber, lcxferusername, lcxferpassword, loldclasslibrary);

                }

                else if (lnxferportnumber == 22 | lnxferportnumber == 999 | lnxferportnumber == 23 | lnxferportnumber == 998)
                {
                    // Ports 22 and 999 were already taken by the branch above, so only 23 or 998
                    // arrive here.
                    CopyFileusingSFTPClientDownload(tcFilename, tcWritefilename, lcServeripaddress, lnxferportnumber, lcxferusername, lcxferpassword, loldclasslibrary);
                    if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "OK")
                    {

                        loldclasslibrary.gcErrormessage = "NETWORK ERROR:PLEASE CONTACT VALVIVIK";
                        return;
                    }
                }

                else
                {
                    FtpWebRequest lftp = (FtpWebRequest)System.Net.WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnxferportnumber.ToString() + "/" + tcFilename);

                    lftp.Method = WebRequestMethods.Ftp.DownloadFile;

                    StreamWriter ltwr = null;

                    // Login Info ===========================================
                    lftp.Credentials = new NetworkCredential(lcxferusername, lcxferpassword);
                    // Binary mode keeps the file's bytes unchanged during transfer.
                    lftp.UseBinary = true;

                    // File Information =====================================
                    FtpWebResponse ltresponse = (FtpWebResponse)lftp.GetResponse();
                    Stream ltstream = ltresponse.GetResponseStream();

                    // A non-blank tcWritefilename is used as the full local path. For null or
                    // whitespace, the concatenation below gives tcFilename with any whitespace in
                    // front, relative to the current directory.
                    if (!string.IsNullOrWhiteSpace(tcWritefilename))
                    {
                        ltwr = new StreamWriter(tcWritefilename);

                    }
                    else
                    {
                        ltwr = new StreamWriter(tcWritefilename + tcFilename);
                    }

                    // Copies into the writer's underlying stream, so the bytes are written as
                    // received and the writer's text encoding is bypassed.
                    ltstream.CopyTo(ltwr.BaseStream);

                    ltwr.Close();

                    // Set after the local file is closed and before the FTP response is released.
                    loldclasslibrary.gcErrormessage = "OK";
                    ltresponse.Close();
                }
            }
            catch (Exception loe)
            {

                // Same stack-trace line lookup and error reporting as in Serverfileupload.
                int lnRetVal;
                lnRetVal = 0;
               
                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                          lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                    loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine + "METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString();

                    if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loldclasslibrary.gcConn.Close();
                    }
                    loldclasslibrary.WriteToErrorLog("WEBREQUSTPUT.Serverfiledownloa", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");
            }
        }


        /// <summary>
        /// Uploads lcSourceFile to the remote path lcTargetFile with the Chilkat component. Each
        /// step must succeed before the next runs; the first failure is logged with Chilkat's last
        /// error text, gcErrormessage gets a short status and the method returns.
        /// </summary>
        public static void CopyFileusingSFTP(string tcOutputlocation, string lcSourceFile, string lcTargetFile, int tnPortnumber, string tcServeripaddress, string tcUsername, string tcPassword, Velmera.ldclasslibrary loldclasslibrary)
        {

            string lcServerFilePath = "ftp://" + tcServeripaddress.Trim() + ":" + tnPortnumber.ToString() + tcOutputlocation.Trim() + "/";


            Chilkat.SFtp sftp = new Chilkat.SFtp();
            string lchandle = "";
            DataTable loerrordt = new DataTable();
            try
            {

                // A failed unlock stops the method before any connection is tried.
                bool success = sftp.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (success != true)
                {
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");
                    loldclasslibrary.gcErrormessage = "UNLOCK FAILED";
                    return;
                }
                // Same millisecond timeouts as downloadftp.
                sftp.ConnectTimeoutMs = 500000;
                sftp.IdleTimeoutMs = 1000000;



                // The address is tested only after unlocking, yet before any connection is made.
                if (string.IsNullOrEmpty(tcServeripaddress))
                {
                    loldclasslibrary.gcErrormessage = "NO IP ADDRESS FOR DESTINATION";
                    return;

                }

                // A failed connect is reported as an address problem.
                success = sftp.Connect(tcServeripaddress, tnPortnumber);
                if (success != true)
                {
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                    loldclasslibrary.gcErrormessage = "CONNECTION FAILED: CHECK IP ADDRESS";
                    return;
                }

                // Authenticate with the SSH server.
                success = sftp.AuthenticatePw(tcUsername, tcPassword);
                if (success != true)
                {
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                    loldclasslibrary.gcErrormessage = "CONNECTION FAILED:INCORRECT PASSWORD";
                    return;
                }

                // After authenticating, the SFTP subsystem must be initialized:
                success = sftp.InitializeSftp();
                if (success != true)
                {
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                    loldclasslibrary.gcErrormessage = "CONNECTION FAILED: CHECK IP ADDRESS";
                    return;
                }
                // Opens the remote file for writing, creating it or truncating an existing one; a
                // null handle means the open failed.
                lchandle = sftp.OpenFile(lcTargetFile, "writeOnly", "createTruncate");
                if (lchandle == null)
                {
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                    loldclasslibrary.gcErrormessage = "CONNECTION FAILED:CHECK IP ADDRESS";
                    return;
                }

                // Sends the local file through the handle opened above; the handle must be closed
                // afterwards to finish the remote file.
                success = sftp.UploadFile(lchandle, lcSourceFile);
                if (success != true)
                {

                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                    loldclasslibrary.gcErrormessage = "CONNECTION FAILED:CHECK IP ADDRESS";
                    return;
                }
                else
                {
                    // A failure while closing the handle still counts as a failed transfer.
                    success = sftp.CloseHandle(lchandle);
                    if (success != true)
                    {

                        loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", sftp.LastErrorText, sftp.LastErrorText, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

                        loldclasslibrary.gcErrormessage = "CONNECTION FAILED:CHECK IP ADDRESS";
                        return;
                    }

                    // Reached only after the upload and the handle close both succeeded.
                    loldclasslibrary.gcErrormessage = "OK";
                }

            }
            catch (Exception loe)
            {
                // Same stack-trace line lookup and error reporting as in Serverfileupload.
                int lnRetVal;
                lnRetVal = 0;
               
                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                          lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                    loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine + "METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString();

                    if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loldclasslibrary.gcConn.Close();
                    }
                    loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

            }
        }


        /// <summary>
        /// Uploads lcSourceFile with the SSH.NET SftpClient into tcOutputlocation, keeping only the
        /// file name of lcTargetFile. Serverfileupload calls it for ports 22, 999, 23 and 998 and
        /// checks the first two characters of gcErrormessage afterwards.
        /// </summary>
        public static void CopyFileusingSFTPClient(string tcOutputlocation, string lcSourceFile, string lcTargetFile, int tnPortnumber, string tcServeripaddress, string tcUsername, string tcPassword, Velmera.ldclasslibrary loldclasslibrary)
        {

            string lcServerFilePath = "ftp://" + tcServeripaddress.Trim() + ":" + tnPortnumber.ToString() + tcOutputlocation.Trim() + "/";

            DataTable loerrordt = new DataTable();

            try
            {
                // An empty address returns before a client is created.
                if (string.IsNullOrEmpty(tcServeripaddress))
                {
                    loldclasslibrary.gcErrormessage = "NO IP ADDRESS FOR DESTINATION";
                    return;

                }
                // The client is built with the trimmed address, the port and password
                // authentication; the using block disposes it on every exit.
                using (SftpClient xfer = new SftpClient(tcServeripaddress.Trim(), tnPortnumber, tcUsername, tcPassword))
                {
                    xfer.Connect();
                    // The handler is attached after Connect, so it does not see connect errors;
                    // those throw into the catch block. It copies a transfer error's message into
                    // gcErrormessage and logs it, and a later "OK" overwrites that text.
                    xfer.ErrorOccurred += (sender, e) => { loldclasslibrary.gcErrormessage = "XFER FAILURE:" + e.Exception.Message; loldclasslibrary.WriteToErrorLog("SETUPPARAMETERS.putserversetupparameters", "", loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,""); };
                    // TimeSpan(long) counts 100-nanosecond ticks, so 500000 ticks is 0.05 seconds
                    // between keep-alive messages.
                    xfer.KeepAliveInterval = new TimeSpan(500000);
                    if (xfer.IsConnected)
                    {

                        // FileStream(path, FileMode.Open) opens with read-write access, so the
                        // source must exist and be writable by the process or an exception goes to
                        // the catch block.
                        using (var fileStream = new FileStream(lcSourceFile, FileMode.Open))
                        {
                            // Sets the client's transfer buffer to 1024 bytes.
                            xfer.BufferSize = 1024;

                            // Remote path is the trimmed location plus "/" plus the file name
                            // alone; location "/in" and target "reports/a.txt" give "/in/a.txt".
                            xfer.UploadFile(fileStream, tcOutputlocation.Trim() + "/" + System.IO.Path.GetFileName(lcTargetFile));

                        }

                    }
                    else
                    {
                        // Returning here skips the "OK" below, so the caller sees this text as a
                        // failure.
                        loldclasslibrary.gcErrormessage = "XFERTIMEDOUT!!!!";
                        return;

                    }

                    xfer.Dispose();
                }

                // Set only after the using block ended without an exception or early return.
                loldclasslibrary.gcErrormessage = "OK";

            }
            catch (Exception loe)
            {
                // Same stack-trace line lookup and error reporting as in Serverfileupload.
                int lnRetVal;
                lnRetVal = 0;

                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                        lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine + "METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString();

                if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loldclasslibrary.gcConn.Close();
                }
                loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

            }
        }

        /// <summary>
        /// Downloads lcRemoteFilePath into lcLocalFilePath with the SSH.NET SftpClient;
        /// Serverfiledownload calls it for ports 23 and 998 and checks the first two characters of
        /// gcErrormessage, which every path here sets.
        /// </summary>
        static public void CopyFileusingSFTPClientDownload(string lcRemoteFilePath, string lcLocalFilePath, string IpAddress, int portNumber, string userName, string passWord, Velmera.ldclasslibrary loldclasslibrary)
        {
            DataTable loerrordt = new DataTable();

            try
            {
                if (string.IsNullOrEmpty(IpAddress))
                {
                    loldclasslibrary.gcErrormessage = "NO IP ADDRESS FOR DESTINATION";
                    return;

                }
                // Same client construction and disposal as in CopyFileusingSFTPClient.
                using (SftpClient xfer = new SftpClient(IpAddress.Trim(), portNumber, userName, passWord))
                {
                    xfer.Connect();
                    // As in the upload helper, the handler only covers errors after Connect and
                    // its text is overwritten by a later "OK".
                    xfer.ErrorOccurred += (sender, e) => { loldclasslibrary.gcErrormessage = "XFER FAILURE:" + e.Exception.Message; loldclasslibrary.WriteToErrorLog("SETUPPARAMETERS.getserversetupparameters", "", loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,""); };
                    // 500000 ticks, again 0.05 seconds between keep-alive messages.
                    xfer.KeepAliveInterval = new TimeSpan(500000);
                    if (xfer.IsConnected)
                    {

                        // File.Create makes the local file or empties an existing one before any
                        // bytes arrive, so a failed download can leave an empty or partial file.
                        using (var fileStream = File.Create(lcLocalFilePath))
                        {
                            // Writes the remote file's bytes into the open local stream.
                            xfer.DownloadFile(lcRemoteFilePath, fileStream);

                        }

                    }
                    else
                    {
                        // Returning here skips the "OK" below.
                        loldclasslibrary.gcErrormessage = "XFERTIMEDOUT!!!!";
                        return;

                    }

                    xfer.Dispose();
                }

                // Set only after the download finished and the client was disposed without an
                // exception.
                loldclasslibrary.gcErrormessage = "OK";

            }
            catch (Exception loe)
            {
                // Same stack-trace line lookup and error reporting as in Serverfileupload, logged
                // under the upload helper's tag.
                int lnRetVal;
                lnRetVal = 0;

                if (Regex.IsMatch(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b"))
                {


                    if (Conversion.Val(Regex.Match(loe.StackTrace, "\\b" + "(" + "line" + ")" + "\\b").Index) > 0)
                    {

                        lnRetVal = Convert.ToInt32(Regex.Match(loe.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                loldclasslibrary.gcErrormessage = "ERROR:" + loe.Message.ToString() + Environment.NewLine + "METHOD:" + MethodBase.GetCurrentMethod().Name + "LINE_NUMBER:" + lnRetVal.ToString();

                if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loldclasslibrary.gcConn.Close();
                }
                loldclasslibrary.WriteToErrorLog("COPYFILEUSINGSFTP", loe.StackTrace, loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress,"");

            }
        }
    }
}
