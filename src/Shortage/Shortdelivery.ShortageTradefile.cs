/*
 * Builds the shortage trade files for one firm and financial year and returns the rows they were
 * written from. ShortageTradefile first checks the connection, process bitness and internal
 * filter. It then puts together a branch filter and a large FAC_TRADES query and runs it. It walks
 * the rows in TRADENUMBER order, opening one output file per trade number and writing one
 * fixed-layout line per buy or sell row. Each file path is recorded in a BIS_TRADEFILES-shaped
 * table returned through tblImportfile. Every exit after the first check closes loVelmera.gcConn,
 * so the caller must reopen it before the next call.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// Shortage Tradefiles for selected count
        /// </summary>
        public DataTable ShortageTradefile(int tnAngleselection, string tcMainstring, string tcSubstring, string tcFilepath, string tcInternalfilter, Velmera.ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, out DataTable tblImportfile, int tnIncludeinternalshort, DateTime tdAuctiondate)
        {
            // Returns the query rows, or null with loVelmera.gcErrormessage set; tblImportfile
            // gets the list of written file paths only on success.
            DataTable BisstkDt;
            tblImportfile = null;
            // StrSql and sw are declared outside the try so the catch block can log the last SQL
            // text and close any open writer.
            string StrSql = null;
            StreamWriter sw = null;
            try
            {
                int i;
                // The connection must already be open; this is the one failure exit that does not
                // close it, since there is nothing to close.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection is Not Open";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is refused, while on a 32-bit OS the check is
                // skipped and the method continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please Run With 64 Bit Process...";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // tcInternalfilter is appended to the WHERE clause verbatim later on, so it cannot
                // be blank and must carry its own leading connector such as " AND ...".
                if (string.IsNullOrEmpty(tcInternalfilter))
                {
                    loVelmera.gcErrormessage = "Internal Filter Is Blank" + System.Environment.NewLine + "Contact Technical Support";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // StrSqlBranch restricts by trade branch and StrSqlBranch2 restricts branch by a
                // UNION of client-code subqueries; both stay empty unless gcBranchid starts with
                // "H" and is not "HO0".
                string StrSqlBranch = string.Empty;
                string StrSqlBranch2 = string.Empty;

                if (loVelmera.gcBranchid.Substring(0, 1).Equals("H"))
                {
                    if (loVelmera.gcBranchid.Equals("HO0") == false)
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            //Subho filter
                            StrSqlBranch = " and (c.trd_brn in (";
                            // Builds a quoted, comma-separated IN list from gaSubbranchho; when
                            // the next element is blank the list is closed with "))" and the loop
                            // stops, so trailing blank slots are ignored.
                            for (i = 0; i < loVelmera.gaSubbranchho.Length; i++)
                            {
                                StrSqlBranch = StrSqlBranch + "'" + EscapeSqlValue(loVelmera.gaSubbranchho[i]) + "'";

                                // True only when a next element exists, i.e. i is not the last
                                // index.
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        StrSqlBranch = StrSqlBranch + ",";
                                    }
                                    else
                                    {
                                        StrSqlBranch = StrSqlBranch + "))";
                                        break;
                                    }
                                }
                            }


                            // The second filter is added only for sub-HO users with one of these
                            // selection flags set. The if-chain checks the flags in a fixed order,
                            // so the first flag set wins. Only the relationship flag set falls
                            // through to the final else, which matches on agent_code.
                            if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) ||
                                (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
                            {
                                int j = 0;
                                StrSqlBranch2 = StrSqlBranch2 + " and (c.trd_brn in (";
                                for (j = 0; j < loVelmera.gaSubbranchcode.Length; j++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        // Each branch adds a subquery of active clients with a PAN
                                        // or passport; the subqueries differ only in which
                                        // client-master column is matched to gaSubbranchcode[j].
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-') and (cm.family_id='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-')  and (cm.sub_family_id='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-') and (CM.FAMILY_ID in (select ba.bad_code  from bah_ahmaster ba) and (cm.Dealer_Code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ) ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-')  and (cm.bal_code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-') and (CM.FAMILY_ID in (select ba.bad_code  from bah_ahmaster ba) and (cm.Dealer_Code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "' or cm.bal_code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ) ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-')  and (cm.teamleader_code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-')  and (cm.introducer_code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }
                                    else
                                    {
                                        StrSqlBranch2 = StrSqlBranch2 + "SELECT DISTINCT CS.CLIENT_CODE  FROM CLIENT_STATUS CS JOIN  CLIENT_MASTER_DP CM ON CM.UCC_CODE = CS.UCC_CODE WHERE CS.CLIENT_STATUS = 'A' AND (NVL(CM.PAN_NO,'-') <> '-' OR NVL(CM.PASSPORT_NO,'-') <> '-')  and (cm.agent_code='" + EscapeSqlValue(loVelmera.gaSubbranchcode[j]) + "') ";
                                    }

                                    // Same closing rule as the first list: subqueries are joined
                                    // by UNION until a blank next code is met, which closes the
                                    // list with "))" and ends the loop.
                                    if (j + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[j + 1].Trim() != string.Empty)
                                        {
                                            StrSqlBranch2 = StrSqlBranch2 + " UNION ";
                                        }
                                        else
                                        {
                                            StrSqlBranch2 = StrSqlBranch2 + "))";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Head-office users without sub-HO access are limited to their own
                            // gcBranchcode.
                            StrSqlBranch = " and (c.trd_brn in ('" + EscapeSqlValue(loVelmera.gcBranchcode) + "'))";
                        }
                    }
                }

                string StrGenPath;


                // A blank tcFilepath sends the output files to the system temp folder.
                if (tcFilepath.Trim() == "")
                {
                    StrGenPath = System.IO.Path.GetTempPath();
                }
                else
                {
                    StrGenPath = tcFilepath.Trim();
                }

                // Creates the output folder when missing; if that fails, the error is logged with
                // the current StrSql and the method returns null after closing the connection.
                if (Directory.Exists(StrGenPath) == false)
                {
                    try
                    {
                        DirectoryInfo di = Directory.CreateDirectory(StrGenPath);
                    }
                    catch (Exception ex)
                    {
                        string lcErrorlocation = string.Empty;
                        if (Regex.IsMatch(ex.StackTrace, @"\\(\w+)\\(\w+)\\(.+)"))
                        {
                            if (Regex.Match(ex.StackTrace, @"\\(\w+)\\(\w+)\\(.+)").Index > 0)
                            {
                                lcErrorlocation = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 6));
                            }
                        }

                        loVelmera.gcErrormessage = "Directory Not Found. " + StrGenPath + " Contact Technical Support";
                        loVelmera.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "Request Exchange",StrSql);

                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                //Inserting the File names
                BisstkDt = new DataTable();

                // The condition 1=2 returns no rows, so Fill only gives BisstkDt the
                // BIS_TRADEFILES columns, including RECEIPTNO used below.
                StrSql = "Select * from BIS_TRADEFILES where 1=2";
                // The adapter is stored on loVelmera.moDataadapter, replacing whatever adapter was
                // held there before.
                loVelmera.moDataadapter = new OracleDataAdapter(StrSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(BisstkDt);

                DataTable myDataTable;
                myDataTable = new DataTable();

                StrSql = string.Empty;
                // TRD_Number joins exchange id, scrip, ISIN and the absolute quantity left-padded
                // to 7 digits, e.g. quantity -25 gives "0000025".
                StrSql = StrSql + "SELECT DISTINCT C.TRD_BRN,C.TRD_SCRIP,D.SCR_EXC_CODE,B.EXC_EXC_ID,TRIM(B.EXC_EXC_ID)||trim(c.trd_scrip)||trim(c.trd_isin)||lpad(to_char(ABS(c.trd_qty)),7,'0') TRD_Number ";
                StrSql = StrSql + ",C.TRD_NO TRADENUMBER,TO_CHAR(C.TRD_DATE,'YYYYMMDD') TRADEDATE,C.TRD_BS BUYSELLFLAG,C.TRD_RATE RATE,C.TRD_QTY PURCHASEQTY,C.TRD_ISIN SCRIPISIN,D.SCR_NAME SCRIPNAME ";
                StrSql = StrSql + ",C.TRD_EXC_REF EXCTRDGREFID,C.TRD_DLV_REF OUTTRDGDLVRYREFID,C.TRD_STATUS ORDERSTATUS,CMD.DP_ID BENCOLDPIDBID,CMD.DP_ID SELLDPIDCLTID,CMD.DP_ID CUSTOMERDPIDBID,CMD.BENEFICIARY_ID CUSTBENFNUMBER ";
                StrSql = StrSql + "FROM FAC_TRADES C ";
                StrSql = StrSql + "INNER JOIN GEN_SEG D ";
                StrSql = StrSql + "ON C.TRD_SCRIP=D.SCR_CODE ";
                StrSql = StrSql + "INNER JOIN GEN_EXC B ";
                StrSql = StrSql + "ON D.SCR_EXC_CODE=B.EXC_CODE ";
                StrSql = StrSql + "LEFT JOIN CLIENT_STATUS CST ON CST.CLIENT_CODE=C.TRD_CODE AND CST.CLIENT_STATUS='A' LEFT JOIN CLIENT_MASTER_DP CMD ON CMD.UCC_CODE=CST.UCC_CODE ";
                // Only trades with no series or series EQ are taken.
                StrSql = StrSql + "WHERE (c.trd_series IS NULL OR c.trd_series='EQ') ";
                // With tnIncludeinternalshort 0, internal trades and TRD_ACD 'I' are excluded.
                // Otherwise TRD_INTERNAL may be N or Y, and the TRD_ACD test always holds because
                // NVL(x,'X') is always in its own IN list.
                if (tnIncludeinternalshort == 0)
                {
                    StrSql = StrSql + "AND NVL(C.TRD_INTERNAL,'N') = 'N' ";
                }
                else
                {
                    StrSql = StrSql + "AND NVL(C.TRD_INTERNAL,'N') IN ('N','Y') ";
                }
                // :firm and :fy are bind variables filled from gcFirmnumber and gcFinancialyear
                // below; TRD_BOOK must be D.
                StrSql = StrSql + "AND ABS(c.trd_qty) > 0 AND (C.TRD_FIRM=:firm) ";
                if (tnIncludeinternalshort == 0)
                {
                    StrSql = StrSql + "AND NVL(C.TRD_ACD,'X') <> 'I' ";
                }
                else
                {
                    StrSql = StrSql + "AND NVL(C.TRD_ACD,'X') IN (NVL(C.TRD_ACD,'X'),'I') ";
                }
                StrSql = StrSql + "AND (C.TRD_BOOK='D') AND (c.trd_fy=:fy)";
                StrSql = StrSql + StrSqlBranch;
                StrSql = StrSql + StrSqlBranch2;
                StrSql = StrSql + tcInternalfilter;
                // In Oracle '' is NULL, so DECODE turns a null close flag into 'X' and such rows
                // pass; only rows flagged 'C' are dropped.
                StrSql = StrSql + " AND DECODE(C.TRD_ACTCLOSEFLAG,'','X',C.TRD_ACTCLOSEFLAG) <> 'C'";
                // Drops trades whose trd_fam equals a digits-only family id of an active client.
                // Families picked by the inner query are kept: active clients with freeze or debit
                // status Z or X and a usable PAN.
                StrSql = StrSql + " and c.trd_fam not in (SELECT DISTINCT  REGEXP_REPLACE(CM.FAMILY_ID, '[^0-9]', '') AS FAMILY_ID FROM CLIENT_MASTER_DP CM, CLIENT_STATUS CS WHERE CS.UCC_CODE=CM.UCC_CODE AND CS.CLIENT_STATUS = 'A' AND CM.FAMILY_ID NOT IN (SELECT  DISTINCT  REGEXP_REPLACE(CMB.FAMILY_ID, '[^0-9]', '') AS FAMILY_ID FROM CLIENT_MASTER_DP CMB, CLIENT_STATUS CSB WHERE CSB.UCC_CODE=CMB.UCC_CODE AND CSB.CLIENT_STATUS = 'A' AND (nvl(CSB.FREEZE_STATUS,'XX')  IN ('Z','X') OR nvl(CSB.DEBIT_STATUS,'XX') IN ('Z','X') )AND (nvl(CMB.PAN_NO,'-')<>'-' AND (CMB.PAN_NO <>'PAN NOT APPLY' AND NVL(CMB.PAN_NO,'-') <>'PANNOTAPPLCBLE'))))";
                // Ordering by TRADENUMBER keeps all rows of one trade together, which the
                // file-switching loop below depends on.
                StrSql = StrSql + " ORDER BY TRADENUMBER";

                OracleCommand loCommand = new OracleCommand(StrSql, loVelmera.gcConn);
                // BindByName makes ODP.NET match parameters to :firm and :fy by name instead of by
                // position.
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("firm", loVelmera.gcFirmnumber));
                loCommand.Parameters.Add(new OracleParameter("fy", loVelmera.gcFinancialyear));
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);

                loVelmera.moDataadapter.Fill(myDataTable);

                // An empty result is reported as "No Shortages Available" and no files are
                // created.
                if (myDataTable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Shortages Available";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // k numbers the lines within one file and is reset for each new file; order is
                // written into every sell line.
                int k = 1;
                string order = "200";
                string TrdNumber = string.Empty;

                for (int j = 0; j <= myDataTable.Rows.Count - 1; j++)
                {
                    // Rows whose TRD_NUMBER is exactly seven zeros produce no file and no line.
                    if (Convert.ToString(myDataTable.Rows[j]["TRD_NUMBER"]) != "0000000")
                    {
                        // A change in TRADENUMBER closes the previous file and opens a new one, so
                        // each trade number gets exactly one file.
                        if (TrdNumber != Convert.ToString(myDataTable.Rows[j]["TRADENUMBER"]))
                        {

                            if (sw != null)
                            {
                                sw.Close();

                            }
                            // The name is trade number + exchange id + trade date (YYYYMMDD read
                            // as a number) + "_" + user id, with extension .SBM for buys and .SSM
                            // otherwise, e.g. trade 501, exchange E1, user U1, buy gives
                            // 501E1<date>_U1.SBM.
                            string filepath = StrGenPath + @"\" + Convert.ToString(myDataTable.Rows[j]["TRADENUMBER"]).Trim() + Convert.ToString(myDataTable.Rows[j]["EXC_EXC_ID"]).Trim() + Convert.ToInt64(myDataTable.Rows[j]["TRADEDATE"]).ToString().Trim() + "_" + loVelmera.gcUserid.Trim() + (Convert.ToString(myDataTable.Rows[j]["BUYSELLFLAG"]).Trim() == "B" ? ".SBM" : ".SSM");
                            // This StreamWriter constructor creates the file or overwrites an
                            // existing one with the same name.
                            sw = new StreamWriter(filepath);
                            TrdNumber = Convert.ToString(myDataTable.Rows[j]["TRADENUMBER"]);
                            k = 1;
                            DataRow dr;
                            // Each opened file adds one RECEIPTNO row holding its full path; these
                            // rows become tblImportfile.
                            dr = BisstkDt.NewRow();
                            dr["RECEIPTNO"] = filepath;
                            BisstkDt.Rows.Add(dr);
                        }
                        string Lcbuysellflag = Convert.ToString(myDataTable.Rows[j]["BUYSELLFLAG"]).Trim();
                        // Buys and sells each write one line and advance k; any other flag writes
                        // nothing, though the file and its RECEIPTNO row may already exist.
                        switch (Lcbuysellflag)
                        {
                            case "B":
                                // The rate is scaled by 10000 and written with default double
                                // formatting, e.g. 12.5 becomes 125000.
                                double purchaserate = Convert.ToDouble(myDataTable.Rows[j]["RATE"]) * 10000;

                                // A blank DP id means the left join to CLIENT_MASTER_DP found no
                                // active client. The whole run stops and the files already written
                                // stay on disk, but tblImportfile is returned as null.
                                if (string.IsNullOrEmpty(Convert.ToString(myDataTable.Rows[j]["BENCOLDPIDBID"])) == true)
                                {
                                    if (sw != null)
                                    {

                                        sw.Close();
                                    }
                                    tblImportfile = null;
                                    loVelmera.gcErrormessage = "Check the Client Status :" + Convert.ToString(myDataTable.Rows[j]["SCRIPNAME"]);
                                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        loVelmera.gcConn.Close();
                                    }
                                    return null;
                                }

                                // The buy line is a fixed concatenation; the quantity is written
                                // as its absolute value (-25 gives 25), the unpadded k is written
                                // twice, and a positive quantity writes "B" while any other writes
                                // "SETTLED".
                                sw.WriteLine(Convert.ToString(myDataTable.Rows[j]["BENCOLDPIDBID"]).Trim() + "00" + Convert.ToString(myDataTable.Rows[j]["CUSTBENFNUMBER"]).Trim() + "00" + tdAuctiondate.ToString("yyyyMMdd") + k.ToString().Trim() + "00" + purchaserate.ToString().Trim() + "00" + (Convert.ToString(System.Math.Abs(Convert.ToDouble(myDataTable.Rows[j]["PURCHASEQTY"])))).Trim() + "200" + tdAuctiondate.ToString("yyyyMMdd") + "00" + Convert.ToString(myDataTable.Rows[j]["SCRIPISIN"]).Trim() + "00" + (Convert.ToDouble(myDataTable.Rows[j]["PURCHASEQTY"]) > 0 ? "B" : "SETTLED") + "201" + tdAuctiondate.ToString("yyyyMMdd") + k.ToString().Trim() + "2040000003" + Convert.ToString(myDataTable.Rows[j]["EXCTRDGREFID"]));
                                k++;
                                break;

                            case "S":
                                // Same abort rule as for buys, checked on the seller DP id.
                                if (string.IsNullOrEmpty(Convert.ToString(myDataTable.Rows[j]["SELLDPIDCLTID"])) == true)
                                {
                                    if (sw != null)
                                    {

                                        sw.Close();
                                    }
                                    tblImportfile = null;
                                    loVelmera.gcErrormessage = "Check the Client Status :" + Convert.ToString(myDataTable.Rows[j]["SCRIPNAME"]);
                                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                                    {
                                        loVelmera.gcConn.Close();
                                    }
                                    return null;
                                }

                                // The sell line pads k to seven digits (3 gives 0000003), writes
                                // "NEW" for a positive quantity and "SETTLED" otherwise, and mixes
                                // the auction date with today's date from DateTime.Now.
                                sw.WriteLine(tdAuctiondate.ToString("yyyyMMdd") +
                                             k.ToString().PadLeft(7, '0') +
                                             "8600" + Convert.ToString(myDataTable.Rows[j]["SELLDPIDCLTID"]) + "00" +
                                             Convert.ToString(myDataTable.Rows[j]["CUSTOMERDPIDBID"]) + "00" +
                                             Convert.ToString(myDataTable.Rows[j]["CUSTBENFNUMBER"]) + "200" +
                                             order + "00" +
                                             (Convert.ToDouble(myDataTable.Rows[j]["PURCHASEQTY"]) > 0 ? "NEW" : "SETTLED") + "00" +
                                             (Convert.ToString(System.Math.Abs(Convert.ToDouble(myDataTable.Rows[j]["PURCHASEQTY"])))).Trim() + "00" +
                                             Convert.ToString(myDataTable.Rows[j]["OUTTRDGDLVRYREFID"]).Trim() + "201" +
                                             Convert.ToString(myDataTable.Rows[j]["SCRIPISIN"]).Trim() + "00" +
                                             Convert.ToString(myDataTable.Rows[j]["ORDERSTATUS"]).Trim() + "201" +
                                             tdAuctiondate.ToString("yyyyMMdd") + "Request Exchange" +
                                             DateTime.Now.ToString("yyyyMMdd") + "00" +
                                             tdAuctiondate.ToString("yyyyMMdd") + "Request Exchange" +
                                             DateTime.Now.ToString("yyyyMMdd") + "00" +
                                             tdAuctiondate.ToString("yyyyMMdd") +
                                             k.ToString().PadLeft(7, '0') +
                                             "202" +
                                             tdAuctiondate.ToString("yyyyMMdd") + "Request Exchange" +
                                             DateTime.Now.ToString("yyyyMMdd") + "00" +
                                             Convert.ToString(myDataTable.Rows[j]["EXCTRDGREFID"]) +
                                             "204");
                                k++;
                                break;

                            default:

                                break;
                        }

                    }
                }

                // Closes the file of the last trade number, which the loop leaves open.
                if (sw != null)
                {

                    sw.Close();
                }

                // tblImportfile is set only here, after every file has been written and closed.
                tblImportfile = BisstkDt;


                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // DefaultView has no filter or sort applied, so ToTable returns a copy of all
                // query rows in query order.
                return myDataTable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                // When the stack trace holds a backslash-separated path that does not start at
                // position 0, the location text is taken from 6 characters past the first " in ".
                string lcErrorlocation = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"\\(\w+)\\(\w+)\\(.+)"))
                {
                    if (Regex.Match(ex.StackTrace, @"\\(\w+)\\(\w+)\\(.+)").Index > 0)
                    {
                        lcErrorlocation = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 6));
                    }
                }
                // The message and the error log record the method name, the location text and the
                // last StrSql; the firm number is logged as empty here.
                loVelmera.gcErrormessage = "Error-" + ex.Message + Environment.NewLine + "Error in " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "," + lcErrorlocation;
                loVelmera.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, string.Empty,"Request Exchange",StrSql);
                // Any open writer is closed and the connection is closed before returning null;
                // tblImportfile stays null unless the failure happened after it was assigned.
                if (sw != null)
                {
                    sw.Close();
                }
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }
        }
    }
}
