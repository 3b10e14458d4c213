/*
 * Opens the Oracle connection for a login, copies the login inputs into shared instance fields,
 * then runs checks in a fixed order. It checks for a live logon row, the Oracle dump directory and
 * the FMPARAMETER2 report settings. When tlOleclass is set, it also checks the branch rights that
 * fill the branch and client filter arrays and flags. A failing check sets gcErrormessage, closes
 * gcConn and returns early, and a login that passes them all writes a user_applications row and
 * leaves gcConn open. CreateLogonCommand binds gcFirmnumber into the later queries, so that field
 * is set first.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    public partial class ldclasslibrary
    {
        /// <summary>
        /// Opens the Oracle connection for this login and fills the shared session fields. Returns
        /// "" on success, "Error" when a firm or branch input fails validation, "Broken" when the
        /// opened connection reports a broken state, and null when the session, directory or
        /// branch-rights checks fail or a non-Oracle exception is caught. An OracleException also
        /// returns "", so a caller has to look at gcErrormessage to tell that case apart from
        /// success.
        /// </summary>
        public string Initconnection(string tcSqlsource, string tcSqluser, string tcSQlpassword, string tcFirmnumber, string tcFinancialyear, string tcExtension, string tcDatadirectory, int tndatasessionid, DateTime tdlogindate, string tcBranchid, bool tlOleclass, string tcIpaddress, int tnCloudcomputing)
        {
            // Declared outside the try so the general catch can log the last SQL text built before
            // the failure.
            string lcString = null;
            // An OracleException from the open or from any query below ends in the first catch.
            // Any other exception ends in the second, which also writes an error log entry.
            try
            {
                string lcoraconnstr = null;
                // Opening the connection is what checks the user name and password. A rejected
                // login raises an OracleException, and the first catch turns it into a message by
                // its ORA number.
                OracleConnectionStringBuilder loConnbuilder = new OracleConnectionStringBuilder();
                // The builder quotes values that contain characters such as ';' or '='. A password
                // with those characters therefore stays one value and is not read as further
                // connection-string keys.
                loConnbuilder.DataSource = tcSqlsource;
                loConnbuilder.UserID = tcSqluser;
                loConnbuilder.Password = tcSQlpassword;
                lcoraconnstr = loConnbuilder.ConnectionString;
                // gcConn is replaced on every call. The queries below and Closingmarketrate all
                // use this field, so from here on they work on the new connection.
                gcConn = new OracleConnection(lcoraconnstr);
                // If the open fails, none of the session fields below has been written yet, so
                // they still hold the previous login's values on this instance.
                gcConn.Open();


                // These fields are written before any of the checks below. On every failing return
                // they therefore already hold the values of this attempt, not those of an earlier
                // call.
                gcSqlsource = tcSqlsource;

                gcPassword = tcSQlpassword;

                // CreateLogonCommand binds this field to :pcFirmname and Closingmarketrate binds
                // it to :firmnumber, so every firm-bound query after this point uses the value
                // stored now.
                gcFirmnumber = tcFirmnumber;

                // gcFinancialyear keeps the whole text as passed, while the numeric field below
                // takes only its first four characters. Anything after them survives only in this
                // string.
                gcFinancialyear = tcFinancialyear;

                // Reads the first four characters as a number. A null financial year, one shorter
                // than four characters, or one with non-digits there throws, ends in the general
                // catch and returns null.
                gnFinancialyear = System.Convert.ToInt32(tcFinancialyear.Substring(0, 4));

                // Stored as passed. Nothing in this method checks or compares it.
                gdlogindate = tdlogindate;

                // gcUserid holds the Oracle user name of this login. The general catch passes it
                // to the error log, so a failure after this point is logged under the new user
                // rather than the previous one.
                gcUserid = tcSqluser;

                // In this mode a branch is mandatory. A null tcBranchid throws on Trim here and
                // lands in the general catch.
                if (tlOleclass)
                {
                    // Trim runs before the test, so an id made only of spaces, such as "   ",
                    // counts as blank and is refused just like "".
                    if (string.IsNullOrEmpty(tcBranchid.Trim()))
                    {
                        // This return and the "Broken" one close gcConn first, like the null
                        // returns further down.
                        gcErrormessage = "Please select a valid Branch !!";
                        if (gcConn.State == System.Data.ConnectionState.Open)
                        {
                            gcConn.Close();
                        }
                        // gcBranchid, gnCloudcomputing and glOleclass have not been set yet at
                        // this point, so on this return and the one below they still hold values
                        // from an earlier call.
                        return "Error";
                    }
                }
                // More than ten characters is rejected and exactly ten passes. The firm fields
                // above are already set by the time this check runs.
                if (tcFirmnumber.Length > 10)
                {
                    gcErrormessage = "Invalid Firm Stucture  " + tcFirmnumber;
                    if (gcConn.State == System.Data.ConnectionState.Open)
                    {
                        gcConn.Close();
                    }
                    return "Error";
                }
                // This test runs in both modes, so a null tcBranchid throws here even when
                // tlOleclass is false, and the login returns null through the general catch. An id
                // of only spaces takes the else branch.
                if (!string.IsNullOrEmpty(tcBranchid.Trim()))
                {
                    // gcBranchid keeps tcBranchid untrimmed, and the Substring below drops
                    // whatever the first character is. A one-character id such as "S" leaves an
                    // empty branch code.
                    gcBranchid = tcBranchid;
                    // Drops the leading character of the branch id, e.g. "S12" gives branch code
                    // "12". This matches the "S" prefix that is put in front of the SUBHO value
                    // further down when no branch is given.
                    gcBranchcode = tcBranchid.Substring(1);
                }
                else
                {
                    // "*" in both fields means no single branch. When tlOleclass is set, the
                    // rights block below may replace both from FMPARAMETER.
                    gcBranchid = "*";
                    gcBranchcode = "*";
                }

                // This field and glOleclass below are only stored. The checks in this method test
                // the parameter tlOleclass itself.
                gnCloudcomputing = tnCloudcomputing;
                // Reset on every call. A firm with no FMPARAMETER2 row therefore gets "F" here
                // instead of the value an earlier login on this instance left behind.
                gcGlobalonMarket = "F";
                glOleclass = tlOleclass;

                // Checked only once, right after opening. Later connection failures surface as
                // exceptions instead.
                if (gcConn.State == System.Data.ConnectionState.Broken)
                {
                    gcErrormessage = "Connection to the database is broken";
                    gcConn.Close();
                    return "Broken";
                }

                int lnSessionid = -1;
                // Each table holds the result of one query or query family. lotbl has the logon
                // rows, lotbl1 and lotbl5 read vparameter and lotbl2 has the FMPARAMETER2
                // settings. lotbl3 has the FMPARAMETER rights row, and lotbl4 takes every branch
                // and client list in turn.
                DataTable lotbl = new DataTable();
                DataTable lotbl1 = new DataTable();
                DataTable lotbl2 = new DataTable();
                DataTable lotbl3 = new DataTable();
                DataTable lotbl4 = new DataTable();
                lcString = "";
                // The select has no firm or user condition, so which rows count depends only on
                // what the VUSERLOGON view itself returns.
                lcString += "Select * From VUSERLOGON ";
                lcString += " Where DATASESSIONID Is Not Null";
                // lnSessionid is fixed at -1, so this only drops rows whose DATASESSIONID is -1.
                // Any other non-null session row counts as a live logon.
                lcString = lcString + " And DATASESSIONID <> " + lnSessionid.ToString();
                // moDataadapter is an instance field that Closingmarketrate also uses. Each query
                // here replaces the adapter left by the one before.
                moDataadapter = new OracleDataAdapter(lcString, gcConn);
                // The connection is already open, so Fill leaves it open after reading. That is
                // why every failing return below closes it itself.
                moDataadapter.Fill(lotbl);


                #region For Checking User logon
                // No qualifying row is treated as an expired session. Like every null return
                // below, this one closes gcConn before returning.
                if (lotbl.Rows.Count == 0)
                {
                    // The text speaks of an expired session, but the condition is only that the
                    // view returned no qualifying row.
                    gcErrormessage = "Session of the tcUserid has expired";
                    if (gcConn.State == System.Data.ConnectionState.Open)
                    {
                        gcConn.Close();
                    }
                    return null;
                }
                // Only the first row is used. With several logon rows, which IP address is taken
                // depends on the order the view returns them in.
                gcLoginipaddress = lotbl.Rows[0]["LOGINIPADDRESS"].ToString();
                #endregion

                #region Getting Oracle dump directory from Vparameter

                lcString = "";
                lcString += "select filestorage,bankainvoicedir,filepaths,oracledmpdir from vparameter ";

                moDataadapter = new OracleDataAdapter(lcString, gcConn);
                moDataadapter.Fill(lotbl1);

                DataTable lotbl5 = new DataTable();
                lcString = "";
                // Only ORACLEDMPDIR is read for the check. With no vparameter rows, the Count test
                // below is true before Rows[0] is ever touched, so no index error occurs.
                lcString = "select oracledmpdir from vparameter ";
                moDataadapter = new OracleDataAdapter(lcString, gcConn);
                moDataadapter.Fill(lotbl5);
                // Convert.ToString turns a database null into "". A null ORACLEDMPDIR therefore
                // fails this check the same way a missing row does.
                if ((lotbl5.Rows.Count == 0 || String.IsNullOrEmpty(Convert.ToString(lotbl5.Rows[0]["ORACLEDMPDIR"]))))
                {
                    gcErrormessage = "Data directory not Found.";
                    if (gcConn.State == System.Data.ConnectionState.Open)
                    {
                        gcConn.Close();
                    }
                    return null;
                }

                // Only the first vparameter row is used, and values in any further rows are
                // ignored.
                gcOracledmpdir = Convert.ToString(lotbl5.Rows[0]["ORACLEDMPDIR"]);
                #endregion

                #region To Fetch glParameterized from Parameter Table

                // nvl supplies the defaults for null columns, e.g. a null RUNNINGBALANCE reads as
                // "NO" and a null REPORTORDER as the three-part order shown.
                lcString = "";
                lcString = " Select nvl(REPORTORDER,'FIRM,COST/PROFIT CENTRE,ACCOUNT') reportorder";
                lcString += ",nvl(IGNOREDECIMAL,'YES') ignoredecimal ";
                lcString += ",nvl(RUNNINGBALANCE,'NO') runningbalance ";
                lcString += ",nvl(GLOBALONMARKET,'NO') globalonmarket ";
                lcString += ",nvl(GLOBALOSONLY,'NO') globalosonly ";
                lcString += ",nvl(FINANCIALSORTING,'NO') financialsorting ";
                lcString += " from FMPARAMETER2 ";
                // CreateLogonCommand binds gcFirmnumber to :pcFirmname, so the FIRMNAME column is
                // compared with the firm number, and the user name binds to :pcUsername.
                lcString += " where FIRMNAME = :pcFirmname";
                lcString += " and USERNAME = :pcUsername ";

                // From here on the queries go through CreateLogonCommand, which binds the firm
                // number and tcSqluser as parameters.
                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                // Only the first FMPARAMETER2 row is read below. If several rows match the firm
                // and user, the one the database returns first wins.
                moDataadapter.Fill(lotbl2);
                // With no FMPARAMETER2 row for this firm and user, gcGlobalonMarket stays at the
                // "F" set above. The other five settings keep whatever this instance held before.
                // A row with a null column gives "NO" instead of "F".
                if (lotbl2.Rows.Count > 0)
                {
                    // Names such as "Reportorder" still match the upper-case Oracle column names
                    // because DataTable falls back to a case-insensitive column lookup.
                    gcReportorder = lotbl2.Rows[0]["Reportorder"].ToString().Trim();

                    // Only Reportorder is trimmed. The other five settings keep the database text
                    // as it is, trailing spaces included.
                    gcIgnoredecimal = lotbl2.Rows[0]["Ignoredecimal"].ToString();

                    gcRunningbalance = lotbl2.Rows[0]["Runningbalance"].ToString();

                    gcGlobalonMarket = lotbl2.Rows[0]["Globalonmarket"].ToString();

                    gcGlobalosonly = lotbl2.Rows[0]["Globalosonly"].ToString();

                    gcFinancialsorting = lotbl2.Rows[0]["FINANCIALSORTING"].ToString();
                }
                #endregion



                // Only these two firm numbers set the encryption fields. For every other firm,
                // this method leaves gcEncrdata and gcEncrkey as they were.
                if (gcFirmnumber == "TMPVCIA" || gcFirmnumber == "TMPVHIA")
                {
                    gcEncrdata = "V";
                    gcEncrkey = "<encryption-key>";
                }

                int lnProcessID = 0;
                // Taken here and written into user_applications at the end, so the row ties this
                // client process to the firm and user.
                lnProcessID = Process.GetCurrentProcess().Id;
                OracleTransaction loTransaction;

                // Branch rights are worked out only in this mode. Without tlOleclass, no filter
                // array or filter flag is assigned. The flags and arrays below are only ever set,
                // never cleared, so a later call keeps whatever an earlier call left in any it
                // does not reach.
                if (tlOleclass)
                {
                    #region Branch master access
                    lcString = "";
                    // FMPARAMETER can hold several rows for one firm and user, as the Subho list
                    // query further down shows. Only Rows[0] is tested below, so the row returned
                    // first decides SUBHO and every role flag.
                    lcString = " Select Subho,Subfamily,Dispatch,Finance,Tis,Sales,Indirecttax,Vms,Contractadmin,Filecategory From FMPARAMETER ";
                    lcString = lcString + " Where Firmname = :pcFirmname";
                    lcString = lcString + " And Username = :pcUsername ";
                    moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                    moDataadapter.Fill(lotbl3);
                    // A missing FMPARAMETER row for the firm and user refuses the login outright.
                    if (lotbl3.Rows.Count == 0)
                    {
                        // Unlike the settings query, a missing rights row is fatal here.
                        gcErrormessage = "User rights not found for the Firm and user";
                        if (gcConn.State == System.Data.ConnectionState.Open)
                        {
                            gcConn.Close();
                        }
                        return null;
                    }

                    if (lotbl3.Rows.Count != 0)
                    {
                        // A branch passed by the caller wins. Only with a blank tcBranchid is the
                        // branch taken from SUBHO, e.g. SUBHO 1 gives branch id "S1" and branch
                        // code "1".
                        if (lotbl3.Rows[0]["Subho"].ToString() != String.Empty)
                        {
                            if (tcBranchid.Trim() == String.Empty)
                            {
                                gcBranchid = "S" + lotbl3.Rows[0]["Subho"].ToString();
                                // Both values come from the same SUBHO text, so the branch id and
                                // branch code differ only by the "S" prefix.
                                gcBranchcode = lotbl3.Rows[0]["Subho"].ToString();
                            }
                        }

                        // SUBHO and every role flag tested below go through Convert.ToInt16. A
                        // database null or a value outside the Int16 range throws, ends in the
                        // general catch, and the login returns null.
                        gnSubho = Convert.ToInt16(lotbl3.Rows[0]["SUBHO"]);
                        // SUBHO 0 is refused whenever any of these eight flags is 1. This test
                        // includes TIS but not FILECATEGORY.
                        if (gnSubho == 0)
                        {
                            if (Convert.ToInt16(lotbl3.Rows[0]["VMS"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["SUBFAMILY"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["DISPATCH"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["INDIRECTTAX"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["SALES"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["CONTRACTADMIN"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["FINANCE"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["TIS"]) == 1)
                            {
                                gcErrormessage = "You do not have access to All branch, Kindly contact Administrator";
                                if (gcConn.State == System.Data.ConnectionState.Open)
                                {
                                    gcConn.Close();
                                }
                                return null;
                            }
                        }
                        // Only SUBHO 1 builds the filter arrays. Any other value, including 0 with
                        // no role flag set, goes to the final else.
                        if (gnSubho == 1)
                        {

                            // This test includes FILECATEGORY but not TIS. A user whose only role
                            // flag is TIS therefore gets neither gnIndividuallogin nor
                            // gaSubbranchcode.
                            if (Convert.ToInt16(lotbl3.Rows[0]["VMS"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["SUBFAMILY"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["DISPATCH"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["INDIRECTTAX"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["SALES"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["CONTRACTADMIN"]) == 1
                                || Convert.ToInt16(lotbl3.Rows[0]["FINANCE"]) == 1 || Convert.ToInt16(lotbl3.Rows[0]["FILECATEGORY"]) == 1)
                            {
                                // Set before the Subho query runs, so it stays 1 even if that
                                // query then refuses the login.
                                gnIndividuallogin = 1;

                                // Lists every non-null Subho of the user's FMPARAMETER rows for
                                // this firm. There is no Distinct or Order By, so repeats and row
                                // order come straight from the table.
                                lcString = "Select Subho ";
                                lcString += "From FMPARAMETER ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += "And Subho Is Not Null";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to individual branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                // Every list built in this block has the same shape: one slot per
                                // row plus a trailing "" that ends the readers' filters. For example, three rows give a
                                // four-element array with "" at index 3.
                                gaSubbranchcode = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    // A database null would turn into "", the same text as the end
                                    // marker, but the query already leaves null Subho out.
                                    gaSubbranchcode[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchcode[lotbl4.Rows.Count] = "";
                                // lotbl4 is reused for every query in this block. Clear removes
                                // the rows but keeps the columns, so each Fill adds its own column
                                // to the same table. Without the Clear, one query's rows would end
                                // up in the next list.
                                lotbl4.Clear();

                            }

                            // Only the first role flag that is 1 applies, checked in this order:
                            // VMS, SALES, CONTRACTADMIN, INDIRECTTAX, DISPATCH, FINANCE, TIS,
                            // SUBFAMILY. A later flag is ignored once an earlier one matches.
                            if (Convert.ToInt16(lotbl3.Rows[0]["VMS"]) == 1)
                            {
                                // The filter flag is set before any of this case's queries run. It
                                // stays 1 even when a query below finds nothing and the login is
                                // refused.
                                gnFamilyfilter = Convert.ToInt16(lotbl3.Rows[0]["VMS"]);
                                // The branch list holds the Subhomaster branches of this firm that
                                // have a VMS code and appear among the user's FMPARAMETER
                                // branches, sorted by Subho.
                                lcString = "Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And Vmscode Is Not Null ";
                                lcString += "And Subho In ";
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                // The branch list and the client list both refuse the login on
                                // zero rows. The region and zonal lists accept zero rows and then
                                // hold only "".
                                if (lotbl4.Rows.Count == 0)
                                {
                                    // The SALES, INDIRECTTAX, DISPATCH, FINANCE and TIS cases use
                                    // this same "Family branch" text, so the message alone does
                                    // not tell which role refused the login.
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                // The client list takes every party of the firm that has a VMS
                                // code and sits in one of the user's FMPARAMETER branches. The
                                // party's VMS code itself is not matched against the user.
                                lcString = "Select Partycode From Partymaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And Vmscode Is Not Null ";
                                lcString += "And Subho In (Select Subho From Fmparameter ";
                                lcString = lcString + "Where Fmparameter.Firmname = :pcFirmname ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += ") Order By Partycode";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Family clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                // The array is sized after the zero-row check, so in this case it
                                // holds at least one party code before the closing "".
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                // gnClientfilter is set only after the client list has been built
                                // from at least one row.
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                // The region list is not distinct. A branch appears once per
                                // matching party and Vms row, so two parties in branch 12 put "12"
                                // in the list twice.
                                lcString = string.Empty;
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                // A Vms row counts only when its Username appears in the user's
                                // own FMPARAMETER rows for this firm, which limits the join to the
                                // logged-on user's Vms rows.
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ")";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                // Holds the same branches as the region list, but distinct and
                                // sorted.
                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString = lcString + "(Select Subho From Subhomaster Where Firmname = :pcFirmname ";
                                lcString += ") ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                // Order By 1 sorts on the first select column, the Subho being
                                // listed.
                                lcString += ") Order By 1";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                // lotbl4 is not cleared after this last list, and this case reads
                                // nothing more from it.
                                gaZonalfilter[lotbl4.Rows.Count] = "";

                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["SALES"]) == 1)
                            {
                                // Same four lists as the VMS case, keyed on Salescode. The region
                                // and zonal joins match Partymaster.Salescode against Vms.Vmscode.
                                gnIntroducerfilter = Convert.ToInt16(lotbl3.Rows[0]["SALES"]);
                                lcString = "Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                // Salescode takes the place of Vmscode in the branch and client
                                // filters, and the rest of the query matches the VMS case.
                                lcString += "And Salescode Is Not Null ";
                                lcString += "And Subho In ";
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = "Select Partycode From Partymaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And Salescode Is Not Null ";
                                lcString += "And Subho In (Select Subho From Fmparameter ";
                                lcString = lcString + "Where Fmparameter.Firmname = :pcFirmname ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += ") Order By Partycode";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    // Only the client message names the sales role. The branch
                                    // message above is the shared "Family branch" text.
                                    gcErrormessage = "You do not have access to Sales clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Salescode = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ")";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString = lcString + "(Select Subho From Subhomaster Where Firmname = :pcFirmname ";
                                lcString += ") ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Salescode = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                // Order By Subho sorts the same column that Order By 1 sorts in
                                // the VMS case.
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["CONTRACTADMIN"]) == 1)
                            {
                                // Same four lists as the VMS case, keyed on Relationcode. The
                                // region and zonal joins match Partymaster.Relationcode against
                                // Vms.Vmscode.
                                gnRelationshipfilter = Convert.ToInt16(lotbl3.Rows[0]["CONTRACTADMIN"]);
                                lcString = "Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                // Relationcode takes the place of Vmscode here, and both refusal
                                // messages in this case name the Relationship role.
                                lcString += "And Relationcode Is Not Null ";
                                lcString += "And Subho In ";
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Relationship branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = "Select Partycode From Partymaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And Relationcode Is Not Null ";
                                lcString += "And Subho In (Select Subho From Fmparameter ";
                                lcString = lcString + "Where Fmparameter.Firmname = :pcFirmname ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += ") Order By Partycode";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Relationship clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Relationcode = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ")";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString = lcString + "(Select Subho From Subhomaster Where Firmname = :pcFirmname ";
                                lcString += ") ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Relationcode = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["INDIRECTTAX"]) == 1)
                            {
                                // Same four lists as the VMS case, keyed on Teamleader. The region
                                // and zonal joins match Partymaster.Teamleader against
                                // Vms.Vmscode.
                                gnTeamleaderfilter = Convert.ToInt16(lotbl3.Rows[0]["INDIRECTTAX"]);
                                lcString = "Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                // Teamleader takes the place of Vmscode in both filters. The
                                // branch refusal uses the shared "Family branch" text, while the
                                // client refusal names the team leader role.
                                lcString += "And Teamleader Is Not Null ";
                                lcString += "And Subho In ";
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = "Select Partycode From Partymaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And Teamleader Is Not Null ";
                                lcString += "And Subho In (Select Subho From Fmparameter ";
                                lcString = lcString + "Where Fmparameter.Firmname = :pcFirmname ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += ") Order By Partycode";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Team leader clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Teamleader = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ")";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString = lcString + "(Select Subho From Subhomaster Where Firmname = :pcFirmname ";
                                lcString += ") ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Teamleader = Vms.Vmscode ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["DISPATCH"]) == 1)
                            {
                                // The dispatch lists come from Subhomaster rows that belong to the
                                // user and are not frozen ('F'), joined through Fmparameter rows
                                // with Dispatch = 1.
                                gnDealerfilter = Convert.ToInt16(lotbl3.Rows[0]["DISPATCH"]);
                                lcString = "Select ";
                                lcString += "Distinct Subhomaster.Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                // Fmparameter.Username is bound to the login user and
                                // Subhomaster.Username is joined to it. Only Subhomaster rows
                                // owned by this user therefore count, and only while the user's
                                // FMPARAMETER row has Dispatch = 1.
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                // Only branches whose Freezing is 'F' are listed. Any other value,
                                // null included, leaves the branch out.
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                // For the firms VSLVSM and VSLNUT, an empty branch list does not
                                // refuse the login.
                                if ((lotbl4.Rows.Count == 0 && gcFirmnumber != "VSLVSM" && gcFirmnumber != "VSLNUT"))
                                {
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                if (lotbl4.Rows.Count == 0 && (gcFirmnumber == "VSLVSM" || gcFirmnumber == "VSLNUT"))
                                {
                                    // For those two firms the list is the two fixed codes, ended by ""
                                    // as every other list here is.
                                    gaSubbranchho = new string[lotbl4.Rows.Count + 3];
                                    gaSubbranchho[0] = "VS";
                                    gaSubbranchho[1] = "VSLH";
                                    gaSubbranchho[2] = "";
                                }
                                else
                                {
                                    // Any firm whose query returned rows, the two excepted firms
                                    // included, gets the normal list built from those rows.
                                    gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                    for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                    {
                                        gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                    }
                                    gaSubbranchho[lotbl4.Rows.Count] = "";

                                }

                                lotbl4.Clear();
                                // Dealer clients are parties whose Dealervmscode matches the VMS
                                // code of one of the user's unfrozen Subhomaster branches. There
                                // is no Distinct, so a party repeats once for each matching pair
                                // of Subhomaster and Fmparameter rows.
                                lcString = "Select ";
                                lcString += "Partymaster.Partycode ";
                                lcString += "From Partymaster,Subhomaster,Fmparameter ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname And Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Subhomaster.Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                // The same two firms may also have no dealer clients, in which
                                // case the client list is just { "" }.
                                if (lotbl4.Rows.Count == 0 && gcFirmnumber != "VSLVSM" && gcFirmnumber != "VSLNUT")
                                {
                                    gcErrormessage = "You do not have access to Dealer clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                // The flag is set to 1 even when one of the two excepted firms got
                                // the empty list { "" }, which the other cases never allow.
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                // "Subhomaster.Subho Subho" names the column SUBHO, which is the
                                // name the loop reads. UNION ALL keeps duplicates, so a branch
                                // found in both halves appears more than once.
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union All ";
                                // This second half has no user condition. Every party of the firm
                                // whose VMS code has a Vms row in the same firm adds its branch,
                                // whoever that Vms row belongs to.
                                lcString += "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                // The array is sized from the rows of both halves. For example,
                                // three own branches and two party branches give five codes
                                // followed by "".
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                // Oracle applies UNION and UNION ALL left to right with equal
                                // precedence. The first two selects are merged without duplicates,
                                // and the third is then appended with its duplicates kept.
                                lcString += " Union ";
                                lcString += "Select ";
                                // This second select adds the branches of parties whose
                                // Dealervmscode matches any Subhomaster VMS code in the firm, with
                                // no user or Freezing condition.
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Subhomaster ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += " Union All ";
                                // In this third select only Partymaster is limited to the firm.
                                // Vms and Subhomaster are joined on the VMS code and on Subho
                                // alone.
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Vms,Subhomaster ";
                                lcString += "Where Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Subho = Subhomaster.Subho ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";

                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["FINANCE"]) == 1)
                            {
                                // Same as the dispatch case with Finance = 1 in place of Dispatch
                                // = 1, including the exception for the two firms.
                                gnCurDealerfilter = Convert.ToInt16(lotbl3.Rows[0]["FINANCE"]);
                                lcString = "Select ";
                                lcString += "Distinct Subhomaster.Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                // Finance = 1 is the only change from the dispatch branch query,
                                // and the refusal messages below repeat the dispatch ones word for
                                // word.
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if ((lotbl4.Rows.Count == 0 && gcFirmnumber != "VSLVSM" && gcFirmnumber != "VSLNUT"))
                                {
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                if (lotbl4.Rows.Count == 0 && (gcFirmnumber == "VSLVSM" || gcFirmnumber == "VSLNUT"))
                                {
                                    gaSubbranchho = new string[lotbl4.Rows.Count + 3];
                                    gaSubbranchho[0] = "VS";
                                    gaSubbranchho[1] = "VSLH";
                                    gaSubbranchho[2] = "";
                                }
                                else
                                {
                                    gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                    for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                    {
                                        gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                    }
                                    gaSubbranchho[lotbl4.Rows.Count] = "";

                                }

                                lotbl4.Clear();
                                lcString = "Select ";
                                lcString += "Partymaster.Partycode ";
                                lcString += "From Partymaster,Subhomaster,Fmparameter ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname And Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Subhomaster.Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0 && gcFirmnumber != "VSLVSM" && gcFirmnumber != "VSLNUT")
                                {
                                    gcErrormessage = "You do not have access to Dealer clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                // As in the dispatch case, this is set to 1 even when an excepted
                                // firm got an empty client list.
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union All ";
                                lcString += "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Subhomaster ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += " Union All ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Vms,Subhomaster ";
                                lcString += "Where Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Subho = Subhomaster.Subho ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";

                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["TIS"]) == 1)
                            {
                                // The flag stored for the TIS role is read from the FILECATEGORY
                                // column. It is therefore 1 only when FILECATEGORY is also 1, and
                                // a user with TIS alone gets 0 here.
                                gnCrossdealerfilter = Convert.ToInt16(lotbl3.Rows[0]["FILECATEGORY"]);
                                // Combines the Finance and Dispatch branch lists. There is no firm
                                // exception in this case, so an empty branch or client list always
                                // refuses the login.
                                lcString = "Select ";
                                lcString += "Distinct Subhomaster.Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                // UNION merges the Finance and Dispatch branches and removes
                                // duplicates, so a branch reachable both ways appears once.
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Distinct Subhomaster.Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                // The array is sized from the merged result. For example, Finance
                                // branches 10 and 11 plus Dispatch branches 11 and 12 give three
                                // codes followed by "".
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";

                                lotbl4.Clear();
                                lcString = "Select ";
                                lcString += "Partymaster.Partycode ";
                                lcString += "From Partymaster,Subhomaster,Fmparameter ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname And Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Subhomaster.Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                // Unlike the dispatch and finance client lists, this UNION removes
                                // duplicates, so each dealer party code appears once.
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Partymaster.Partycode ";
                                lcString += "From Partymaster,Subhomaster,Fmparameter ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname And Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Subhomaster.Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Dealer clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += " Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                // Read left to right: the two Subhomaster selects are merged
                                // without duplicates, and the VMS-code parties are appended with
                                // duplicates. The final UNION then removes duplicates from the
                                // whole result, so this list ends up distinct.
                                lcString += " Union All ";
                                lcString += "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString += "And Partymaster.Dealervmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Finance = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Subhomaster ";
                                lcString += "Where Partymaster.Firmname = Subhomaster.Firmname ";
                                lcString += "And Partymaster.Dealervmscode = Subhomaster.Vmscode ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Subhomaster.Subho ";
                                lcString += "Subho ";
                                lcString += "From Subhomaster,Fmparameter ";
                                lcString += "Where Subhomaster.Firmname = Fmparameter.Firmname ";
                                lcString += "And Subhomaster.Username = Fmparameter.Username ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += "And Freezing = 'F' ";
                                lcString += "And Fmparameter.Dispatch = 1 ";
                                lcString = lcString + "And Subhomaster.Firmname = :pcFirmname ";
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Subhomaster ";
                                lcString += "Where Subhomaster.Firmname = Partymaster.Firmname ";
                                // Only this role's zonal list also takes the branches of parties
                                // whose Crossdealercode matches a Subhomaster VMS code.
                                lcString += "And Partymaster.Crossdealercode = Subhomaster.Vmscode ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += " Union All ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Vms,Subhomaster ";
                                lcString += "Where Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Subho = Subhomaster.Subho ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                // This last UNION removes duplicates across the whole chain,
                                // including those the UNION ALL before it kept.
                                lcString += " Union ";
                                lcString += "Select ";
                                lcString += "Partymaster.Subho ";
                                lcString += "From Partymaster,Vms,Subhomaster ";
                                lcString += "Where Partymaster.Dealervmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Subho = Subhomaster.Subho ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }
                            else if (Convert.ToInt16(lotbl3.Rows[0]["SUBFAMILY"]) == 1)
                            {
                                // Same four lists keyed on subflag 'F' in Subhomaster and
                                // Partymaster. The region and zonal lists also require Vms.Subflag
                                // 'F'.
                                gnSubFamilyfilter = Convert.ToInt16(lotbl3.Rows[0]["SUBFAMILY"]);
                                lcString = "Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                // subflag 'F' takes the place of the VMS code condition in the
                                // branch and client lists, and the refusal messages in this case
                                // name the Sub Family role.
                                lcString += "And subflag = 'F' ";
                                lcString += "And Subho In ";
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Sub Family branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = "Select Partycode From Partymaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += "And subflag = 'F' ";
                                lcString += "And Subho In (Select Subho From Fmparameter ";
                                lcString = lcString + "Where Fmparameter.Firmname = :pcFirmname ";
                                lcString = lcString + "And Fmparameter.Username = :pcUsername ";
                                lcString += ") Order By Partycode";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to Sub Family clients, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                gaSubbranchclient = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchclient[lnCnt] = lotbl4.Rows[lnCnt]["Partycode"].ToString();
                                }
                                gaSubbranchclient[lotbl4.Rows.Count] = "";
                                gnClientfilter = 1;
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                // The region and zonal joins keep the VMS-code match of the VMS
                                // case and add Vms.Subflag = 'F' on top of it.
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode And Vms.Subflag = 'F' ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ")";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Partymaster.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString = lcString + "(Select Subho From Subhomaster Where Firmname = :pcFirmname ";
                                lcString += ") ";
                                lcString += "And Partymaster.Subho In (Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname) ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode And Vms.Subflag = 'F' ";
                                lcString += "And Vms.Username In ";
                                lcString += "(Select Username From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") Order By Subho";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }
                            else
                            {
                                // With no role flag, the branches are the user's unfrozen
                                // Subhomaster rows plus the Branchmaster ids. The Branchmaster ids
                                // are aliased to Subho so both halves share one column.
                                lcString = "Select Subho From Subhomaster ";
                                lcString += "Where Freezing = 'F' ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += "And Subho Is Not Null ";
                                lcString += " Union All ";
                                // The Branchmaster half is matched on firm and user only, with no
                                // Freezing or null test, unlike the Subhomaster half.
                                lcString += "Select Branchid Subho ";
                                lcString += "From Branchmaster Where 1 = 1 ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                // The login is refused when both halves return no rows. The login
                                // branch code below is added only to a list that already has rows.
                                if (lotbl4.Rows.Count == 0)
                                {
                                    gcErrormessage = "You do not have access to any branch, Kindly contact Administrator";
                                    if (gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        gcConn.Close();
                                    }
                                    return null;
                                }
                                // Makes sure the login branch code is always in the branch list.
                                // For example, rows "10" and "11" with branch code "12" give {
                                // "10", "11", "12", "" }.
                                if (lotbl4.Select("Subho='" + gcBranchcode + "'").Length == 0)
                                {
                                    // Only Subho is filled on the added row, and only Subho is
                                    // read from it.
                                    DataRow loDrow2 = lotbl4.NewRow();
                                    // On this path gcBranchcode is either the code cut from
                                    // tcBranchid or the SUBHO text taken from the rights row. For
                                    // example, a blank tcBranchid adds "1".
                                    loDrow2["Subho"] = gcBranchcode;
                                    lotbl4.Rows.Add(loDrow2);
                                }

                                gaSubbranchho = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaSubbranchho[lnCnt] = lotbl4.Rows[lnCnt]["Subho"].ToString();
                                }
                                gaSubbranchho[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                // The region list here has one entry per party in the user's
                                // branches, so a branch repeats once for each of its parties.
                                lcString = string.Empty;
                                // The IN list joins the user's unfrozen Subhomaster branches with
                                // the non-null Branchmaster ids. IN only tests membership, so a
                                // branch present in both halves does not repeat any party.
                                lcString = "Select Partymaster.Subho ";
                                lcString += "From Partymaster Where 1 = 1 ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Subho In ";
                                lcString += "(Select Subho From Subhomaster Where Freezing = 'F' ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += "And Subho Is Not Null ";
                                lcString += " Union All ";
                                lcString += "Select Branchid Subho ";
                                lcString += "From Branchmaster Where Branchid Is Not Null ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername )";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaRegionfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaRegionfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaRegionfilter[lotbl4.Rows.Count] = "";
                                lotbl4.Clear();

                                // The VMS-linked party branches are distinct, but the Branchmaster
                                // ids are appended by UNION ALL. A branch id present in both
                                // halves therefore appears twice.
                                lcString = string.Empty;
                                lcString = "Select Distinct Partymaster.Subho ";
                                lcString += "From Partymaster,Vms Where 1 = 1 ";
                                lcString = lcString + "And Vms.Firmname = :pcFirmname ";
                                lcString += "And Partymaster.Vmscode = Vms.Vmscode ";
                                lcString += "And Partymaster.Subho In ";
                                lcString += "(Select Subho From Subhomaster ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString += ") And Partymaster.Firmname = Vms.Firmname ";
                                lcString += "And Partymaster.Subho In ";
                                // Here the party's Subho must be among the user's FMPARAMETER
                                // branches, whereas the branch list above came from Subhomaster
                                // and Branchmaster.
                                lcString += "(Select Subho From Fmparameter ";
                                lcString = lcString + "Where Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                lcString += ") ";
                                lcString += " Union All ";
                                lcString += "Select Branchid Subho ";
                                lcString += "from Branchmaster Where 1 = 1 ";
                                lcString = lcString + "And Firmname = :pcFirmname ";
                                lcString = lcString + "And Username = :pcUsername ";
                                moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                                moDataadapter.Fill(lotbl4);
                                gaZonalfilter = new string[lotbl4.Rows.Count + 1];
                                for (var lnCnt = 0; lnCnt <= lotbl4.Rows.Count - 1; lnCnt++)
                                {
                                    gaZonalfilter[lnCnt] = lotbl4.Rows[lnCnt]["SUBHO"].ToString();
                                }
                                gaZonalfilter[lotbl4.Rows.Count] = "";
                            }

                        }
                        else
                        {
                            // Reached for any SUBHO other than 1. No filter array or flag is
                            // assigned on this path, so they keep whatever an earlier call on this
                            // instance left in them.
                            lcString = "Select Branchid Subho ";
                            lcString += "From Branchmaster Where Branchid Is Not Null ";
                            lcString = lcString + "And Firmname = :pcFirmname ";
                            lcString = lcString + "And Username = :pcUsername ";
                            moDataadapter = new OracleDataAdapter(CreateLogonCommand(lcString, tcSqluser));
                            moDataadapter.Fill(lotbl4);
                            DataRow loDrow = lotbl4.NewRow();
                            loDrow["Subho"] = gcBranchcode;
                            lotbl4.Rows.Add(loDrow);
                        }
                    }
                    #endregion
                }

                // The usage row is written only after every check has passed. Every earlier return
                // or exception leaves no row.
                OracleCommand oOleSqlcmd2 = gcConn.CreateCommand();
                oOleSqlcmd2.CommandType = CommandType.Text;

                loTransaction = null;
                // The insert runs in its own transaction and is committed at once, so the row is
                // visible to other sessions when this method returns "".
                loTransaction = gcConn.BeginTransaction();
                oOleSqlcmd2.Transaction = loTransaction;

                // LOCALTIMESTAMP is the database session's time, not tdlogindate.
                oOleSqlcmd2.CommandText = "insert into user_applications (processid,firmid,user_id,logtime)";
                oOleSqlcmd2.CommandText += " values (:processid,:firmid,:user_id,LOCALTIMESTAMP)";

                OracleParameter lparam4;
                // This command keeps the default positional binding. The three parameters must be
                // added in the order their placeholders appear, because the names do not decide
                // the match.
                lparam4 = oOleSqlcmd2.Parameters.Add("processid", lnProcessID);

                OracleParameter lparam5;
                // firmid receives gcFirmnumber and user_id the login user name, next to the
                // process id taken earlier.
                lparam5 = oOleSqlcmd2.Parameters.Add("firmid", gcFirmnumber);

                oOleSqlcmd2.Parameters.Add("user_id", tcSqluser);

                // If the insert fails, the OracleException catch takes over. Commit is never
                // reached, and the method returns "" with an ORA message in gcErrormessage.
                oOleSqlcmd2.ExecuteNonQuery();
                // Commit runs only after the insert has succeeded, and loTransaction is not used
                // again after it.
                loTransaction.Commit();

                // Success clears the message, so an empty return together with an empty
                // gcErrormessage marks a completed login.
                gcErrormessage = "";
                return gcErrormessage;
            }
            catch (OracleException oex)
            {
                // Number is the ORA error code. Each message is appended to gcErrormessage, cleared
                // first so that no text left from an earlier call stays in front of it.
                gcErrormessage = string.Empty;
                // This catch handles an ORA error from any statement in the try, not only from the
                // open. Unlike the general catch, it writes nothing to the error log.
                if (oex.Number == 19)
                {
                    gcErrormessage += "Maximum number of sessions exceeded";
                }
                else if (oex.Number == 1005)
                {
                    gcErrormessage += "Null Password Identified";
                }
                else if ((oex.Number == 1014) || (oex.Number == 1090))
                {
                    gcErrormessage += "Cannot Shut Down Oracle Instance";
                }
                else if (oex.Number == 1017)
                {
                    gcErrormessage += "Invalid UserName or Password";
                }
                else if (oex.Number == 1033)
                {
                    gcErrormessage += "Startup or Shutdown in Progress";
                }
                else if (oex.Number == 1045)
                {
                    gcErrormessage += "User Does Not Have Create Session Privilege";
                }
                else if (oex.Number == 1925)
                {
                    gcErrormessage += "There is no Default Role Named ROLE";
                }
                else if (oex.Number == 12154)
                {
                    gcErrormessage += "TNSListener Could Not Resolve Sevice Name";
                }
                else if (oex.Number == 12203)
                {
                    gcErrormessage += "Error in the connection string";
                }
                else if (oex.Number == 28000)
                {
                    gcErrormessage += "Your Account has been Locked";
                }
                else if (oex.Number == 28001)
                {
                    gcErrormessage += "Password has Expired";
                }
                else if (oex.Number == 28002)
                {
                    gcErrormessage += "Your password will Expire Shortly";
                }
                else
                {
                    // Any other Oracle error keeps the driver's own message text.
                    gcErrormessage += "Oledb Error " + oex.Message;
                }
                // Same return value as success; only the non-empty gcErrormessage marks the
                // failure.
                if (gcConn != null && gcConn.State == System.Data.ConnectionState.Open)
                {
                    gcConn.Close();
                }
                return "";
            }
            catch (System.Exception ex)
            {
                int startpos = 0;
                // Takes the line number from the end of the stack trace, which is there only when
                // line information is available. For example, a trace ending ":line 240" gives
                // 240. Without line information, startpos stays 0.
                if (Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                    {
                        startpos = Convert.ToInt32(Regex.Match(ex.StackTrace, @"\d+$").Value);
                    }
                }

                // GetCurrentMethod().Name gives "Initconnection", so the message names this method
                // whichever call inside it threw.
                gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine +
                    "Error In: " + MethodBase.GetCurrentMethod().Name + ", Line Number: "
                    + startpos.ToString();

                // The user id and login IP are joined with no separator. lcString holds the last
                // SQL text built, which is not necessarily the statement that failed.
                WriteToErrorLog("Msg 502", ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, lcString);
                // If anything throws before gcConn is reassigned, gcConn still points to an
                // earlier call's connection, and that connection is the one closed here.
                if (gcConn != null && gcConn.State == System.Data.ConnectionState.Open)
                {
                    gcConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a command on gcConn for the logon queries, with the firm number and the given
        /// user bound by name. BindByName lets one parameter serve a placeholder that appears
        /// several times in a statement, such as :pcFirmname in the subqueries.
        /// </summary>
        private OracleCommand CreateLogonCommand(string tcSql, string tcUser)
        {
            // The command is created on gcConn, so it has to be built after gcConn is assigned. It
            // carries no transaction, and the adapter that receives it runs it when Fill is
            // called.
            OracleCommand loCommand = new OracleCommand(tcSql, gcConn);
            loCommand.BindByName = true;
            // The search is ordinal, so the placeholder must be written exactly as ":pcFirmname".
            // Each parameter is added only when the text contains its name, so a query that uses
            // just one name gets just that one.
            if (tcSql.IndexOf(":pcFirmname", StringComparison.Ordinal) >= 0)
            {
                // Binds gcFirmnumber, so that field must be set before any logon query is built.
                loCommand.Parameters.Add("pcFirmname", gcFirmnumber);
            }
            if (tcSql.IndexOf(":pcUsername", StringComparison.Ordinal) >= 0)
            {
                // Initconnection passes tcSqluser here, so every Username column in the logon
                // queries is compared with the Oracle user name that opened the connection.
                loCommand.Parameters.Add("pcUsername", tcUser);
            }
            return loCommand;
        }
    }
}
