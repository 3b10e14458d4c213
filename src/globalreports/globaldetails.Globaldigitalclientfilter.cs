/*
 * Lists a firm's digital-delivery clients that have an email address and builds one row per client
 * for sending a document. Each row has an attachment path for the transaction date and a flag
 * saying whether that PDF exists on disk. The single method checks the shared connection and a
 * 64-bit process, then builds branch and downline restrictions from loVelmera's sub-branch arrays,
 * partly as bound parameters. It runs the client query, and an empty result ends the call with
 * null. A schema-only query over DUAL then shapes the output table, which is filled row by row
 * from the client result. Errors are logged with the SQL built so far, and the connection is
 * closed before any return after the open check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// tcClientnamefilter is appended to the SQL text as given. tcDigitalprovider only chooses
        /// between two path-building branches, and tnIgnoreeconfirm, tnIgnoresubbroker and
        /// tnIgnoreFamily add optional row filters.
        /// </summary>
        public DataTable Globaldigitalclientfilter(DateTime tdTransactiondate, Velmera.ldclasslibrary loVelmera, int tnAngleselection, int tnDatasessionid, string tcClientfilter, string tcClientnamefilter,
                                                   string tcDigitalprovider, string tcFilepath, int tnPrintonlybounced, int tnPrintonlyFailures, LdAddon.ldclasslibrary loLdAddon,
                                                   int tnIgnoreeconfirm, int tnIgnoreFamily, int tnIgnoresubbroker)
        {
            // Held outside the try so the catch can log the last SQL text built.
            string lcSql = null;
            DataTable loClientdigitalfirm;
            string lcSubbranch = "";
            string lcSubbranchname = "";
            int lnI = 0;
            DataTable loGlobaldigitalview;
            // Collects the downline codes and the firm number for binding by name on the main
            // client query.
            List<OracleParameter> loParameters = new List<OracleParameter>();
            try
            {
                // A closed connection returns null at once and is left as it is.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Project Level Error Connection was not open";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is rejected, and the connection is closed first.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
                        loVelmera.gcErrormessage = "Run MS Dynamics in 64 bit mode to handle this situation";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                loClientdigitalfirm = new DataTable();

                // Access limits apply only to branch ids starting with "H" other than exactly
                // "HO". An empty gcBranchid makes Substring throw, ending in the catch.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "HO")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            lnI = 0;
                            // The non-short-circuit | gives the same result as || here, because
                            // both sides are plain comparisons.
                            if (loVelmera.gaSubbranchho.Length <= 75 | loVelmera.gnIndividuallogin == 1)
                            {
                                lcSubbranch = "AND branchcode IN (";
                                // Builds a literal IN list and stops at the first blank entry. For
                                // example, {"B1","B2",""} gives "AND branchcode IN ('B1','B2')".
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchho.GetUpperBound(0); lnI++)
                                {
                                    lcSubbranch = lcSubbranch + "'" + loVelmera.gaSubbranchho.GetValue(lnI) + "'";
                                    if (lnI + 1 <= loVelmera.gaSubbranchho.GetUpperBound(0))
                                    {
                                        if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranch = lcSubbranch + ",";
                                        }
                                        else
                                        {
                                            lcSubbranch = lcSubbranch + ")";
                                            break;
                                        }
                                    }
                                    else { lcSubbranch = lcSubbranch + ")"; }
                                }
                            }
                            else
                            {
                                // For larger sub-branch sets, both the from and the to account
                                // must appear in the user's bocode rows for this firm.
                                lcSubbranch = "AND gc_fromaccount in ";
                                lcSubbranch = lcSubbranch + " (SELECT chd_branchcode from bocode where f_name='" + loVelmera.gcFirmnumber + "' and u_name='" + loVelmera.gcUserid + "')" +
                                              " AND ";
                                lcSubbranch = lcSubbranch + "gc_toaccount in (SELECT chd_branchcode from bocode where f_name='" + loVelmera.gcFirmnumber + "' and u_name='" + loVelmera.gcUserid + "')";
                            }

                            // The downline condition is built separately and appended after
                            // lcSubbranch, so both restrictions apply together.
                            if (
                                (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1
                                 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1))
                            {
                                lnI = 0;
                                lcSubbranchname = " AND ";
                                lcSubbranchname = lcSubbranchname + " (";
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.GetUpperBound(0); lnI++)
                                {
                                    // Each code gets its own parameter, :subbranchcode0,
                                    // :subbranchcode1 and so on, added before the column is
                                    // chosen, so every emitted reference has a matching parameter.
                                    string lcCodeparameter = ":subbranchcode" + lnI;
                                    loParameters.Add(new OracleParameter("subbranchcode" + lnI, Convert.ToString(loVelmera.gaSubbranchcode.GetValue(lnI))));
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " family_code=" + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " sub_family_code=" + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " dealer_code=" + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " curr_dealer_code=" + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer matches either dealer column against the
                                        // same parameter; binding by name allows one parameter to
                                        // be used twice.
                                        lcSubbranchname = lcSubbranchname + " dealer_code=" + lcCodeparameter + " OR cross_dealer_code = " + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " teamleader_code=" + lcCodeparameter + " OR";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchname = lcSubbranchname + " introducer_code=" + lcCodeparameter + " OR";
                                    }
                                    else
                                    {
                                        lcSubbranchname = lcSubbranchname + " gc_fromaccount=" + lcCodeparameter + " OR";
                                    }

                                    // A blank next entry stops the loop, so codes after the first
                                    // blank are ignored, as in the IN list above.
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.GetUpperBound(0))
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchname = lcSubbranchname + " ";
                                        }
                                        else
                                        {
                                            lcSubbranchname = lcSubbranchname + " ";
                                            break;
                                        }
                                    }
                                }
                                // Replaces the trailing OR with the closing bracket. For example,
                                // " AND  ( family_code=:subbranchcode0 OR
                                // family_code=:subbranchcode1 OR " becomes "...
                                // family_code=:subbranchcode1)".
                                lcSubbranchname = Regex.Replace(lcSubbranchname, @"\s*OR\s*$", ")");
                            }

                        }
                        else
                        {
                            // Without sub-HO access, only rows whose from account is the user's
                            // own branch code are returned.
                            lcSubbranch = "AND gc_fromaccount = '" + loVelmera.gcBranchcode + "'";
                        }
                    }
                }

                // Email and mobile fall back from the transaction row A to the branch master B
                // when A's value is null.
                lcSql = " SELECT TRIM(GC_ACCOUNTNAME) FIRM_NAME," + "\r\n";
                lcSql = lcSql + "TRIM(GC_FROMACCOUNT) FIRM_NUM," + "\r\n";
                lcSql = lcSql + "A.GC_FROMACCOUNT," + "\r\n";
                lcSql = lcSql + "A.DRSCODE," + "\r\n";
                lcSql = lcSql + "A.CLIENTSTATUSNAME," + "\r\n";
                lcSql = lcSql + " COALESCE(A.EMAILID,B.EMAILID) EMAIL," + "\r\n";
                lcSql = lcSql + "COALESCE(A.MOBILE2,B.MOBILE2) MOBILE," + "\r\n";
                lcSql = lcSql + "A.GC_BRANCHCODE CHD_BRANCHCODE," + "\r\n";
                lcSql = lcSql + "NVL(A.GL_RESENTCOUNT,0) GL_RESENTCOUNT," + "\r\n";
                lcSql = lcSql + "B.REGION," + "\r\n";
                lcSql = lcSql + "A.GL_DIGITAL," + "\r\n";
                lcSql = lcSql + "A.C_CATEGORY" + "\r\n";
                lcSql = lcSql + "FROM DRSTRANSACTIONDIGITAL A" + "\r\n";
                lcSql = lcSql + "LEFT JOIN BOMASTER B ON A.GC_FROMACCOUNT = B.BRANCHCODE" + "\r\n";
                lcSql = lcSql + " WHERE A.GFIRM_NUM = :firmnumber";
                // A null firm number is bound as DBNull; the equality test then matches no rows,
                // and the method returns null further down.
                loParameters.Add(new OracleParameter("firmnumber", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                lcSql = lcSql + "\r\n" + "AND A.GL_DIGITAL = 1" + "\r\n";
                lcSql = lcSql + lcSubbranch + lcSubbranchname + "";
                // Rows whose email is null in both tables collapse to '-' and are excluded.
                lcSql = lcSql + "\r\n" + "AND ((A.GL_DIGITAL = 1 AND COALESCE(A.EMAILID,B.EMAILID,'-') <> '-'))" + "\r\n";
                lcSql = lcSql + "\r\n" + tcClientnamefilter;
                lcSql = lcSql + "\r\n";

                // tnIgnoreeconfirm 1 keeps only rows where GL_ECONFIRM is 0 or null, 2 keeps only
                // rows where it is 1, and any other value adds no condition.
                if (tnIgnoreeconfirm == 1)
                {
                    lcSql = lcSql + "AND NVL(A.GL_ECONFIRM,0) = 0" + "\r\n";
                }
                if (tnIgnoreeconfirm == 2)
                {
                    lcSql = lcSql + "AND NVL(A.GL_ECONFIRM,0) = 1" + "\r\n";
                }
                // Each flag set to 1 keeps only rows whose column is 0 or null.
                if (tnIgnoresubbroker == 1)
                {
                    lcSql = lcSql + "AND NVL(A.GL_SUBBROKER,0) = 0" + "\r\n";
                }
                if (tnIgnoreFamily == 1)
                {
                    lcSql = lcSql + "AND NVL(A.GL_FAMILY,0) = 0" + "\r\n";
                }

                lcSql = lcSql + "ORDER BY A.GC_FROMACCOUNT";

                // BindByName is needed because parameters are added in a different order from
                // where they appear in the text, and some appear twice.
                OracleCommand loCommand = new OracleCommand(lcSql, loVelmera.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.AddRange(loParameters.ToArray());
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                int i = loVelmera.moDataadapter.Fill(loClientdigitalfirm);

                // An empty result returns null rather than an empty table, with a message and the
                // connection closed.
                if (loClientdigitalfirm.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No data found in selected criteria";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }

                    return null;
                }

                // "WHERE 1 = 2" returns no rows, so Fill only creates the output columns named in
                // the select list.
                loGlobaldigitalview = new DataTable();
                lcSql = "Select ' 'GFIRM_NUM," + "\r\n";
                lcSql = lcSql + "' 'GFINYEAR," + "\r\n";
                lcSql = lcSql + "'' GL_DRSCODE," + "\r\n";
                lcSql = lcSql + "'' C_CLIENTNAME," + "\r\n";
                lcSql = lcSql + "'' GC_OBJECTID," + "\r\n";
                lcSql = lcSql + "'' GL_DATE_WF," + "\r\n";
                lcSql = lcSql + "'' GC_REMARKS," + "\r\n";
                lcSql = lcSql + "'' GL_BOUNCED," + "\r\n";
                lcSql = lcSql + "'' GL_ISFAILURE," + "\r\n";
                lcSql = lcSql + "'' CATTACH," + "\r\n";
                lcSql = lcSql + "'' GC_VATNO," + "\r\n";
                lcSql = lcSql + "'' GC_CSTNO," + "\r\n";
                lcSql = lcSql + "'' GL_RESENTCOUNT," + "\r\n";
                lcSql = lcSql + "'' GC_EMAILID," + "\r\n";
                lcSql = lcSql + "'' GL_BRANCH_OR_REMISIER," + "\r\n";
                lcSql = lcSql + "'' REGION," + "\r\n";
                lcSql = lcSql + "'' GC_MOBILE," + "\r\n";
                lcSql = lcSql + "'' GC_BRANCHCODE," + "\r\n";
                lcSql = lcSql + "'' GC_FROMACCOUNT," + "\r\n";
                lcSql = lcSql + "'' ATTACH_EXISTS" + "\r\n";
                lcSql = lcSql + " FROM DUAL" + "\r\n";
                lcSql = lcSql + " WHERE 1 = 2";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                int jn = loVelmera.moDataadapter.Fill(loGlobaldigitalview);

                // Builds one output row per client row, in the FROM account order of the main
                // query.
                for (lnI = 0; lnI <= loClientdigitalfirm.Rows.Count - 1; lnI++)
                {
                    string lcAttachpath = string.Empty;
                    // The path has the form tcFilepath\yyyyMMdd\DRSCODE.pdf; for example, DRSCODE
                    // " X1 " is trimmed to "X1.pdf".
                    if (tcDigitalprovider == "BANGREAD")
                    {
                        lcAttachpath = tcFilepath + "\\" + tdTransactiondate.ToString("yyyyMMdd") + "\\" + Convert.ToString(loClientdigitalfirm.Rows[lnI]["DRSCODE"]).Trim() + ".pdf";
                    }
                    else
                    {
                        lcAttachpath = tcFilepath + "\\" + tdTransactiondate.ToString("yyyyMMdd") + "\\" + Convert.ToString(loClientdigitalfirm.Rows[lnI]["DRSCODE"]).Trim() + ".pdf";
                    }

                    DataRow loNewrowdetails = loGlobaldigitalview.NewRow();
                    loNewrowdetails["GFIRM_NUM"] = loVelmera.gcFirmnumber;
                    loNewrowdetails["GFINYEAR"] = loVelmera.gcFinancialyear;
                    loNewrowdetails["GL_DRSCODE"] = loClientdigitalfirm.Rows[lnI]["DRSCODE"];
                    // DataRow column lookup ignores case, so "clientstatusname" finds the
                    // CLIENTSTATUSNAME column.
                    loNewrowdetails["C_CLIENTNAME"] = loClientdigitalfirm.Rows[lnI]["clientstatusname"];
                    loNewrowdetails["GC_OBJECTID"] = "";
                    loNewrowdetails["GL_DATE_WF"] = tdTransactiondate;
                    loNewrowdetails["GC_REMARKS"] = "";
                    loNewrowdetails["GL_BOUNCED"] = "";
                    loNewrowdetails["GL_ISFAILURE"] = 0;
                    loNewrowdetails["CATTACH"] = lcAttachpath;
                    loNewrowdetails["GC_VATNO"] = "";
                    loNewrowdetails["GC_CSTNO"] = "";
                    loNewrowdetails["GL_RESENTCOUNT"] = loClientdigitalfirm.Rows[lnI]["GL_RESENTCOUNT"];
                    loNewrowdetails["GC_EMAILID"] = loClientdigitalfirm.Rows[lnI]["EMAIL"];
                    loNewrowdetails["GL_BRANCH_OR_REMISIER"] = 0;
                    loNewrowdetails["REGION"] = loClientdigitalfirm.Rows[lnI]["REGION"];
                    loNewrowdetails["GC_MOBILE"] = loClientdigitalfirm.Rows[lnI]["MOBILE"];
                    loNewrowdetails["GC_BRANCHCODE"] = loClientdigitalfirm.Rows[lnI]["CHD_BRANCHCODE"];
                    loNewrowdetails["GC_FROMACCOUNT"] = loClientdigitalfirm.Rows[lnI]["GC_FROMACCOUNT"];
                    // File.Exists returns false for a missing file and also for an unreadable or
                    // invalid path, so either case shows "NO".
                    if (File.Exists(lcAttachpath))
                    {
                        loNewrowdetails["ATTACH_EXISTS"] = "YES";
                    }
                    else
                    {
                        loNewrowdetails["ATTACH_EXISTS"] = "NO";
                    }

                    loGlobaldigitalview.Rows.Add(loNewrowdetails);
                }

                // On success the connection is closed before returning the result.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // DefaultView.ToTable returns a new table copy; no sort or filter is set on the
                // view, so it holds the same rows.
                return loGlobaldigitalview.DefaultView.ToTable();
            }
            catch (Exception loException)
            {
                // If the trace holds a ".vb:line" match past its first character, everything after
                // the first "line" text plus five characters is taken as the line number text.
                string lcStackTrace = string.Empty;
                if (Regex.IsMatch(loException.StackTrace, @"[^\s*\\\w*]+\.(vb):line \d*"))
                {
                    if (Regex.Match(loException.StackTrace, @"[^\s*\\\w*]+\.(vb):line \d*").Index > 0)
                    {
                        lcStackTrace = Convert.ToString(loException.StackTrace.Substring(loException.StackTrace.IndexOf("line", 0) + 5));
                    }
                }
                loVelmera.gcErrormessage = "Error: " + loException.Message + Environment.NewLine + "Function Name : " + MethodBase.GetCurrentMethod().Name + "\n" + "Line No" + lcStackTrace;

                // The log entry is keyed by this method's name and carries the SQL built so far;
                // the connection is then closed and null returned.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loException.StackTrace, loVelmera.gcErrormessage, "", "", lcSql);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }
        }

    }
}
