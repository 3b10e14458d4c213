/*
 * Builds, runs and post-processes one Oracle report of settlement delivery shortages, whose shape
 * is chosen by the selection number passed to Shortagedeliveries. The method checks the open
 * connection, the process bitness and the required filters, and confirms the firm has a corporate
 * account and shortfall rows. It then derives branch and hierarchy scope fragments from session
 * fields on the Velmera library object. It builds a WITH block named a from one selection-specific
 * branch and four union branches added by AppendPhysicalPart and AppendDematPart, wraps it in a
 * grouped summary query and fills a DataTable. Failures set gcErrormessage and return null.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;

namespace Shortage
{
public partial class Shortdelivery
    #region "shortage"

    {
        /// <summary>
        /// Returns the grouped shortage rows, or null with gcErrormessage set. The caller must pass
        /// an already open connection on loVelmera.gcConn; the method never opens it.
        /// tnAngleselection picks the main query branch and many later variations; the groups
        /// handled are 1, 2, 9, 10, 21, 22, 31, 32; 3, 4, 23, 24; 5, 6; and 7, 8. The settlement,
        /// pool account, physical and demat filter strings go into the SQL as they are, so each
        /// must already be valid SQL text for its place: an IN list body, or for tcNodelfilter a
        /// clause continuation.
        /// </summary>
        public DataTable Shortagedeliveries(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnOnlymismatch, string tcShortagecriteria, string tcExchangecode, string tcBooktypecode, int tnStartsettlement, string tcNodelfilter, string tcPhysicalfilter, string tcDematfilter, Velmera.ldclasslibrary loVelmera, string tcSettlementfilter, string tcClientfilter, LdAddon.ldclasslibrary loLdAddon, string tcScripfilter,   string tcFirmfilter, string tcProductfilter, DateTime tdMarketdate)
        {
            // Declared outside the try so the catch block can write the SQL text being built or
            // run into the error log.
            string lcCommand = null;
            try
            {
                // No attempt is made to open a closed connection. The method only reports the
                // state and returns null, and does not touch the connection.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {

                    loVelmera.gcErrormessage ="Uable to connect to back-office. Please check connectivity" ;
                   
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused and the connection is closed. On a
                // 32-bit OS this check is skipped altogether.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Run time must be 64 bit processor";
                        
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // These four filters are mandatory because each one is later placed inside SQL
                // parentheses: settlements in an IN list, physical clients in phy_client_id IN,
                // demat types in dptype IN. An empty value would leave an empty list or clause, so
                // it is stopped here with a message and the connection is closed.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {
                    loVelmera.gcErrormessage = "Select atleast one settlement";
                    
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcNodelfilter))
                {
                    loVelmera.gcErrormessage = "Select atleast one pool account";
                    
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcPhysicalfilter))
                {
                    loVelmera.gcErrormessage = "Select atleast one physical client";
                    
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcDematfilter))
                {
                    loVelmera.gcErrormessage = "Select atleast one demat client";
                    
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // The criteria text must be one of the three exact names, but only for selections
                // below 9. Selections 9 and above pass with any value, and the later HAVING step
                // reads the criteria only for selections below 9. The comparison is exact and case
                // sensitive, so a value with surrounding spaces is rejected here even though a
                // trimmed copy is used later.
                if (tcShortagecriteria != "MATCHED_QUANTITY" && tcShortagecriteria != "DELIVERY_QUANTITY" && tcShortagecriteria != "SHORTAGE_QUANTITY")
                {
                    if (tnAngleselection < 9)
                    {
                        loVelmera.gcErrormessage = "Enter atleast one shortage criteria";
                       
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Filled only for selections other than 21, 23, 31 and 32. For those four the
                // settlement master call is skipped entirely.
                DataTable loSettlementrows;
                if (tnAngleselection != 31 && tnAngleselection != 32 && tnAngleselection != 21 && tnAngleselection != 23)
                {
                    loSettlementrows = new DataTable();

                    // The call reports its outcome through gcErrormessage. The check below treats
                    // any message that does not begin with "OK" as a failure, closes the
                    // connection and returns null.
                    loSettlementrows = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcBooktypecode, tnStartsettlement, DateTime.Now, loVelmera);


                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {

                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                /**************Get details of Master branch**************************/
                
                var loMainBranchdetails = new DataTable();

                lcCommand = string.Empty;

                // Looks up the firm's rows of CLIENT_TYPE '*3' in the client master. client_id_num
                // is the numeric tail of client_id when its first character is present, and
                // phy_client_id otherwise. Only the row count is used below: no rows means the
                // broker account is not mapped and the report stops.
                lcCommand = lcCommand + "        SELECT  CLIENT_CODE, CLIENT_NAME, (case when nvl(substr(client_id, 1,1),'') != '' then to_number(substr(client_id, 2,length(trim(CLIENT_ID)) )) else phy_client_id end) as client_id_num ";
                lcCommand = lcCommand + "        ,0 as DELDIFF FROM BO_CLIENT_MSTR WHERE CLIENT_TYPE = '*3'";
                lcCommand = lcCommand + "       AND BA_NUMBER = '" + loVelmera.gcFirmnumber + "'";


                // The data adapter is kept as a field on the shared library object and replaced by
                // each query. After the method returns it still holds the adapter of the last
                // query run.
                loVelmera.moDataadapter = new OracleDataAdapter(lcCommand, loVelmera.gcConn);


                loVelmera.moDataadapter.Fill(loMainBranchdetails);
                // An empty corporate lookup closes the connection before setting the message and
                // returning null. Later checks use the opposite order, but the outcome is the
                // same.
                if (loMainBranchdetails.Rows.Count == 0)
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    loVelmera.gcErrormessage = "Broker account has not mapped to corporate";
                    
                    return null;
                }
                /***********************Shortage calculations********************/
                var loShortrows = new DataTable();
                // Gets one row per client that has shortfall rows for the firm and financial year,
                // with that client's highest COMPENSATE value and family and sub-family counts.
                // The report needs at least one such row. The first row returned, with no ORDER
                // BY, supplies the COMPENSATE value that picks the delimiter below.
                lcCommand = " SELECT   max(l.COMPENSATE) as COMPENSATE";
                lcCommand = lcCommand + "      ,c.CLIENT_CODE,c.CLIENT_NAME";
                lcCommand = lcCommand + " ,(SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=L.CLIENT_ID) AS FAMILY_CNT";
                lcCommand = lcCommand + " ,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=L.CLIENT_ID) AS SUBFAMILY_CNT";
                lcCommand = lcCommand + " FROM MT_SETTLEMENT_SHORTF l";
                lcCommand = lcCommand + "        INNER JOIN bo_client_mstr c ON";
                lcCommand = lcCommand + "       ( trim(c.client_id) = trim(l.CLIENT_ID) )  ";
                lcCommand = lcCommand + "       WHERE c.deleted_ind = 1";
                lcCommand = lcCommand + "   AND l.FIRM_ID = '" + loVelmera.gcFirmnumber + "'";
                lcCommand = lcCommand + "   AND l.FINANCIAL_YEAR = '" + loVelmera.gcFinancialyear + "'";
                lcCommand = lcCommand + " GROUP BY c.CLIENT_CODE, c.CLIENT_NAME, L.CLIENT_ID";
                loVelmera.moDataadapter = new OracleDataAdapter(lcCommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loShortrows);
                // No shortfall rows for the firm and year ends the report here with "Settlement
                // details not found", before any scope or report SQL is built.
                if (loShortrows.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "Settlement details not found";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Separator placed between the pieces of the text assembled into mergedclientid
                // during post-processing.
                var lcDelimiter = string.Empty;
                // COMPENSATE 5 gives an empty separator; 2, 6, 7, 10 and 11 give a comma; every
                // other value gives a semicolon. For example, 10 gives ",", so entries are joined
                // as "a,b,". A null COMPENSATE cannot be converted to UInt32 and ends in the catch
                // block.
                switch (Convert.ToUInt32(loShortrows.Rows[0]["COMPENSATE"]))
                {
                    case 5:
                        lcDelimiter = "";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcDelimiter = ",";
                        break;
                    case 2:
                        lcDelimiter = ",";
                        break;
                    case 7:
                        lcDelimiter = ",";
                        break;
                    default:
                        lcDelimiter = ";";
                        break;
                }
                // Branch scope fragments, each a ready " AND ..." clause. lcwhsubho and lcwhsubho2
                // refer to alias c, and lcdematwhsubho and lcphywhsubho to alias o, matching the
                // aliases of the blocks they are pasted into. lcsubfamilywhsubho restricts the
                // outer client list. All stay empty, meaning no branch restriction, unless the
                // session branch rules below apply.
                var lcphywhsubho = string.Empty;
                var lcdematwhsubho = string.Empty;
                var lcsubfamilywhsubho = string.Empty;
                var lcwhsubho = string.Empty;
                var lcwhsubho2 = string.Empty;
                // Extra conditions for the selection-specific main block. It is reset and rebuilt
                // separately for each union part further down.
                var lcFilter = string.Empty;

                // Scope applies only when the session branch id starts with "C" and is not exactly
                // "CLH". Any other branch id, including "CLH" itself, leaves every fragment empty
                // and so sees all branches of the firm.
                if (loVelmera.gcBranchid.Substring(0, 1) == "C")
                {
                    if (loVelmera.gcBranchid != "CLH")
                    {
                        // gnSubho 1 means the user sees a hierarchy of sub-branches; any other
                        // value restricts to the user's own branch code only (the else part
                        // further down).
                        if (loVelmera.gnSubho == 1)
                        { // in case of mapping hierarchy including subho
                            var lnI = 1;
                            // Each fragment opens an OR group that starts with the CLH branch.
                            // Sub-branch codes are then ORed into it, and the closing parenthesis
                            // is added only inside the loop.
                            lcwhsubho = " AND (c.branch_id='CLH'";
                            lcwhsubho2 = " AND (c.branch_id='CLH'";
                            lcdematwhsubho = " AND (o.branch_id='CLH'";
                            lcphywhsubho = " AND (o.branch_id='CLH'";
                            // An explicit OR list is used when there are at most 75 sub-branches,
                            // or whenever the login is individual. Larger hierarchies use an
                            // EXISTS test against dp_acct_mstr instead.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {
                                // For codes {"B1","B2",""}: after B1 the next code is non-blank,
                                // so nothing is closed. After B2 the next code is blank, so ")" is
                                // added and the loop stops, giving " AND (c.branch_id='CLH' or
                                // c.Branch_code='B1' or c.Branch_code='B2')". The group is closed
                                // only when a blank element follows a code.
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcwhsubho = lcwhsubho + " or c.Branch_code='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcwhsubho2 = lcwhsubho2 + " or c.Branch_code='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcdematwhsubho = lcdematwhsubho + " or o.Branch_code='" + loVelmera.gaSubbranchho[lnI] + "'";
                                    lcphywhsubho = lcphywhsubho + " or o.Branch_code='" + loVelmera.gaSubbranchho[lnI] + "'";

                                    if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcwhsubho = lcwhsubho + "";
                                            lcwhsubho2 = lcwhsubho2 + "";
                                            lcdematwhsubho = lcdematwhsubho + "";
                                            lcphywhsubho = lcphywhsubho + "";
                                        }
                                        else
                                        {
                                            // A blank next element marks the end of the usable
                                            // codes. The group is closed on all four fragments
                                            // together so they stay in step, and the loop ends.
                                            lcwhsubho = lcwhsubho + ")";
                                            lcwhsubho2 = lcwhsubho2 + ")";
                                            lcdematwhsubho = lcdematwhsubho + ")";
                                            lcphywhsubho = lcphywhsubho + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For large hierarchies the group becomes CLH branch AND a
                                // matching dp_acct_mstr row for the firm, not deleted, whose
                                // sb_number is the user id. Each fragment is closed here in full
                                // with "))".
                                lcwhsubho = " AND (c.branch_id='CLH' and exists (select 1 from dp_acct_mstr d where d.branch_cd=c.branch_code";
                                lcwhsubho = lcwhsubho + " and d.ba_number='" + loVelmera.gcFirmnumber + "' and d.deleted_ind=1 and d.sb_number = '" + loVelmera.gcUserid + "'";
                                lcwhsubho = lcwhsubho + "))";
                                lcwhsubho2 = " AND (c.branch_id='CLH' and exists (select 1 from dp_acct_mstr d where d.branch_cd=c.branch_code";
                                lcwhsubho2 = lcwhsubho2 + " and d.ba_number='" + loVelmera.gcFirmnumber + "' and d.deleted_ind=1 and d.sb_number = '" + loVelmera.gcUserid + "'";
                                lcwhsubho2 = lcwhsubho2 + "))";
                                lcdematwhsubho = " AND (o.branch_id='CLH' and exists (select 1 from dp_acct_mstr d where d.branch_cd=o.branch_code";
                                lcdematwhsubho = lcdematwhsubho + " and d.ba_number='" + loVelmera.gcFirmnumber + "' and d.deleted_ind=1 and d.sb_number = '" + loVelmera.gcUserid + "'";
                                lcdematwhsubho = lcdematwhsubho + "))";
                                lcphywhsubho = " AND (o.branch_id='CLH' and exists (select 1 from dp_acct_mstr d where d.branch_cd=o.branch_code";
                                lcphywhsubho = lcphywhsubho + " and d.ba_number='" + loVelmera.gcFirmnumber + "' and d.deleted_ind=1 and d.sb_number = '" + loVelmera.gcUserid + "'";
                                lcphywhsubho = lcphywhsubho + "))";

                            }
                            // Any one of the eight hierarchy flags adds a per-client test to the
                            // outer client list. When several flags are set, the first in this
                            // order wins: family, sub-family, dealer, current dealer, cross
                            // dealer, team leader, introducer, and otherwise the
                            // relationship-manager mapping.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                lcsubfamilywhsubho = lcsubfamilywhsubho + " AND (";
                                lnI = 0;
                                // One test is added per sub-branch code, joined by " or ". As with
                                // the branch list, ")" is written only when a blank element
                                // follows a code, which also ends the loop.
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from cmb_family where client_id=c.client_id and TL_CLIENT_ADMIN =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from cmb_subfamily where client_id=c.client_id and TL_CLIENT_ADMIN =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from all_tm_client_allocation where client_id=c.client_id and ba_client_admin =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        // Current dealer adds a date condition to the dealer
                                        // allocation test, comparing the allocation's TO_DATE
                                        // column with today's date.
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from all_tm_client_allocation where client_id=c.client_id and ba_client_admin =   '" + loVelmera.gaSubbranchcode[lnI] + "'  and TO_DATE<=TO_DATE(SYSDATE)) >= 1";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross dealer requires the allocating code to differ from
                                        // the branch-master code of the same value for the
                                        // client's firm.
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from all_tm_client_allocation where client_id=c.client_id and ba_client_admin =   '" + loVelmera.gaSubbranchcode[lnI] + "' and ba_client_admin!=(SELECT BRANCH_cODE FROM BRANCH_MSTR WHERE BA_NUMBER=c.ba_number and BRANCH_cODE='" + loVelmera.gaSubbranchcode[lnI] + "') ) >= 1";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        // The team leader test queries the same family table and
                                        // column as the family test. It is reached only when none
                                        // of the earlier flags is set.
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from cmb_family where client_id=c.client_id and TL_CLIENT_ADMIN =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from cmb_subbrok_client_mapping where client_id=c.client_id and trim(USER_CODE) =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    else
                                    {
                                        lcsubfamilywhsubho = lcsubfamilywhsubho + " (select count(*) from cmb_client_product_mapping where client_id=c.client_id and rm_admin =   '" + loVelmera.gaSubbranchcode[lnI] + "') >= 1";
                                    }
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcsubfamilywhsubho = lcsubfamilywhsubho + " or ";
                                        }
                                        else
                                        {
                                            lcsubfamilywhsubho = lcsubfamilywhsubho + ")";
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Non-hierarchy users in a "C" branch see only their own branch code,
                            // in all four alias variants.
                            lcwhsubho = " AND c.BRANCH_CODE='" + loVelmera.gcBranchcode + "'";
                            lcwhsubho2 = " AND c.BRANCH_CODE='" + loVelmera.gcBranchcode + "'";
                            lcdematwhsubho = " AND o.BRANCH_CODE='" + loVelmera.gcBranchcode + "'";
                            lcphywhsubho = " AND o.BRANCH_CODE='" + loVelmera.gcBranchcode + "'";
                        }


                    }
                }
                // The client filter for the main block depends on the selection. 21/22 require
                // PRO_AVG_PRICE = 0 and 23/24 require it non-zero, both with an IN list of client
                // codes. 31/32 use the library splitter in mode 1, which replaces lcFilter. Other
                // selections add nothing here, but the outer query applies the client list again.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if (tnAngleselection == 21 || tnAngleselection == 22)
                    {
                        lcFilter = lcFilter + " AND PRO_AVG_PRICE =0 AND C.client_code in (" + Sqlinlist(tcClientfilter) + ")";
                    }
                    else if (tnAngleselection == 31 || tnAngleselection == 32)
                    {
                        lcFilter = loVelmera.Inputstringsplitter(tcClientfilter, 1);
                    }
                    else if (tnAngleselection == 23 || tnAngleselection == 24)
                    {
                        lcFilter = lcFilter + " AND PRO_AVG_PRICE !=0 AND C.client_code in (" + Sqlinlist(tcClientfilter) + ")";
                    }
                }
                // Scrip codes are matched against PRO_SCRIP_CD. For 23/24 the non-zero
                // PRO_AVG_PRICE condition is added again, so with both filters it appears twice,
                // which is harmless.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    if (tnAngleselection == 23 || tnAngleselection == 24)
                    {
                        lcFilter = lcFilter + " AND PRO_AVG_PRICE !=0 AND L.PRO_SCRIP_CD in (" + Sqlinlist(tcScripfilter) + ")";
                    }
                    else
                    {

                        lcFilter = lcFilter + " AND L.PRO_SCRIP_CD in (" + Sqlinlist(tcScripfilter) + ")";
                    }
                }
                var lcequitywhsubho = string.Empty;
                var lcCurrencywhsubho = string.Empty;
                var lcsliicewhsubho = string.Empty;
                var lcsllclwhsubho = string.Empty;
                // The product filter is built four times because the fragments differ in the alias
                // their subquery binds to: C.CLIENT_ID for the main blocks and O.CLIENT_ID for the
                // demat parts. Some blocks later replace CHILD_CLIENT_ID with l.CLIENT_ID so the
                // outer test uses the shortfall row's client.
                if (!string.IsNullOrEmpty(tcProductfilter))
                {
                    lcequitywhsubho = lcequitywhsubho + " AND CHILD_CLIENT_ID IN (SELECT CLIENT_ID FROM CMB_PRODUCT_MAPPING B WHERE B.CHILD_CLIENT_ID=C.CLIENT_ID AND PRODUCT_CODE IN (" + Sqlinlist(tcProductfilter) + ") AND DELETED_IND=1) ";
                    lcCurrencywhsubho = lcCurrencywhsubho + " AND CHILD_CLIENT_ID IN (SELECT CLIENT_ID FROM CMB_PRODUCT_MAPPING B WHERE B.CHILD_CLIENT_ID=C.CLIENT_ID AND PRODUCT_CODE IN (" + Sqlinlist(tcProductfilter) + ") AND DELETED_IND=1) ";
                    lcsliicewhsubho = lcsliicewhsubho + " AND CHILD_CLIENT_ID IN (SELECT CLIENT_ID FROM CMB_PRODUCT_MAPPING B WHERE B.CHILD_CLIENT_ID=O.CLIENT_ID AND PRODUCT_CODE IN (" + Sqlinlist(tcProductfilter) + ") AND DELETED_IND=1) ";
                    lcsllclwhsubho = lcsllclwhsubho + " AND CHILD_CLIENT_ID IN (SELECT CLIENT_ID FROM CMB_PRODUCT_MAPPING B WHERE B.CHILD_CLIENT_ID=O.CLIENT_ID AND PRODUCT_CODE IN (" + Sqlinlist(tcProductfilter) + ") AND DELETED_IND=1) ";
                }

                var loShortdelrows = new DataTable();
                // Opens the common table expression a. The main block chosen below and the union
                // parts appended afterwards must each give the same columns in the same order,
                // because UNION matches them by position. A column added to one block must be
                // added at the same place in every other block and in both helper methods.
                lcCommand = "WITH a AS (";

                // Each group of selections yields one SELECT with a different source of
                // quantities. In 1/2/9/10/21/22/31/32, shortage and delivery come from trades of
                // ISINs containing "IN". In 3/4/23/24 the short quantity comes from shortage_type
                // 2 rows with a non-zero ibt_margin. In 5/6 and 7/8 the settle quantities come
                // from client holding versus debit, for "IN" and non-"IN" ISINs respectively. Any
                // other value adds no main block.
                switch (tnAngleselection)
                {
                    case 1:
                    case 2:
                    case 9:
                    case 10:
                    case 21:
                    case 22:
                    case 31:
                    case 32:
                        if (tnAngleselection == 31 || tnAngleselection == 32)
                        {
                            lcCommand = lcCommand + " SELECT (SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=l.CLIENT_ID) AS FAMILY_CNT,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=l.CLIENT_ID) AS SUBFAMILY_CNT,";
                        }
                        else
                        {
                            lcCommand = lcCommand + " SELECT (SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=l.CLIENT_ID) AS FAMILY_CNT,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=l.CLIENT_ID) AS SUBFAMILY_CNT,";
                        }
                        // SETT_NO keeps the raw settlement number of the group. The outer query's
                        // deleted_ind 9 exclusion compares against it, while settlement_no below
                        // carries the series suffix.
                        lcCommand = lcCommand + " c.client_code as client_code,min(mt_sett_map.settlement_no) as SETT_NO,";
                        lcCommand = lcCommand + " c.client_name as client_name,";
                        // mergedclientid starts as the first DP account of the client's branch.
                        // For 31/32 the account must also belong to the firm, be the default, be
                        // active and match the sub-broker or 1. On NSECD rows this value may later
                        // be read as a template and replaced.
                        lcCommand = lcCommand + " (select trim(t.dp_id||t.dp_cltno) from";
                        lcCommand = lcCommand + " dp_acct_mstr t where t.branch_cd=c.branch_code";
                        if (tnAngleselection == 31 || tnAngleselection == 32)
                        {
                            lcCommand = lcCommand + " and t.ba_number=c.ba_number and default_ind=1";
                            lcCommand = lcCommand + " and t.deleted_ind=1 and t.sb_number in (c.subbroker_code,1)";
                        }
                        lcCommand = lcCommand + " FETCH FIRST ROW ONLY ) as mergedclientid,";
                        // Fixed placeholder values keep this block's columns aligned with the
                        // union parts, which fill the same positions.
                        lcCommand = lcCommand + " '' as scripcode,";
                        lcCommand = lcCommand + " '0' as MARGIN_PAY,";
                        lcCommand = lcCommand + " '0' as isin_code,";
                        lcCommand = lcCommand + " c.client_category as client_category,";
                        if (tnAngleselection == 31 || tnAngleselection == 32)
                        {
                            // 31/32 carry four trade-level columns. They appear here, in both
                            // helper methods, in the outer select and in the outer GROUP BY,
                            // always in the same position.
                            lcCommand = lcCommand + " l.nser_fno, l.disp_qty, l.trade_no, l.strike_price,";
                        }
                        lcCommand = lcCommand + " person_kyc_code as pans,";
                        // Combines settlement and series, so settlement 1234 with series A becomes
                        // "1234-A". The physical parts put the bare settlement number in this
                        // column, so their rows group separately in the outer query.
                        lcCommand = lcCommand + " mt_sett_map.settlement_no||'-'||mt_sett_map.series as settlement_no,";
                        // Affiliate codes '1', '2' and '3' become Self, Affiliated and Clearer;
                        // any other code gives NULL.
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end as affiliate_ind ,";
                        lcCommand = lcCommand + " c.phone_o as phone ,";
                        lcCommand = lcCommand + " c.client_type as group_code,";
                        lcCommand = lcCommand + "c.dp_id ||c.dp_cltno as dp_cltno,";
                        lcCommand = lcCommand + " c.branch_code as branch_cd,";
                        lcCommand = lcCommand + " c.ba_number as head_branch,";
                        // Zero columns hold the places of quantity buckets this block does not
                        // compute, so the union column count still matches.
                        lcCommand = lcCommand + " 0 AS SHORT_REC_QTY, ";
                        lcCommand = lcCommand + " 0 AS SHORT_DEL_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXS_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXS_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_SET_QTY ,";
                        // Even selections 2, 22 and 32 compute a net settle quantity. With held
                        // 100 and debited 40 it is 60. With held 100 and nothing debited it is 0.
                        // With nothing held and credited 25 it is 25.
                        if (tnAngleselection == 2 || tnAngleselection == 22 || tnAngleselection == 32)
                        {
                            lcCommand = lcCommand + " case when sum(t.client_had_qty)> 0 and sum(t.debit_qty)=0  then 0 when  sum(t.client_had_qty)=0 then  sum(t.credit_qty) else sum(t.client_had_qty) - sum(t.debit_qty) end as SHORT_SET_NQTY ,";
                        }
                        else
                        {
                            lcCommand = lcCommand + " 0 AS SHORT_SET_NQTY ,";
                        }
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_NQTY ,";
                        // DELIVERY_QTY is the total debited. NOT_DELIVERY_QTY is the shortage left
                        // after deliveries, never negative: shortage 100 with 60 debited gives 40,
                        // and shortage 50 with 80 debited gives 0.
                        lcCommand = lcCommand + " nvl(sum(t.DEBIT_QTY),0)  as DELIVERY_QTY, ";
                        lcCommand = lcCommand + " case when sum(SHORTAGE_QTY)> sum(t.DEBIT_QTY)   then (sum(SHORTAGE_QTY) -  sum(t.DEBIT_QTY)) else 0 end as NOT_DELIVERY_QTY ,";
                        // excess_delivery totals every debit the client has on the trade table for
                        // the firm, not only this settlement, narrowed by the pool-account clause
                        // from tcNodelfilter. That clause is appended as it is, just before the
                        // closing parenthesis.
                        lcCommand = lcCommand + " (select nvl(sum(n.debit_qty),0) from MT_SETTLEMENT_TRADE n where n.client_id=l.client_id and n.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                        lcCommand = lcCommand + tcNodelfilter;
                        lcCommand = lcCommand + ") as excess_delivery,";
                        // pay_in2 is the highest exchange-master pay_in2 for the exchange of the
                        // row. It is taken from the session firm, or from the firms in
                        // tcFirmfilter when that is not empty. Post-processing uses it as a
                        // template with placeholders.
                        if (tcFirmfilter == string.Empty)
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number='" + loVelmera.gcFirmnumber + "'";
                        }
                        else
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
                        }
                        lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(l.exchange)) as pay_in2,";
                        // 31/32 drop PRO_SCRIP_CD here, just as the helper methods do for those
                        // selections, so the union column count stays the same.
                        if (tnAngleselection != 31 && tnAngleselection != 32)
                        {
                            lcCommand = lcCommand + " NVL(l.PRO_SCRIP_CD,0) AS PRO_SCRIP_CD ,";
                        }
                        lcCommand = lcCommand + " NVL(l.COMPENSATE,0) AS COMPENSATE , nvl(l.SETT_ID,0) AS SETT_ID, nvl(max(l.CLIENT_ID),0) AS CLIENT_ID , mt_sett_map.SERIES as SERIES,";
                        lcCommand = lcCommand + " l.settlement_no as settno, l.MARKET_TYPE as MARKET_TYPE , l.BO_DP_ID as BO_DP_ID , l.PRO_AVG_PRICE as PRO_AVG_PRICE , mt_sett_map.EXCHANGE as EXCHANGE, l.ISIN as SCRIP_CD, c.BRANCH_CODE, c.BRANCH_NAME, max(l.remarks) as remarks";
                        // Shortfall rows are tied to their settlement mapping, to the trade rows
                        // of the same settlement, series, client and ISIN, and to the client
                        // master row on client and branch. Only shortfalls that have matching
                        // trades appear in this block.
                        lcCommand = lcCommand + " FROM  MT_SETTLEMENT_MAPPING MT_SETT_MAP INNER JOIN MT_SETTLEMENT_SHORTF l ON (l.settlement_no=mt_sett_map.settlement_no AND l.series=mt_sett_map.series) INNER JOIN MT_SETTLEMENT_TRADE t ON (t.settlement_no=l.settlement_no AND t.series=l.series AND t.client_id=l.client_id AND t.scrip_cd=l.isin) INNER JOIN bo_client_mstr c ON (c.client_id = l.CLIENT_ID and c.branch_code = l.branch_cd) ";
                        // This block uses lcwhsubho2 for branch scope. The 5/6 block uses
                        // lcwhsubho, and the 3/4 and 7/8 blocks use no branch fragment.
                        lcCommand = lcCommand + " WHERE 1=1" + lcwhsubho2;
                        lcCommand = lcCommand + " AND l.settlement_no IN (" + tcSettlementfilter;
                        lcCommand = lcCommand + ")" + lcequitywhsubho;
                        // Only ordinary shortfall rows, with type 0 or null, are counted here.
                        // Type 2 rows belong to the 3/4/23/24 block.
                        lcCommand = lcCommand + " AND (l.shortage_type=0 or l.shortage_type is null)" + lcFilter;
                        lcCommand = lcCommand + " and nvl(l.isin,'0') like '%IN%'";
                        if (tnAngleselection == 31 || tnAngleselection == 32)
                        {
                            // For 31/32, a row with a non-zero short_type must still be live
                            // (deleted_ind 1 or null). Rows of short_type 0 are kept whatever
                            // their deleted_ind.
                            lcCommand = lcCommand + " and case when short_type!=0 then nvl(l.deleted_ind,1) else 1 end=1";
                        }
                        // Every non-aggregated column in the select list must be listed here too.
                        // Extra keys such as l.deficiency and l.pay_out also split groups, so one
                        // client can yield several rows that the outer query sums back together.
                        lcCommand = lcCommand + " GROUP BY  c.client_code,";
                        lcCommand = lcCommand + " c.client_name,";
                        lcCommand = lcCommand + " c.client_category,";
                        lcCommand = lcCommand + " person_kyc_code,";
                        lcCommand = lcCommand + " c.dp_id , c.dp_cltno , c.subbroker_code ,";
                        if (tnAngleselection == 31 || tnAngleselection == 32)
                        {
                            lcCommand = lcCommand + " l.nser_fno, l.disp_qty,";
                            lcCommand = lcCommand + " l.trade_no, l.strike_price,";
                        }
                        // The held and debit columns are grouped on only for the net-quantity
                        // selections, matching the extra expression in the select list.
                        if (tnAngleselection == 2 || tnAngleselection == 22 || tnAngleselection == 32)
                        {
                            lcCommand = lcCommand + " l.client_had_qty, l.debit_qty,";
                        }
                        lcCommand = lcCommand + " l.PRO_SCRIP_CD ,";
                        lcCommand = lcCommand + " l.COMPENSATE , l.deficiency , l.MARGIN_PAY ,";
                        lcCommand = lcCommand + " l.pay_in , l.pay_out ,";
                        lcCommand = lcCommand + " c.ba_number ,";
                        lcCommand = lcCommand + " c.affiliate_ind ,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no,";
                        lcCommand = lcCommand + " mt_sett_map.series,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end ,";
                        lcCommand = lcCommand + " c.phone_o ,";
                        lcCommand = lcCommand + " c.client_type ,";
                        lcCommand = lcCommand + " c.dp_id ||c.dp_cltno ,";
                        lcCommand = lcCommand + " l.settlement_no, l.SETT_ID , l.CLIENT_ID ,";
                        lcCommand = lcCommand + " l.bo_dp_id , l.MARKET_TYPE , MT_SETT_MAP.EXCHANGE ,";
                        lcCommand = lcCommand + " l.PRO_AVG_PRICE, l.ISIN , l.exchange ,";
                        lcCommand = lcCommand + " c.BRANCH_CODE,";
                        lcCommand = lcCommand + " c.BRANCH_NAME ";
                        break;
                    case 3:
                    case 4:
                    case 23:
                    case 24:
                        // The short-receipt block reads SHORT_QTY from type 2 shortfall rows. It
                        // always sets PRO_AVG_PRICE to 0 and uses the stricter default DP account
                        // subquery for mergedclientid.
                        lcCommand = lcCommand + " SELECT (SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=l.CLIENT_ID) AS FAMILY_CNT,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=l.CLIENT_ID) AS SUBFAMILY_CNT,";
                        lcCommand = lcCommand + " c.client_code as client_code,min(mt_sett_map.settlement_no) as SETT_NO,";
                        lcCommand = lcCommand + " c.client_name as client_name,";
                        lcCommand = lcCommand + " (select trim(t.dp_id||t.dp_cltno) from";
                        lcCommand = lcCommand + " dp_acct_mstr t where t.branch_cd=c.branch_code and t.ba_number=c.ba_number and default_ind=1";
                        lcCommand = lcCommand + " and t.deleted_ind=1 and t.sb_number in (c.subbroker_code,1)";
                        lcCommand = lcCommand + " FETCH FIRST ROW ONLY ) as mergedclientid,";
                        lcCommand = lcCommand + " '' as scripcode,";
                        lcCommand = lcCommand + " '0' as MARGIN_PAY,";
                        lcCommand = lcCommand + " '0' as isin_code,";
                        lcCommand = lcCommand + " c.client_category as client_category,";
                        lcCommand = lcCommand + " person_kyc_code as pans,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no||'-'||mt_sett_map.series as settlement_no,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end as affiliate_ind ,";
                        lcCommand = lcCommand + " c.phone_o as phone ,";
                        lcCommand = lcCommand + " c.client_type as group_code,";
                        lcCommand = lcCommand + "c.dp_id ||c.dp_cltno as dp_cltno,";
                        lcCommand = lcCommand + " c.branch_code as branch_cd,";
                        lcCommand = lcCommand + " c.ba_number as head_branch,";
                        // SHORT_REC_QTY is the only non-zero bucket in this block apart from the
                        // optional net settle quantity.
                        lcCommand = lcCommand + " nvl(sum(l.SHORT_QTY),0)AS SHORT_REC_QTY,";
                        lcCommand = lcCommand + " 0 AS SHORT_DEL_NQTY ,";
                        lcCommand = lcCommand + "  0 as SHORT_EXS_QTY,";
                        lcCommand = lcCommand + "  0 as SHORT_EXS_NQTY,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_SET_QTY ,";
                        if (tnAngleselection == 4 || tnAngleselection == 24)
                        {
                            lcCommand = lcCommand + " case when sum(t.client_had_qty)> 0 and sum(t.debit_qty)=0  then 0 when  sum(t.client_had_qty)=0 then  sum(t.credit_qty) else sum(t.client_had_qty) - sum(t.debit_qty) end  AS SHORT_SET_NQTY,";
                        }
                        else
                        {
                            lcCommand = lcCommand + " 0 AS SHORT_SET_NQTY ,";
                        }
                        lcCommand = lcCommand + "  0   as  SHORT_DEB_QTY,";
                        lcCommand = lcCommand + "  0   as  SHORT_DEB_NQTY,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_NQTY ,";
                        lcCommand = lcCommand + " nvl(sum(t.DEBIT_QTY),0)  as DELIVERY_QTY, ";
                        // Same rule as the other blocks, but based on SHORT_QTY: short 70 with 50
                        // debited leaves 20 not delivered.
                        lcCommand = lcCommand + " case when sum(l.SHORT_QTY) > sum(t.DEBIT_QTY) then (sum(l.SHORT_QTY) - sum(t.DEBIT_QTY)) else 0 end as NOT_DELIVERY_QTY ,";
                        lcCommand = lcCommand + " (select nvl(sum(n.debit_qty),0) from MT_SETTLEMENT_TRADE n where n.client_id=l.client_id and n.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                        lcCommand = lcCommand + tcNodelfilter;
                        lcCommand = lcCommand + ") as excess_delivery,";
                        if (tcFirmfilter == string.Empty)
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number='" + loVelmera.gcFirmnumber + "'";
                        }
                        else
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
                        }
                        lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(l.exchange)) as pay_in2,";
                        if (tnAngleselection != 31 && tnAngleselection != 32)
                        {
                            lcCommand = lcCommand + " NVL(l.PRO_SCRIP_CD,0) AS PRO_SCRIP_CD ,";
                        }
                        lcCommand = lcCommand + " NVL(l.COMPENSATE,0) AS COMPENSATE , nvl(l.SETT_ID,0) AS SETT_ID, nvl(max(l.CLIENT_ID),0) AS CLIENT_ID , mt_sett_map.SERIES as SERIES,";
                        lcCommand = lcCommand + " l.settlement_no as settno, l.MARKET_TYPE as MARKET_TYPE , l.BO_DP_ID as BO_DP_ID , 0 as PRO_AVG_PRICE , mt_sett_map.EXCHANGE as EXCHANGE, l.ISIN as SCRIP_CD, c.BRANCH_CODE, c.BRANCH_NAME, max(l.remarks) as remarks";
                        // The non-zero ibt_margin condition sits in the join and is repeated after
                        // the settlement list. Both have the same effect under an inner join.
                        lcCommand = lcCommand + " FROM  MT_SETTLEMENT_MAPPING MT_SETT_MAP INNER JOIN MT_SETTLEMENT_SHORTF l ON (l.settlement_no=mt_sett_map.settlement_no AND l.series=mt_sett_map.series and l.ibt_margin!=0) INNER JOIN MT_SETTLEMENT_TRADE t ON (t.settlement_no=l.settlement_no AND t.series=l.series AND t.client_id=l.client_id AND t.scrip_cd=l.isin) INNER JOIN bo_client_mstr c ON (c.client_id = l.CLIENT_ID and c.branch_code = l.branch_cd) ";
                        // There is no WHERE keyword in this block. The settlement list and every
                        // following condition extend the ON clause of the client-master inner
                        // join, which filters the rows the same way a WHERE would.
                        lcCommand = lcCommand + " AND l.settlement_no IN (" + tcSettlementfilter;
                        lcCommand = lcCommand + ") and l.ibt_margin!=0  and l.shortage_type=2 " + lcFilter;
                        lcCommand = lcCommand + " and nvl(l.isin,'0') like '%IN%'";
                        // A firm and exchange segment flagged as delivery-out blocked for the
                        // series removes the row. When no mapping row exists, nvl treats it as not
                        // blocked.
                        lcCommand = lcCommand + " and (select nvl(max(deliveryout_blocked_ind),0) from ba_exg_seg_mapping where exchange_code=l.exchange_code and  series=l.series and ba_num=c.ba_number) =0 ";
                        // Rows of short_type 3 must be live; other short types pass regardless of
                        // deleted_ind.
                        lcCommand = lcCommand + " and case when short_type=3 then nvl(l.deleted_ind,1) else 1 end=1";
                        // Trades whose bought quantity is fully debited are left out.
                        lcCommand = lcCommand + " and (t.BUY_QTY-t.debit_qty)<>0 ";
                        // Turns the product filter's outer column into l.CLIENT_ID, so the
                        // shortfall row's own client is checked for the product mapping.
                        lcCommand = lcCommand + " " + lcequitywhsubho.Replace("CHILD_CLIENT_ID", "l.CLIENT_ID");
                        lcCommand = lcCommand + " GROUP BY  c.client_code,";
                        lcCommand = lcCommand + " c.client_name,";
                        lcCommand = lcCommand + " c.client_category,";
                        lcCommand = lcCommand + " person_kyc_code,";
                        lcCommand = lcCommand + " c.phone_o , c.client_type ,";
                        lcCommand = lcCommand + " c.branch_code , c.dp_id , c.dp_cltno , c.subbroker_code ,";
                        if (tnAngleselection == 4 || tnAngleselection == 24)
                        {
                            lcCommand = lcCommand + " l.client_had_qty, l.debit_qty,";
                        }
                        lcCommand = lcCommand + " l.PRO_SCRIP_CD ,";
                        lcCommand = lcCommand + " l.COMPENSATE , l.deficiency , l.MARGIN_PAY ,";
                        lcCommand = lcCommand + " l.pay_in , l.pay_out ,";
                        lcCommand = lcCommand + " c.ba_number ,";
                        lcCommand = lcCommand + " c.affiliate_ind ,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no,";
                        lcCommand = lcCommand + " mt_sett_map.series,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end ,";
                        lcCommand = lcCommand + " c.phone_o ,";
                        lcCommand = lcCommand + " c.client_type ,";
                        lcCommand = lcCommand + " l.SHORT_QTY ,";
                        lcCommand = lcCommand + " l.settlement_no, l.SETT_ID , l.CLIENT_ID ,";
                        lcCommand = lcCommand + " l.bo_dp_id , l.MARKET_TYPE , MT_SETT_MAP.EXCHANGE , l.ISIN , l.exchange ,";
                        lcCommand = lcCommand + " c.BRANCH_CODE,";
                        lcCommand = lcCommand + " c.BRANCH_NAME ";
                        break;
                    case 5:
                    case 6:
                        // The settlement-holding block gives a net settle quantity from held
                        // versus debited quantities. It exposes a sample trade and margin value
                        // per client and leaves dp_cltno as '0'.
                        lcCommand = lcCommand + " SELECT (SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=l.CLIENT_ID) AS FAMILY_CNT,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=l.CLIENT_ID) AS SUBFAMILY_CNT,";
                        lcCommand = lcCommand + " c.client_code as client_code,min(mt_sett_map.settlement_no) as SETT_NO,";
                        lcCommand = lcCommand + " c.client_name as client_name,";
                        lcCommand = lcCommand + " (select trim(dp_id||dp_cltno) from";
                        lcCommand = lcCommand + " dp_acct_mstr where branch_cd=c.branch_code and ba_number=c.ba_number and sb_number in (c.subbroker_code,1) and deleted_ind=1 and default_dp=1";
                        lcCommand = lcCommand + " FETCH FIRST ROW ONLY ) as mergedclientid,";
                        // scripcode is one sample trade for the client and settlement, formatted
                        // scrip/held/debit. Scrip S1 with 100 held and 40 debited gives
                        // "S1/100/40".
                        lcCommand = lcCommand + " (select distinct(scrip_cd||'/'|| CLIENT_HELD ||'/'||DEBIT_QTY) from";
                        lcCommand = lcCommand + " mt_settlement_trade z where settlement_no = mt_sett_map.settlement_no";
                        lcCommand = lcCommand + " and series = mt_sett_map.series and l.client_id = z.client_id";
                        lcCommand = lcCommand + " FETCH FIRST ROW ONLY ) as scripcode,";
                        // MARGIN_PAY comes from the client's type 0 shortfall row in the same
                        // settlement and series. When there are several, the first one fetched is
                        // used.
                        lcCommand = lcCommand + " (select distinct(MARGIN_PAY) from";
                        lcCommand = lcCommand + " MT_SETTLEMENT_SHORTF t where settlement_no = mt_sett_map.settlement_no";
                        lcCommand = lcCommand + " and series = mt_sett_map.series and l.client_id = t.client_id";
                        lcCommand = lcCommand + " and t.shortage_type=0 FETCH FIRST ROW ONLY ) as MARGIN_PAY,";
                        lcCommand = lcCommand + " '0' as isin_code,";
                        lcCommand = lcCommand + " c.client_category as client_category,";
                        lcCommand = lcCommand + " person_kyc_code as pans,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no||'-'||mt_sett_map.series as settlement_no,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end as affiliate_ind ,";
                        lcCommand = lcCommand + " c.phone_o as phone ,";
                        lcCommand = lcCommand + " c.client_type as group_code,";
                        lcCommand = lcCommand + "'0' as dp_cltno,";
                        lcCommand = lcCommand + " c.branch_code as branch_cd,";
                        lcCommand = lcCommand + " c.ba_number as head_branch,";
                        lcCommand = lcCommand + " 0 AS SHORT_REC_QTY, 0 AS SHORT_DEL_NQTY , 0 AS SHORT_EXS_QTY , 0 AS SHORT_EXS_NQTY , 0 AS SHORT_EXP_QTY , 0 AS SHORT_EXP_NQTY ,";
                        // SHORT_SET_QTY uses the same three-way rule as the net quantity
                        // elsewhere: held 100 and debited 30 gives 70; held 50 and debited 0 gives
                        // 0; held 0 and credited 20 gives 20.
                        lcCommand = lcCommand + " case when sum(t.client_had_qty)> 0 and sum(t.debit_qty)=0  then 0 when  sum(t.client_had_qty)=0 then  sum(t.credit_qty) else sum(t.client_had_qty) - sum(t.debit_qty) end  AS SHORT_SET_QTY  ,";
                        if (tnAngleselection == 6)
                        {
                            // Selection 6 adds the plain surplus of held over debited, floored at
                            // zero: held 20 and debited 30 gives 0.
                            lcCommand = lcCommand + " case when sum(t.client_had_qty) > sum(t.debit_qty) then sum(t.client_had_qty) - sum(t.debit_qty) else 0 end AS SHORT_SET_NQTY ,";
                        }
                        else
                        {
                            lcCommand = lcCommand + " 0 AS SHORT_SET_NQTY ,";
                        }
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_NQTY ,";
                        lcCommand = lcCommand + " nvl(sum(t.DEBIT_QTY),0)  as DELIVERY_QTY, ";
                        lcCommand = lcCommand + " case when sum(SHORTAGE_QTY)> sum(t.DEBIT_QTY)   then (sum(SHORTAGE_QTY) -  sum(t.DEBIT_QTY)) else 0 end as NOT_DELIVERY_QTY ,";
                        lcCommand = lcCommand + " (select nvl(sum(n.debit_qty),0) from MT_SETTLEMENT_TRADE n where n.client_id=l.client_id and n.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                        lcCommand = lcCommand + tcNodelfilter;
                        lcCommand = lcCommand + ") as excess_delivery,";
                        if (tcFirmfilter == string.Empty)
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number='" + loVelmera.gcFirmnumber + "'";
                        }
                        else
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
                        }
                        lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(l.exchange)) as pay_in2,";
                        lcCommand = lcCommand + " NVL(l.PRO_SCRIP_CD,0) AS PRO_SCRIP_CD , NVL(l.COMPENSATE,0) AS COMPENSATE , nvl(l.SETT_ID,0) AS SETT_ID ,";
                        // settno is aggregated with max here, unlike the other blocks, because
                        // l.settlement_no is still in the GROUP BY and so has one value per group.
                        lcCommand = lcCommand + " nvl(max(l.CLIENT_ID),0) AS CLIENT_ID  , mt_sett_map.SERIES as SERIES, max(l.settlement_no) as settno,";
                        lcCommand = lcCommand + " l.MARKET_TYPE as MARKET_TYPE , l.BO_DP_ID as BO_DP_ID , l.PRO_AVG_PRICE as PRO_AVG_PRICE , mt_sett_map.EXCHANGE as EXCHANGE, l.ISIN as SCRIP_CD, c.BRANCH_CODE, c.BRANCH_NAME, max(l.remarks) as remarks";
                        lcCommand = lcCommand + " FROM  MT_SETTLEMENT_MAPPING MT_SETT_MAP INNER JOIN MT_SETTLEMENT_SHORTF l ON (l.settlement_no=mt_sett_map.settlement_no AND l.series=mt_sett_map.series) ";
                        // Trades of clients in the FOS branch are left out at the join, so those
                        // clients never reach this block.
                        lcCommand = lcCommand + " INNER JOIN MT_SETTLEMENT_TRADE t ON (t.settlement_no=l.settlement_no AND t.series=l.series AND t.client_id=l.client_id AND t.scrip_cd=l.isin and t.client_id not in (select client_id from bo_client_mstr where branch_id='FOS'))";
                        lcCommand = lcCommand + " INNER JOIN bo_client_mstr c ON ( c.client_id = l.CLIENT_ID  and c.branch_code = l.branch_cd) ";
                        lcCommand = lcCommand + "      WHERE 1=1" + lcwhsubho;
                        lcCommand = lcCommand + " AND (l.shortage_type=0 or l.shortage_type is null)";
                        lcCommand = lcCommand + " and nvl(l.isin,'0') like '%IN%'";
                        lcCommand = lcCommand + " AND l.settlement_no IN (" + tcSettlementfilter;
                        // The product filter is used unchanged here, bound to alias C, since this
                        // block has a real WHERE clause on the client master.
                        lcCommand = lcCommand + ")" + lcCurrencywhsubho;
                        lcCommand = lcCommand + " and (select nvl(max(deliveryout_blocked_ind),0) from ba_exg_seg_mapping where exchange_code=l.exchange_code and  series=l.series and ba_num=c.ba_number) =0 ";
                        lcCommand = lcCommand + " GROUP BY  c.client_code,";
                        lcCommand = lcCommand + " c.client_name,";
                        lcCommand = lcCommand + " c.client_category,";
                        lcCommand = lcCommand + " person_kyc_code,";
                        lcCommand = lcCommand + " c.phone_o , c.client_type , c.branch_code , c.subbroker_code ,";
                        if (tnAngleselection == 6)
                        {
                            lcCommand = lcCommand + " l.client_had_qty, l.debit_qty,";
                        }
                        lcCommand = lcCommand + " l.PRO_SCRIP_CD ,";
                        lcCommand = lcCommand + " l.COMPENSATE , l.deficiency , l.MARGIN_PAY ,";
                        lcCommand = lcCommand + " l.pay_in , l.pay_out ,";
                        lcCommand = lcCommand + " c.ba_number ,";
                        lcCommand = lcCommand + " c.affiliate_ind ,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no,";
                        lcCommand = lcCommand + " mt_sett_map.series,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end ,";
                        lcCommand = lcCommand + " c.phone_o ,";
                        lcCommand = lcCommand + " c.client_type ,";
                        lcCommand = lcCommand + " l.short_qty ,";
                        lcCommand = lcCommand + " l.settlement_no, l.SETT_ID , l.CLIENT_ID ,";
                        lcCommand = lcCommand + " l.bo_dp_id , l.MARKET_TYPE , MT_SETT_MAP.EXCHANGE , l.PRO_AVG_PRICE, l.ISIN , l.exchange ,";
                        lcCommand = lcCommand + " c.BRANCH_CODE,";
                        lcCommand = lcCommand + " c.BRANCH_NAME ";
                        break;
                    case 7:
                    case 8:
                        // The non-"IN" ISIN block is the counterpart of 5/6 for ISINs that do not
                        // contain "IN". It has no branch scope fragment and keeps affiliate_ind as
                        // the raw code.
                        lcCommand = lcCommand + " SELECT (SELECT COUNT(*) FROM cmb_family WHERE CLIENT_ID=l.CLIENT_ID) AS FAMILY_CNT,(SELECT COUNT(*) FROM cmb_subfamily WHERE CLIENT_ID=l.CLIENT_ID) AS SUBFAMILY_CNT,";
                        lcCommand = lcCommand + " c.client_code as client_code,min(mt_sett_map.settlement_no) as SETT_NO,";
                        lcCommand = lcCommand + " c.client_name as client_name,";
                        // With no firm or default conditions, mergedclientid is the first DP
                        // account row found for the client's branch.
                        lcCommand = lcCommand + " (select trim(t.dp_id||t.dp_cltno) from dp_acct_mstr t where t.branch_cd=c.branch_code";
                        lcCommand = lcCommand + " FETCH FIRST ROW ONLY ) as mergedclientid,";
                        // scripcode is scrip-ISIN/debit from the first type 0 trade whose scrip is
                        // not BSDA applicable. When the trade's deleted_ind is not 1 the debit
                        // part is NULL, and Oracle concatenation then leaves "scrip-ISIN/".
                        lcCommand = lcCommand + " (select trim(z.scrip_cd||'-'||z.isin ||'/'|| case  when t.deleted_ind=1 then t.DEBIT_QTY end) from MT_SETTLEMENT_TRADE t";
                        lcCommand = lcCommand + " inner join cmn_scrip_master z on (t.scrip_cd=z.isin and t.exchange_code=z.exchange_code)";
                        lcCommand = lcCommand + " where t.settlement_no = mt_sett_map.settlement_no";
                        lcCommand = lcCommand + " and series = mt_sett_map.series and l.client_id = t.client_id";
                        lcCommand = lcCommand + " and nvl(z.BSDA_APPLICABLE,0)=0";
                        lcCommand = lcCommand + " and t.shortage_type=0 FETCH FIRST ROW ONLY ) as scripcode,";
                        lcCommand = lcCommand + " '0' as MARGIN_PAY,";
                        lcCommand = lcCommand + " '0' as isin_code,";
                        lcCommand = lcCommand + " c.client_category as client_category,";
                        lcCommand = lcCommand + " person_kyc_code as pans,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no||'-'||mt_sett_map.series as settlement_no,";
                        lcCommand = lcCommand + " c.affiliate_ind as affiliate_ind,";
                        lcCommand = lcCommand + " c.phone_o as phone ,";
                        lcCommand = lcCommand + " c.client_type as group_code,";
                        lcCommand = lcCommand + " '0' as dp_cltno,";
                        lcCommand = lcCommand + " c.branch_code as branch_cd,";
                        lcCommand = lcCommand + " c.ba_number as head_branch,";
                        lcCommand = lcCommand + " 0 AS SHORT_REC_QTY, ";
                        lcCommand = lcCommand + " 0 AS SHORT_DEL_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXS_QTY , 0 AS SHORT_EXS_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_EXP_NQTY ,";
                        lcCommand = lcCommand + " case when sum(t.client_had_qty)> 0 and sum(t.debit_qty)=0  then 0 when  sum(t.client_had_qty)=0 then  sum(t.credit_qty) else sum(t.client_had_qty) - sum(t.debit_qty) end AS SHORT_SET_QTY ,";
                        if (tnAngleselection == 8)
                        {
                            lcCommand = lcCommand + " case when sum(t.client_had_qty) > sum(t.debit_qty) then sum(t.client_had_qty) - sum(t.debit_qty) else 0 end AS SHORT_SET_NQTY ,";
                        }
                        else
                        {
                            lcCommand = lcCommand + " 0 AS SHORT_SET_NQTY ,";
                        }
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_DEB_NQTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_QTY ,";
                        lcCommand = lcCommand + " 0 AS SHORT_OTH_NQTY ,";
                        lcCommand = lcCommand + " nvl(sum(t.DEBIT_QTY),0)  as DELIVERY_QTY, ";
                        lcCommand = lcCommand + " case when sum(SHORTAGE_QTY)> sum(t.DEBIT_QTY)   then (sum(SHORTAGE_QTY) -  sum(t.DEBIT_QTY)) else 0 end as NOT_DELIVERY_QTY ,";
                        lcCommand = lcCommand + " (select nvl(sum(n.debit_qty),0) from MT_SETTLEMENT_TRADE n where n.client_id=l.client_id and n.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                        lcCommand = lcCommand + tcNodelfilter;
                        lcCommand = lcCommand + ") as excess_delivery,";
                        if (tcFirmfilter == string.Empty)
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number='" + loVelmera.gcFirmnumber + "'";
                        }
                        else
                        {
                            lcCommand = lcCommand + " max(l.PAY_IN) as PAY_IN,(select max(x.pay_in2) from mt_exchange_master x where x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
                        }
                        lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(l.exchange)) as pay_in2,";
                        lcCommand = lcCommand + " NVL(l.PRO_SCRIP_CD,0) AS PRO_SCRIP_CD , NVL(l.COMPENSATE,0) AS COMPENSATE , nvl(l.SETT_ID,0) AS SETT_ID ,";
                        lcCommand = lcCommand + " nvl(max(l.CLIENT_ID),0) AS CLIENT_ID , mt_sett_map.SERIES as SERIES, l.settlement_no as settno,";
                        lcCommand = lcCommand + " l.MARKET_TYPE as MARKET_TYPE , l.BO_DP_ID as BO_DP_ID , l.PRO_AVG_PRICE as PRO_AVG_PRICE , mt_sett_map.EXCHANGE as EXCHANGE, l.ISIN as SCRIP_CD, c.BRANCH_CODE, c.BRANCH_NAME, max(l.remarks) as remarks";
                        lcCommand = lcCommand + " FROM  MT_SETTLEMENT_MAPPING MT_SETT_MAP INNER JOIN MT_SETTLEMENT_SHORTF l ON (l.settlement_no=mt_sett_map.settlement_no AND l.series=mt_sett_map.series) ";
                        lcCommand = lcCommand + " INNER JOIN MT_SETTLEMENT_TRADE t ON (t.settlement_no=l.settlement_no AND t.series=l.series AND t.client_id=l.client_id AND t.scrip_cd=l.isin and t.client_id not in (select client_id from bo_client_mstr where branch_id='FOS'))";
                        lcCommand = lcCommand + " INNER JOIN bo_client_mstr c ON ( c.client_id = l.CLIENT_ID  and c.branch_code = l.branch_cd)";
                        // As in the short-receipt block, these conditions extend the ON clause of
                        // the client-master join, because this block has no WHERE keyword.
                        lcCommand = lcCommand + " AND l.settlement_no IN (" + tcSettlementfilter;
                        lcCommand = lcCommand + ") AND (l.shortage_type=0 or l.shortage_type is null)";
                        lcCommand = lcCommand + " and (select nvl(max(deliveryout_blocked_ind),0) from ba_exg_seg_mapping where exchange_code=l.exchange_code and  series=l.series and ba_num=c.ba_number) =0 ";
                        // The opposite ISIN test to the 1/2 and 5/6 blocks, so the two groups
                        // cover disjoint ISIN sets.
                        lcCommand = lcCommand + " and nvl(l.isin,'0') not like '%IN%'";
                        lcCommand = lcCommand + " " + lcCurrencywhsubho.Replace("CHILD_CLIENT_ID", "l.CLIENT_ID");
                        lcCommand = lcCommand + " GROUP BY c.client_code,";
                        lcCommand = lcCommand + " c.client_name,";
                        lcCommand = lcCommand + " c.client_category,";
                        lcCommand = lcCommand + " person_kyc_code,";
                        lcCommand = lcCommand + " c.phone_o , c.client_type , c.branch_code , c.dp_id , c.dp_cltno ,";
                        if (tnAngleselection == 8)
                        {
                            lcCommand = lcCommand + " l.client_had_qty, l.debit_qty,";
                        }
                        lcCommand = lcCommand + " l.PRO_SCRIP_CD ,";
                        lcCommand = lcCommand + " l.COMPENSATE , l.deficiency , l.MARGIN_PAY ,";
                        lcCommand = lcCommand + " l.pay_in , l.pay_out ,";
                        lcCommand = lcCommand + " c.ba_number ,";
                        lcCommand = lcCommand + " c.affiliate_ind ,";
                        lcCommand = lcCommand + " mt_sett_map.settlement_no,";
                        lcCommand = lcCommand + " mt_sett_map.series,";
                        lcCommand = lcCommand + " case c.affiliate_ind when '1' then 'Self' when '2' then 'Affiliated' when '3' then 'Clearer' end ,";
                        lcCommand = lcCommand + " c.phone_o ,";
                        lcCommand = lcCommand + " c.client_type ,";
                        lcCommand = lcCommand + " l.short_qty ,";
                        lcCommand = lcCommand + " l.settlement_no, l.SETT_ID , l.CLIENT_ID ,";
                        lcCommand = lcCommand + " l.bo_dp_id , l.MARKET_TYPE , MT_SETT_MAP.EXCHANGE , l.PRO_AVG_PRICE, l.ISIN , l.exchange ,";
                        lcCommand = lcCommand + " c.BRANCH_CODE,";
                        lcCommand = lcCommand + " c.BRANCH_NAME ";
                        break;
                    default:
                        break;
                }

                /*************** physical clients ***************/
                lcFilter = string.Empty;
                // The filter is rebuilt for the physical parts with alias o. The branch scope
                // fragment is joined only when a client filter exists, and 31/32 use splitter mode
                // 35.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if (tnAngleselection == 31 || tnAngleselection == 32)
                    {
                        lcFilter = lcphywhsubho + loVelmera.Inputstringsplitter(tcClientfilter, 35);
                    }
                    else
                    {
                        lcFilter = lcphywhsubho + " AND o.client_code in (" + Sqlinlist(tcClientfilter) + ")";
                    }
                }
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    // Physical scrip filtering matches PRO_SCRIP_CD, while the demat parts match
                    // the ISIN.
                    lcFilter = lcFilter + " AND l.PRO_SCRIP_CD in (" + Sqlinlist(tcScripfilter) + ")";
                }
                // First physical union part: only shortfall rows with a positive SHORT_QTY.
                AppendPhysicalPart(ref lcCommand, tnAngleselection, tcFirmfilter, tcPhysicalfilter, lcFilter, lcphywhsubho, loVelmera.gcFirmnumber, " AND nvl(l.short_qty,0) > 0");

                lcFilter = string.Empty;
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if (tnAngleselection == 31 || tnAngleselection == 32)
                    {
                        // The negative-quantity part has its own client filter, built with
                        // splitter mode 36 for 31/32.
                        lcFilter = lcphywhsubho + loVelmera.Inputstringsplitter(tcClientfilter, 36);
                    }
                    else
                    {
                        lcFilter = lcphywhsubho + " AND o.client_code in (" + Sqlinlist(tcClientfilter) + ")";
                    }
                }
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcFilter = lcFilter + " AND l.PRO_SCRIP_CD in (" + Sqlinlist(tcScripfilter) + ")";
                }
                // Second physical part: negative SHORT_QTY only. Rows with zero or null SHORT_QTY
                // fall into neither physical part.
                AppendPhysicalPart(ref lcCommand, tnAngleselection, tcFirmfilter, tcPhysicalfilter, lcFilter, lcphywhsubho, loVelmera.gcFirmnumber, " AND nvl(l.short_qty,0) < 0");

                /*************** demat clients ***************/
                lcFilter = string.Empty;
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if (tnAngleselection == 31 || tnAngleselection == 32)
                    {
                        // The demat filter uses the physical scope fragment lcphywhsubho with
                        // alias o, and splitter mode 3 for 31/32.
                        lcFilter = lcphywhsubho + loVelmera.Inputstringsplitter(tcClientfilter, 3);
                    }
                    else
                    {
                        lcFilter = lcphywhsubho + " AND o.client_code in (" + Sqlinlist(tcClientfilter) + ")";
                    }
                }
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcFilter = lcFilter + " AND l.ISIN in (" + Sqlinlist(tcScripfilter) + ")";
                }
                // Two demat union parts are added with the same filter. The first carries credits
                // as SHORT_REC_QTY and puts the product filter in the DP join. The second reports
                // zero receipts and puts the branch scope after the ISIN test.
                AppendDematPart(ref lcCommand, tnAngleselection, tcFirmfilter, tcDematfilter, lcFilter, lcdematwhsubho, lcsliicewhsubho, loVelmera.gcFirmnumber, true);
                AppendDematPart(ref lcCommand, tnAngleselection, tcFirmfilter, tcDematfilter, lcFilter, lcdematwhsubho, lcsliicewhsubho, loVelmera.gcFirmnumber, false);

                /*************** summary ***************/
                lcCommand = lcCommand + " )";
                // Outer summary: rows of a are grouped by client, settlement text, series,
                // exchange, ISIN, pay-in, sample DP account and branch details, and their quantity
                // buckets are summed. The union behind a has already removed exact duplicate rows
                // across its parts before this sum.
                lcCommand = lcCommand + " SELECT a.client_code, a.client_name, a.settlement_no, a.SERIES, a.EXCHANGE, a.SCRIP_CD, a.CLIENT_ID, a.PAY_IN, a.mergedclientid,";
                lcCommand = lcCommand + " a.branch_cd, a.head_branch, a.group_code, a.phone, a.pans, a.client_category, a.BRANCH_CODE, a.BRANCH_NAME,";
                lcCommand = lcCommand + " sum(a.SHORT_REC_QTY) as SHORT_REC_QTY, sum(a.SHORT_DEL_NQTY) as SHORT_DEL_NQTY, sum(a.SHORT_SET_QTY) as SHORT_SET_QTY, sum(a.SHORT_SET_NQTY) as SHORT_SET_NQTY,";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    lcCommand = lcCommand + " a.nser_fno, a.disp_qty,";
                    lcCommand = lcCommand + " a.trade_no, a.strike_price,";
                }
                lcCommand = lcCommand + " sum(a.DELIVERY_QTY) as DELIVERY_QTY, sum(a.NOT_DELIVERY_QTY) as NOT_DELIVERY_QTY, sum(a.excess_delivery) as excess_delivery";
                // MATCHED_QTY and SHORTAGE_QTY are worked out per row of a and then summed, only
                // for selections below 9 and for 21/22. A row with delivered 100 and not delivered
                // 30 adds 70 matched and 0 shortage. A row with delivered 20 and not delivered 50
                // adds 0 matched and 30 shortage.
                if (tnAngleselection < 9 || tnAngleselection == 21 || tnAngleselection == 22)
                {
                    lcCommand = lcCommand + " ,sum(case when a.DELIVERY_QTY > a.NOT_DELIVERY_QTY then a.DELIVERY_QTY - a.NOT_DELIVERY_QTY else 0 end) as MATCHED_QTY";
                    lcCommand = lcCommand + " ,sum(case when a.NOT_DELIVERY_QTY > a.DELIVERY_QTY then a.NOT_DELIVERY_QTY - a.DELIVERY_QTY else 0 end) as SHORTAGE_QTY";
                }
                lcCommand = lcCommand + " ,max(a.remarks) as remarks";
                // 31/32 leave out PRO_SCRIP_CD, COMPENSATE and MARGIN_PAY, since their union parts
                // do not carry PRO_SCRIP_CD.
                if (tnAngleselection != 31 && tnAngleselection != 32)
                {
                    lcCommand = lcCommand + " ,max(a.PRO_SCRIP_CD) as PRO_SCRIP_CD, max(a.COMPENSATE) as COMPENSATE, max(a.MARGIN_PAY) as MARGIN_PAY";
                }
                lcCommand = lcCommand + " ,max(a.pay_in2) as pay_in2";
                if (tnAngleselection != 31 && tnAngleselection != 32)
                {
                    // exchange_pay_in2 is looked up for the session firm only, whatever
                    // tcFirmfilter holds, unlike pay_in2 inside a.
                    lcCommand = lcCommand + " ,(SELECT max(x.pay_in2) FROM mt_exchange_master x";
                    lcCommand = lcCommand + " WHERE x.ba_number='" + loVelmera.gcFirmnumber + "'";
                    lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(a.EXCHANGE)) as exchange_pay_in2";
                    // COMPENSATIOM_RULE is 1 when the market date, sent as dd/MM/yyyy text, is not
                    // earlier than PAY_IN, and 0 otherwise. A null PAY_IN is replaced by a fixed
                    // early date, so such rows give 1.
                    lcCommand = lcCommand + " ,case when '" + tdMarketdate.ToString("dd/MM/yyyy") + "' >= nvl(a.PAY_IN,to_date('01/01/1990','DD/MM/YYYY')) THEN 1 else 0 END as COMPENSATIOM_RULE";
                }
                // DEALER_CNT counts the client's dealer allocations. For 31/32 with a firm list,
                // the row's own head_branch decides the firm; otherwise the session firm does.
                lcCommand = lcCommand + " ,(SELECT COUNT(*) FROM all_tm_client_allocation d";
                lcCommand = lcCommand + " WHERE d.CLIENT_ID=a.CLIENT_ID";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " AND d.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " AND d.FIRM_ID=a.head_branch";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " AND d.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                }
                lcCommand = lcCommand + ") as DEALER_CNT";
                // PRODUCT_CNT and RM_CNT below follow the same firm rule as DEALER_CNT, counting
                // product mappings and relationship-manager mappings.
                lcCommand = lcCommand + " ,(SELECT COUNT(*) FROM CMB_PRODUCT_MAPPING P WHERE P.CHILD_CLIENT_ID=a.CLIENT_ID";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " AND P.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " AND P.FIRM_ID=a.head_branch";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " AND P.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                }
                lcCommand = lcCommand + ") as PRODUCT_CNT";
                lcCommand = lcCommand + " ,(SELECT COUNT(*) FROM cmb_client_product_mapping r WHERE r.CLIENT_ID=a.CLIENT_ID";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " AND r.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " AND r.FIRM_ID=a.head_branch";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " AND r.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                }
                lcCommand = lcCommand + ") as RM_CNT";
                // cl is the client master narrowed by the hierarchy test, by firm (any firm for
                // 31/32 with a firm list), and, for selections below 9 and 21/22, to clients with
                // at least one live shortfall row.
                lcCommand = lcCommand + " FROM ( SELECT * FROM bo_client_mstr c WHERE 1=1 ";
                lcCommand = lcCommand + "" + lcsubfamilywhsubho;
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " AND c.ba_number='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " AND c.ba_number is not null";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " AND c.ba_number='" + loVelmera.gcFirmnumber + "'";
                }
                if (tnAngleselection < 9 || tnAngleselection == 21 || tnAngleselection == 22)
                {
                    lcCommand = lcCommand + " AND exists (select 1 from MT_SETTLEMENT_SHORTF s where s.client_id=c.client_id and nvl(s.deleted_ind,1)=1)";
                }
                // With security on, only clients mapped to the logged-in user in the firm remain,
                // and the HAVING clauses below also require at least one such client in each
                // group.
                if (loVelmera.glEnablesecurity)
                {
                    lcCommand = lcCommand + " AND exists (select 1 from cmb_user_client_mapping u";
                    lcCommand = lcCommand + " where u.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                    lcCommand = lcCommand + " and u.user_id='" + loVelmera.gcUserid + "'";
                    lcCommand = lcCommand + " and u.client_id=c.client_id)";
                }
                lcCommand = lcCommand + " ) cl";
                // b is a one-row DUAL table that is kept only while its WHERE condition holds. It
                // is inner joined on 1=1, so an empty b empties the whole report.
                lcCommand = lcCommand + " INNER JOIN (SELECT * FROM (";
                lcCommand = lcCommand + lcCommand.Length.ToString().Substring(0, 0);
                lcCommand = lcCommand + " SELECT 1 AS ONE FROM DUAL) ";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " WHERE '" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        // For 31/32 with a firm list, b keeps its row only when the literal '1' is
                        // one of the listed firm values.
                        lcCommand = lcCommand + " WHERE '1' in (" + Sqlinlist(tcFirmfilter) + ")";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " WHERE '" + loVelmera.gcFirmnumber + "'";
                }
                lcCommand = lcCommand + " is not null) b ON 1=1";
                // cl gives the visible client ids and c re-reads the master row for them. a is
                // joined on client id, so only clients with report rows appear.
                lcCommand = lcCommand + " INNER JOIN bo_client_mstr c ON c.client_id=cl.client_id";
                lcCommand = lcCommand + " INNER JOIN a ON a.CLIENT_ID=c.client_id";
                // Left joins, so a missing default DP account or exchange-master row does not
                // remove a row. Neither table supplies a selected column.
                lcCommand = lcCommand + " LEFT JOIN dp_acct_mstr dp ON dp.branch_cd=c.branch_code";
                lcCommand = lcCommand + " AND dp.deleted_ind=1 AND dp.default_dp=1";
                lcCommand = lcCommand + " AND dp.sb_number in (c.subbroker_code,1)";
                lcCommand = lcCommand + " LEFT JOIN mt_exchange_master x ON UPPER(x.remarks)=UPPER(a.EXCHANGE)";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " AND x.ba_number='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " AND x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " AND x.ba_number='" + loVelmera.gcFirmnumber + "'";
                }
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    lcCommand = lcCommand + (tnAngleselection == 31 || tnAngleselection == 32 ? loVelmera.Inputstringsplitter(tcClientfilter, 1) : " AND c.client_code in (" + Sqlinlist(tcClientfilter) + ")");
                }
                // Only active client master rows with a client id and settlement in a are kept.
                // The series must not be delivery-out blocked for the client's firm.
                lcCommand = lcCommand + " WHERE c.deleted_ind=1";
                lcCommand = lcCommand + " AND a.CLIENT_ID is not null";
                lcCommand = lcCommand + " AND a.settlement_no is not null";
                lcCommand = lcCommand + " AND (select nvl(max(deliveryout_blocked_ind),0) from ba_exg_seg_mapping where series=a.SERIES and ba_num=c.ba_number) =0";
                // A shortfall row marked deleted_ind 9 for the same client, settlement number and
                // firm suppresses every report row of that client and settlement.
                lcCommand = lcCommand + " AND not exists (select 1 from MT_SETTLEMENT_SHORTF s where s.client_id=a.CLIENT_ID and s.settlement_no=a.SETT_NO";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    if (tcFirmfilter == string.Empty)
                    {
                        lcCommand = lcCommand + " and s.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                    }
                    else
                    {
                        lcCommand = lcCommand + " and s.FIRM_ID=a.head_branch";
                    }
                }
                else
                {
                    lcCommand = lcCommand + " and s.FIRM_ID='" + loVelmera.gcFirmnumber + "'";
                }
                lcCommand = lcCommand + " and nvl(s.deleted_ind,1)=9)";
                // The grouping keys must match the non-aggregated columns of the outer select
                // exactly. For 31/32 the four trade columns are added to both.
                lcCommand = lcCommand + " GROUP BY a.client_code, a.client_name, a.settlement_no, a.SERIES, a.EXCHANGE, a.SCRIP_CD, a.CLIENT_ID, a.PAY_IN, a.mergedclientid,";
                lcCommand = lcCommand + " a.branch_cd, a.head_branch, a.group_code, a.phone, a.pans, a.client_category, a.BRANCH_CODE, a.BRANCH_NAME";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    lcCommand = lcCommand + ", a.nser_fno, a.disp_qty, a.trade_no, a.strike_price";
                }
                // For selections below 9, groups are kept according to the validated criteria.
                // Matched keeps groups with anything not delivered or a non-zero settle quantity.
                // Shortage uses the net settle quantity instead. Delivery keeps groups with any
                // delivery or excess delivery.
                if (tnAngleselection < 9)
                {
                    string lcCriteria = tcShortagecriteria.Trim();
                    switch (lcCriteria)
                    {
                        case "MATCHED_QUANTITY":
                            lcCommand = lcCommand + " HAVING (sum(a.NOT_DELIVERY_QTY) <> 0";
                            lcCommand = lcCommand + " OR sum(a.SHORT_SET_QTY) <> 0)";
                            if (loVelmera.glEnablesecurity)
                            {
                                lcCommand = lcCommand + " AND count(cl.client_id) > 0";
                            }
                            break;
                        case "SHORTAGE_QUANTITY":
                            lcCommand = lcCommand + " HAVING (sum(a.NOT_DELIVERY_QTY) <> 0";
                            lcCommand = lcCommand + " OR sum(a.SHORT_SET_NQTY) <> 0)";
                            if (loVelmera.glEnablesecurity)
                            {
                                lcCommand = lcCommand + " AND count(cl.client_id) > 0";
                            }
                            break;
                        case "DELIVERY_QUANTITY":
                            lcCommand = lcCommand + " HAVING (sum(a.DELIVERY_QTY) <> 0";
                            lcCommand = lcCommand + " OR sum(a.excess_delivery) <> 0)";
                            if (loVelmera.glEnablesecurity)
                            {
                                lcCommand = lcCommand + " AND count(cl.client_id) > 0";
                            }
                            break;
                    }
                }
                else if (loVelmera.glEnablesecurity)
                {
                    // For selections 9 and above, security only needs a mapped client in the
                    // group. tnOnlymismatch 1 also drops groups whose delivered total equals the
                    // not-delivered total.
                    lcCommand = lcCommand + " HAVING count(cl.client_id) > 0";
                    if (tnOnlymismatch == 1)
                    {
                        lcCommand = lcCommand + " AND sum(a.DELIVERY_QTY)";
                        lcCommand = lcCommand + " <> sum(a.NOT_DELIVERY_QTY)";
                    }
                }
                else if (tnOnlymismatch == 1)
                {
                    // Without security, the mismatch test alone forms the HAVING clause. With
                    // neither option, every group is returned.
                    lcCommand = lcCommand + " HAVING sum(a.DELIVERY_QTY)";
                    lcCommand = lcCommand + " <> sum(a.NOT_DELIVERY_QTY)";
                }
                // 31/32 are ordered by client code only. The others are ordered by settlement,
                // client and ISIN, which the post-processing loop relies on to find runs of the
                // same settlement, scrip and client.
                lcCommand = lcCommand + " ORDER BY ";
                if (tnAngleselection == 31 || tnAngleselection == 32)
                {
                    lcCommand = lcCommand + " a.client_code";
                }
                else
                {
                    lcCommand = lcCommand + " a.settlement_no,";
                    lcCommand = lcCommand + " a.client_code, a.client_name,";
                    lcCommand = lcCommand + " a.SCRIP_CD,";
                    lcCommand = lcCommand + " a.CLIENT_ID";
                }
                loVelmera.moDataadapter = new OracleDataAdapter(lcCommand, loVelmera.gcConn);

                loVelmera.moDataadapter.Fill(loShortdelrows);

                // Frame 1 of a stack trace taken here is the calling method. Its upper-cased name
                // decides whether an empty result returns null and whether the connection is
                // closed.
                StackTrace st = new StackTrace();
                // An empty result for selections up to 20 ends the method. A SHORTAGE_VALIDATION
                // caller gets the empty table and an open connection, and anyone else gets null
                // with the connection closed. Larger selections go on with the empty table.
                if (loShortdelrows.Rows.Count == 0 && tnAngleselection <= 20)
                {
                    if (st.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "SHORTAGE_VALIDATION")
                    {
                        loVelmera.gcErrormessage = "No values to load";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                    else
                    {
                        loVelmera.gcErrormessage = "No values to load";
                        return loShortdelrows;
                    }
                }
                // For every selection except 31/32, the rows are walked in query order to build a
                // text for NSECD rows. Each finished text is stored in mergedclientid of the last
                // row of its run. lcsett_no, lcscrip_cd, lcscrip and lnPay_in remember the
                // settlement, scrip, client and pay-in day of the previous entry, and lcPay_in is
                // the text being built.
                if (tnAngleselection != 31 && tnAngleselection != 32)
                {
                    string lcsett_no = string.Empty;
                    string lcscrip_cd = string.Empty;
                    string lcscrip = string.Empty;
                    int lnPay_in = 0;
                    string lcPay_in = string.Empty;
                    int lnI = 0;
                    lnI = 0;
                    // A while loop is used because the NSECD branch advances lnI and continues
                    // itself, while the other paths reach the shared increment at the bottom.
                    while (lnI <= loShortdelrows.Rows.Count - 1)
                    {
                        // Rows without a client id, and rows of other exchanges, skip to the flush
                        // step, which closes any open text on the previous row.
                        if (!string.IsNullOrEmpty(Convert.ToString(loShortdelrows.Rows[lnI]["client_id"])))
                        {
                            if (Convert.ToString(loShortdelrows.Rows[lnI]["exchange"]) == "NSECD") //--------------check in case of currency 
                            {
                                // A new entry starts when the settlement, scrip, client or pay-in
                                // day changes. The day is the OLE date rounded to the nearest
                                // whole number, so a time after midday counts as the next day. A
                                // null pay_in cannot be converted to DateTime and ends in the
                                // catch block.
                                if (lcsett_no != Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]) || lcscrip_cd != Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]) || lcscrip != Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]) || lnPay_in != Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate()))
                                {
                                    // A blank mergedclientid means the row has no template, so the
                                    // text is built from fixed tags. Otherwise the exchange's
                                    // pay_in2 template is filled in.
                                    if (loShortrows.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loShortdelrows.Rows[lnI]["mergedclientid"])))
                                    {
                                        // On a new settlement, the text built so far is written to
                                        // the previous row, which closes the previous run. It
                                        // cannot run on the first row because lcsett_no is still
                                        // empty there.
                                        if (lcsett_no != Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]))
                                        {
                                            if (!string.IsNullOrEmpty(lcsett_no))
                                            {
                                                loShortdelrows.Rows[lnI - 1]["mergedclientid"] = lcPay_in;
                                            }
                                            // Starts a run's text. With settlement "1234-A",
                                            // criteria "SHORTAGE_QUANTITY" and a comma delimiter
                                            // this gives
                                            // "<Table><pay_in>1234-A,<exchangename>SHORTAGE_QUANTITY,".
                                            lcPay_in = "<Table><pay_in>" + Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]) + lcDelimiter;
                                            lcPay_in = lcPay_in + "<exchangename>" + tcShortagecriteria.Trim() + lcDelimiter;
                                            lcsett_no = Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]);
                                        }
                                        if (lcscrip_cd != Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]) || lcscrip != Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]) || lnPay_in != Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate()))
                                        {
                                            // Adds one entry of scrip, client id and pay-in day
                                            // run together with no separator inside, followed by
                                            // the delimiter. Scrip S1 and client 77 start the
                                            // entry as "<short_del_nqty>S177".
                                            lcPay_in = lcPay_in + "<short_del_nqty>" + Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim() + "" + Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]).Trim() + "" + Convert.ToString(Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate())) + lcDelimiter;
                                            lcscrip_cd = Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]);
                                            lcscrip = Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]);
                                            lnPay_in = Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate());
                                        }
                                    }
                                    else
                                    {
                                        if (lcsett_no != Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]))
                                        {
                                            if (!string.IsNullOrEmpty(lcsett_no))
                                            {
                                                // In the template path, closing a run also appends
                                                // the previous row's pay_in2, with its {pay_in}
                                                // placeholder replaced by that row's pay-in.
                                                lcPay_in = lcPay_in + Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in2"]).Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in"]));
                                                loShortdelrows.Rows[lnI - 1]["mergedclientid"] = lcPay_in;
                                            }
                                            // A new run starts from this row's pay_in2 template:
                                            // {pay_in} becomes the settlement and {short_del_nqty}
                                            // the pay-in. Each "Broadcastdetailsfrombse" is
                                            // renamed to "Table", and the merged1 and merged2 tags
                                            // are removed.
                                            lcPay_in = Convert.ToString(loShortdelrows.Rows[lnI]["pay_in2"]).Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]).Trim());
                                            lcPay_in = (lcPay_in.Replace("{short_del_nqty}", Convert.ToString(loShortdelrows.Rows[lnI]["pay_in"]).Trim()) + lcDelimiter).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");


                                            lcsett_no = Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]);
                                        }
                                        if (lcscrip_cd != Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]) || lcscrip != Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]) || lnPay_in != Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate()))
                                        {
                                            // Placeholders left unfilled are completed from this
                                            // row: {pay_in} with the scrip, {short_del_nqty} with
                                            // the client id and {client_code} with the pay-in.
                                            // When none remain and a scrip was seen before, a
                                            // plain entry is appended instead.
                                            if (lcPay_in.IndexOf("{pay_in}") >= 0)
                                            {
                                                lcPay_in = lcPay_in.Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                                lcPay_in = lcPay_in.Replace("{short_del_nqty}", Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                                lcPay_in = lcPay_in.Replace("{client_code}", Convert.ToString(loShortdelrows.Rows[lnI]["pay_in"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                            }
                                            else if (!string.IsNullOrEmpty(lcscrip_cd))
                                            {
                                                lcPay_in = lcPay_in + "<short_del_nqty>" + Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim() + "" + Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]).Trim() + "" + Convert.ToString(Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate())) + lcDelimiter;
                                            }
                                            lcscrip_cd = Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]);
                                            lcscrip = Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]);
                                            lnPay_in = Convert.ToInt32(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate());


                                        }
                                    }
                                }
                                // Rows without a template add their own entry with scrip, client
                                // code and the absolute OLE pay-in date, each followed by the
                                // delimiter, then move to the next row. Scrip S1 and code C9 with
                                // a comma give "<short_del_nqty>S1,<client_code>C9,<enddate>...,".
                                if (loShortrows.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loShortdelrows.Rows[lnI]["mergedclientid"])))
                                {
                                    lcPay_in = lcPay_in + ("<short_del_nqty>" + Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim() + lcDelimiter
                                        + "<client_code>" + Convert.ToString(loShortdelrows.Rows[lnI]["client_code"]) + lcDelimiter
                                        + "<enddate>" + Convert.ToString(Math.Abs(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate())) + lcDelimiter).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                    lnI++;
                                    continue;
                                }
                                // Rows with a template append their own mergedclientid text, with
                                // {scrip_cd} set to the scrip and {quantity} to the OLE pay-in
                                // date, then a delimiter. Any remaining placeholders are filled in
                                // the order below.
                                lcPay_in = lcPay_in + Convert.ToString(loShortdelrows.Rows[lnI]["mergedclientid"]).Replace("{scrip_cd}", Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim());
                                lcPay_in = (lcPay_in.Replace("{quantity}", Convert.ToString(Convert.ToDateTime(loShortdelrows.Rows[lnI]["pay_in"]).ToOADate()).Trim()) + lcDelimiter).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                if (lcPay_in.IndexOf("{pay_in}") != -1)
                                {
                                    lcPay_in = lcPay_in.Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI]["scrip_cd"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                }
                                if (lcPay_in.IndexOf("{short_del_nqty}") != -1)
                                {
                                    lcPay_in = lcPay_in.Replace("{short_del_nqty}", Convert.ToString(loShortdelrows.Rows[lnI]["client_id"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                }
                                if (lcPay_in.IndexOf("{client_code}") != -1)
                                {
                                    lcPay_in = lcPay_in.Replace("{client_code}", Convert.ToString(loShortdelrows.Rows[lnI]["pay_in"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                }
                                if (lcPay_in.IndexOf("{pay_in}") != -1)
                                {
                                    lcPay_in = lcPay_in.Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI]["settlement_no"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                }
                                if (lcPay_in.IndexOf("{short_del_nqty}") != -1)
                                {
                                    lcPay_in = lcPay_in.Replace("{short_del_nqty}", Convert.ToString(loShortdelrows.Rows[lnI]["pay_in"]).Trim()).Replace("Broadcastdetailsfrombse", "Table").Replace("<merged1>", "").Replace("<merged2>", "");
                                }
                                lnI++;
                                continue;
                            }
                        }
                        // Reached for rows outside the NSECD branch. A pending text is written to
                        // the previous row, with that row's pay_in2 appended when present, and
                        // then cleared. lcPay_in is still empty on the first row, so the
                        // previous-row index never goes below zero here.
                        if (!string.IsNullOrEmpty(lcPay_in))
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in2"])))
                            {
                                
                                lcPay_in = lcPay_in + Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in2"]).Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in"]));
                            }
                            loShortdelrows.Rows[lnI - 1]["mergedclientid"] = lcPay_in;
                            lcPay_in = string.Empty;
                        }
                        lnI++;
                    }
                    // After the loop, if any NSECD run started, the last row receives lcPay_in
                    // with its pay_in2 appended when both are non-empty. If the text was already
                    // flushed, it receives an empty string.
                    if (!string.IsNullOrEmpty(lcsett_no))
                    {
                        if (!string.IsNullOrEmpty(lcPay_in))
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in2"])))
                            {

                                lcPay_in = lcPay_in + Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in2"]).Replace("{pay_in}", Convert.ToString(loShortdelrows.Rows[lnI - 1]["pay_in"]));
                            }
                        }
                        loShortdelrows.Rows[lnI - 1]["mergedclientid"] = lcPay_in;
                    }

                    // Replaces the query's ordering with an ascending PAY_IN order by copying the
                    // sorted view into a new table.
                    loShortdelrows.DefaultView.Sort = "PAY_IN";
                    loShortdelrows = loShortdelrows.DefaultView.ToTable();
                }
                // A SHORTAGE_VALIDATION caller gets the connection back still open; any other
                // caller has it closed before the result is returned.
                if (st.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "SHORTAGE_VALIDATION")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                }

                // Returns a copy of the table through its default view. For 31/32, which are not
                // re-sorted, that copy keeps the query order.
                return loShortdelrows.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                // Builds a location suffix for the message from the stack trace text that starts
                // six characters after the first ".cs". It is left empty when the trace has no
                // match or the match is at its very start.
                String loFilename = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"\b(.cs\b)"))
                {
                    if (Regex.Match(ex.StackTrace, @"\b(.cs\b)").Index > 0)
                    {
                        loFilename = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(".cs", 0) + 6));
                    }
                }
                // The message combines the fixed support text, the exception message and the
                // method name with that suffix. The log call also records the stack trace and the
                // last SQL text built.
                loVelmera.gcErrormessage = "Unable to process your request at this time. Contact Application vendor's support desk for details" + ex.Message + Environment.NewLine + "Error Details.. " + MethodBase.GetCurrentMethod().Name + "_" + loFilename;
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcCommand);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Appends one UNION branch for physical clients to lcCommand. Shortfall rows are joined
        /// straight to the client master as alias o, with no trade table. The caller's filter,
        /// scope fragment and quantity condition pick which rows are counted.
        /// </summary>
        private static void AppendPhysicalPart(ref string lcCommand, int tnAngleselection, string tcFirmfilter, string tcPhysicalfilter, string lcFilter, string lcphywhsubho, string lcFirmnumber, string lcQuantitycondition)
        {
            lcCommand = lcCommand + " union ";
            // The column list mirrors the main blocks position by position. The sample account and
            // scrip columns are fixed placeholders because physical clients have no DP account
            // here.
            lcCommand = lcCommand + " SELECT 0 AS FAMILY_CNT, 0 AS SUBFAMILY_CNT, o.client_code as client_code, min(l.settlement_no) as SETT_NO, o.client_name as client_name,";
            lcCommand = lcCommand + " '0' as mergedclientid, '' as scripcode, '0' as MARGIN_PAY, '0' as isin_code, o.client_category as client_category,";
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " l.nser_fno, l.disp_qty,";
                lcCommand = lcCommand + " l.trade_no, l.strike_price,";
            }
            // settlement_no is the bare settlement number without the series suffix, so these rows
            // group apart from the demat and main blocks in the outer query.
            lcCommand = lcCommand + " person_kyc_code as pans, l.settlement_no as settlement_no, '' as affiliate_ind, o.phone_o as phone, o.client_type as group_code, '0' as dp_cltno,";
            lcCommand = lcCommand + " o.branch_code as branch_cd, o.ba_number as head_branch, 0 AS SHORT_REC_QTY,";
            lcCommand = lcCommand + " 0 AS SHORT_DEL_NQTY , 0 AS SHORT_EXS_QTY, 0 AS SHORT_EXS_NQTY, 0 AS SHORT_EXP_QTY, 0 AS SHORT_EXP_NQTY,";
            // SHORT_QTY fills both SHORT_SET_QTY and DELIVERY_QTY, and NOT_DELIVERY_QTY and
            // excess_delivery are zero. With the caller's sign condition, one part carries
            // positive totals and the other negative ones.
            lcCommand = lcCommand + " nvl(sum(l.SHORT_QTY),0) AS SHORT_SET_QTY, 0 AS SHORT_SET_NQTY, 0 AS SHORT_DEB_QTY, 0 AS SHORT_DEB_NQTY, 0 AS SHORT_OTH_QTY, 0 AS SHORT_OTH_NQTY,";
            lcCommand = lcCommand + " nvl(sum(l.SHORT_QTY),0) as DELIVERY_QTY, 0 as NOT_DELIVERY_QTY, 0 as excess_delivery, max(l.PAY_IN) as PAY_IN,";
            lcCommand = lcCommand + " (select max(x.pay_in2) from mt_exchange_master x where 1=1";
            if (tcFirmfilter == string.Empty)
            {
                lcCommand = lcCommand + " and x.ba_number='" + lcFirmnumber + "'";
            }
            else
            {
                // A null tcFirmfilter does not equal string.Empty, so it reaches Sqlinlist, where
                // splitting null throws.
                lcCommand = lcCommand + " and x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
            }
            lcCommand = lcCommand + " AND UPPER(x.remarks)=UPPER(l.exchange)) as pay_in2,";
            if (tnAngleselection != 31 && tnAngleselection != 32)
            {
                lcCommand = lcCommand + " max(l.PRO_SCRIP_CD) as PRO_SCRIP_CD,";
            }
            lcCommand = lcCommand + " max(l.COMPENSATE) as COMPENSATE, 0 as SETT_ID, l.client_id as CLIENT_ID, l.series as SERIES, l.settlement_no as settno,";
            lcCommand = lcCommand + " '' as MARKET_TYPE, '' as BO_DP_ID, 0 as PRO_AVG_PRICE, l.exchange as EXCHANGE, l.ISIN as SCRIP_CD, o.BRANCH_CODE, o.BRANCH_NAME, max(l.remarks) as remarks";
            lcCommand = lcCommand + " FROM MT_SETTLEMENT_SHORTF l INNER JOIN bo_client_mstr o ON (o.client_id = l.CLIENT_ID and o.branch_code = l.branch_cd)";
            // Only live shortfall rows (deleted_ind 1 or null) are counted. lcFilter may already
            // contain the same scope fragment, and repeating an AND condition does not change the
            // result.
            lcCommand = lcCommand + " WHERE nvl(l.deleted_ind,1)=1 " + lcFilter + lcphywhsubho;
            // 31/32 count only type 2 shortfalls with a trade reference, a non-zero nser_fno and a
            // non-zero disp_qty.
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " and l.shortage_type=2";
                lcCommand = lcCommand + " and nvl(l.nser_fno,'0') <> '0'";
                lcCommand = lcCommand + " and nvl(l.trade_no,'0') <> '0'";
                lcCommand = lcCommand + " and nvl(l.disp_qty,0) <> 0";
            }
            lcCommand = lcCommand + lcQuantitycondition;
            lcCommand = lcCommand + " AND o.branch_id not in ('FOS')";
            // Selections 1, 2, 5, 6, 9, 21, 22, 31 and 32 keep ISINs containing "IN"; every other
            // selection keeps the rest. The list must agree with the ISIN test of the matching
            // main block.
            if (tnAngleselection == 1 || tnAngleselection == 2 || tnAngleselection == 5 || tnAngleselection == 6 || tnAngleselection == 21 || tnAngleselection == 22 || tnAngleselection == 31 || tnAngleselection == 32 || tnAngleselection == 9)
            {
                lcCommand = lcCommand + " AND nvl(l.isin,'0') like '%IN%' AND o.phy_client_id in (";
            }
            else
            {
                lcCommand = lcCommand + " AND nvl(l.isin,'0') not like '%IN%' AND o.phy_client_id in (";
            }
            // tcPhysicalfilter is inserted as it is as the body of the phy_client_id IN list.
            lcCommand = lcCommand + tcPhysicalfilter;
            lcCommand = lcCommand + ")";
            lcCommand = lcCommand + " GROUP BY o.client_code, o.client_name, o.client_category, person_kyc_code, o.phone_o, o.client_type,";
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " l.nser_fno, l.disp_qty,";
                lcCommand = lcCommand + " l.trade_no, l.strike_price,";
            }
            lcCommand = lcCommand + " o.branch_code, o.ba_number, l.settlement_no, l.series, l.exchange, l.ISIN, l.client_id,";
            lcCommand = lcCommand + " o.BRANCH_CODE, o.BRANCH_NAME ";
        }

        /// <summary>
        /// Appends one UNION branch for demat clients. Shortfalls are joined to trades and to the
        /// client's DP account of an allowed type, and receipts and deliveries come from trade
        /// credits and debits. tlFirstpart true gives the branch that reports credits and filters
        /// products in the DP join. False gives zero receipts and places the scope fragment after
        /// the ISIN test.
        /// </summary>
        private static void AppendDematPart(ref string lcCommand, int tnAngleselection, string tcFirmfilter, string tcDematfilter, string lcFilter, string lcdematwhsubho, string lcsliicewhsubho, string lcFirmnumber, bool tlFirstpart)
        {
            lcCommand = lcCommand + " union ";
            lcCommand = lcCommand + " SELECT 0 AS FAMILY_CNT, 0 AS SUBFAMILY_CNT, o.client_code as client_code, min(l.settlement_no) as SETT_NO, o.client_name as client_name,";
            // The sample DP account is the first active account of the client's branch, found
            // without a default or sub-broker condition.
            lcCommand = lcCommand + " (select trim(dp.dp_id||dp.dp_cltno) from dp_acct_mstr dp where dp.branch_cd=o.branch_code and dp.deleted_ind=1 FETCH FIRST ROW ONLY ) as mergedclientid,";
            lcCommand = lcCommand + " '' as scripcode, '0' as MARGIN_PAY, '0' as isin_code, o.client_category as client_category,";
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " l.nser_fno, l.disp_qty, l.trade_no,";
                lcCommand = lcCommand + " l.strike_price,";
            }
            lcCommand = lcCommand + " person_kyc_code as pans,";
            lcCommand = lcCommand + " mt_sett_map.settlement_no||'-'||mt_sett_map.series as settlement_no,";
            lcCommand = lcCommand + " '' as affiliate_ind, o.phone_o as phone, o.client_type as group_code, '0' as dp_cltno,";
            lcCommand = lcCommand + " o.branch_code as branch_cd, o.ba_number as head_branch,";
            if (tlFirstpart)
            {
                // Only the first demat part reports credits as receipts. The second part, with the
                // same filters, reports zero receipts.
                lcCommand = lcCommand + " nvl(sum(t.credit_qty),0) AS SHORT_REC_QTY,";
            }
            else
            {
                lcCommand = lcCommand + " 0 AS SHORT_REC_QTY,";
            }
            lcCommand = lcCommand + " 0 AS SHORT_DEL_NQTY , 0 AS SHORT_EXS_QTY, 0 AS SHORT_EXS_NQTY, 0 AS SHORT_EXP_QTY, 0 AS SHORT_EXP_NQTY, 0 AS SHORT_SET_QTY,";
            // The net settle quantity is computed for the even selections 2, 4, 6, 8, 22, 24 and
            // 32, matching the extra GROUP BY keys added for them below.
            if (tnAngleselection == 2 || tnAngleselection == 4 || tnAngleselection == 6 || tnAngleselection == 8 || tnAngleselection == 22 || tnAngleselection == 24 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " case when sum(t.client_had_qty)> 0 and sum(t.debit_qty)=0  then 0 when  sum(t.client_had_qty)=0 then  sum(t.credit_qty) else sum(t.client_had_qty) - sum(t.debit_qty) end AS SHORT_SET_NQTY,";
            }
            else
            {
                lcCommand = lcCommand + " 0 AS SHORT_SET_NQTY,";
            }
            lcCommand = lcCommand + " 0 AS SHORT_DEB_QTY, 0 AS SHORT_DEB_NQTY, 0 AS SHORT_OTH_QTY, 0 AS SHORT_OTH_NQTY,";
            // NOT_DELIVERY_QTY follows the same floored difference as the main blocks: shortage 40
            // with 10 debited gives 30.
            lcCommand = lcCommand + " nvl(sum(t.debit_qty),0) as DELIVERY_QTY, case when sum(SHORTAGE_QTY)> sum(t.DEBIT_QTY) then (sum(SHORTAGE_QTY) - sum(t.DEBIT_QTY)) else 0 end as NOT_DELIVERY_QTY,";
            lcCommand = lcCommand + " 0 as excess_delivery, max(l.PAY_IN) as PAY_IN,";
            lcCommand = lcCommand + " (select max(x.pay_in2) from mt_exchange_master x where UPPER(x.remarks)=UPPER(l.exchange)";
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " and 1=1";
            }
            if (tcFirmfilter == string.Empty)
            {
                lcCommand = lcCommand + " and x.ba_number='" + lcFirmnumber + "'";
            }
            else
            {
                lcCommand = lcCommand + " and x.ba_number in (" + Sqlinlist(tcFirmfilter) + ")";
            }
            lcCommand = lcCommand + ") as pay_in2,";
            if (tnAngleselection != 31 && tnAngleselection != 32)
            {
                lcCommand = lcCommand + " max(l.PRO_SCRIP_CD) as PRO_SCRIP_CD,";
            }
            lcCommand = lcCommand + " max(l.COMPENSATE) as COMPENSATE, 0 as SETT_ID, l.client_id as CLIENT_ID, l.series as SERIES, l.settlement_no as settno,";
            lcCommand = lcCommand + " '' as MARKET_TYPE, '' as BO_DP_ID, 0 as PRO_AVG_PRICE, l.exchange as EXCHANGE, l.ISIN as SCRIP_CD, o.BRANCH_CODE, o.BRANCH_NAME, max(l.remarks) as remarks";
            lcCommand = lcCommand + " FROM MT_SETTLEMENT_MAPPING MT_SETT_MAP INNER JOIN MT_SETTLEMENT_SHORTF l ON (l.settlement_no=mt_sett_map.settlement_no AND l.series=mt_sett_map.series)";
            lcCommand = lcCommand + " INNER JOIN MT_SETTLEMENT_TRADE t ON (t.settlement_no=l.settlement_no AND t.series=l.series AND t.client_id=l.client_id AND t.scrip_cd=l.isin)";
            lcCommand = lcCommand + " INNER JOIN bo_client_mstr o ON (o.client_id = l.CLIENT_ID and o.branch_code = l.branch_cd)";
            // The DP account must be in the client's branch, have the shortfall's DP id and be of
            // a type in tcDematfilter. That text is inserted as it is as the IN list body.
            lcCommand = lcCommand + " INNER JOIN dp_acct_mstr dp ON (dp.branch_cd = o.branch_code AND dp.dp_id = l.bo_dp_id AND dp.dptype in (";
            lcCommand = lcCommand + tcDematfilter;
            lcCommand = lcCommand + ")";
            // For selections other than 31/32 the DP account must also not be marked 9, must be
            // the default and must match the client's sub-broker, or 1 when there is none.
            if (tnAngleselection != 31 && tnAngleselection != 32)
            {
                lcCommand = lcCommand + " AND dp.deleted_ind <> 9";
                lcCommand = lcCommand + " AND dp.default_dp = 1";
                lcCommand = lcCommand + " AND dp.sb_number = nvl(o.subbroker_code,1)";
            }
            // In the first part the product filter extends the DP join condition, and the
            // parenthesis added next closes that ON clause.
            if (tlFirstpart)
            {
                lcCommand = lcCommand + lcsliicewhsubho;
            }
            lcCommand = lcCommand + ") WHERE nvl(l.deleted_ind,1)=1 " + lcFilter;
            // The first part applies the branch scope right after the live-row test. The second
            // part adds it after the ISIN test instead, so both parts are scoped.
            if (tlFirstpart)
            {
                lcCommand = lcCommand + " AND 1=1 " + lcdematwhsubho;
            }
            else
            {
                lcCommand = lcCommand + " AND 1=1 ";
            }
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " and l.shortage_type=2";
                lcCommand = lcCommand + " and nvl(l.nser_fno,'0') <> '0'";
                lcCommand = lcCommand + " and nvl(l.trade_no,'0') <> '0'";
                // For 31/32 only the second part adds the product filter after the disp_qty test.
                // For other selections the second part has no product filter at all.
                if (!tlFirstpart)
                {
                    lcCommand = lcCommand + " and nvl(l.disp_qty,0) <> 0" + lcsliicewhsubho;
                }
                else
                {
                    lcCommand = lcCommand + " and nvl(l.disp_qty,0) <> 0";
                }
                // For 31/32, rows with a non-zero short_type must be live; short_type 0 rows pass
                // whatever their deleted_ind.
                lcCommand = lcCommand + " and case when short_type!=0 then nvl(l.deleted_ind,1) else 1 end=1";
            }
            if (tnAngleselection == 1 || tnAngleselection == 2 || tnAngleselection == 5 || tnAngleselection == 6 || tnAngleselection == 21 || tnAngleselection == 22 || tnAngleselection == 31 || tnAngleselection == 32 || tnAngleselection == 9)
            {
                lcCommand = lcCommand + " and nvl(l.isin,'0') like '%IN%'" + (tlFirstpart ? string.Empty : lcdematwhsubho);
            }
            else
            {
                lcCommand = lcCommand + " and nvl(l.isin,'0') not like '%IN%'" + (tlFirstpart ? string.Empty : lcdematwhsubho);
            }
            // Rows whose firm and exchange segment is flagged as delivery-out blocked for the
            // series are removed. A missing mapping counts as not blocked.
            lcCommand = lcCommand + " and (select nvl(max(deliveryout_blocked_ind),0) from ba_exg_seg_mapping where exchange_code=l.exchange_code and  series=l.series and ba_num=o.ba_number) =0 ";
            lcCommand = lcCommand + " GROUP BY o.client_code, o.client_name, o.client_category, person_kyc_code, o.phone_o, o.client_type,";
            if (tnAngleselection == 31 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " l.nser_fno, l.disp_qty,";
                lcCommand = lcCommand + " l.trade_no, l.strike_price,";
            }
            if (tnAngleselection == 2 || tnAngleselection == 4 || tnAngleselection == 6 || tnAngleselection == 8 || tnAngleselection == 22 || tnAngleselection == 24 || tnAngleselection == 32)
            {
                lcCommand = lcCommand + " t.client_had_qty, t.debit_qty,";
            }
            lcCommand = lcCommand + " o.branch_code, o.ba_number, mt_sett_map.settlement_no, mt_sett_map.series,";
            lcCommand = lcCommand + " l.settlement_no, l.series, l.exchange, l.ISIN, l.client_id,";
            lcCommand = lcCommand + " o.BRANCH_CODE, o.BRANCH_NAME ";
        }

        /// <summary>
        /// The caller's comma-separated list, its items quoted or not, as quoted SQL text: 'a','b'.
        /// </summary>
        private static string Sqlinlist(string tcList)
        {
            // Splits only on commas, so an item that itself contains a comma becomes two items. A
            // null list throws here.
            string[] laItems = tcList.Split(',');
            for (int i = 0; i < laItems.Length; i++)
            {
                // Spaces are trimmed first and then every leading and trailing single quote, so
                // "''x''" and "x" give the same item. The remaining text goes through Sqlvalue
                // before being quoted again.
                laItems[i] = "'" + Sqlvalue(laItems[i].Trim().Trim('\'')) + "'";
            }
            return string.Join(",", laItems);
        }
    }
    #endregion
}
