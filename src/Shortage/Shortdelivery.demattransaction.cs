/*
 * Runs a holdings query for client and scrip reports and returns the rows as a DataTable. Optional
 * list and range arguments become SQL fragments, and the range values are bound as named Oracle
 * parameters. Rows are narrowed to the branches, families or dealers recorded on the shared
 * loVelmera object. The absolute value of tnAngleselection picks one of three closely related
 * query shapes. The command runs on loVelmera.gcConn through an adapter stored back on
 * loVelmera.moDataadapter. On both paths the row count or the error text is written to
 * loVelmera.gcErrormessage and the connection is closed before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Data.Common;
using Velmera;
using Oracle.ManagedDataAccess.Client;
using Chilkat;

namespace Shortage
{
   public partial class Shortdelivery
   {

        /// <summary>
        /// tcDematsettlementfilter is appended verbatim right after the MAPTYPE condition, so it
        /// must be empty or begin with AND. tcClientfilter and tcScripfilter are already-quoted
        /// value lists that are pasted inside IN (...). Each range pair takes effect only when both
        /// of its ends are given.
        /// </summary>
        public DataTable demattransaction(string tcDematsettlementfilter, int tnAngleselection, string tcClientfilter, string tcScripfilter, ldclasslibrary loVelmera, string tcStartclientname, string tcEndclientname, string tcStartclientcode, string tcEndclientcode, string tcStartscripcode, string tcEndscripcode, string tcStartscripname, string tcEndscripname)
        {
            // Declared outside the try so the catch block can log whatever statement text had been
            // built when the failure happened.
            string sqlcmd = string.Empty;
            try
            {
                DataTable dttrans = new DataTable();
                string clientfilter = string.Empty; string scripfilter = string.Empty;
                // Parameters are collected in the order the filters are built, not the order they
                // appear in the SQL; this works only because BindByName is set before execution.
                List<OracleParameter> loParameters = new List<OracleParameter>();
                
                // The Replace collapses spaced separators, so "'A1', 'B2'" becomes "'A1','B2'"
                // before it goes into the IN list.
                if (!(string.IsNullOrEmpty(tcClientfilter))) { clientfilter = " AND (CD.CLIENTCODE IN (" + (tcClientfilter.Replace("', '", "','")) + ")) "; }

                // The client code range applies only when both bounds are non-empty; a one-sided
                // range is ignored. Both bounds are inclusive string comparisons.
                if (!(string.IsNullOrEmpty(tcStartclientcode)))
                {
                    if (!(string.IsNullOrEmpty(tcEndclientcode)))
                    {
                        clientfilter = clientfilter + " AND (CD.CLIENTCODE>=:startclientcode AND CD.CLIENTCODE<=:endclientcode) ";
                        loParameters.Add(new OracleParameter("startclientcode", tcStartclientcode));
                        loParameters.Add(new OracleParameter("endclientcode", tcEndclientcode));
                    }
                }

                // UPPER on both sides makes the name range case-insensitive, so a range from "a"
                // to "c" still keeps "Bala".
                if (!(string.IsNullOrEmpty(tcStartclientname)))
                {
                    if (!(string.IsNullOrEmpty(tcEndclientname)))
                    {
                        clientfilter = clientfilter + " AND (UPPER(CD.CLIENTNAME)>=UPPER(:startclientname) AND UPPER(CD.CLIENTNAME)<=UPPER(:endclientname)) ";
                        loParameters.Add(new OracleParameter("startclientname", tcStartclientname));
                        loParameters.Add(new OracleParameter("endclientname", tcEndclientname));
                    }
                }

                // Same separator clean-up as for the client list, applied to scrip codes.
                if (!(string.IsNullOrEmpty(tcScripfilter))) { scripfilter = " AND (SD.SCRIPCODE IN (" + (tcScripfilter.Replace("', '", "','")) + ")) "; }

                // As with clients, both bounds are required; a range given with only one end adds
                // nothing.
                if ((!(string.IsNullOrEmpty(tcStartscripcode))) && (!(string.IsNullOrEmpty(tcEndscripcode))))
                {
                    scripfilter = scripfilter + " AND (SD.SCRIPCODE>=:startscripcode AND SD.SCRIPCODE<=:endscripcode) ";
                    loParameters.Add(new OracleParameter("startscripcode", tcStartscripcode));
                    loParameters.Add(new OracleParameter("endscripcode", tcEndscripcode));
                }
                
                // Scrip name bounds are compared in upper case, like the client names.
                if (!(string.IsNullOrEmpty(tcStartscripname)) && (!(string.IsNullOrEmpty(tcEndscripname))))
                {
                    scripfilter = scripfilter + " AND (UPPER(SD.SCRIPNAME)>=UPPER(:startscripname) AND UPPER(SD.SCRIPNAME)<=UPPER(:endscripname)) ";
                    loParameters.Add(new OracleParameter("startscripname", tcStartscripname));
                    loParameters.Add(new OracleParameter("endscripname", tcEndscripname));
                }

                // The first fragment restricts branch codes and the second restricts family,
                // dealer or similar ids. Both stay empty when the branch id is "HO" or does not
                // start with "H", which leaves rows from every branch.
                string subbranch_selectedcode = ""; string subbranch_selectedcode1 = "";
                //  **Modified for cross dealer mapping
                int subbrcodes = 0;

                // An empty gcBranchid makes Substring throw ArgumentOutOfRangeException, which the
                // catch block turns into a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "HO")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            subbrcodes = 1;
                            subbranch_selectedcode = " AND (";
                            // Trace with gaSubbranchho = {"B1","B2",""}: B1 is added and the next
                            // entry is non-blank, so OR follows; B2 is added and the next entry is
                            // blank, so " )" closes the group and the loop stops.
                            for (subbrcodes = 0; subbrcodes <= loVelmera.gaSubbranchho.Length - 1; subbrcodes++)
                            {
                                subbranch_selectedcode = subbranch_selectedcode + " BD.BRANCHCODE='" + loVelmera.gaSubbranchho[subbrcodes] + "'";


                                // The entry after the current one picks the joiner. A non-blank
                                // entry adds OR, and a blank entry closes the group and ends the
                                // loop, so trailing blank slots never reach the SQL.
                                if (subbrcodes + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if ((loVelmera.gaSubbranchho[(subbrcodes + 1)].Trim() != string.Empty))
                                    {
                                        subbranch_selectedcode = subbranch_selectedcode + " OR ";
                                    }
                                    else { subbranch_selectedcode = subbranch_selectedcode + " )"; break; }
                                }
                            }

                            // If any of these flags is set, a second OR group is built from
                            // gaSubbranchcode and ANDed with the branch group.
                            if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
                            {
                                subbrcodes = 0;
                                subbranch_selectedcode1 = subbranch_selectedcode1 + " AND (";
                                for (subbrcodes = 0; subbrcodes <= loVelmera.gaSubbranchcode.Length - 1; subbrcodes++)
                                {
                                    // Only the first flag that is set in this chain is used. The
                                    // relationship flag reaches the final else only when the seven
                                    // flags tested before it are all off.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.FAMILYID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.SUBFAMILYID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.DEALERID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.CUR_DEALERID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer mapping matches a code against either the
                                        // dealer id or the mapping id.
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.DEALERID='" + loVelmera.gaSubbranchcode[subbrcodes] + "' OR BD.CD_MAP_ID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.TEAMLEADERID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.INTRODUCERID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'";
                                    }
                                    else { subbranch_selectedcode1 = subbranch_selectedcode1 + " BD.RE_IND_ID='" + loVelmera.gaSubbranchcode[subbrcodes] + "'"; }

                                    if (subbrcodes + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if ((loVelmera.gaSubbranchcode[(subbrcodes + 1)].Trim() != string.Empty))
                                        {
                                            subbranch_selectedcode1 = subbranch_selectedcode1 + " OR ";
                                        }
                                        else { subbranch_selectedcode1 = subbranch_selectedcode1 + " )"; break; }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-HO mode the user is limited to the single branch in
                            // gcBranchcode.
                            subbranch_selectedcode = " AND BD.BRANCHCODE='" + loVelmera.gcBranchcode + "'";
                        } //  **End
                    }
                }

                // Day offsets used to restrict rows by how many days ago STD.UPDDATETIME falls.
                int tncolumn = 7, tnwidth = 17;

                // Only 5, 6 and 7 (or their negatives) build a query.
                switch (Math.Abs(tnAngleselection))
                {
                    case 5: case 6: case 7:
                        sqlcmd =   " SELECT BD.ACCOUNTNAME AS DEALERNAME,BD.BRANCHCODE AS BRANCHCODE, CD.CLIENTCODE AS ACCOUNTCODE,CD.CLIENTNAME AS ACCOUNTNAME, ";
                        sqlcmd = sqlcmd + " SD.EXCHANGECODE AS SCRIPCODE, SD.SCRIPNAME AS SCRIPNAME, UPPER(STD.SERIESCODE) AS SERIESCODE, STD.ISIN, 'NOT AVAILABLE' AS ASCODE, CD.CONTACTPERSON1, CD.OFFADD1, CD.OFFADD2, CD.OFFADD3, CD.OFFADD4, ";
                        // BUYSELL codes are mapped as Q to BUY and R to SELL; any other code is
                        // reported as OTHERS.
                        sqlcmd = sqlcmd + " CD.OFFADD5, CD.OFFCITY, CD.OFFPIN, RE.REGULATORYNAME, CD.RESIADD1, CD.RESIADD2, CD.RESIADD3, CD.RESIADD4, CD.RESIADD5, CD.RESICITY, CD.RESIPIN, CD.PANNO1, (CASE WHEN STD.BUYSELL='Q' THEN 'BUY' WHEN STD.BUYSELL='R' THEN 'SELL' ELSE 'OTHERS' END) AS BUYSELL, ";
                        sqlcmd = sqlcmd + " STD.QUANTITY AS QUANTITY, CD.EMAILADDRESS, CD.CLIENTMOBILENO, CD.OFFTELNO1, CD.RESITELNO1, AL.ALIASCODE AS UCIC, 'NOT AVAILABLE' AS DCI, 'NOT AVAILABLE' AS UPI ";
                        // Holdings must match both a client row and a scrip row for the same
                        // settlement number.
                        sqlcmd = sqlcmd + " FROM LDM_MSTDP_CDSLHOLDING STD JOIN LDM_CLIENT_BROKER CD ON STD.SETTNO = CD.SETTLEMENTNO AND STD.CLIENTCODE = CD.CLIENTCODE JOIN LDM_SCRIP_BROKER SD ON STD.SETTNO = SD.SETTLEMENTNO AND STD.SCRIPCODE = SD.SCRIPCODE AND STD.SEGMENT = SD.SEGMENT ";
                        sqlcmd = sqlcmd + " LEFT JOIN LDM_REGULATORY RE ON CD.REGULATORYID=RE.REGULATORYID LEFT JOIN LDM_SERIES SE ON STD.SERIESCODE = SE.SERIESCODE " ;
                        // The branch join is a left join, but the BD.MAPTYPE < 6 test added later
                        // is not true for a null MAPTYPE, so holdings with no branch match drop
                        // out.
                        sqlcmd = sqlcmd +  " LEFT JOIN LDM_BRANCH_DEALER BD ON MAPINCODE = CD.BRANCHCODE LEFT JOIN LDM_ALIAS_CODE AL ON LD_CODE = CD.CLIENTCODE AND ALIASCODE <> 'NONUCIC'";
                        sqlcmd = sqlcmd + " WHERE CD.FIRMNUMBER=:firmnumber ";
                        // firmnumber is added after the client and scrip parameters even though it
                        // appears first in the SQL.
                        loParameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));

                        // This test uses the signed value. A selection of -7 reaches this case
                        // through Math.Abs, but it gets only the plain MAPTYPE filter and no
                        // reason-code filter, the same as 6.
                        if ((tnAngleselection == 7))
                        {
                            sqlcmd = sqlcmd + " AND BD.MAPTYPE < 6 AND STD.QUANTITY > 1000";
                        }
                        else
                        {
                            sqlcmd = sqlcmd + " AND BD.MAPTYPE < 6";
                        }

                        // The caller's settlement filter comes first, then the client, scrip,
                        // branch and family/dealer fragments, each already prefixed with AND.
                        sqlcmd = sqlcmd + tcDematsettlementfilter + clientfilter + scripfilter + subbranch_selectedcode + subbranch_selectedcode1 + " ";
                        // Both dates are cut to whole days before subtracting. For example, an
                        // update on the 1st checked on the 8th gives 7, so the row is kept.
                        sqlcmd = sqlcmd + " AND (TO_DATE(TO_CHAR(SYSDATE,'DD-MM-YYYY'),'DD-MM-YYYY')-TO_DATE(TO_CHAR(STD.UPDDATETIME,'DD-MM-YYYY'),'DD-MM-YYYY'))=" + tncolumn.ToString() + " ";
                        sqlcmd = sqlcmd + " AND (TO_DATE(TO_CHAR(SYSDATE,'DD-MM-YYYY'),'DD-MM-YYYY')-TO_DATE(TO_CHAR(STD.UPDDATETIME,'DD-MM-YYYY'),'DD-MM-YYYY'))<=" + tnwidth.ToString() + " ";
                        
                        // Selection 5 keeps only reason code '55', 7 excludes it, and 6 leaves
                        // reason codes unfiltered.
                        if ((tnAngleselection == 5))
                        {
                            sqlcmd = sqlcmd + " " + "AND STD.REASONCODE = '55'";   
                        }
                        else if ((tnAngleselection == 7))
                        {
                            sqlcmd = sqlcmd + " " + "AND STD.REASONCODE <> '55'";
                        }
                   
                        sqlcmd = sqlcmd + "  ORDER BY BD.BRANCHCODE, CD.TRADINGACCNO";

                        break;
                    default:
                        // Any other selection leaves sqlcmd empty, and that empty text is still
                        // handed to the command below.
                        sqlcmd = "";
                        break;
                }

                OracleCommand loCommand = new OracleCommand(sqlcmd, loVelmera.gcConn);
                // Named binding is required because the parameter list order differs from the
                // placeholder order in the SQL.
                loCommand.BindByName = true;
                loCommand.Parameters.AddRange(loParameters.ToArray());
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                // The adapter is kept on the shared loVelmera object, and the status message
                // carries the row count.
                loVelmera.moDataadapter.Fill(dttrans); loVelmera.gcErrormessage = "Records Found : "+ dttrans.Rows.Count.ToString();
                                   
                // On success the connection is closed here, so the next caller must reopen it.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                return dttrans;
            }
            catch (Exception ex) 
            {
                //   ** Extracting the Error Line Number
                 int lnErrorlinenumber = 0; 

                // Looks for the word "line" in the stack trace and reads the first run of digits
                // after its first occurrence; the value stays 0 when there is none.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"line").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0)), @"\d+").Value, out lnErrorlinenumber);
                    }
                }
                //      ** Extracting the Error Line Number
                       

                loVelmera.gcErrormessage = "Error Description:"+ ex.Message + System.Environment.NewLine + "Error Location:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " in line number:" + lnErrorlinenumber.ToString();

                // The connection is closed on the error path as well as on success.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                // The log receives the stack trace, the composed message, the firm, the user id
                // joined with the login IP, and the partial SQL.
                loVelmera.WriteToErrorLog("cyverix", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, sqlcmd);
                // A null return signals failure; callers read the reason from gcErrormessage.
                return null;
            }
        }
   }
}
