/*
 * Builds Oracle SQL filters and runs queries against the shared connection gcConn, writes SQL
 * diagnostics to a text log, and creates directories on demand. Failures are not thrown to
 * callers: each method reports through the shared gcErrormessage string and a null or false
 * return, and the query methods also pass details to WriteToErrorLog. The query methods refuse to
 * run unless gcConn is already open, and Ld_Datatable closes it after a successful fill, so a
 * caller must reopen it before the next query. Every value inlined into SQL text goes through
 * Sqlquotevalue first. The exceptions are tcAdditionalfilter and the table and field names, which
 * are inserted as given.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Net.Mail;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Timers;
using System.Security.Permissions;

using Renci.SshNet;

namespace Velmera
{
    public partial class ldclasslibrary
    {
        /// <summary>
        /// Appends one diagnostic block to ldLogErrors\Sqlerrorlog.txt under the application base
        /// directory. The block holds the caller's text, the SQL, machine and process facts, and
        /// Oracle registry values. The query text appears twice, once after the message and once on
        /// its own line. Errors go only into gcErrormessage, so a failed write is silent unless the
        /// caller checks that field.
        /// </summary>
        public void WriteToSqlLog(String tcMessage, String tcStkTrace, String tcTitle, String tcFirmnumber, String tcUserlogin, String tcSqlquery)
        {
            try
            {
                // The folder must exist before any FileStream is opened on a path inside it.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\ldLogErrors\\"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\ldLogErrors\\");
                }

                // Opening with OpenOrCreate and closing at once only ensures the file exists
                // before the append pass.
                FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\ldLogErrors\\Sqlerrorlog.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.Close();
                fs.Close();
                String lcMachinename = Environment.MachineName;
                int lnProcessorcount = Environment.ProcessorCount;
                String lcOsversion = Environment.OSVersion.ToString();
                long lcWorkingset = Environment.WorkingSet;
                Boolean llShutdownstarted = Environment.HasShutdownStarted;
                String lcLoginname = Environment.UserName;
                // This second working-set figure comes from the current Process object, while the
                // earlier one comes from Environment; both are printed under the same label.
                long lnCurrentprocesswk = Process.GetCurrentProcess().WorkingSet64;
                // Append mode with FileShare.ReadWrite lets other writers or readers keep the file
                // open while this block is added at its end.
                FileStream fs1 = new FileStream(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\ldLogErrors\\Sqlerrorlog.txt", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter m_streamWriter1 = new StreamWriter(fs1);
                m_streamWriter1.WriteLine("");
                m_streamWriter1.WriteLine("UserLogin: " + tcUserlogin);
                m_streamWriter1.WriteLine("Title: " + tcTitle);
                m_streamWriter1.WriteLine("Message: " + tcMessage + tcSqlquery);
                // A stack trace that is null, empty or only whitespace produces no StackTrace line
                // at all.
                if (System.String.IsNullOrEmpty(tcStkTrace) == false)
                {
                    if (System.String.IsNullOrWhiteSpace(tcStkTrace) == false)
                    {
                        m_streamWriter1.WriteLine("StackTrace: " + tcStkTrace);
                    }
                }
                m_streamWriter1.WriteLine("Machine Name: " + lcMachinename);
                m_streamWriter1.WriteLine("Processor Count: " + lnProcessorcount.ToString());
                m_streamWriter1.WriteLine("OS Version: " + lcOsversion);
                m_streamWriter1.WriteLine("Working Set Memory: " + lcWorkingset.ToString());
                m_streamWriter1.WriteLine("Is Shuttingdown: " + (llShutdownstarted ? "Yes" : "No"));
                m_streamWriter1.WriteLine("Login Name: " + lcLoginname);
                m_streamWriter1.WriteLine("SQL Query: " + tcSqlquery);                                
                m_streamWriter1.WriteLine("Working Set Memory: " + lnCurrentprocesswk.ToString());
                // The ?. operator yields null when the key is missing, and WriteLine then prints
                // nothing after the label. GetValue also returns null for a missing value.
                var loCryptohash = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\ORACLE")?.GetValue("ORA_CRYPTO_HASH");
                m_streamWriter1.WriteLine("ORA_CRYPTO_HASH from registry: {0}", loCryptohash);
                var loCryptoiterations = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\ORACLE")?.GetValue("ORA_CRYPTO_ITERATIONS");
                m_streamWriter1.WriteLine("ORA_CRYPTO_ITERATIONS from registry: {0}", loCryptoiterations);
                Microsoft.Win32.RegistryKey oralocal = Microsoft.Win32.Registry.LocalMachine;
                oralocal = oralocal.OpenSubKey("Software\\ORACLE");
                // Unlike the ?. reads, a missing key here prints a single space instead of
                // nothing.
                object loSubtreecryptohash = oralocal == null ? " " : oralocal.GetValue("ORA_CRYPTO_HASH");
                m_streamWriter1.WriteLine("ORA_CRYPTO_HASH from subtree: {0}", loSubtreecryptohash);
                var loWow64cryptohash = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Oracle")?.GetValue("ORA_CRYPTO_HASH");
                m_streamWriter1.WriteLine("ORA_CRYPTO_HASH from wow6432node registry: {0}", loWow64cryptohash);
                var loWow64cryptoiterations = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Oracle")?.GetValue("ORA_CRYPTO_ITERATIONS");
                m_streamWriter1.WriteLine("ORA_CRYPTO_ITERATIONS from wow6432node registry: {0}", loWow64cryptoiterations);
                m_streamWriter1.WriteLine("Log Message DateTime: " + System.DateTime.Now.ToString());
                m_streamWriter1.WriteLine("---------------------------------------------------------------------");
                m_streamWriter1.Close();
                fs1.Close();


            }
            catch (Exception ex)
            {
                // The catch keeps only the trailing digits of the stack trace, which hold the
                // source line number when debug symbols are present.
                String StackTrace = String.Empty;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                    {
                        StackTrace = System.Convert.ToString(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Value);
                    }
                }

                gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "in Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at Line: " + StackTrace;
            }
        }

        /// <summary>
        /// Ensures a directory exists and returns true if it was already there or was created. It
        /// returns false after a creation failure has been logged. A null path throws at Trim,
        /// outside the try, so that exception reaches the caller.
        /// </summary>
        public Boolean Createdirectory (String tcFilepath)
        {
            String lcFilepath = string.Empty;
            // A blank or all-space path falls back to the system temp folder, which normally
            // exists, so the call then just returns true.
            if (tcFilepath.Trim() == "")
            {
                lcFilepath = System.IO.Path.GetTempPath();
            }
            else
            {
                lcFilepath = tcFilepath.Trim();
            }
            
            if (!System.IO.Directory.Exists(lcFilepath))
            {
                try
                {
                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(lcFilepath);
                }
                catch (Exception ex)
                {
                    gcErrormessage = "Failed on creating temporary path: " + lcFilepath + ". Please contact administrator.";

                    // The shared connection is closed on this failure path too, so later queries
                    // will report "Oracle not connected" until it is reopened.
                    if (gcConn.State == ConnectionState.Open) { gcConn.Close(); }
                    
                    this.WriteToErrorLog("Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, "");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches the security rows for the current firm and user at level tnSeclevel. It then
        /// checks each row of tcCurdbfalias against them on the column named by tcfieldname.
        /// Matched rows are deleted when tnOperationtype is 1; otherwise their empty fields are
        /// filled with tildes. tcCurdbfalias is changed in place, and the returned table is the
        /// security rows, not the caller's table. The connection stays open on success.
        /// </summary>
        public DataTable ClientSecurity(DataTable tcCurdbfalias, int tnDatasessionid, int tnOperationtype, String tcCallingprogram, int tnAngleselection, String tcfieldname, Boolean tlJustdownload, int tnSeclevel, String tcAdditionalfilter)
        {
            String lcSqlquery = string.Empty;
            DataTable lcDatatable;
            String lcFieldfilter;
            String strings;

            try
            {
                // gcConn is never opened here; the caller must open it first.
                if (gcConn.State != ConnectionState.Open){
                    gcErrormessage = "Oracle not connected";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is rejected and the connection closed. On a
                // 32-bit OS this check is skipped.
                if (Environment.Is64BitOperatingSystem){
                    if (Environment.Is64BitProcess == false)
                    {
                        gcErrormessage = "Please change Target to X64 Computability in Properties";
                        if (gcConn.State == ConnectionState.Open) { gcConn.Close(); }
                        return null;
                    }
                }

                String lcDbfalias = "";
                String lcSubQuery = "";
                lcDatatable = new DataTable();
                

                // Each level picks a source view and the alias it gets inside the inner SELECT.
                // Levels 3 and 7 produce the same pair. Any level outside 1 to 8 leaves both
                // strings empty, so the statement has no source and the fill lands in the catch,
                // which returns null.
                switch (tnSeclevel)
                {      //switch on security level
                case 1: // INSURER SQL 
                    lcDbfalias = "CL1SECVW";
                    lcSubQuery = "SELECT * FROM FILVW";
                    break;

                case 2: // WRITER SQL 
                    lcDbfalias = "CL2SECVW";
                    lcSubQuery = "SELECT * FROM FILVW";
                    break;

                case 3: // CLAIM SQL 
                    lcDbfalias = "CL3SECVW";
                    lcSubQuery = "SELECT * FROM INDTVW";
                    break;


                case 4: // CUSTOMER SQL 
                    lcDbfalias = "INDCLVW";
                    lcSubQuery = "SELECT * FROM FILVW";
                    break;


                case 5: // POLICY SQL 
                    lcDbfalias = "INDPLVW";
                    lcSubQuery = "SELECT * FROM FILVW";
                    break;

                case 6: // VEHICLE SQL 
                    lcDbfalias = "INDVLVW";
                    lcSubQuery = "SELECT * FROM FILVW";
                    break;


                case 7: // RECEIPT SQL 
                    lcDbfalias = "CL3SECVW";
                    lcSubQuery = "SELECT * FROM INDTVW";
                    break;



                case 8: // PRPASSPORT SQL 
                    lcDbfalias = "PPSECVW";
                    lcSubQuery = "SELECT * FROM PPINDVW";
                    break;
                }
                


                // Level 3, firm F1, user U'1 and filter " AND STATUS = 'A'" give: SELECT * FROM
                // (SELECT * FROM INDTVW CL3SECVW WHERE INSURER_CODE = 'F1' AND USERID = 'U''1' AND
                // STATUS = 'A'  ) LD_NEWSECTABLE.
                lcSqlquery = "SELECT * FROM (" + lcSubQuery + " " + lcDbfalias;
                lcSqlquery = lcSqlquery + " WHERE INSURER_CODE = " + "'" + Sqlquotevalue(gcFirmnumber) + "'";
                // tcAdditionalfilter is appended verbatim. It must be empty or a complete fragment
                // starting with a connector such as " AND ", with its values already quoted.
                lcSqlquery = lcSqlquery + " AND USERID = " + "'" + Sqlquotevalue(gcUserid) + "'" + tcAdditionalfilter + " ";
                lcSqlquery = lcSqlquery + " ) LD_NEWSECTABLE";


                // The adapter is kept in the shared moDataadapter field, replacing whichever
                // adapter an earlier call stored there.
                moDataadapter = new OracleDataAdapter(lcSqlquery, gcConn);
                int n = moDataadapter.Fill(lcDatatable);
                // Making CHEQINO the primary key requires the fetched rows to carry distinct,
                // non-null CHEQINO values.
                lcDatatable.PrimaryKey = new DataColumn[] { lcDatatable.Columns["CHEQINO"] };


                int lnNewsectablecount = lcDatatable.Rows.Count;

                lcFieldfilter = tcfieldname;
                // Rows are visited by index while some of them may be deleted in the same pass.
                for (int i = 0; i <= tcCurdbfalias.Rows.Count - 1; i++)
                {           //loop
                    
                    // DataTable.Select uses the same doubled-quote escaping as SQL, so
                    // Sqlquotevalue also protects this filter expression. A row whose field is
                    // DBNull converts to "" and is compared as ''.
                    if (lcDatatable.Select(lcFieldfilter + " = '" + Sqlquotevalue(Convert.ToString(tcCurdbfalias.Rows[i][lcFieldfilter])) + "'").Length != 0){
                        if (tnOperationtype == 1) 
                        {
                            // Delete marks the row for removal in the caller's table. The row is
                            // not removed from the database unless the caller later saves the
                            // table.
                            tcCurdbfalias.Rows[i].Delete();
                        }
                        else 
                        {
                            for (int j = 0; j <= tcCurdbfalias.Columns.Count - 1; j++) 
                            {           //loop
                                // Convert.ToString gives "" for both DBNull and empty strings, so
                                // both kinds of field are replaced.
                                if (Convert.ToString(tcCurdbfalias.Rows[i][j]) == string.Empty)  
                                { 
                                    //assign blank variable of the same length to the field
                                    strings = null;
                                    // A column with MaxLength 5 gets "~~~~~". A column whose
                                    // MaxLength is still the default -1 makes the string
                                    // constructor throw, ending in the catch and a null return.
                                    strings = new string('~', tcCurdbfalias.Columns[j].MaxLength);
                                    tcCurdbfalias.Rows[i][j] = strings;
                                } 
                            }        //loop
                                                    
                        }
                    }
                }        //loop
                
                // On success gcErrormessage carries a row count rather than an error, so callers
                // must inspect the return value to tell the two apart.
                gcErrormessage = "Total Rows: " + Convert.ToString(lcDatatable.Rows.Count);
                return lcDatatable;
            }
            catch (Exception ex)
            {
                // lnLine stays 0 when the stack trace has no trailing line number.
                int lnLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                    {
                        lnLine = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Value);
                    }
                }
                gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "in Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at Line: " + lnLine.ToString();

                // The connection is closed before logging, so after any failure the caller must
                // reopen gcConn.
                if (gcConn.State == ConnectionState.Open) { gcConn.Close(); }

                this.WriteToErrorLog("Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, lcSqlquery);
                return null;
            }
        }
        
        /// <summary>
        /// Runs an arbitrary query on the open connection and returns the rows, or null when the
        /// connection is closed or the query fails. The SQL is executed exactly as passed, so any
        /// values in it must already be escaped.
        /// </summary>
        public DataTable Ld_Datatable(String tcSqlstring)
        {
            try
            {
                if (gcConn.State != ConnectionState.Open) { 
                    gcErrormessage = "Oracle not connected";
                    return null;
                }

                DataTable getdatatable = new DataTable();
                
                moDataadapter = new OracleDataAdapter(tcSqlstring, gcConn);
                int n = moDataadapter.Fill(getdatatable);
                
                gcErrormessage = "Total Rows: " + getdatatable.Rows.Count.ToString();

                // Closing here means consecutive calls need the connection reopened in between;
                // ClientSecurity, by contrast, leaves it open on success.
                if (gcConn.State == ConnectionState.Open){ gcConn.Close(); }
                // DefaultView has no sort or filter set here, so ToTable returns a new table with
                // the same rows in the same order.
                return getdatatable.DefaultView.ToTable();
                
            }
            catch (Exception ex)
            {
                int lnLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                    {
                        lnLine = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d+$").Value);
                    }
                }
                gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "in Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at Line: " + lnLine.ToString();
                
                // Unlike the other methods, this log call passes empty firm and user fields.
                this.WriteToErrorLog("Class: " + this.GetType().FullName + ".cs" + " , Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, "", "", tcSqlstring);

                if (gcConn.State == ConnectionState.Open) { gcConn.Close(); }
                return null;
            }
        }


        /// <summary>
        /// Returns a WHERE or AND fragment restricting tcTablename.tcFieldname to the branches the
        /// logged-in operator may see, plus an optional extra condition. It returns an empty string
        /// unless gcBranchid starts with "H" and is not exactly "HQ".
        /// </summary>
        public String Loginoperatorfilter(String tcTablename, String tcFieldname, int tnSoftwaretype, Boolean llAndcondition)
        {
            //tnSoftwaretype: 0 =backoffice; 1=agent
            //llAndcondition: true= And conditional statement ;  false= other conditional statement
            String lcRetcondition = string.Empty;
            String lcRetcondition2 = string.Empty;
            // gcBranchid must be non-null and at least one character long, or Substring throws;
            // there is no catch in this method.
            if (gcBranchid.Substring(0, 1) == "H")
            {
                if (gcBranchid != "HQ") 
                {  
                    // With gnSubho at 1 the operator sees a list or tree of branches. Otherwise
                    // the fragment is a single equality on gcBranchcode.
                    if (gnSubho == 1)
                    {
                        int i = 1;
                        if (llAndcondition)
                        {
                            lcRetcondition = " AND (";
                        }
                        else
                        {
                            lcRetcondition = " WHERE (";
                        }

                        // Up to 75 branch codes, or any number for an individual login, are listed
                        // inline. Longer lists are replaced by a hierarchical subquery.
                        if (gaSubbranchho.Length <= 75 || gnIndividuallogin == 1)
                        {                            
                            // With table T, field F, AND mode and codes {"A1","B2",""}, the loop
                            // gives " AND (T.F = 'A1' OR T.F = 'B2')": A1 is followed by a
                            // non-blank code, so " OR " is added; B2 is followed by a blank one,
                            // so ")" closes the group and the loop stops.
                            for (i = 0; i <= gaSubbranchho.Length - 1; i++)
                            {
                                lcRetcondition = lcRetcondition + tcTablename + "." + tcFieldname + " = " + "'" + Sqlquotevalue(gaSubbranchho[i].Trim()) + "'";
                                if ((i + 1) <= gaSubbranchho.Length - 1)
                                {
                                    if (gaSubbranchho[i+1].Trim() != string.Empty)
                                    {
                                        lcRetcondition = lcRetcondition + " OR ";
                                    }
                                    else
                                    {                                        
                                        lcRetcondition = lcRetcondition + ")";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {      
                            //this is default
                            lcRetcondition = lcRetcondition + tcTablename + "." + tcFieldname + " = (";
                            // The hierarchy starts at the row whose insccode is the current user.
                            // It descends to rows whose supinscco equals a parent's insccode,
                            // continuing only below parents whose rateline is 'ho'. The final
                            // extra ")" closes the bracket opened by " AND (" or " WHERE (".
                            lcRetcondition = lcRetcondition + "select distinct trim(ratecode) from insurer_corp where rateline in ( 'a','ho' ) and firm_number='" + Sqlquotevalue(gcFirmnumber) + "' start with insccode='" + Sqlquotevalue(gcUserid) + "'";
                            lcRetcondition = lcRetcondition + " CONNECT BY PRIOR rateline = 'ho' AND PRIOR insccode=supinscco))";
                        }              

                        // This second condition is built only inside the gnSubho branch, and only
                        // when at least one of the eight flags is 1.
                        if (gnFamilyfilter == 1 || gnSubFamilyfilter == 1 || gnDealerfilter == 1 || gnTeamleaderfilter == 1 || gnIntroducerfilter == 1 || gnRelationshipfilter == 1 || gnCurDealerfilter == 1 || gnCrossdealerfilter == 1)
                        {          //New backoffice-filter
                            // Software type 0 never gets this extra condition; type 1 and every
                            // other non-zero value do.
                            if (tnSoftwaretype != 0)
                            {                                                
                                i = 0;
                                lcRetcondition2 = lcRetcondition2 + " AND (";
                                for (i = 0; i <= gaSubbranchcode.Length - 1; i++)
                                {
                                    if (tnSoftwaretype == 1)
                                    {
                                        // The flags are tested in a fixed priority: family,
                                        // subfamily, dealer, current dealer, team leader,
                                        // introducer, then cross dealer. Only the first flag set
                                        // decides the column. gnRelationshipfilter is not tested
                                        // in this chain, so the final else applies when it is the
                                        // only flag set.
                                        if (gnFamilyfilter == 1)  //il-biz = notfilter
                                        {   
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnSubFamilyfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "CSFNSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnDealerfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnCurDealerfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "CURINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnTeamleaderfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "PREINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnIntroducerfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "AGTINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnCrossdealerfilter == 1) //il-biz = notfilter
                                        {                 
                                            // Cross dealer matches a code in either of two
                                            // columns. The extra OR sits inside the outer bracket,
                                            // so it joins the chain of alternatives.
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'" + " OR (" + "FISCTRNS = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "')";
                                        }
                                        else {
                                            // The fallback column for software type 1 is FISCTRNS;
                                            // the branch for other non-zero types uses TMINSCOD
                                            // instead.
                                            lcRetcondition2 = lcRetcondition2 + "FISCTRNS" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        
                                        // On the last code there is no following entry to test, so
                                        // no separator is added. The continue then ends the loop,
                                        // the same effect as the bounds test in the other branch.
                                        if ((i + 1) > gaSubbranchcode.Length - 1) { continue; }
                                        if (gaSubbranchcode[i+1].Trim() != string.Empty)
                                        {
                                            lcRetcondition2 = lcRetcondition2 + " OR ";
                                        }
                                        else
                                        {
                                            lcRetcondition2 = lcRetcondition2 + ")";
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        // The same priority order applies for non-zero types other
                                        // than 1, differing only in the cross dealer and fallback
                                        // columns.
                                        if (gnFamilyfilter == 1) 
                                        {   
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnSubFamilyfilter == 1) 
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "CSFNSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnDealerfilter == 1) 
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnCurDealerfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "CURINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnTeamleaderfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "PREINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnIntroducerfilter == 1) //il-biz = notfilter
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "AGTINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        else if (gnCrossdealerfilter == 1) 
                                        {                 
                                            lcRetcondition2 = lcRetcondition2 + "FAMINSCODE" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'" + " OR (" + "TMINSCOD = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "')";
                                        }
                                        else {
                                            lcRetcondition2 = lcRetcondition2 + "TMINSCOD" + " = " + "'" + Sqlquotevalue(gaSubbranchcode[i]) + "'";
                                        }
                                        

                                        if ((i + 1) <= gaSubbranchcode.Length - 1)
                                        {
                                            if (gaSubbranchcode[i+1].Trim() != string.Empty)
                                            {
                                                lcRetcondition2 = lcRetcondition2 + " OR ";
                                            }
                                            else
                                            {                                                
                                                lcRetcondition2 = lcRetcondition2 + ")";
                                                break;
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                    else
                    {
                        // In this branch the single branch code gets no brackets, so
                        // llAndcondition decides only between " AND " and " WHERE ".
                        if (llAndcondition)
                        {
                            lcRetcondition = " AND " + tcTablename + "." + tcFieldname + " = " + "'" + Sqlquotevalue(gcBranchcode) + "'";
                        }
                        else
                        {
                            lcRetcondition = " WHERE " + tcTablename + "." + tcFieldname + " = " + "'" + Sqlquotevalue(gcBranchcode) + "'";
                        }
                    }                                        
                }                
            }
            // The branch condition comes first. An agent-side condition, when present, always
            // starts with " AND (", so it follows either form.
            return lcRetcondition + lcRetcondition2;
        }

        /// <summary>
        /// Makes a value safe to embed between single quotes in Oracle SQL or a DataTable filter by
        /// doubling each quote, so "it's" becomes "it''s". A null input is returned as null, and
        /// string concatenation then turns it into ''.
        /// </summary>
        private String Sqlquotevalue(String tcValue)
        {
            if (tcValue == null)
            {
                return tcValue;
            }
            return tcValue.Replace("'", "''");
        }
    }




}
