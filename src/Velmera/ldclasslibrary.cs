/*
 * Holds per-session settings for the firm, branch, financial year and user filters, and the Oracle
 * connection that the class's queries share. CCMInitconnection must run first: it opens gcConn
 * with the given data source and credentials, fills the session fields, and reports its outcome
 * both as a return code and in gcErrormessage. getStockexchangecode queries through that shared
 * connection using the stored firm number. Inputstringsplitter only builds SQL filter text from a
 * comma-separated client list and never touches the database.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    public partial class ldclasslibrary
    {
        /// <summary>
        /// After CCMInitconnection this is "OK" on success, a fixed text for the CCME085 and
        /// CCME086 returns, an Oracle explanation after CCME084, or exception details when the
        /// method returns null.
        /// </summary>
        public string gcErrormessage;
        public string gcBranchid;
        public int gnCloudcomputing;
        /// <summary>
        /// The branch id without its first character, or "B00001" when no branch id was given.
        /// </summary>
        public string gcBranchcode;
        public string gcFirmnumber;
        /// <summary>
        /// The first four characters of gcFinancialyear as a number, so "2023-2024" gives 2023.
        /// </summary>
        public int gnFinancialyear;
        public string[] gaSubbranchho;
        public string[] gaSubbranchclient;
        public string[] gaSubbranchcode;
        public string[] gaRegionfilter;
        public string[] gaZonalfilter;
        public string gcOracledmpdir;
        public string gcFinancialyear;
        public int gnHaspidnumber;
        public bool glTerminalServices;
        public string gcUserid;
        public string gcPassword;
        public string gcSqlsource;
        private int mnInternalvalue;
        public int gnSubho;
        public int gnClientfilter;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnIndividuallogin;
        public int gnRelationfilter;
        public int gnNationalheadfilter;
        public int gnRegionalheadfilter;
        public int gnRegionalmanagerfilter;
        public int gnAreamanagerfilter;
        public int gnBranchmanagerfilter;
        public int gnClustermanagerfilter;
        public int gnTeammanagerfilter;
        public DateTime gdlogindate;
        public string gcGlobalonMarket;
        public string gcLoginipaddress;
        public double gnTotalrecords;
        public double gnRecordsover;
        public double gnErrorrecords;
        public bool glOleclass;
        public bool glEnablesecurity;
        public bool glRestrictAuditlogofLDBO;
        public string gcRegioncode = string.Empty;
        public string gcZonalcode = string.Empty;
        public string gcChilkatkey = "Oct2016Velnevex_ECC860DrmaS5";
        public string gcWarningmessage = string.Empty;
        /// <summary>
        /// Replaced by a new connection on every CCMInitconnection call; getStockexchangecode runs
        /// its query on whichever connection is stored here.
        /// </summary>
        public OracleConnection gcConn = new OracleConnection();
        public OracleDataAdapter moDataadapter = new OracleDataAdapter();
        public DataSet moDataset = new DataSet();
        public string gcReportorder = string.Empty;
        public string gcIgnoredecimal = string.Empty;
        public string gcRunningbalance = string.Empty;
        public string gcGlobalosonly = string.Empty;
        public string gcFinancialsorting = string.Empty;
        public string gcEncrkey = string.Empty;
        public string gcEncrdata = string.Empty;
        public string gcSqldatestampset;
        public string gcSqldatestampnext;

        /// <summary>
        /// Returns "OK" on success, "CCME084" for an Oracle error, "CCME085" or "CCME086" for the
        /// setup checks, and null for any other exception.
        /// </summary>
        public string CCMInitconnection(string tcSqlsource, string tcSqluser, string tcSQlpassword, string tcFirmnumber, string tcFinancialyear,
         string tcExtension, string tcDatadirectory, int tndatasessionid, DateTime tdlogindate, string tcBranchid, bool tlOleclass, string tcIpaddress, int tnCloudcomputing)
        {
            try
            {
                OracleConnectionStringBuilder loConnbuilder = new OracleConnectionStringBuilder();
                loConnbuilder.DataSource = tcSqlsource;
                loConnbuilder.UserID = tcSqluser;
                loConnbuilder.Password = tcSQlpassword;
                string lcConntext = loConnbuilder.ConnectionString;
                // The session fields below are set only after Open succeeds, so a failed
                // connection leaves the previous values in place.
                gcConn = new OracleConnection(lcConntext);
                gcConn.Open();
                gcSqlsource = tcSqlsource;
                gcPassword = tcSQlpassword;
                gcFirmnumber = tcFirmnumber;
                gcFinancialyear = tcFinancialyear;
                // Any financial year shorter than four characters or not starting with digits
                // throws here and ends in the general catch, which returns null.
                gnFinancialyear = Convert.ToInt32(tcFinancialyear.Substring(0, 4));
                gdlogindate = tdlogindate;
                gcUserid = tcSqluser;

                // An OLE-class caller must supply a branch id; the connection is already open at
                // this point, so it is closed before returning.
                if (tlOleclass == true)
                {
                    if (string.IsNullOrWhiteSpace(tcBranchid))
                    {
                        gcErrormessage = "Invalid setup StartUpPath, package attachment not permissible from temp location.";
                        gcConn.Close();
                        return "CCME085";
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcBranchid))
                {
                    gcBranchid = tcBranchid;
                    // Drops the first character, so "B00012" becomes "00012".
                    gcBranchcode = tcBranchid.Substring(1);
                }
                else
                {
                    gcBranchid = "B00001";
                    gcBranchcode = "B00001";
                }
                gnCloudcomputing = tnCloudcomputing;

                gcGlobalonMarket = "OS6/1900/03/17/002";

                glOleclass = tlOleclass;

                // Checked after Open because a connection can open and still report Broken; the
                // caller then gets CCME086 rather than "OK".
                if (gcConn.State == ConnectionState.Broken)
                {
                    gcErrormessage = "Connection state is broken. Unable to connect with the server";
                    gcConn.Close();
                    return "CCME086";
                }
                gcErrormessage = "OK";
                return gcErrormessage;

            }
            catch (Oracle.ManagedDataAccess.Client.OracleException ex)
            {
                // Each branch prepends a space to the empty message, so gcErrormessage starts with
                // a space; the number is the ORA error code, such as 1017 for ORA-01017.
                gcErrormessage = string.Empty;
                if (ex.Number == 19)
                {
                    gcErrormessage = gcErrormessage + " Maximum number of connections reached, please try again later.";
                }
                else if (ex.Number == 1005)
                {
                    gcErrormessage = gcErrormessage + " Unable to open connection, please try again later.";
                }
                else if (ex.Number == 1014 || ex.Number == 1090)
                {
                    gcErrormessage = gcErrormessage + " Not logged on connection error, " +
                                                 "ORA-01014 Oracle shutdown in progress or running in another OS context.";
                }
                else if (ex.Number == 1017)
                {
                    gcErrormessage = gcErrormessage + " Oracle User ID error, please try again.";
                }
                else if (ex.Number == 1033)
                {
                    gcErrormessage = gcErrormessage + " Oracle Database is on start-up or shut-down.";
                }
                else if (ex.Number == 1045)
                {
                    gcErrormessage = gcErrormessage + " Oracle does not permit to create a session.";
                }
                else if (ex.Number == 1925)
                {
                    gcErrormessage = gcErrormessage + " Oracle does not enable database ID " +
                                                 "- MaximumSessions - exceeded.";
                }
                else if (ex.Number == 12154)
                {
                    gcErrormessage = gcErrormessage + " Oracle network operation error, " +
                                                 "ORA-12154: TNS:could not resolve the connect identifier specified.";
                }
                else if (ex.Number == 12203)
                {
                    gcErrormessage = gcErrormessage + " Oracle network operation error, " +
                                                 "ORA-12203: TNS:unable to connect to destination";
                }
                else if (ex.Number == 28000)
                {
                    gcErrormessage = gcErrormessage + " Oracle does not allow to connect. Account is Locked.";
                }
                else if (ex.Number == 28001)
                {
                    gcErrormessage = gcErrormessage + " Oracle does not allow to create a session. Password has Expired.";
                }
                else if (ex.Number == 28002)
                {
                    gcErrormessage = gcErrormessage + " Oracle does not allow to create session. " +
                                                 "Grace Login is not permitted.";
                }
                else
                {
                    gcErrormessage = gcErrormessage + " Oracle Error: " + ex.Message;
                }

                // Every Oracle failure returns the same code, and the cause is only in
                // gcErrormessage.
                return "CCME084";
            }
            catch (Exception ex)
            {
                // Stays 0 unless the stack trace ends with "line N", in which case N is taken from
                // the very end of the trace.
                int lnErrorno = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line (\d)+$"))
                {
                    if (Regex.Match(ex.StackTrace, @"line (\d)+$").Index > 0)
                    {
                        lnErrorno = Convert.ToInt32(Regex.Match(ex.StackTrace, @"line (\d+)$").Groups[1].Value);
                    }
                }

                // The method name comes from reflection, so it reads "CCMInitconnection".
                gcErrormessage = "Error: " + ex.Message + Environment.NewLine +
                                 "Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                                 ", Row No.: " + lnErrorno.ToString();

                return null;
            }

        }

        /// <summary>
        /// Turns the caller's comma-separated list into the filter " AND column in ('a','b')" on the
        /// client column that the mode names: 1 the report's C.client_code, 2 and 20 the
        /// mtmclientsumm and llretail.stfutstf client codes, 3, 35 and 36 the o.client_code of the
        /// demat and physical parts.
        /// </summary>
        public string Inputstringsplitter(string tcInputstring, int tnMode)
        {
            // Every mode other than 1, 2 and 20 falls to the default column.
            string lcColumn;
            switch (tnMode)
            {
                case 1:
                    lcColumn = "C.client_code";
                    break;
                case 2:
                    lcColumn = "mtmclientsumm.clientcode";
                    break;
                case 20:
                    lcColumn = "llretail.stfutstf.code";
                    break;
                default:
                    lcColumn = "o.client_code";
                    break;
            }
            // Each item is trimmed of spaces, then of surrounding single quotes, then of spaces
            // again, and empty items are dropped, so "A1, 'B2',," yields A1 and B2; a null input
            // throws at Split.
            var laItems = tcInputstring.Split(',').Select(lcItem => lcItem.Trim().Trim('\'').Trim()).Where(lcItem => lcItem.Length > 0);
            // Inner single quotes are doubled before quoting, so with mode 1 the list above gives
            // " AND C.client_code in ('A1','B2')"; an input with no items gives " AND
            // C.client_code in ()".
            return " AND " + lcColumn + " in (" + string.Join(",", laItems.Select(lcItem => "'" + lcItem.Replace("'", "''") + "'")) + ")";
        }

        /// <summary>
        /// The firm's stock exchange code for the exchange code that comes in an import file.
        /// </summary>
        public string getStockexchangecode(string tcIncomingcode)
        {
            var loTable = new DataTable();
            // Both values go in as bind parameters and are not pasted into the SQL, and the lookup
            // is limited to the firm stored by CCMInitconnection.
            var loAdapter = new OracleDataAdapter("select stockexchange from stockexchangemaster where firmnumber = :firmnumber and incomingcode = :incomingcode", gcConn);
            loAdapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
            loAdapter.SelectCommand.Parameters.Add("incomingcode", tcIncomingcode);
            // Fill opens gcConn itself if it is closed and closes it again afterwards, but the
            // connection still needs its connection string from CCMInitconnection.
            loAdapter.Fill(loTable);
            // Without a matching row the incoming code is returned unchanged; with several rows
            // only the first is used, and a null column value becomes an empty string.
            return loTable.Rows.Count == 0 ? tcIncomingcode : Convert.ToString(loTable.Rows[0]["STOCKEXCHANGE"]).Trim();
        }
    }
}
