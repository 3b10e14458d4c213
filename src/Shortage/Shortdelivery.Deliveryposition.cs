/*
 * Builds one Oracle UNION ALL query that gathers delivery position rows for a firm from four
 * views, runs it on the shared connection held by loVelmera, and returns the rows as a DataTable.
 * On any failed check or exception it returns null and leaves the reason in
 * loVelmera.gcErrormessage. Deliveryposition first checks the connection, the process bitness and
 * the mandatory filter strings. It then escapes the range bounds through Sqlvalue, builds client,
 * scrip and branch condition fragments, and picks one of two query shapes by tnAngleselection.
 * Every exit after the first check closes the connection, so the caller must open it again before
 * each call.
 */
#region

using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using Velmera;
#endregion
namespace Shortage
{
    public partial class Shortdelivery
    {
        #region PosotionRegister
        /// <summary>
        /// tnAngleselection 1 or 2 takes the first SELECT from the position view, and any other
        /// value takes it from the exchange view; 3 also switches several column names in the
        /// fragments. The settlement, physical and demat filters are raw SQL tails placed straight
        /// after a part's firm condition, so each must start with its own connective. Range bounds
        /// work in pairs: a range only takes effect when both ends are non-empty.
        /// </summary>
        public DataTable Deliveryposition(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, string tcNodelfilter, string tcPhysicalfilter, string tcDematfilter,
                    ldclasslibrary loVelmera, string tcSettlementfilter, string tcClientfilter, string tcScripfilter, string tcStartclientname, string tcEndclientname, string tcStartclientcode,
                    string tcEndclientcode, string tcStartscripcode, string tcEndscripcode, string tcStartscripname, string tcEndscripname)
        {
            // Declared outside the try so the catch block can hand the query text, whole or partly
            // built, to the error log.
            string lcQuery = null;

            try
            {

                // This is the only early exit that leaves the connection alone, because the
                // connection is not open at this point. Nothing else is checked before it.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {

                    // The caller reads this message after getting null back; no exception reaches
                    // the caller.
                    loVelmera.gcErrormessage = "Please Contact Admin: Error Code 1";
                    return null;
                }

                // Rejects a 32-bit process running on a 64-bit OS. The connection is closed before
                // null is returned, as in every later exit.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {

                    loVelmera.gcErrormessage = "64 Bit to 32 Bit application usage not supported. Please Contact Admin: Error Code 205";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                // The settlement tail goes into the WHERE of the first union part in both query
                // shapes. Null or empty stops the call here with code 326.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {

                    loVelmera.gcErrormessage = "Settlement filter empty. Contact Admin: Error Code 326";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                // Checked for null or empty like the other mandatory filters. On failure the
                // connection is closed and null is returned.
                if (string.IsNullOrEmpty(tcNodelfilter))
                {

                    loVelmera.gcErrormessage = "Node filter condition found empty - Contact Quillon Support : Error Code 411";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;

                }

                // The physical tail feeds the WHERE of both the physical-file part and the last
                // part, in both query shapes.
                if (string.IsNullOrEmpty(tcPhysicalfilter))
                {

                    loVelmera.gcErrormessage = "Physical filter condition found empty - Contact Quillon Support : Error Code 498";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;

                }

                // The demat tail feeds only the second SELECT, which reads the demat view, in both
                // shapes.
                if (string.IsNullOrEmpty(tcDematfilter))
                {

                    loVelmera.gcErrormessage = "Demat filter condition found empty - Contact Quillon Support : Error Code 593";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;

                }

                // Each bound goes through Sqlvalue, which doubles embedded single quotes before
                // the value is placed between quotes in the SQL text. For example, O'Neil becomes
                // O''Neil and the database reads it back as O'Neil. Null stays null, so the
                // IsNullOrEmpty tests below still treat a missing bound as absent.
                tcStartclientcode = Sqlvalue(tcStartclientcode);
                tcEndclientcode = Sqlvalue(tcEndclientcode);
                tcStartclientname = Sqlvalue(tcStartclientname);
                tcEndclientname = Sqlvalue(tcEndclientname);
                tcStartscripcode = Sqlvalue(tcStartscripcode);
                tcEndscripcode = Sqlvalue(tcEndscripcode);
                tcStartscripname = Sqlvalue(tcStartscripname);
                tcEndscripname = Sqlvalue(tcEndscripname);

                // These are three pairs of fragments, one pair per target. Main goes to the first
                // SELECT, aliased D. Sub goes to the demat part. Nsdl goes to the physical part
                // and the last part. Each starts empty, so a filter that is not set adds nothing
                // to the SQL.
                string lcMaingetclientfilter = string.Empty;
                string lcMaingetscripfilter = string.Empty;
                string lcSubgetclientfilter = string.Empty;
                string lcSubgetscripfilter = string.Empty;
                string lcNsdlclientfilter = string.Empty;
                string lcNsdlscripfilter = string.Empty;

                //client 



                if (tcClientfilter != string.Empty)
                {
                    // Angle 3 reads a view whose client column is client_code under alias d; the
                    // other angles filter d.party_code.
                    if (tnAngleselection == 3)
                        lcMaingetclientfilter = "and d.client_code " + tcClientfilter.Replace("|", "'") + "";
                    else
                        lcMaingetclientfilter = "and d.party_code " + tcClientfilter.Replace("|", "'") + "";

                    // The demat view filters on its own party_code. The physical and last views
                    // match on PARTY_BROKER_ID and fall back to party_code through nvl when it is
                    // null.
                    lcSubgetclientfilter = "and  party_code " + tcClientfilter.Replace("|", "'") + "";
                    lcNsdlclientfilter = "and  (nvl(a.PARTY_BROKER_ID,a.party_code)) " + tcClientfilter.Replace("|", "'") + "";
                }

                //Range

                if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                {
                    // The angle-3 column name matches the list filter above, so the list and the
                    // range restrict the same column.
                    if (tnAngleselection == 3)
                        lcMaingetclientfilter = lcMaingetclientfilter + "and d.client_code >= '" + tcStartclientcode + "' and d.client_code <= '" + tcEndclientcode + "' ";
                    else
                        lcMaingetclientfilter = lcMaingetclientfilter + "and d.party_code >= '" + tcStartclientcode + "' and d.party_code <= '" + tcEndclientcode + "' ";

                    // The demat fragment repeats the range on party_code, without an alias.
                    lcSubgetclientfilter = lcSubgetclientfilter + "and party_code >= '" + tcStartclientcode + "' and party_code <= '" + tcEndclientcode + "' ";
                    // The physical and last views compare the range on a.cltdpid rather than on
                    // the broker-id expression used by the list filter.
                    lcNsdlclientfilter = lcNsdlclientfilter + "and a.cltdpid>= '" + tcStartclientcode + "' and a.cltdpid <= '" + tcEndclientcode + "' ";
                }
                //name
                if (!string.IsNullOrEmpty(tcStartclientname))
                {
                    if (!string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcMaingetclientfilter = lcMaingetclientfilter + "and long_name >= '" + tcStartclientname + "' and long_name <= '" + tcEndclientname + "' ";
                        lcSubgetclientfilter = lcSubgetclientfilter + "and long_name >= '" + tcStartclientname + "' and long_name <= '" + tcEndclientname + "' ";
                        lcNsdlclientfilter = lcNsdlclientfilter + "and long_name >= '" + tcStartclientname + "' and long_name <= '" + tcEndclientname + "' ";

                    }
                }




                //Scrip
                if (tcScripfilter != string.Empty)
                {
                    // Angle 3 filters d.scripcode and the other angles filter d.scrip_Cd, in step
                    // with the client column switch above.
                    if (tnAngleselection == 3)
                        lcMaingetscripfilter = "and d.scripcode " + tcScripfilter.Replace("|", "'") + "";
                    else
                        lcMaingetscripfilter = "and d.scrip_Cd " + tcScripfilter.Replace("|", "'") + "";

                    // The demat view filters its Scrip_Cd column directly.
                    lcSubgetscripfilter = "and Scrip_Cd " + tcScripfilter.Replace("|", "'") + "";
                    // The physical and last views match the scrip list on a.isin_code instead of a
                    // scrip code.
                    lcNsdlscripfilter = " and a.isin_code " + tcScripfilter.Replace("|", "'") + "";

                }
                //Range
                if (!string.IsNullOrEmpty(tcStartscripcode))
                {
                    if (!string.IsNullOrEmpty(tcEndscripcode))
                    {
                        // The column choice follows the same angle-3 rule as the scrip list
                        // filter.
                        if (tnAngleselection == 3)
                            lcMaingetscripfilter = lcMaingetscripfilter + "and d.scripcode >= '" + tcStartscripcode + "' and d.scripcode <= '" + tcEndscripcode + "' ";
                        else
                            lcMaingetscripfilter = lcMaingetscripfilter + "and d.scrip_Cd >= '" + tcStartscripcode + "' and d.scrip_Cd <= '" + tcEndscripcode + "' ";

                        lcSubgetscripfilter = lcSubgetscripfilter + "and Scrip_Cd >= '" + tcStartscripcode + "' and Scrip_Cd <= '" + tcEndscripcode + "' ";
                        // The physical and last views apply the scrip-code bounds to a.isin_code.
                        lcNsdlscripfilter = lcNsdlscripfilter + "and a.isin_code >= '" + tcStartscripcode + "' and a.isin_code <= '" + tcEndscripcode + "' ";

                    }
                }
                //name
                if(!string.IsNullOrEmpty(tcStartscripname) && !string.IsNullOrEmpty(tcEndscripname))
                {
                    lcMaingetscripfilter = lcMaingetscripfilter + "and scrip_name >= '" + tcStartscripname + "' and scrip_name <= '" + tcEndscripname + "' ";
                    lcSubgetscripfilter = lcSubgetscripfilter + "and scrip_name >= '" + tcStartscripname + "' and scrip_name <= '" + tcEndscripname + "' ";
                    lcNsdlscripfilter = lcNsdlscripfilter + "and scrip_name >= '" + tcStartscripname + "' and scrip_name <= '" + tcEndscripname + "' ";


                }
                // lcsubBranchFilterNsdl and lcstrSettfil go to the first SELECT. lcSubBranchfilter
                // goes to the demat part. lcBasestrFilt goes to the demat, physical and last
                // parts. All four stay empty unless the branch id starts with H and is not HO, so
                // other users get no branch restriction from this code.
                string lcstrSettfil = string.Empty;
                string lcSubBranchfilter = string.Empty;
                string lcsubBranchFilterNsdl = string.Empty;
                string lcBasestrFilt = string.Empty;

                // Substring(0, 1) needs a non-empty branch id; an empty one throws and ends in the
                // catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "HO")
                    {
                        // gnSubho equal to 1 builds IN lists from gaSubbranchho; any other value
                        // restricts to the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)//Sub BRanch
                        {
                            int j = 1;
                            // All three lists are opened here and filled with the same branch
                            // codes in the loop below.
                            lcsubBranchFilterNsdl = "and d.participantcode in (";
                            lcSubBranchfilter = "and branch_cd in (";
                            lcBasestrFilt = "and branch_cd in (";

                            // Each entry is quoted and appended. A comma follows when the next
                            // entry is non-blank; a closing parenthesis and a break follow when it
                            // is blank. Blank entries therefore mark the end of the list. Entries
                            // B1, B2 and a blank give and branch_cd in ('B1' ,'B2' ) and stop
                            // before the blank.
                            for (j = 0; j <= loVelmera.gaSubbranchho.Length - 1; j++)
                            {
                                if (tnAngleselection == 3)
                                    lcsubBranchFilterNsdl = lcsubBranchFilterNsdl + "'" + loVelmera.gaSubbranchho[j] + "' ";
                                else
                                    lcsubBranchFilterNsdl = lcsubBranchFilterNsdl + "'" + loVelmera.gaSubbranchho[j] + "' ";
                                lcSubBranchfilter = lcSubBranchfilter + "'" + loVelmera.gaSubbranchho[j] + "' ";
                                lcBasestrFilt = lcBasestrFilt + "'" + loVelmera.gaSubbranchho[j] + "' ";

                                // This bounds test keeps j + 1 inside the array before the next
                                // entry is trimmed and read.
                                if ((j + 1) <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[j + 1].Trim() != string.Empty)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + ",";
                                        lcsubBranchFilterNsdl = lcsubBranchFilterNsdl + ",";
                                        lcBasestrFilt = lcBasestrFilt + ",";

                                    }
                                    else
                                    {
                                        // All three lists are closed together, so they always hold
                                        // the same codes.
                                        lcSubBranchfilter = lcSubBranchfilter + ")";
                                        lcsubBranchFilterNsdl = lcsubBranchFilterNsdl + ")";
                                        lcBasestrFilt = lcBasestrFilt + ")";

                                        break;
                                    }
                                }
                            }
                            // The sett_mst list is built only when at least one of these eight
                            // hierarchy flags equals 1.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                j = 0;
                                // The list opens as in( with no space and is appended after the
                                // branch fragment in the first SELECT.
                                lcstrSettfil = lcstrSettfil + "and sett_mst in(";
                                // Walks gaSubbranchcode with the same comma and blank-terminator
                                // rule as the branch lists. The first flag set in the else-if
                                // chain decides what text is added for each entry.
                                for (j = 0; j <= loVelmera.gaSubbranchcode.Length - 1; j++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // When the cross-dealer flag is the first set flag in the
                                        // chain, each code is added twice, as 'X','X'.
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "','" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }
                                    else
                                    {
                                        // Reached only when the relationship flag is the sole one
                                        // set, because the outer test guarantees that at least one
                                        // of the eight flags is 1.
                                        lcstrSettfil = lcstrSettfil + "'" + loVelmera.gaSubbranchcode[j] + "' ";
                                    }


                                    // Same closing rule as the branch lists: a comma before a
                                    // non-blank next code, and a closing parenthesis and stop
                                    // before a blank one.
                                    if ((j + 1) <= loVelmera.gaSubbranchcode.Length - 1)
                                    {

                                        if (loVelmera.gaSubbranchcode[j + 1].Trim() != string.Empty)
                                        {

                                            lcstrSettfil = lcstrSettfil + ",";
                                        }
                                        else
                                        {
                                            lcstrSettfil = lcstrSettfil + ")";
                                            break;

                                        }
                                    }

                                }

                            }
                        }
                        else//if Main Ho or Branch
                        {
                            // In the single-branch case, angle 3 compares unqualified
                            // participantcode and the other angles compare D.Participantcode.
                            if (tnAngleselection == 3)
                                lcsubBranchFilterNsdl = "and participantcode = '" + loVelmera.gcBranchcode + "' ";
                            else
                                lcsubBranchFilterNsdl = "and D.Participantcode = '" + loVelmera.gcBranchcode + "' ";
                            // The demat, physical and last parts match the same gcBranchcode on
                            // their branch_cd column.
                            lcSubBranchfilter = "and branch_cd = '" + loVelmera.gcBranchcode + "' ";
                            lcBasestrFilt = "and branch_cd = '" + loVelmera.gcBranchcode + "' ";

                        }
                    }
                }



                // Receives the rows from the adapter Fill near the end of the try block.
                DataTable loRetuntable = new DataTable();

                // Angles 1 and 2 read the first SELECT from vw_position; any other angle reads it
                // from vw_brkmt_delivery_nit. The demat, physical and last SELECTs are the same
                // text in both shapes.
                if (tnAngleselection == 1 || tnAngleselection == 2)
                {
                    //First Common String
                    lcQuery = "Select SEGMENT,nvl(SOURCE,'Sutira') SOURCE,STATEMENT_TYPE,DATA_TYPE, ";
                    // UNION ALL pairs columns by position, so every SELECT must list the same
                    // number of columns in the same order. The result column names come from this
                    // first SELECT. Adding, removing or moving a column therefore means changing
                    // all four parts of this shape in step.
                    lcQuery = lcQuery + "BRANCH_GROUP,BRANCH_HIERARCHY_LEVEL, BRANCH_CODE, BRANCH_NAME,CLIENT_CODE, PARTY_CODE,'Yes' Online, ";
                    lcQuery = lcQuery + "CLIENT_NAME, nvl(UCC_CODE, CLIENT_CODE) UCC_CODE,  FAMILY_CODE,  SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  DEALER_CODE,  DEALER_NAME,  CROSS_DEALER_CODE, ";
                    lcQuery = lcQuery + "CROSS_DEALER_NAME, COMPLIANCE_CODE, COMPLIANCE_NAME, BRANCH_MANAGER_CODE, ";
                    lcQuery = lcQuery + "BRANCH_MAN_NAME, RELATIONSHIP_CODE, RELATIONSHIP_MGR_NAME, INTRODUCER_CODE,";
                    lcQuery = lcQuery + "INTRODUCER_NAME,INTReffrenceNumber,ScripPriceSeries, ScripPriceDate, Settlement_number, TRADE_DATE, SETTLEMENT_END_DATE, PAYOUT_DATE,  SCRIP_CD,";
                    lcQuery = lcQuery + "SCRIPPRICE, BROKER_COST_AMT,  BILLABLE_STATEMENT,  SPLIT_STATEMENT,  BANKCODE,  BANK_NAME,  BSEMemberCode,BSEMemberName, ";
                    lcQuery = lcQuery + "CMBPID,STATEMENTTYPE,  MEMBER_CODE,  MEMBER_NAME,  OLD_MEMBER_NAME, HEAD_BROKER,HEAD_BROKER_NAME,HO_CODE,HO_NAME,  CLIENT_BROKER_ID, CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "SCRIP_GROUP, SEG_SCRIP_TYPE, SCRIP_GRP_CAT, SCRIP_ISSUER, SCRIP_SERIES, scrip_name,  ISIN_CODE,  BSE_SEC_CD, NSE_SEC_CD, ";
                    lcQuery = lcQuery + "VAT_FLG, VAT_REGD, SERVICE_TAX,   EXCH_TURNOVER_TAX, SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES, SEBI_TURNOVER_FEES, OTHER_CHRG_SERVICE_TAX,  ";
                    lcQuery = lcQuery + "LEVY_DESCRIPTION, EXCH_TURNOVER, EXCH_CODE, EXCH_DESCRIPTION,  EXCH_ACTIVE_YN, SEBI_REG_NO, EXCH_REG_NO,  comm_rate, comm_amt, ";
                    lcQuery = lcQuery + "STT_RATE , ";
                    // For STATEMENT_TYPE C, STT_AMT is computed: transaction amount minus the
                    // exchange-currency tax plus levies, with nulls in the last two read as 0. For
                    // example, 1000 - 50 + 20 gives 970, and a null tax gives 1020. Other types
                    // return the stored STT_AMT.
                    lcQuery = lcQuery + "CASE WHEN D.STATEMENT_TYPE = 'C' THEN TRANSACTION_AMOUNT-NVL(TAX_AMT_EXCH_CURR,0)+NVL(LEVIES_AMOUNT,0) ELSE STT_AMT END STT_AMT, ";
                    lcQuery = lcQuery + "CESS_RATE, cess_amt, SURCHARGEs_AMOUNT, EDUCATIONAL_CESS_AMT, SHECESS_AMOUNT,POACHING_AMOUNT, SERVICE_TAX_CGST, SERVICE_TAX_SGST, ";
                    lcQuery = lcQuery + "SERVICE_TAX_IGST, SERVICE_TAX_UTGST, SERVICE_TAX_CESS, SERVICE_TAX_OTH_STATE,";

                    lcQuery = lcQuery + "LEVIES_CGST, LEVIES_SGST, LEVIES_IGST, LEVIES_UTGST, LEVIES_CESS, LEVIES_OTH_STATE,  NETTINGRATE, DEBIT_QTY, CREDIT_QTY,  ";
                    lcQuery = lcQuery + "OPEN_TO_SETT, OPEN_TO_SETT_FOR_DP, SALE_TO_OTH_DP, BUY_FOR_TRADING_DP, BUY_FOR_INVESTOR_DP, BUY_BY_OTH_DP, OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "ADD_BAL_BY_MEMBER, TOTAL_BAL_BY_MEMBER, PAYIN_AP_PROV, PAYIN_AC_PROV,OTHER_EXCHANGES_CHA, Deposit_start_no, Deposit_end_no,CHEQUENO, ";
                    lcQuery = lcQuery + "CHEQUE_CERTIFICATE_NO,CHEQUE_CERT_TYPE, OPENING_BALANCE, DEPOSIT, WITHDRAWAL, CLOSING_BALANCE,BOP, ";
                    lcQuery = lcQuery + "TOTAL_DEBITS, TOTAL_CREDITS, MARGIN_PLEDGE_NEED, MARGIN_PLEDGE_SET, EOD_BAL_PLEDGED, MARGIN_PLEDGE_AVAIL,ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "CGST, SGST, IGST, UTGST, OTH_STATE_TAX, CESS, SPECIAL_LEVI, HANDLING_CHARGES,LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "SAUDA_AMT, NBROK, Online_BROKERAGE, Ins_Charges, ONLINE_BROKERAGE, ona_INSTR_CHARGES,ona_BROKER_COST, DIREACT_BANK_NAME, DEPOSITORY_ID, ";
                    lcQuery = lcQuery + "DEL_NO,NSE_SEB_INC_FEE_AMT, CB_FLAG, INTER_SETT_END_DATE,INDIAN_CO_CODE,CL_CODE,SAUDA_DATE,MARGIN_AMOUNT,INCR_VAL,SCHEMECODE,TRNX_TYPE,ACCTTYPE, ";
                    lcQuery = lcQuery + "COVER_ORDER_FLG,NSE_INTER_SETT_END_DATE, INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "DPID,BILLED ";
                    lcQuery = lcQuery + "from vw_position D ";
                    // The firm condition always opens the WHERE. The settlement tail follows
                    // directly, then the branch, sett_mst, scrip and client fragments, each
                    // starting with its own and.
                    lcQuery = lcQuery + "WHERE  D.FIRM_NAME=  '" + loVelmera.gcFirmnumber + "' " + tcSettlementfilter;
                    // The space stops the branch fragment from running into the end of the
                    // settlement tail.
                    lcQuery = lcQuery + " " + lcsubBranchFilterNsdl + lcstrSettfil;
                    lcQuery = lcQuery + " " + lcMaingetscripfilter + lcMaingetclientfilter;

                    //Second Part
                    lcQuery = lcQuery + "union all ";
                    // The second part reads demat records. Fields this view lacks are filled with
                    // literal zeros, blanks or NA so its columns line up with the first SELECT.
                    lcQuery = lcQuery + "Select 'DP' SEGMENT, 'Sutira Dematfile' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,  ";
                    lcQuery = lcQuery + "'NA' BRANCH_GROUP, 'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,  ";
                    lcQuery = lcQuery + "a.party_code  CLIENT_CODE, a.party_code PARTY_CODE,'Yes' Online, ";
                    lcQuery = lcQuery + "   long_name CLIENT_NAME, party_code UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE, ";
                    lcQuery = lcQuery + "'' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' ";
                    lcQuery = lcQuery + "BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME, '' INTRODUCER_CODE,'' INTRODUCER_NAME,'' INTReffrenceNumber, ";
                    lcQuery = lcQuery + "'NA' ScripPriceSeries, '01-jan-1900' ScripPriceDate, 'NA' Settlement_number, '01-jan-1900' TRADE_DATE, '01-jan-1900' SETTLEMENT_END_DATE, '01-jan-1900' PAYOUT_DATE,  scrip_cd  SCRIP_CD, ";
                    lcQuery = lcQuery + "0 SCRIPPRICE, 0 BROKER_COST_AMT,  0 BILLABLE_STATEMENT,  0 SPLIT_STATEMENT,  '' BANKCODE,  '' BANK_NAME,  '' BSEMemberCode,'' BSEMemberName,   ";
                    // CMBPID joins member code and sub broker with a slash, giving
                    // member_code/sub_broker.
                    lcQuery = lcQuery + "                                                             member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, 'Unknown' MEMBER_NAME,  'Unknown' OLD_MEMBER_NAME,'' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'' SCRIP_GROUP, '' SEG_SCRIP_TYPE, '' SCRIP_GRP_CAT, '' SCRIP_ISSUER, '' SCRIP_SERIES, '' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, ";
                    lcQuery = lcQuery + "0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX,  ";
                    lcQuery = lcQuery + "'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt, ";
                    lcQuery = lcQuery + "0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, ";
                    lcQuery = lcQuery + "0 SERVICE_TAX_IGST, '0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, ";
                    // DEBIT_QTY and CREDIT_QTY are text here: the demat total prefixed with D or
                    // C, so a total of 500 gives D500 and C500.
                    lcQuery = lcQuery + "'0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, 'D' ||total_dmat_qty  DEBIT_QTY, 'C' ||total_dmat_qty  CREDIT_QTY,  ";
                    lcQuery = lcQuery + "0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, ";
                    lcQuery = lcQuery + "'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, ";
                    // TOTAL_DEBITS and TOTAL_CREDITS both carry the plain demat total, unprefixed.
                    lcQuery = lcQuery + "TOTAL_DMAT_QTY TOTAL_DEBITS, TOTAL_DMAT_QTY TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, ";
                    lcQuery = lcQuery + "'' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_demat_mst A ";
                    // The demat part filters by firm and tcDematfilter, then by both branch
                    // fragments, then by the Sub client and scrip fragments.
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcDematfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcSubBranchfilter;
                    lcQuery = lcQuery + " " + lcSubgetclientfilter + lcSubgetscripfilter;

                    //Third Part
                    lcQuery = lcQuery + "union all ";

                    // The third part reads the physical-file view with the same column layout. Its
                    // date columns are sysdate, its series and settlement number are fixed text,
                    // and its quantity and total columns are the text 0.
                    lcQuery = lcQuery + "select 'DP' SEGMENT, 'Sutira Physicalfile' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,     'NA' BRANCH_GROUP,'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,   party_code  CLIENT_CODE, party_code PARTY_CODE,'Yes' Online,   long_name CLIENT_NAME,'' UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE,  '' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME,  '' INTRODUCER_CODE, '' INTRODUCER_NAME,'' INTReffrenceNumber,  '029' ScripPriceSeries,   sysdate ScripPriceDate, '029' Settlement_number,   sysdate TRADE_DATE,   sysdate SETTLEMENT_END_DATE,    sysdate PAYOUT_DATE,  scrip_cd  SCRIP_CD, 0 SCRIPPRICE,  0 BROKER_COST_AMT,   0 BILLABLE_STATEMENT,    0 SPLIT_STATEMENT,  '' BANKCODE,  '' BANK_NAME,  '' BSEMemberCode,'' BSEMemberName,                            member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, ";
                    lcQuery = lcQuery + "'Unknown' MEMBER_NAME, 'Unknown' OLD_MEMBER_NAME,  '' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'NA' SCRIP_GROUP, 'NA' SEG_SCRIP_TYPE, 'NA' SCRIP_GRP_CAT, 'NA' SCRIP_ISSUER, 'NA' SCRIP_SERIES, 'NA' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, 0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX, 'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt, 0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, 0 SERVICE_TAX_IGST, '0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, '0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, '0' DEBIT_QTY, '0' CREDIT_QTY, 0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, 0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, 'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, '0' TOTAL_DEBITS, '0' TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, 0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, 0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, '' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_physical_mst A ";
                    // Filtered by firm and tcPhysicalfilter, then by lcBasestrFilt, then by the
                    // Nsdl client and scrip fragments.
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcPhysicalfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcNsdlclientfilter + lcNsdlscripfilter;

                    //Fourth Part

                    lcQuery = lcQuery + "union all ";

                    // The last part reads vw_delivery_nsdl_mst with the same literal layout as the
                    // physical part, labelled by its own SEGMENT and SOURCE text.
                    lcQuery = lcQuery + "select 'NSDL' SEGMENT, 'Sutira NSDL' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,     'NA' BRANCH_GROUP,'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,   party_code  CLIENT_CODE, party_code PARTY_CODE,'Yes' Online,  long_name CLIENT_NAME,'' UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE, '' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME,  '' INTRODUCER_CODE, '' INTRODUCER_NAME,'' INTReffrenceNumber,  '029' ScripPriceSeries,   sysdate ScripPriceDate, '029' Settlement_number,   sysdate TRADE_DATE,   sysdate SETTLEMENT_END_DATE,    sysdate PAYOUT_DATE,  scrip_cd  SCRIP_CD, 0 SCRIPPRICE,  0 BROKER_COST_AMT,   0 BILLABLE_STATEMENT,    0 SPLIT_STATEMENT,  '' BANKCODE, '' BANK_NAME,   '' BSEMemberCode, '' BSEMemberName,     member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, 'Unknown' MEMBER_NAME,  'Unknown' OLD_MEMBER_NAME,  '' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'NA' SCRIP_GROUP, 'NA' SEG_SCRIP_TYPE, 'NA' SCRIP_GRP_CAT, 'NA' SCRIP_ISSUER, 'NA' SCRIP_SERIES, 'NA' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, 0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX, 'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt,  0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, 0 SERVICE_TAX_IGST,'0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, '0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, '0' DEBIT_QTY, ";
                    lcQuery = lcQuery + "'0' CREDIT_QTY, 0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, ";
                    lcQuery = lcQuery + "'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, ";
                    lcQuery = lcQuery + "'0' TOTAL_DEBITS, '0' TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, '' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_nsdl_mst A ";
                    // This part also takes tcPhysicalfilter as its extra condition, then
                    // lcBasestrFilt and the Nsdl scrip and client fragments.
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcPhysicalfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcNsdlscripfilter + lcNsdlclientfilter;

                    // ORDER BY applies to the whole union and uses the column names of the first
                    // SELECT. Angle 1 sorts by scrip first when gcReportorder trims to Scrip, and
                    // by client first otherwise.
                    if (tnAngleselection == 1)
                    {
                        if (loVelmera.gcReportorder.Trim() == "Scrip")
                            lcQuery = lcQuery + " order by SCRIP_CD, CLIENT_CODE";
                        else
                            lcQuery = lcQuery + " order by CLIENT_CODE, SCRIP_CD";
                        // SETTLEMENT_END_DATE is the final sort key in every ordering, so rows for
                        // the same client and scrip come out by settlement end date.
                        lcQuery = lcQuery + ", SETTLEMENT_END_DATE ";
                    }
                    else
                    {
                        // Angle 2 ignores gcReportorder and groups by branch before client and
                        // scrip.
                        lcQuery = lcQuery + " order by BRANCH_CODE, CLIENT_CODE, SCRIP_CD";
                        lcQuery = lcQuery + ", SETTLEMENT_END_DATE ";
                    }
                }
                else
                {

                    //First Common String
                    lcQuery = "select SEGMENT_NAME_ SEGMENT, 'Brokermate' SOURCE,'NA' STATEMENT_TYPE, 'NA' DATA_TYPE, ";
                    // This first SELECT names its quantity columns BUY_QTY and SALE_QTY where the
                    // other shape uses DEBIT_QTY and CREDIT_QTY. Because it leads the union, these
                    // are the names the returned table carries in this shape.
                    lcQuery = lcQuery + "                            'NA' BRANCH_GROUP, 'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME, ";
                    lcQuery = lcQuery + "                        client_cd  CLIENT_CODE, client_cd PARTY_CODE,'Yes' Online, ";
                    lcQuery = lcQuery + "                           LONG_NAME CLIENT_NAME,'' UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,'' FAMILY_NAME,'' SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE, ";
                    lcQuery = lcQuery + "                    '' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME, '' ";
                    lcQuery = lcQuery + "                    INTRODUCER_CODE,'' INTRODUCER_NAME,'' INTReffrenceNumber,";
                    // Settlement details come from view columns here: insett_no as settlement
                    // number, sett_start_date as trade date, and sett_end_date as both settlement
                    // end and payout date.
                    lcQuery = lcQuery + "                             series ScripPriceSeries, sauda_date ScripPriceDate, insett_no Settlement_number, sett_start_date TRADE_DATE, sett_end_date SETTLEMENT_END_DATE, ";
                    lcQuery = lcQuery + "                      sett_end_date PAYOUT_DATE,  scrip_cd  SCRIP_CD, 0 SCRIPPRICE, 0 BROKER_COST_AMT,  0 BILLABLE_STATEMENT,  0 SPLIT_STATEMENT, ";
                    // CMBPID and MEMBER_CODE both carry the trimmed TM_CD value.
                    lcQuery = lcQuery + "                     '' BANKCODE,  '' BANK_NAME,  '' BSEMemberCode,'' BSEMemberName,   trim(TM_CD) CMBPID, 'NA' STATEMENTTYPE, trim(TM_CD)  MEMBER_CODE, ";
                    lcQuery = lcQuery + "                      'Unknown' MEMBER_NAME,  'Unknown' OLD_MEMBER_NAME,'' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  '' CLIENT_BROKER_ID, client_cd CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "                              'NA' SCRIP_GROUP, instru_type SEG_SCRIP_TYPE, 'NA' SCRIP_GRP_CAT, 'NA' SCRIP_ISSUER,'NA' SCRIP_SERIES, scrip_name scrip_name,  '' ISIN_CODE, ";
                    lcQuery = lcQuery + "                     '' BSE_SEC_CD, '' NSE_SEC_CD, 0 VAT_FLG, 0 VAT_REGD, 0  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, 0 INSURANCE_CHARGES, ";
                    lcQuery = lcQuery + "                 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX, 'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, 'MCX' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  ";
                    lcQuery = lcQuery + "               '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt, 0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, ";
                    lcQuery = lcQuery + "                        0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, 0 SERVICE_TAX_IGST,'0' SERVICE_TAX_UTGST, 0 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST,   '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, '0' LEVIES_SGST, '0' LEVIES_OTH_STATE, ";
                    lcQuery = lcQuery + "        0 NETTINGRATE, to_char(BUY_QTY) BUY_QTY, to_char(SALE_QTY) SALE_QTY,  0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, ";
                    // OPENBAL_BY_MEMBER is net open quantity minus net settlement quantity, with
                    // nulls read as 0. For example, 300 open and 120 settled give 180, and a null
                    // settled quantity gives 300.
                    lcQuery = lcQuery + "   0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, ( nvl(NET_OPEN_QTY,0)-nvl(NET_SETTLEMENT_QTY,0)) OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "    0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, 'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, ";
                    lcQuery = lcQuery + "                        '0' TOTAL_DEBITS, '0' TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "                0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "                 0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME,  '' DEPOSITORY_ID, ";
                    // DEL_NO, TRNX_TYPE and ACCTTYPE come from the view's trade number, trimmed
                    // trade flag and subtype.
                    lcQuery = lcQuery + "            trd_no DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,trim(trd_flg) TRNX_TYPE,subtyp ACCTTYPE, ";
                    lcQuery = lcQuery + "                          '' COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "                  'NA' DPID,'NA' BILLED";
                    // Only exchange M rows are read. The firm test and the settlement tail follow
                    // in the same order as in the other shape.
                    lcQuery = lcQuery + "                     from vw_brkmt_delivery_nit D where exchange = 'M' and firm_name = '" + loVelmera.gcFirmnumber + "' " + tcSettlementfilter;
                    lcQuery = lcQuery + " " + lcsubBranchFilterNsdl + lcstrSettfil;
                    // The Main fragments used here hold the angle-3 column names when
                    // tnAngleselection is 3, which suits this view's client_code and scripcode
                    // columns.
                    lcQuery = lcQuery + " " + lcMaingetscripfilter + lcMaingetclientfilter;

                    //Second Part
                    lcQuery = lcQuery + " union all ";
                    lcQuery = lcQuery + "Select 'DP' SEGMENT, 'Sutira Dematfile' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,  ";
                    lcQuery = lcQuery + "'NA' BRANCH_GROUP, 'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,  ";
                    lcQuery = lcQuery + "a.party_code  CLIENT_CODE, a.party_code PARTY_CODE,'Yes' Online, ";
                    lcQuery = lcQuery + "   long_name CLIENT_NAME, party_code UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE, ";
                    lcQuery = lcQuery + "'' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' ";
                    lcQuery = lcQuery + "BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME, '' INTRODUCER_CODE,'' INTRODUCER_NAME,'' INTReffrenceNumber, ";
                    lcQuery = lcQuery + "'NA' ScripPriceSeries, '01-jan-1900' ScripPriceDate, 'NA' Settlement_number, '01-jan-1900' TRADE_DATE, '01-jan-1900' SETTLEMENT_END_DATE, '01-jan-1900' PAYOUT_DATE,  scrip_cd  SCRIP_CD, ";
                    lcQuery = lcQuery + "0 SCRIPPRICE, 0 BROKER_COST_AMT,  0 BILLABLE_STATEMENT,  0 SPLIT_STATEMENT,  '' BANKCODE,  '' BANK_NAME,  '' BSEMemberCode,'' BSEMemberName,   ";
                    lcQuery = lcQuery + "                                                             member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, 'Unknown' MEMBER_NAME,  'Unknown' OLD_MEMBER_NAME,'' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'' SCRIP_GROUP, '' SEG_SCRIP_TYPE, '' SCRIP_GRP_CAT, '' SCRIP_ISSUER, '' SCRIP_SERIES, '' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, ";
                    lcQuery = lcQuery + "0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX,  ";
                    lcQuery = lcQuery + "'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt, ";
                    lcQuery = lcQuery + "0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, ";
                    lcQuery = lcQuery + "0 SERVICE_TAX_IGST, '0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, ";
                    lcQuery = lcQuery + "'0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, 'D' ||total_dmat_qty  DEBIT_QTY, 'C' ||total_dmat_qty  CREDIT_QTY,  ";
                    lcQuery = lcQuery + "0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, ";
                    lcQuery = lcQuery + "'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, ";
                    lcQuery = lcQuery + "TOTAL_DMAT_QTY TOTAL_DEBITS, TOTAL_DMAT_QTY TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, ";
                    lcQuery = lcQuery + "'' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_demat_mst A ";
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcDematfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcSubBranchfilter;
                    lcQuery = lcQuery + " " + lcSubgetclientfilter + lcSubgetscripfilter;

                    //Third Part
                    lcQuery = lcQuery + "union all ";

                    lcQuery = lcQuery + "select 'DP' SEGMENT, 'Sutira Physicalfile' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,     'NA' BRANCH_GROUP,'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,   party_code  CLIENT_CODE, party_code PARTY_CODE,'Yes' Online,   long_name CLIENT_NAME,'' UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE,  '' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME,  '' INTRODUCER_CODE, '' INTRODUCER_NAME,'' INTReffrenceNumber,  '029' ScripPriceSeries,   sysdate ScripPriceDate, '029' Settlement_number,   sysdate TRADE_DATE,   sysdate SETTLEMENT_END_DATE,    sysdate PAYOUT_DATE,  scrip_cd  SCRIP_CD, 0 SCRIPPRICE,  0 BROKER_COST_AMT,   0 BILLABLE_STATEMENT,    0 SPLIT_STATEMENT,  '' BANKCODE,  '' BANK_NAME,  '' BSEMemberCode,'' BSEMemberName,                            member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, ";
                    lcQuery = lcQuery + "'Unknown' MEMBER_NAME, 'Unknown' OLD_MEMBER_NAME,  '' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'NA' SCRIP_GROUP, 'NA' SEG_SCRIP_TYPE, 'NA' SCRIP_GRP_CAT, 'NA' SCRIP_ISSUER, 'NA' SCRIP_SERIES, 'NA' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, 0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX, 'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt, 0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, 0 SERVICE_TAX_IGST, '0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, '0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, '0' DEBIT_QTY, '0' CREDIT_QTY, 0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, 0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, 'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, '0' TOTAL_DEBITS, '0' TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, 0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, 0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, '' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_physical_mst A ";
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcPhysicalfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcNsdlclientfilter + lcNsdlscripfilter;

                    //Fourth Part

                    lcQuery = lcQuery + "union all ";

                    lcQuery = lcQuery + "select 'NSDL' SEGMENT, 'Sutira NSDL' SOURCE, 'NA' STATEMENT_TYPE, 'NA' DATA_TYPE,     'NA' BRANCH_GROUP,'NA' BRANCH_HIERARCHY_LEVEL, branch_cd BRANCH_CODE, 'NA' BRANCH_NAME,   party_code  CLIENT_CODE, party_code PARTY_CODE,'Yes' Online,  long_name CLIENT_NAME,'' UCC_CODE,  '' FAMILY_CODE,  '' SUBFAMILY_CODE,FAMILY_NAME,SUBFAMILY_NAME,  '' DEALER_CODE,  '' DEALER_NAME,  '' CROSS_DEALER_CODE, '' CROSS_DEALER_NAME, '' COMPLIANCE_CODE, '' COMPLIANCE_NAME,'' BRANCH_MANAGER_CODE, '' BRANCH_MAN_NAME, '' RELATIONSHIP_CODE, '' RELATIONSHIP_MGR_NAME,  '' INTRODUCER_CODE, '' INTRODUCER_NAME,'' INTReffrenceNumber,  '029' ScripPriceSeries,   sysdate ScripPriceDate, '029' Settlement_number,   sysdate TRADE_DATE,   sysdate SETTLEMENT_END_DATE,    sysdate PAYOUT_DATE,  scrip_cd  SCRIP_CD, 0 SCRIPPRICE,  0 BROKER_COST_AMT,   0 BILLABLE_STATEMENT,    0 SPLIT_STATEMENT,  '' BANKCODE, '' BANK_NAME,   '' BSEMemberCode, '' BSEMemberName,     member_code ||'/'|| sub_broker CMBPID, 'NA' STATEMENTTYPE, member_code  MEMBER_CODE, 'Unknown' MEMBER_NAME,  'Unknown' OLD_MEMBER_NAME,  '' HEAD_BROKER,'' HEAD_BROKER_NAME,  '' HO_CODE,'' HO_NAME,  SOLE_DEAL_CD CLIENT_BROKER_ID, party_code CLIENT_ACCOUNT_NUMBER,  ";
                    lcQuery = lcQuery + "'NA' SCRIP_GROUP, 'NA' SEG_SCRIP_TYPE, 'NA' SCRIP_GRP_CAT, 'NA' SCRIP_ISSUER, 'NA' SCRIP_SERIES, 'NA' scrip_name,  '' ISIN_CODE,  '' BSE_SEC_CD, '' NSE_SEC_CD, 0 VAT_FLG, 0 VAT_REGD, SERVICE_TAX_2  SERVICE_TAX,   0 EXCH_TURNOVER_TAX, 'NA' SERVICE_TAX_DESCRIPTION, INSURANCE_CHARGES_2 INSURANCE_CHARGES, 0 SEBI_TURNOVER_FEES, 0 OTHER_CHRG_SERVICE_TAX, 'NA' LEVY_DESCRIPTION, 0 EXCH_TURNOVER, '' EXCH_CODE, 'NA' EXCH_DESCRIPTION,  '' EXCH_ACTIVE_YN, '' SEBI_REG_NO, '' EXCH_REG_NO,  0 comm_rate, 0 comm_amt,  0 STT_RATE , 0 STT_AMT, 0 CESS_RATE, 0 cess_amt, 0 SURCHARGEs_AMOUNT, 0 EDUCATIONAL_CESS_AMT, 0 SHECESS_AMOUNT,0 POACHING_AMOUNT, 0 SERVICE_TAX_CGST, 0 SERVICE_TAX_SGST, 0 SERVICE_TAX_IGST,'0' SERVICE_TAX_UTGST, SERVICE_TAX_CESS_2 SERVICE_TAX_CESS, 0 SERVICE_TAX_OTH_STATE, '0' LEVIES_CGST, '0' LEVIES_SGST, '0' LEVIES_IGST, '0' LEVIES_UTGST, '0' LEVIES_SGST, '0' LEVIES_OTH_STATE,  0 NETTINGRATE, '0' DEBIT_QTY, ";
                    lcQuery = lcQuery + "'0' CREDIT_QTY, 0 OPEN_TO_SETT, 0 OPEN_TO_SETT_FOR_DP, 0 SALE_TO_OTH_DP, 0 BUY_FOR_TRADING_DP, 0 BUY_FOR_INVESTOR_DP, 0 BUY_BY_OTH_DP, 0 OPENBAL_BY_MEMBER, ";
                    lcQuery = lcQuery + "0 ADD_BAL_BY_MEMBER, 0 TOTAL_BAL_BY_MEMBER, 0 PAYIN_AP_PROV, 0 PAYIN_AC_PROV,0 OTHER_EXCHANGES_CHA, '' Deposit_start_no, '' Deposit_end_no,'NA' CHEQUENO, ";
                    lcQuery = lcQuery + "'NA' CHEQUE_CERTIFICATE_NO,'' CHEQUE_CERT_TYPE, 0 OPENING_BALANCE, 0 DEPOSIT, 0 WITHDRAWAL, 0 CLOSING_BALANCE,0 BOP, ";
                    lcQuery = lcQuery + "'0' TOTAL_DEBITS, '0' TOTAL_CREDITS, 0 MARGIN_PLEDGE_NEED, 0 MARGIN_PLEDGE_SET, 0 EOD_BAL_PLEDGED, 0 MARGIN_PLEDGE_AVAIL,0 ADD_BAL_TO_OBL, ";
                    lcQuery = lcQuery + "0 CGST, 0 SGST, 0 IGST, '0' UTGST, 0 OTH_STATE_TAX, 0 CESS, 0 SPECIAL_LEVI, 0 HANDLING_CHARGES,0 LST_TRANSACTION_TAX, ";
                    lcQuery = lcQuery + "0 SAUDA_AMT, 0 NBROK, 0 Online_BROKERAGE, 0 Ins_Charges, 0 ONLINE_BROKERAGE, 0 ona_INSTR_CHARGES,0 ona_BROKER_COST, '' DIREACT_BANK_NAME, '' DEPOSITORY_ID, '' DEL_NO,0 NSE_SEB_INC_FEE_AMT, 'F' CB_FLAG, '01-jan-1900' INTER_SETT_END_DATE,'NA' INDIAN_CO_CODE,'' CL_CODE,'01-jan-1900' SAUDA_DATE,0 MARGIN_AMOUNT,'' INCR_VAL,'NA' SCHEMECODE,'' TRNX_TYPE,'' ACCTTYPE, ";
                    lcQuery = lcQuery + "''COVER_ORDER_FLG,'01-jan-1900' NSE_INTER_SETT_END_DATE, '' INT_PARTY_CD,  ";

                    lcQuery = lcQuery + "'NA' DPID,'NA' BILLED ";
                    lcQuery = lcQuery + "from vw_delivery_nsdl_mst A ";
                    lcQuery = lcQuery + "where firm_name = '" + loVelmera.gcFirmnumber + "' " + tcPhysicalfilter;
                    lcQuery = lcQuery + " " + lcBasestrFilt;
                    lcQuery = lcQuery + " " + lcNsdlscripfilter + lcNsdlclientfilter;

                    // This shape always sorts by client, scrip and settlement end date, whatever
                    // gcReportorder holds.
                    lcQuery = lcQuery + " order by CLIENT_CODE, SCRIP_CD";
                    lcQuery = lcQuery + ", SETTLEMENT_END_DATE ";
                }


                // The adapter is stored on loVelmera, replacing any earlier one, and runs the
                // finished text on the shared connection.
                loVelmera.moDataadapter = new OracleDataAdapter(lcQuery, loVelmera.gcConn);
                // Fill adds the rows to loRetuntable; any database error here jumps to the catch
                // block with lcQuery still set.
                loVelmera.moDataadapter.Fill(loRetuntable);


                // The connection is closed after a successful fill, as on every other exit after
                // the first check.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }


                // Returns a new table copied through the default view. No sort or filter is set on
                // that view here, so the rows keep the query's order.
                return loRetuntable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {

                string lcrowno = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    // Index greater than 0 requires that the marker is not at the very start of
                    // the trace.
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        // Adding 6 skips the six characters of the :line marker, including its
                        // trailing space.
                        lcrowno = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(@":line ", 0) + 6));
                    }
                }
                // The message combines the exception text, this method's name and the extracted
                // line text for the caller to read.
                loVelmera.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + " Row No : " + lcrowno;
                // The query text is logged alongside the stack trace and message, so the failing
                // statement can be seen exactly as it was built.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "Remisier", lcQuery);
                // The connection is closed here too, so the caller finds it closed whether the
                // call succeeds or fails.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }
                // Null marks failure; the reason is in gcErrormessage.
                return null;
            }
        }

        /// <summary>
        /// Doubles each single quote so a bound can sit inside a quoted SQL literal: ab'c becomes
        /// ab''c. Null passes through as null, and an empty string stays empty.
        /// </summary>
        private static string Sqlvalue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
        #endregion
    }
}
