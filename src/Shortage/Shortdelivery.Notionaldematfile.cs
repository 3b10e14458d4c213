/*
 * Produces per-depository text files of order rows for shortage criterion "S" and returns the rows
 * they were built from. After checking the open connection, the process bitness and that each
 * caller filter string is present, it builds branch and user-hierarchy SQL conditions from the
 * settings on loVelmera. It then runs one UNION ALL query over order_processing_history and writes
 * each qualifying row as a comma-separated line. Rows arrive sorted so that those sharing a
 * depository, DP id and settlement number are consecutive, and a new file opens whenever that
 * combination changes. Created paths go into the tblFilename out table, and status text is left in
 * loVelmera.gcErrormessage.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// The four filter strings tcNodelfilter, tcPhysicalfilter, tcDematfilter and
        /// tcSettlementfilter are appended verbatim to the WHERE clause of both query halves. Each
        /// must therefore be SQL text that joins onto the preceding condition. The method closes
        /// the shared connection on every return except the first one, where the connection was
        /// found not open.
        /// </summary>
        public DataTable Notionaldematfile(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, 
            string tcSubstring, string tcShortagecriteria, string tcExchangecode, string tcBooktypecode, int tnStartsettlement, string tcNodelfilter, string tcPhysicalfilter, 
            string tcDematfilter, Velmera.ldclasslibrary loVelmera, string tcSettlementfilter, LdAddon.ldclasslibrary loLdAddon, out DataTable tblFilename,string tcFilepath,DateTime tdTransactiondate)

        {

            // Assigned first so the out parameter is set on every path: it is an empty table on
            // the early returns and null after an exception.
            tblFilename = new DataTable();

            string lcCmdtext = null;
            StreamWriter loStreamWriter = null;

            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connect failed. Please login again.";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused, and the connection is closed first.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
                        loVelmera.gcErrormessage = "Set the Properties Platform Target to x64 and Re-eexecute";                   
                        
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }  
                // Each required filter is checked in turn, and the first empty one ends the call
                // with its own message.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {
                    loVelmera.gcErrormessage = "Please select atleast one settlement...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;

                }
                if (string.IsNullOrEmpty(tcNodelfilter))
                {
                    loVelmera.gcErrormessage = "Please select atleast one Depository...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;

                }
                if (string.IsNullOrEmpty(tcPhysicalfilter))
                {
                    loVelmera.gcErrormessage = "Please select atleast one source...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;


                }
                if (string.IsNullOrEmpty(tcDematfilter))
                {
                    loVelmera.gcErrormessage = "Please select atleast one ISIN...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;


                }
                // Only the "S" criterion is handled here; any other value returns null with a
                // message.
                if (tcShortagecriteria != "S")
                {
                    loVelmera.gcErrormessage = "Please used Notional De Mat Handler for Auction...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;

                }
                var loSettlementmaster = new DataTable();
                loLdAddon.getSettlementmaster(tnDatasessionid, 5,
                    tcExchangecode, tcBooktypecode,
                    tnStartsettlement, DateTime.Now, loVelmera);
                // The code goes on only when the status text starts with "OK". A status shorter
                // than two characters makes Substring throw, which the outer catch handles.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                
                string lcPath;

                // A blank tcFilepath uses the temp folder. The folder is created only when it does
                // not exist, and a failure is logged and ends the call.
                if (tcFilepath.Trim() == "")
                {
                    lcPath = Path.GetTempPath();
                }
                else
                {
                    lcPath = tcFilepath.Trim();
                }

                if (!Directory.Exists(lcPath))
                {
                    try
                    {
                        DirectoryInfo DirInfo = Directory.CreateDirectory(lcPath);
                    }
                    catch (Exception loerr)
                    {
                        loVelmera.gcErrormessage = "Error Creating Environment.. '" + lcPath + "' Please Check the Path you have given";
                        loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loerr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "CDSL", lcCmdtext);

                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }                
               
                string lcBranchcodecond;
                string lcBranchcondj;
                string lcBranchcondb;
                string lcBranchcondu;
                string lcBranchcondd;
                string lcBranchexceptionb;
                int lnI;
                lcBranchcodecond = string.Empty;
                lcBranchcondb = string.Empty;
                lcBranchcondj = string.Empty;
                lcBranchcondu = string.Empty;
                lcBranchcondd = string.Empty;
                lcBranchexceptionb = string.Empty;
                // Branch conditions are built only when gcBranchid starts with "H". Otherwise
                // every condition string stays empty and the query is limited only by firm and the
                // caller's filters.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "00")
                    {
                        // With gnSubho set, access comes from the sub-branch list gaSubbranchho.
                        // Otherwise the else branch restricts to the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            lnI = 1;
                            lcBranchcodecond = " and (OPM.firm_no='" + loVelmera.gcFirmnumber + "'";

                            lcBranchcondj = "(OPM.firm_no=";
                            lcBranchcondb = "(OPM.firm_no=";
                            lcBranchcondd = "(OPM.firm_no=";



                            // A list of at most 75 entries, or an individual login, is written
                            // inline as OR-ed conditions. A longer list is replaced by a subquery
                            // on HOM keyed by firm and user id.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {


                                // Each entry adds "and branchcode" to the current firm group, and
                                // a following non-empty entry opens a new "or firm_no" group. For
                                // entries {"B1","B2",""} and firm F the result is " and
                                // (OPM.firm_no='F' and OPM.branchcode='B1' or OPM.firm_no='F' and
                                // OPM.branchcode='B2')". The blank third entry closes the bracket
                                // and ends the loop. SQL gives AND priority over OR, so each
                                // firm/branch pair stays together. The j, b and d strings are
                                // built in parallel for other aliases.
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcBranchcodecond = lcBranchcodecond + " and OPM.branchcode='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcBranchcondj = lcBranchcondj + " and cbm_id='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcBranchcondb = lcBranchcondb + " and BPM.subbranchho='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcBranchcondd = lcBranchcondd + " and BILM.subbranchho='" + loVelmera.gaSubbranchho[lnI] + "'";

                                    if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[(lnI + 1)].Trim() != string.Empty)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + " or OPM.firm_no='" + loVelmera.gcFirmnumber + "'";
                                            lcBranchcondj = lcBranchcondj + " or ";
                                            lcBranchcondb = lcBranchcondb + " or ";
                                            lcBranchcondd = lcBranchcondd + " or ";
                                        }
                                        else
                                        {
                                            lcBranchcodecond = lcBranchcodecond + ")";
                                            lcBranchcondj = lcBranchcondj + ")";
                                            lcBranchcondb = lcBranchcondb + ")";
                                            lcBranchcondd = lcBranchcondd + ")";

                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcBranchcodecond = " and (OPM.branchcode in(select HOM.branchcode from HOM";
                                lcBranchcodecond = lcBranchcodecond + " where HOM.firm_no='" + loVelmera.gcFirmnumber + "' and HOM.user_id='" + loVelmera.gcUserid + "'";
                                lcBranchcodecond += "))";

                                lcBranchcondj = "(cbm_id in(select HOM.branchcode from HOM";
                                lcBranchcondj = lcBranchcondj + " where HOM.firm_no=" + loVelmera.gcFirmnumber + " and HOM.user_id='" + loVelmera.gcUserid + "'";
                                lcBranchcondj += "))";

                                lcBranchcondb = "(BPM.subbranchho in(select HOM.branchcode from HOM";
                                lcBranchcondb = lcBranchcondb + " where HOM.firm_no=" + loVelmera.gcFirmnumber + " and HOM.user_id='" + loVelmera.gcUserid + "'";
                                lcBranchcondb += "))";

                                lcBranchcondd = "(BILM.subbranchho in(select HOM.branchcode from HOM";
                                lcBranchcondd = lcBranchcondd + " where HOM.firm_no=" + loVelmera.gcFirmnumber + " and HOM.user_id='" + loVelmera.gcUserid + "'";
                                lcBranchcondd += "))";

                            }
                            // When any user-hierarchy flag is set, lcBranchcondu is built the same
                            // way over gaSubbranchcode. The column is chosen by the first flag set
                            // in this order: family, sub-family, dealer, current dealer, cross
                            // dealer, team leader, introducer. When only gnRelationshipfilter is
                            // set, the final else filters on branchcode.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 ||
                               loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1
                               || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                                || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                lcBranchcondu = lcBranchcondu + " and (OPM.firm_no='" + loVelmera.gcFirmnumber + "'";
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.party_code='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.sub_broker='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.subbranchho='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and opm.trader_id='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.subbranchho='" + loVelmera.gaSubbranchcode[lnI] + "' or OPM.trader_id='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.sub_broker='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.trader_id='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else
                                    {
                                        lcBranchcondu = lcBranchcondu + " and OPM.branchcode='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcondu = lcBranchcondu + " or OPM.firm_no='" + loVelmera.gcFirmnumber + "'";

                                        }
                                        else
                                        {
                                            lcBranchcondu = lcBranchcondu + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without the sub-branch setting, the query is tied to the user's own
                            // gcBranchcode.
                            lcBranchcodecond = " and OPM.branchcode='" + loVelmera.gcBranchcode + "'";
                            lcBranchcondj = " and cbm_id='" + loVelmera.gcBranchcode + "'";
                            lcBranchcondb = " and OPM.subbranchho='" + loVelmera.gcBranchcode + "'";
                            lcBranchcondd = " and BILM.subbranchho='" + loVelmera.gcBranchcode + "'";
                        }
                    }
                }

                DataTable loShortdetail = new DataTable();

                // The first half joins orders to active depmaster rows and their Drec entries to
                // pick up the depository, DP id and beneficiary id. The second half takes
                // non-deleted orders whose party has no active depmaster row and fills those
                // columns with empty strings. short_order_id concatenates several parts: "C" plus
                // client_type when present; the order time as mmddyyyyhh24miss, or sysdate when
                // null; order id, company code and exchange; in the first half only, isin_seq
                // zero-padded to 15 digits; and a status letter. It ends with the settlement
                // number's length, the number itself, and the settlement date and order time as
                // yymmddhh24miss. When the settlement filter text is 'N', the length is written as
                // 0 and each timestamp as twelve zeros. The final ORDER BY makes rows for one
                // output file consecutive.
                lcCmdtext = "Select OPM.order_id, bpm.ee_cd,bpm.party_code random_party_code,bpm.party_code,  nvl(drec.trading_ac_no,'')  dpid,nvl(drec.beneficiary_ac_no,'') beneficiaryid," +
                                    "bpm.depository, OPM.isin, OPM.branchcode, OPM.familycode, OPM.party_code," +
                    "OPM.user_id ee_user,OPM.trader_id ee_trader_id,(select BILM.l_regional_code from BILM where BILM.subbranchho=OPM.branchcode) ee_region, OPM.cterm_id ee_cterm_id," +
                    "opm.client_type,opm.client_logintime, OPM.settlement_date, OPM.settlement_no,OPM.ORDER_TIME,OPM.order_date,OPM.bs " +
                    ",(case when opm.client_type IS NOT NULL then 'C' ELSE '' END) || opm.client_type" +
                    " || to_char(nvl(opm.order_time,sysdate),'mmddyyyyhh24miss') || opm.order_id || opm.company_code" +
                    " || opm.exchange || lpad(to_char(bpm.isin_seq),15,'0') || (case when opm.status = 'U' then 'U' else 'N' " +
                    " end)      " +
                    "|| (case when '" + tcSettlementfilter + "' = 'N' then 0 else nvl(LENGTH(opm.settlement_no),0) end )" +
                    "||opm.settlement_no" +
                    "||(case when '" + tcSettlementfilter + "' = 'N' then '000000000000' else to_char(opm.settlement_date,'yymmddhh24miss') end)" +
                    "||(case when '" + tcSettlementfilter + "' = 'N' then '000000000000' else to_char(oPM.order_Time,'yymmddhh24miss') end)" +
                    " short_order_id" +
                    " from isettlements.order_processing_history opm,cdsl.depmaster bpm, CDSLDP.Drec drec " +
                    " where opm.firm_no=bpm.FIRM_NO and opm.party_code=bpm.party_code and bpm.NODE_CD=drec.dpid " +
                    " and bpm.BENEFICAIRYID=drec.beneficiary_ac_no and opm.firm_no='" + loVelmera.gcFirmnumber + "' and " +
                    "' ' || opm.bs||'-'||LTRIM(  bpm.DEPOSITORY) || '-' ||TRIM(opm.ISIN)|| '-' ||LTRIM(opm.party_code)" +
                    " <> ' '  " +
                    "and opm.status<>'D' and BPM.status='Active'" +
                    lcBranchcodecond + lcBranchcondu + tcNodelfilter +
                    tcPhysicalfilter + tcDematfilter + tcSettlementfilter +
                       "  union all Select OPM.order_id,'', OPM.party_code random_party_code,OPM.party_code,  ''  dpid,'' beneficiaryid," +
                                   "'' DEPOSITORY, OPM.isin, OPM.branchcode,OPM.familycode, OPM.party_code, " +
                   "OPM.user_id ee_user," +
                   "OPM.trader_id ee_trader_id,(select BILM.l_regional_code from BILM where BILM.subbranchho=OPM.branchcode) ee_region, OPM.cterm_id ee_cterm_id" +
                   ",opm.client_type,opM.client_logintime,OPM.settlement_date, OPM.settlement_no,OPM.ORDER_TIME,OPM.order_date,OPM.bs " +
                   ",(case when opm.client_type IS NOT NULL then 'C' ELSE '' END) || opm.client_type" +
                   " || TO_CHAR(NVL(OPM.order_time,SYSDATE),'mmddyyyyhh24miss') " +
                   "|| OPM.oRDER_ID || OPM.COMPANY_CODE || OPM.EXCHANGE || " +
                   "(CASE WHEN OPM.status = 'U' THEN 'U' ELSE 'Y' END)||" +
                   "(Case when '" + tcSettlementfilter + "'='N' then 0 else nvl(LENGTH(opm.settlement_no),0) end )" +
                   "||opm.settlement_no" +
                    "||(case when '" + tcSettlementfilter + "' = 'N' then '000000000000' else to_char(opm.settlement_date,'yymmddhh24miss') end)" +
                    "||(case when '" + tcSettlementfilter + "' = 'N' then '000000000000' else to_char(oPM.order_Time,'yymmddhh24miss') end)" +
                   " short_order_id" +
                   " from  isettlements.order_processing_history OPM where opm.firm_no='" + loVelmera.gcFirmnumber + "'" +
                   " and bs||'-'|| isin||'-'||party_code  <> ' ' and not " +
                   "((bs||'-'|| isin||'-'||party_code <> ' ') and exists(select * from CDSL.DEPMASTER bpm Where opm.firm_no=bpm.FIRM_NO and BPM.STATUS='Active' and opm.party_code=bpm.party_code)) and opm.status<>'D'" +
                   lcBranchcodecond + lcBranchcondu + tcNodelfilter +
                   tcPhysicalfilter + tcDematfilter + tcSettlementfilter + " order by depository, dpid, settlement_no";

                loVelmera.moDataadapter = new OracleDataAdapter(lcCmdtext, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loShortdetail);

                // An empty result ends the call with a message, and tblFilename stays empty.
                if (loShortdetail.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Records Found for the Criteria Selected!!" + Environment.NewLine + ", Please check the filter criteria selected";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // Fill gives tblFilename a FILE_NAME column and one row with an empty value, so
                // created paths are listed after that row. The lowercase "file_name" below still
                // matches because column lookup ignores case.
                lcCmdtext = "Select  '' file_name from dual";
                loVelmera.moDataadapter = new OracleDataAdapter(lcCmdtext, loVelmera.gcConn);
                int lnRow = loVelmera.moDataadapter.Fill(tblFilename);

                string lcBrokerCode = null;

                for (int I = 0; I <= loShortdetail.Rows.Count - 1; I++)
                {
                    // The path is the folder, then depository, DP id and the settlement number
                    // read as a whole number, followed by "_", the user id and ".txt". Depository
                    // "X", dpid "12" and settlement "0045" give "X1245_<user>.txt", because the
                    // leading zeros vanish in the conversion. A null or non-numeric settlement_no
                    // throws.
                    string lcfilepath = (lcPath + "\\" + Convert.ToString(loShortdetail.Rows[I]["depository"]).Trim() +
                        Convert.ToString(loShortdetail.Rows[I]["dpid"]).Trim() +
                    Convert.ToInt64(loShortdetail.Rows[I]["settlement_no"]).ToString().Trim() + "_" + loVelmera.gcUserid.Trim() + ".txt");
                    // lcBrokerCode holds the previous row's path. A different path closes the
                    // current writer, opens a new one (overwriting any existing file) and records
                    // the path. This relies on the query's sort to keep each file's rows together.
                    if (lcBrokerCode != lcfilepath)
                    {
                        if (loStreamWriter != null)
                            loStreamWriter.Close();

                        loStreamWriter = new StreamWriter(lcfilepath);
                        lcBrokerCode = lcfilepath;
                        DataRow loFilenamerow;
                        loFilenamerow = tblFilename.NewRow();
                        loFilenamerow["file_name"] = lcfilepath;
                        tblFilename.Rows.Add(loFilenamerow);
                    }

                    if (!string.IsNullOrEmpty(Convert.ToString(loShortdetail.Rows[I]["isin"]).Trim()))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loShortdetail.Rows[I]["party_code"]).Trim()))
                        {
                            // Fields are serial, short_order_id, settlement number, buy/sell flag,
                            // the serial again, the transaction date as yyyyMMdd, the absolute
                            // numeric value of the party code, ISIN and party code, followed by a
                            // trailing comma. A party code of "-123" is written as 123 in the
                            // seventh field, and a non-numeric party code throws.
                            loStreamWriter.WriteLine((I + 1).ToString() + "," +
                                Convert.ToString(loShortdetail.Rows[I]["short_order_id"]).Trim() + "," +
                                (Convert.ToString(loShortdetail.Rows[I]["isin"]).Trim() == "" ? loVelmera.gcFinancialyear.Substring(2, 2) + loVelmera.gcFinancialyear.Substring(7, 2) +
                                Convert.ToString(loShortdetail.Rows[I]["settlement_no"]).Trim().PadLeft(7, '0').Substring(4, 3) : Convert.ToString(loShortdetail.Rows[I]["settlement_no"]).Trim()) + "," +
                                Convert.ToString(loShortdetail.Rows[I]["bs"]).Trim() + "," + (I + 1).ToString() +
                                "," + tdTransactiondate.ToString("yyyyMMdd") + "," + Convert.ToString(Math.Abs(Convert.ToDouble(loShortdetail.Rows[I]["random_party_code"]))) + "," + Convert.ToString(loShortdetail.Rows[I]["isin"]).Trim()
                                + "," + Convert.ToString(loShortdetail.Rows[I]["party_code"]).Trim() + ",");


                        }
                    }
                }

                // Closing the last writer flushes the final file, since earlier writers are closed
                // only when the path changes.
                if (loStreamWriter != null)                
                    loStreamWriter.Close();
                

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // DefaultView has no filter or sort set, so ToTable returns a new table holding
                // every fetched row.
                return loShortdetail.DefaultView.ToTable();
            }
            catch (Exception loerr)
            {
                string lstrace = string.Empty;
                // When the stack trace ends in ":line N", the text after the first ":line "
                // occurrence is kept for the message. Otherwise lstrace stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(loerr.StackTrace, @":line \d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loerr.StackTrace, @":line \d+$").Index > 0)
                        lstrace = Convert.ToString(loerr.StackTrace.Substring(loerr.StackTrace.IndexOf(":line", 0) + 6));
                }
                loVelmera.gcErrormessage = "CSV File Generation Failed: " + loerr.Message + System.Environment.NewLine;
                loVelmera.gcErrormessage = loVelmera.gcErrormessage + "Exception at: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Trace info :" + lstrace;

                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loerr.StackTrace, loVelmera.gcErrormessage, "", "CDSL", lcCmdtext);

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The open writer is closed, while files already written remain on disk even
                // though tblFilename is set to null.
                if (loStreamWriter != null)
                    loStreamWriter.Close();

                tblFilename = null;
                return null;


            }
        }
    }
}
