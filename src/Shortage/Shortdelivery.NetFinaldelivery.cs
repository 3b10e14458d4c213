/*
 * Builds one large Oracle query from numbered Sqltext fragments and the caller's selections, runs
 * it on the connection already open in loVelmera.gcConn, and returns the rows as a DataTable. On
 * failure it returns null and puts the reason in loVelmera.gcErrormessage. Two lookup queries
 * first decide whether an extra date condition, lcPoamonth, is needed. The firm, branch,
 * hierarchy, client, scrip and product selections are then turned into text filters, and a count
 * query decides whether the pooled sub-query lcPoolquery is built. Every query replaces
 * loVelmera.moDataadapter, and each return after the open-connection check closes gcConn, so a
 * caller must reopen it before calling again. EscapeSqlliteral doubles single quotes in the firm,
 * scrip and product filters before they are spliced into the text.
 */
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Data.OleDb;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Web;
using Renci.SshNet;
using Microsoft.VisualBasic;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// tnAngleselection values 2 and 3 add extra fragment blocks and the hierarchy filter, and
        /// 3 alone also changes two later clauses; every other value takes the plain path. A
        /// non-zero tnProductgroup adds product-group fragments at several points. tnLoginfirm
        /// picks between a firm-list form and a single gcFirmnumber form, and tnOnlymismatch picks
        /// one of two closing fragment sets. tdPoaorIlliquiddate is spliced into the text as
        /// dd/MMM/yyyy at four places.
        /// </summary>
        public DataTable NetFinaldelivery(int tnAngleselection, string tcFirmFilter,
        DateTime tdPoaorIlliquiddate, int tnProductgroup, string tcClientfilter,
        string tcScripfilter, Velmera.ldclasslibrary loVelmera, int tnLoginfirm,
        string tcProductfilter, LdAddon.ldclasslibrary loLdAddon, int tnOnlymismatch)
        {
            // loDatatable holds only the count query's result, which controls whether lcPoolquery
            // is built; loDt receives the final result and is the returned table.
            DataTable loDatatable = new DataTable();

            DataTable loDt = new DataTable();

            // Declared outside the try so the catch block can log whatever command text had been
            // built, or was running, when an exception occurred.
            string lcSqlcommand = string.Empty;

            try
            {
                // Precondition: the caller opens gcConn before calling. This early return leaves
                // the connection as it is, since it is not open, and later steps would fail
                // without it.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Please connect to server -- Exmapledea NetFinaldelivery()";
                    return null;
                }

                // The check runs only on a 64-bit OS. A 32-bit process there is rejected, and the
                // connection is closed before returning null. On a 32-bit OS the check is skipped
                // entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Application is not running in 64 bit.Please contact Talrotix_Technical team";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // lcPoamonth stays empty unless every check in the nested ifs below passes. It is
                // appended to the main command later, so an empty value simply adds nothing there.
                string lcPoamonth = string.Empty;
                DataTable loDtfinyear = new DataTable();
                DataTable loDtmonth = new DataTable();

                // To check Poa  data
                lcSqlcommand = Sqltext.Get(73439);
                // The first lookup is pieced together from five fragments. The firm number and
                // financial year from loVelmera are placed between fragments, so that lookup is
                // limited to the current firm and year.
                lcSqlcommand += Sqltext.Get(73556);
                lcSqlcommand += Sqltext.Get(73659);
                lcSqlcommand = lcSqlcommand + Sqltext.Get(73746) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                lcSqlcommand = lcSqlcommand + Sqltext.Get(73833) + loVelmera.gcFinancialyear + Sqltext.Get(1179);

                // The adapter is stored on loVelmera and overwritten by each later query. Because
                // gcConn is already open, Fill leaves it open for the next query.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDtfinyear);

                //To check last day of Poa
                lcSqlcommand = Sqltext.Get(73910);

                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDtmonth);

                // Both lookups must return at least one row: Rows[0] on an empty table throws, the
                // catch block runs, and the method returns null. Convert.ToString turns DBNull
                // into an empty string, so a NULL column fails this test instead of throwing.
                if (!string.IsNullOrEmpty(Convert.ToString(loDtfinyear.Rows[0][Sqltext.Get(74072)]).Trim()))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(loDtfinyear.Rows[0][Sqltext.Get(74099)]).Trim()))
                    {
                        // Convert.ToDateTime throws on a DBNull column, which is then handled by
                        // the catch block. The first-year value must not be later than the month
                        // value for lcPoamonth to be set.
                        if (Convert.ToDateTime(loDtfinyear.Rows[0][Sqltext.Get(74122)]) <= Convert.ToDateTime(loDtmonth.Rows[0][Sqltext.Get(74149)]))
                        {
                            DateTime ldtExpectedNextDay = (Convert.ToDateTime(loDtfinyear.Rows[0][Sqltext.Get(74099)]));
                            // Allows a twelve-hour margin past the first-year date. For example, a
                            // stored value at midnight becomes noon that day, so a month value at
                            // six in the morning of the same day passes, but one on the following
                            // afternoon does not.
                            if (ldtExpectedNextDay.AddHours(12) >= Convert.ToDateTime(loDtmonth.Rows[0][Sqltext.Get(74149)]))
                            {
                                // The date text comes from a different column of the month lookup
                                // than the one compared above. It is formatted as day/abbreviated
                                // month/year and wrapped between two fragments.
                                lcPoamonth = Sqltext.Get(74160) + Convert.ToDateTime(loDtmonth.Rows[0][Sqltext.Get(74221)]).ToString("dd/MMM/yyyy") + Sqltext.Get(50109);
                            }
                        }
                    }
                }

                // One firm filter string is kept for each position in the final command. Each is a
                // prefix fragment, the caller's list and a closing fragment, and each uses its own
                // replacement for the "!" separators.
                string lcFirmsetup = string.Empty;
                string lcFirmsetup1 = string.Empty;
                string lcFirmsetup2 = string.Empty;
                string lcFirmsetup3 = string.Empty;
                string lcFirmsetup4 = string.Empty;
                string lcFirmsetup5 = string.Empty;
                string lcFirmsetup6 = string.Empty;
                string lcFirmsetup7 = string.Empty;
                string lcFirmsetup8 = string.Empty;
                string lcFirmsetup9 = string.Empty;
                string lcfirmsetup12 = string.Empty;
                string lcfirmsetup13 = string.Empty;
                string lcfirmsetup14 = string.Empty;


                // Quotes are doubled before any fragment is merged in, so only caller text is
                // changed and the quotes inside Sqltext fragments stay intact. For example, O'X!B
                // becomes O''X!B. A null argument stays null.
                tcFirmFilter = EscapeSqlliteral(tcFirmFilter);
                tcScripfilter = EscapeSqlliteral(tcScripfilter);
                tcProductfilter = EscapeSqlliteral(tcProductfilter);

                // A null tcFirmFilter stays null after escaping, so Trim throws here; the catch
                // block then reports the exception and returns null. An empty or blank filter
                // takes the else branch and stops with a message.
                if (tcFirmFilter.Trim() != string.Empty)
                {
                    // Example: with the filter A!B, every "!" is replaced by this position's own
                    // fragment, giving prefix + A + fragment + B + closing fragment. The other
                    // firm strings below repeat this pattern with their own prefixes and
                    // replacements.
                    lcFirmsetup += Sqltext.Get(74244) + tcFirmFilter.Replace("!", Sqltext.Get(17148)) + Sqltext.Get(4167);
                    lcFirmsetup1 += Sqltext.Get(74297) + tcFirmFilter.Replace("!", Sqltext.Get(8205)) + Sqltext.Get(4167);
                    lcfirmsetup14 += Sqltext.Get(74346) + tcFirmFilter.Replace("!", Sqltext.Get(74417)) + Sqltext.Get(4167);

                    lcFirmsetup2 += Sqltext.Get(74482) + tcFirmFilter.Replace("!", Sqltext.Get(74539)) + Sqltext.Get(4167);
                    lcFirmsetup3 += Sqltext.Get(74594) + tcFirmFilter.Replace("!", Sqltext.Get(29063)) + Sqltext.Get(4167);
                    lcfirmsetup12 += Sqltext.Get(74643) + tcFirmFilter.Replace("!", Sqltext.Get(74700)) + Sqltext.Get(4167);

                    lcFirmsetup9 += Sqltext.Get(74755) + tcFirmFilter.Replace("!", Sqltext.Get(74826)) + Sqltext.Get(4167);
                    lcFirmsetup4 += Sqltext.Get(74895) + tcFirmFilter.Replace("!", Sqltext.Get(25176)) + Sqltext.Get(4167);
                    lcfirmsetup13 += Sqltext.Get(74950) + tcFirmFilter.Replace("!", Sqltext.Get(75001)) + Sqltext.Get(4167);


                    lcFirmsetup5 += Sqltext.Get(75050) + tcFirmFilter.Replace("!", Sqltext.Get(75099)) + Sqltext.Get(4167);
                    lcFirmsetup6 += Sqltext.Get(75148) + tcFirmFilter.Replace("!", Sqltext.Get(75223)) + Sqltext.Get(4167);

                    lcFirmsetup7 += Sqltext.Get(75296) + tcFirmFilter.Replace("!", Sqltext.Get(75373)) + Sqltext.Get(4167);
                    lcFirmsetup8 += Sqltext.Get(75448) + tcFirmFilter.Replace("!", Sqltext.Get(59549)) + Sqltext.Get(4167);
                }
                else
                {
                    // At least one firm is required. The connection is closed before returning
                    // null, as on every other failure return after the open check.
                    loVelmera.gcErrormessage = "Please Select AtLeast One Firm Name For This Report";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // The filters all stay empty unless the branch ID starts with H and is not H00001.
                // In that case they add nothing to the queries where they are inserted.
                string lcBranchfilter = string.Empty;
                string lcRestrictionfilter = string.Empty;
                string lcRestrictionfilter1 = string.Empty;
                string lcRestrictionfilter2 = string.Empty;
                string lcHierarchyfilter = string.Empty;
                // lnSubho becomes true for any H-branch other than H00001, whether or not gnSubho
                // is 1. Later blocks use it to add the restriction and hierarchy clauses.
                bool lnSubho = false;

                // Substring(0, 1) throws on an empty gcBranchid, and a null ID throws as well;
                // both end in the catch block and a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "H00001")
                    {
                        lnSubho = true;

                        // With gnSubho equal to 1, the four branch filters are built as lists from
                        // gaSubbranchho. Otherwise each filter is a single comparison against
                        // gcBranchcode (see the else branch).
                        if (loVelmera.gnSubho == 1)
                        {
                            // All four lists start with the same opening fragment. After that,
                            // each entry uses the fragment for its own filter, so one list serves
                            // four places in the command.
                            lcBranchfilter = Sqltext.Get(2478);
                            lcRestrictionfilter = Sqltext.Get(2478);
                            lcRestrictionfilter1 = Sqltext.Get(2478);
                            lcRestrictionfilter2 = Sqltext.Get(2478);

                            // Trace with {"A","B",""}: A is added and joined by fragment 2621
                            // because the next entry B is non-blank. B is added, the next entry is
                            // blank, so closing fragment 2630 is added and the loop stops. With
                            // {"A","B"}, B is the last entry and no closing fragment is appended.
                            for (int i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchfilter += Sqltext.Get(2491) + loVelmera.gaSubbranchho[i] + Sqltext.Get(1179);
                                lcRestrictionfilter += Sqltext.Get(2526) + loVelmera.gaSubbranchho[i] + Sqltext.Get(1179);
                                lcRestrictionfilter1 += Sqltext.Get(2557) + loVelmera.gaSubbranchho[i] + Sqltext.Get(1179);
                                lcRestrictionfilter2 += Sqltext.Get(2588) + loVelmera.gaSubbranchho[i] + Sqltext.Get(1179);

                                // Only a following blank entry adds the closing fragment and ends
                                // the loop early. The last element of the array never adds either
                                // a separator or a closer.
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {

                                        lcBranchfilter += Sqltext.Get(2621);
                                        lcRestrictionfilter += Sqltext.Get(2621);
                                        lcRestrictionfilter1 += Sqltext.Get(2621);
                                        lcRestrictionfilter2 += Sqltext.Get(2621);

                                    }
                                    else
                                    {

                                        lcBranchfilter += Sqltext.Get(2630);
                                        lcRestrictionfilter += Sqltext.Get(2630);
                                        lcRestrictionfilter1 += Sqltext.Get(2630);
                                        lcRestrictionfilter2 += Sqltext.Get(2630);
                                        break;
                                    }
                                }
                            }

                            // The hierarchy filter is built only when at least one of these flags
                            // is 1, and only inside the gnSubho list branch. Otherwise
                            // lcHierarchyfilter stays empty wherever it is appended later.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1
                                || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 ||
                           loVelmera.gnCrossdealerfilter == 1)
                            {
                                int i = 0;

                                lcHierarchyfilter += Sqltext.Get(2478);

                                // One kind of comparison is chosen for every code, in this order:
                                // family, sub-family, dealer, current dealer, cross dealer, team
                                // leader, introducer, and otherwise relationship. If several flags
                                // are 1, the earliest one in that order wins.
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3546) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3579) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3618) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3659) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer case reuses the dealer prefix, then
                                        // adds a second fragment with the same code again, so each
                                        // code appears twice in one entry.
                                        lcHierarchyfilter += Sqltext.Get(3618) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(3708) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3765) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcHierarchyfilter += Sqltext.Get(3808) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }
                                    else
                                    {
                                        // Because the outer condition needs some flag set to 1,
                                        // this branch is reached only when none of the earlier
                                        // flags is 1, which leaves the relationship flag.
                                        lcHierarchyfilter += Sqltext.Get(3859) + loVelmera.gaSubbranchcode[i] + Sqltext.Get(1179);
                                    }

                                    // This follows the same joining rule as the branch list,
                                    // except that a blank next code closes with fragment 4552
                                    // instead of 2630.
                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcHierarchyfilter += Sqltext.Get(2621);
                                        }
                                        else
                                        {
                                            lcHierarchyfilter += Sqltext.Get(4552);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, each of the four filters compares against the
                            // single gcBranchcode, and no hierarchy filter is built.
                            lcBranchfilter = Sqltext.Get(3914) + loVelmera.gcBranchcode + Sqltext.Get(1179);
                            lcRestrictionfilter = Sqltext.Get(3957) + loVelmera.gcBranchcode + Sqltext.Get(1179);
                            lcRestrictionfilter1 = Sqltext.Get(3996) + loVelmera.gcBranchcode + Sqltext.Get(1179);
                            lcRestrictionfilter2 = Sqltext.Get(4035) + loVelmera.gcBranchcode + Sqltext.Get(1179);
                        }
                    }
                }

                string lcPoolquery = string.Empty;
                string lcClientfilter = string.Empty;
                string lcClientfilter1 = string.Empty;
                string lcClientfilter2 = string.Empty;
                string lcClientfilter3 = string.Empty;
                string lcClientfilter4 = string.Empty;
                string lcCommonfilter = string.Empty;
                string lcCommonfilter1 = string.Empty;
                string lcCommonfilter2 = string.Empty;
                // Inputstringsplitter turns the one client filter into eight variants, chosen by
                // the selector values 1 to 7 and 40. Each variant is inserted at a different point
                // of the command. All eight stay empty when no client filter is given.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    lcClientfilter = loVelmera.Inputstringsplitter(tcClientfilter, 1);
                    lcClientfilter1 = loVelmera.Inputstringsplitter(tcClientfilter, 2);
                    lcClientfilter2 = loVelmera.Inputstringsplitter(tcClientfilter, 3);
                    lcClientfilter3 = loVelmera.Inputstringsplitter(tcClientfilter, 4);
                    lcClientfilter4 = loVelmera.Inputstringsplitter(tcClientfilter, 40);

                    lcCommonfilter = loVelmera.Inputstringsplitter(tcClientfilter, 5);
                    lcCommonfilter1 = loVelmera.Inputstringsplitter(tcClientfilter, 6);
                    lcCommonfilter2 = loVelmera.Inputstringsplitter(tcClientfilter, 7);
                }
                // The scrip list is added to all eight variants, each with its own prefix and "!"
                // replacement. lcCommonfilter and lcCommonfilter1 receive identical scrip text, so
                // a scrip filter alone makes both of them non-empty.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcClientfilter += Sqltext.Get(4366) + tcScripfilter.Replace("!", Sqltext.Get(75568)) + Sqltext.Get(4167);
                    lcClientfilter1 += Sqltext.Get(75611) + tcScripfilter.Replace("!", Sqltext.Get(75660)) + Sqltext.Get(4167);
                    lcClientfilter2 += Sqltext.Get(27291) + tcScripfilter.Replace("!", Sqltext.Get(75707)) + Sqltext.Get(4167);
                    lcClientfilter3 += Sqltext.Get(75750) + tcScripfilter.Replace("!", Sqltext.Get(75803)) + Sqltext.Get(4167);
                    lcClientfilter4 += Sqltext.Get(75854) + tcScripfilter.Replace("!", Sqltext.Get(75923)) + Sqltext.Get(4167);

                    lcCommonfilter += Sqltext.Get(23776) + tcScripfilter.Replace("!", Sqltext.Get(75990)) + Sqltext.Get(4167);
                    lcCommonfilter1 += Sqltext.Get(23776) + tcScripfilter.Replace("!", Sqltext.Get(75990)) + Sqltext.Get(4167);
                    lcCommonfilter2 += Sqltext.Get(76039) + tcScripfilter.Replace("!", Sqltext.Get(76096)) + Sqltext.Get(4167);
                }

                // The product list is added only to the four client variants and lcClientfilter4,
                // not to the common ones, and it closes with fragment 4552 instead of 4167.
                if (!string.IsNullOrEmpty(tcProductfilter))
                {
                    lcClientfilter += Sqltext.Get(4454) + tcProductfilter.Replace("!", Sqltext.Get(4505)) + Sqltext.Get(4552);
                    lcClientfilter1 += Sqltext.Get(4557) + tcProductfilter.Replace("!", Sqltext.Get(4612)) + Sqltext.Get(4552);
                    lcClientfilter2 += Sqltext.Get(4663) + tcProductfilter.Replace("!", Sqltext.Get(4714)) + Sqltext.Get(4552);
                    lcClientfilter3 += Sqltext.Get(4761) + tcProductfilter.Replace("!", Sqltext.Get(4820)) + Sqltext.Get(4552);
                    lcClientfilter4 += Sqltext.Get(76159) + tcProductfilter.Replace("!", Sqltext.Get(76230)) + Sqltext.Get(4552);
                }

                // The count query is limited by lcFirmsetup6. Its first row decides whether the
                // pooled sub-query is built; an empty result throws at Rows[0] and ends in the
                // catch block.
                lcSqlcommand = Sqltext.Get(76297);
                lcSqlcommand += Sqltext.Get(1007);
                lcSqlcommand = lcSqlcommand + Sqltext.Get(76364) + lcFirmsetup6;

                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                int lnFill1 = loVelmera.moDataadapter.Fill(loDatatable);

                /*Count Check */
                if (Convert.ToDouble(loDatatable.Rows[0][Sqltext.Get(76435)]) != 0)
                {
                    lcPoolquery += Sqltext.Get(76462);
                    lcPoolquery += Sqltext.Get(76485);
                    lcPoolquery += Sqltext.Get(76588);
                    lcPoolquery += Sqltext.Get(76669);
                    lcPoolquery += Sqltext.Get(76746);
                    lcPoolquery += Sqltext.Get(76823);
                    lcPoolquery += Sqltext.Get(76904);
                    lcPoolquery += Sqltext.Get(76981);
                    // Angle selections 2 and 3 add nine more fragments. The same nine numbers
                    // appear again in two later parts of the main command, so any change to this
                    // block needs the same change at those points.
                    if (tnAngleselection == 2 || tnAngleselection == 3)
                    {
                        lcPoolquery += Sqltext.Get(77070);
                        lcPoolquery += Sqltext.Get(77151);
                        lcPoolquery += Sqltext.Get(77230);
                        lcPoolquery += Sqltext.Get(77307);
                        lcPoolquery += Sqltext.Get(77384);
                        lcPoolquery += Sqltext.Get(77469);
                        lcPoolquery += Sqltext.Get(77554);
                        lcPoolquery += Sqltext.Get(77657);
                        lcPoolquery += Sqltext.Get(77768);
                    }
                    lcPoolquery += Sqltext.Get(77849);
                    lcPoolquery += Sqltext.Get(77900);
                    lcPoolquery += Sqltext.Get(77933);
                    lcPoolquery += Sqltext.Get(78119);
                    lcPoolquery += Sqltext.Get(78289);
                    lcPoolquery += Sqltext.Get(15805);
                    lcPoolquery += Sqltext.Get(78328);
                    lcPoolquery += Sqltext.Get(78389);
                    lcPoolquery += Sqltext.Get(77900);
                    lcPoolquery += Sqltext.Get(78438);
                    lcPoolquery += Sqltext.Get(78119);
                    lcPoolquery += Sqltext.Get(78289);
                    lcPoolquery += Sqltext.Get(15805);
                    lcPoolquery += Sqltext.Get(78624);
                    lcPoolquery += Sqltext.Get(78683);
                    lcPoolquery += Sqltext.Get(78730);
                    lcPoolquery += Sqltext.Get(78779);
                    lcPoolquery += Sqltext.Get(78822);
                    lcPoolquery += Sqltext.Get(78873);
                    lcPoolquery += Sqltext.Get(78922);
                    // A non-zero product group adds one extra fragment here and one more near the
                    // end of this sub-query.
                    if (tnProductgroup != 0)
                    {
                        lcPoolquery += Sqltext.Get(79015);
                    }
                    lcPoolquery += Sqltext.Get(79098);
                    lcPoolquery += Sqltext.Get(79217);
                    lcPoolquery += Sqltext.Get(79260);
                    lcPoolquery += Sqltext.Get(79325);
                    lcPoolquery += Sqltext.Get(79424);
                    lcPoolquery += Sqltext.Get(79519);
                    lcPoolquery += Sqltext.Get(79588);
                    lcPoolquery += Sqltext.Get(79689);
                    if (tnAngleselection == 2 || tnAngleselection == 3)
                    {
                        lcPoolquery += Sqltext.Get(79774);
                        lcPoolquery += Sqltext.Get(79827);
                        lcPoolquery += Sqltext.Get(79916);
                    }
                    lcPoolquery += Sqltext.Get(79997);
                    lcPoolquery += Sqltext.Get(80116);
                    lcPoolquery += Sqltext.Get(80246);
                    lcPoolquery += Sqltext.Get(80313);
                    // The firm list, client variant 1 and branch list are inserted together. The
                    // hierarchy filter follows only for angles 2 and 3, and it is empty unless it
                    // was built above.
                    lcPoolquery = lcPoolquery + Sqltext.Get(80443) + lcFirmsetup;
                    lcPoolquery = lcPoolquery + lcClientfilter1 + lcBranchfilter;
                    lcPoolquery += tnAngleselection == 2 || tnAngleselection == 3 ? lcHierarchyfilter : "";
                    lcPoolquery += Sqltext.Get(80627);
                    lcPoolquery += Sqltext.Get(31562);
                    lcPoolquery += Sqltext.Get(80698);
                    lcPoolquery += Sqltext.Get(80747);
                    lcPoolquery += Sqltext.Get(80796);
                    lcPoolquery += Sqltext.Get(80845);
                    lcPoolquery += Sqltext.Get(80890);
                    if (tnProductgroup != 0)
                    {
                        lcPoolquery += Sqltext.Get(80933);
                    }
                }

                // The main command is started fresh. Its first part depends on tnLoginfirm: zero
                // uses the firm list and the common filter, while any other value uses
                // gcFirmnumber.
                lcSqlcommand = string.Empty;
                lcSqlcommand += Sqltext.Get(80986);
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(81037);
                    lcSqlcommand += Sqltext.Get(81177);
                    lcSqlcommand += Sqltext.Get(81274);
                    lcSqlcommand += Sqltext.Get(81391);
                    // The "MMM" month abbreviation comes from the current culture, so the date
                    // text depends on the culture the process runs under, and the database must
                    // accept that form.
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(81434) + tdPoaorIlliquiddate.ToString("dd/MMM/yyyy") + Sqltext.Get(81553);
                    lcSqlcommand += Sqltext.Get(81598);
                    lcSqlcommand += Sqltext.Get(81703);
                    lcSqlcommand += Sqltext.Get(81736);
                    lcSqlcommand += Sqltext.Get(81773);
                    lcSqlcommand += Sqltext.Get(81848);
                    // When lcCommonfilter2 has text, fragment 81915 comes before it; otherwise
                    // fragment 52641 does. In both cases 52641 follows, so the firm list, optional
                    // common filter and closing fragment join in one expression.
                    lcSqlcommand = lcSqlcommand + lcfirmsetup14 + (lcCommonfilter2.Trim() != string.Empty ? Sqltext.Get(81915) : Sqltext.Get(52641)) + lcCommonfilter2 + Sqltext.Get(52641);
                    lcSqlcommand += Sqltext.Get(81926);
                    lcSqlcommand += Sqltext.Get(81955);
                    lcSqlcommand += Sqltext.Get(82032);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(81037);
                    lcSqlcommand += Sqltext.Get(81177);
                    lcSqlcommand += Sqltext.Get(81274);
                    lcSqlcommand += Sqltext.Get(81391);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(82109) + tdPoaorIlliquiddate.ToString("dd/MMM/yyyy") + Sqltext.Get(81553);
                    lcSqlcommand += Sqltext.Get(82236);
                    lcSqlcommand += Sqltext.Get(82349);
                    lcSqlcommand += Sqltext.Get(82398);
                    lcSqlcommand += Sqltext.Get(82451);
                    lcSqlcommand += Sqltext.Get(82542);
                    // With a common filter, the firm-number comparison ends in fragment 66756 and
                    // the filter text is appended after it; without one, the comparison is closed
                    // directly with fragment 1179.
                    if (!string.IsNullOrEmpty(lcCommonfilter2))
                    {
                        lcSqlcommand = lcSqlcommand + Sqltext.Get(82613) + loVelmera.gcFirmnumber + Sqltext.Get(66756);
                        lcSqlcommand = lcSqlcommand + lcCommonfilter2 + Sqltext.Get(52641);
                    }
                    else
                    {
                        lcSqlcommand = lcSqlcommand + Sqltext.Get(82613) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                    }
                    lcSqlcommand += Sqltext.Get(82686);
                    lcSqlcommand += Sqltext.Get(82709);
                    lcSqlcommand += Sqltext.Get(82778);
                }
                // The steps from here apply to both tnLoginfirm branches. Fragment order matters:
                // the filters below are inserted between particular fragments, and moving a
                // fragment or a filter would break the query.
                lcSqlcommand += Sqltext.Get(82847);
                lcSqlcommand += Sqltext.Get(82890);
                lcSqlcommand += Sqltext.Get(83024);
                lcSqlcommand += Sqltext.Get(83133);
                lcSqlcommand += Sqltext.Get(83234);
                lcSqlcommand += Sqltext.Get(83357);
                lcSqlcommand += Sqltext.Get(83402);
                lcSqlcommand += Sqltext.Get(83734);
                lcSqlcommand += Sqltext.Get(83789);
                lcSqlcommand += Sqltext.Get(83840);
                lcSqlcommand += Sqltext.Get(83895);
                lcSqlcommand += Sqltext.Get(83972);
                lcSqlcommand += Sqltext.Get(84037);
                lcSqlcommand += Sqltext.Get(84120);
                lcSqlcommand += Sqltext.Get(84239);
                // Firm list 2 is wrapped in a closing fragment here; each firm string is used at
                // exactly one point of the command.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(84350) + lcFirmsetup2 + Sqltext.Get(52641);
                lcSqlcommand += Sqltext.Get(84429);
                lcSqlcommand += Sqltext.Get(84470);
                lcSqlcommand += Sqltext.Get(84543);
                lcSqlcommand += Sqltext.Get(84562);
                lcSqlcommand += Sqltext.Get(84597);
                lcSqlcommand += Sqltext.Get(84753);
                lcSqlcommand += Sqltext.Get(84891);
                lcSqlcommand += Sqltext.Get(85027);
                // The caller's date and firm list 7 are inserted together, with the same date
                // format as the other date insertions.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(85128) + tdPoaorIlliquiddate.ToString("dd/MMM/yyyy") + Sqltext.Get(50109);
                lcSqlcommand = lcSqlcommand + lcFirmsetup7 + Sqltext.Get(52641);
                lcSqlcommand += Sqltext.Get(85249);
                lcSqlcommand += Sqltext.Get(85282);
                lcSqlcommand += Sqltext.Get(85373);
                lcSqlcommand += Sqltext.Get(85400);
                lcSqlcommand += Sqltext.Get(85525);
                lcSqlcommand += Sqltext.Get(85618);
                // Firm list 8 is appended directly after its prefix, with no closing fragment
                // added at this point.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(85663) + lcFirmsetup8;
                lcSqlcommand += Sqltext.Get(85746);
                lcSqlcommand += Sqltext.Get(85249);
                lcSqlcommand += Sqltext.Get(85845);
                lcSqlcommand += Sqltext.Get(85902);
                lcSqlcommand += Sqltext.Get(85941);
                lcSqlcommand += Sqltext.Get(86048);
                lcSqlcommand += Sqltext.Get(86133);
                lcSqlcommand = lcSqlcommand + Sqltext.Get(86188) + lcfirmsetup13 + Sqltext.Get(52641);
                lcSqlcommand += Sqltext.Get(86267);
                lcSqlcommand += Sqltext.Get(86296);
                lcSqlcommand += Sqltext.Get(86345);
                lcSqlcommand += Sqltext.Get(86374);
                lcSqlcommand += Sqltext.Get(86439);
                lcSqlcommand += Sqltext.Get(86524);
                lcSqlcommand += Sqltext.Get(86607);
                lcSqlcommand += Sqltext.Get(86688);
                lcSqlcommand += Sqltext.Get(86773);
                lcSqlcommand += Sqltext.Get(86854);
                // The same nine angle-selection fragments are added again at a later point for
                // angles 2 and 3.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(86951);
                    lcSqlcommand += Sqltext.Get(87040);
                    lcSqlcommand += Sqltext.Get(87127);
                    lcSqlcommand += Sqltext.Get(87212);
                    lcSqlcommand += Sqltext.Get(87297);
                    lcSqlcommand += Sqltext.Get(87390);
                    lcSqlcommand += Sqltext.Get(87483);
                    lcSqlcommand += Sqltext.Get(87594);
                    lcSqlcommand += Sqltext.Get(87713);
                }
                lcSqlcommand += Sqltext.Get(87802);
                lcSqlcommand += Sqltext.Get(87861);
                lcSqlcommand += Sqltext.Get(87894);
                // The eight fragments from 87951 to 88826 appear twice in a row below, and most of
                // them appear again further on. Since a number always fetches the same text, a
                // change behind one of these numbers affects every place that uses it.
                lcSqlcommand += Sqltext.Get(87951);
                lcSqlcommand += Sqltext.Get(88171);
                lcSqlcommand += Sqltext.Get(88264);
                lcSqlcommand += Sqltext.Get(88327);
                lcSqlcommand += Sqltext.Get(88400);
                lcSqlcommand += Sqltext.Get(88596);
                lcSqlcommand += Sqltext.Get(88719);
                lcSqlcommand += Sqltext.Get(88826);
                lcSqlcommand += Sqltext.Get(88951);
                lcSqlcommand += Sqltext.Get(89093);
                lcSqlcommand += Sqltext.Get(89172);
                lcSqlcommand += Sqltext.Get(89255);
                lcSqlcommand += Sqltext.Get(89326);
                lcSqlcommand += Sqltext.Get(89403);
                lcSqlcommand += Sqltext.Get(87951);
                lcSqlcommand += Sqltext.Get(88171);
                lcSqlcommand += Sqltext.Get(88264);
                lcSqlcommand += Sqltext.Get(88327);
                lcSqlcommand += Sqltext.Get(88400);
                lcSqlcommand += Sqltext.Get(88596);
                lcSqlcommand += Sqltext.Get(88719);
                lcSqlcommand += Sqltext.Get(88826);
                lcSqlcommand += Sqltext.Get(89460);
                lcSqlcommand += Sqltext.Get(89093);
                lcSqlcommand += Sqltext.Get(89172);
                lcSqlcommand += Sqltext.Get(89255);
                lcSqlcommand += Sqltext.Get(89604);
                lcSqlcommand += Sqltext.Get(78289);
                lcSqlcommand += Sqltext.Get(89661);
                lcSqlcommand += Sqltext.Get(89702);
                lcSqlcommand += Sqltext.Get(89761);
                lcSqlcommand += Sqltext.Get(87861);
                lcSqlcommand += Sqltext.Get(87894);
                lcSqlcommand += Sqltext.Get(89818);
                lcSqlcommand += Sqltext.Get(90038);
                lcSqlcommand += Sqltext.Get(88264);
                lcSqlcommand += Sqltext.Get(88327);
                lcSqlcommand += Sqltext.Get(88400);
                lcSqlcommand += Sqltext.Get(88596);
                lcSqlcommand += Sqltext.Get(90137);
                lcSqlcommand += Sqltext.Get(88826);
                lcSqlcommand += Sqltext.Get(88951);
                lcSqlcommand += Sqltext.Get(89093);
                lcSqlcommand += Sqltext.Get(89172);
                lcSqlcommand += Sqltext.Get(89255);
                lcSqlcommand += Sqltext.Get(90246);
                lcSqlcommand += Sqltext.Get(90321);
                lcSqlcommand += Sqltext.Get(90376);
                lcSqlcommand += Sqltext.Get(90594);
                lcSqlcommand += Sqltext.Get(90691);
                lcSqlcommand += Sqltext.Get(90752);
                lcSqlcommand += Sqltext.Get(90823);
                lcSqlcommand += Sqltext.Get(91017);
                lcSqlcommand += Sqltext.Get(91138);
                lcSqlcommand += Sqltext.Get(91243);
                lcSqlcommand += Sqltext.Get(89460);
                lcSqlcommand += Sqltext.Get(91366);
                lcSqlcommand += Sqltext.Get(91443);
                lcSqlcommand += Sqltext.Get(91524);
                lcSqlcommand += Sqltext.Get(91593);
                lcSqlcommand += Sqltext.Get(78289);
                lcSqlcommand += Sqltext.Get(89661);
                lcSqlcommand += Sqltext.Get(91646);
                lcSqlcommand += Sqltext.Get(91701);
                lcSqlcommand += Sqltext.Get(91754);
                lcSqlcommand += Sqltext.Get(91809);
                lcSqlcommand += Sqltext.Get(91858);
                lcSqlcommand += Sqltext.Get(91915);
                lcSqlcommand += Sqltext.Get(91970);
                // With a non-zero product group, one more fragment is inserted at this point.
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(92083);
                }
                lcSqlcommand += Sqltext.Get(92168);
                lcSqlcommand += Sqltext.Get(92293);
                // The two tnLoginfirm branches differ only in their first fragment; both continue
                // with 92328 and 92427.
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(79260);
                    lcSqlcommand += Sqltext.Get(92328);
                    lcSqlcommand += Sqltext.Get(92427);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(92518);
                    lcSqlcommand += Sqltext.Get(92328);
                    lcSqlcommand += Sqltext.Get(92427);
                }
                // These three fragments are added only for angle selections 2 and 3.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(92593);
                    lcSqlcommand += Sqltext.Get(92648);
                    lcSqlcommand += Sqltext.Get(92733);
                }
                lcSqlcommand += Sqltext.Get(92810);
                lcSqlcommand += Sqltext.Get(92978);
                // The firm list 1, client variant 1 and branch restriction filter go in together
                // here. The hierarchy filter is added only for angles 2 and 3.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(52641) + lcFirmsetup1 + lcClientfilter + lcRestrictionfilter;
                lcSqlcommand += tnAngleselection == 2 || tnAngleselection == 3 ? lcHierarchyfilter : "";
                lcSqlcommand += Sqltext.Get(93144);
                // lcPoamonth is empty unless the lookup checks above set it, so the date condition
                // is present only when those checks passed.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(93205) + lcPoamonth;
                lcSqlcommand += Sqltext.Get(31562);
                lcSqlcommand += Sqltext.Get(93266);
                lcSqlcommand += Sqltext.Get(93311);
                lcSqlcommand += Sqltext.Get(93356);
                lcSqlcommand += Sqltext.Get(93401);
                lcSqlcommand += Sqltext.Get(93442);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(93481);
                }
                // lcPoolquery is empty when the count was zero, so this only appends fragment
                // 93526 in that case.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(93526) + lcPoolquery;
                lcSqlcommand += Sqltext.Get(93531);
                lcSqlcommand += Sqltext.Get(93552);
                lcSqlcommand += Sqltext.Get(93571);
                lcSqlcommand += Sqltext.Get(93654);
                lcSqlcommand += Sqltext.Get(93727);
                lcSqlcommand += Sqltext.Get(93794);
                lcSqlcommand += Sqltext.Get(93869);
                lcSqlcommand += Sqltext.Get(93920);
                // The nine angle-selection fragments are added here once more, with numbers from
                // 94007 onward.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(94007);
                    lcSqlcommand += Sqltext.Get(94090);
                    lcSqlcommand += Sqltext.Get(94171);
                    lcSqlcommand += Sqltext.Get(94250);
                    lcSqlcommand += Sqltext.Get(94329);
                    lcSqlcommand += Sqltext.Get(94416);
                    lcSqlcommand += Sqltext.Get(94503);
                    lcSqlcommand += Sqltext.Get(94608);
                    lcSqlcommand += Sqltext.Get(94721);
                }
                // The fragments below reuse several numbers again, such as 95004, 96138, 96502 and
                // 96620, at several points. This keeps the repeated sub-parts identical throughout
                // the command.
                lcSqlcommand += Sqltext.Get(5566);
                lcSqlcommand += Sqltext.Get(94804);
                lcSqlcommand += Sqltext.Get(95004);
                lcSqlcommand += Sqltext.Get(95131);
                lcSqlcommand += Sqltext.Get(95361);
                lcSqlcommand += Sqltext.Get(10267);
                lcSqlcommand += Sqltext.Get(5747);
                lcSqlcommand += Sqltext.Get(95543);
                lcSqlcommand += Sqltext.Get(95610);
                lcSqlcommand += Sqltext.Get(5566);
                lcSqlcommand += Sqltext.Get(95657);
                lcSqlcommand += Sqltext.Get(95004);
                lcSqlcommand += Sqltext.Get(95797);
                lcSqlcommand += Sqltext.Get(95916);
                lcSqlcommand += Sqltext.Get(96138);
                lcSqlcommand += Sqltext.Get(96189);
                lcSqlcommand += Sqltext.Get(96419);
                lcSqlcommand += Sqltext.Get(96502);
                lcSqlcommand += Sqltext.Get(96559);
                lcSqlcommand += Sqltext.Get(96620);
                lcSqlcommand += Sqltext.Get(10267);
                lcSqlcommand += Sqltext.Get(96138);
                lcSqlcommand += Sqltext.Get(96669);
                lcSqlcommand += Sqltext.Get(96801);
                lcSqlcommand += Sqltext.Get(96559);
                lcSqlcommand += Sqltext.Get(96502);
                lcSqlcommand += Sqltext.Get(96419);
                lcSqlcommand += Sqltext.Get(96620);
                lcSqlcommand += Sqltext.Get(96953);
                lcSqlcommand += Sqltext.Get(97018);
                lcSqlcommand += Sqltext.Get(5566);
                lcSqlcommand += Sqltext.Get(95657);
                lcSqlcommand += Sqltext.Get(95004);
                lcSqlcommand += Sqltext.Get(95797);
                lcSqlcommand += Sqltext.Get(97065);
                lcSqlcommand += Sqltext.Get(97225);
                lcSqlcommand += Sqltext.Get(96138);
                lcSqlcommand += Sqltext.Get(97373);
                lcSqlcommand += Sqltext.Get(97605);
                lcSqlcommand += Sqltext.Get(96502);
                lcSqlcommand += Sqltext.Get(96559);
                lcSqlcommand += Sqltext.Get(96620);
                lcSqlcommand += Sqltext.Get(10267);
                lcSqlcommand += Sqltext.Get(96138);
                lcSqlcommand += Sqltext.Get(97694);
                lcSqlcommand += Sqltext.Get(97850);
                lcSqlcommand += Sqltext.Get(97994);
                lcSqlcommand += Sqltext.Get(98130);
                lcSqlcommand += Sqltext.Get(98360);
                lcSqlcommand += Sqltext.Get(98459);
                lcSqlcommand += Sqltext.Get(96502);
                lcSqlcommand += Sqltext.Get(98548);
                lcSqlcommand += Sqltext.Get(98615);
                lcSqlcommand += Sqltext.Get(98859);
                lcSqlcommand += Sqltext.Get(98938);
                lcSqlcommand += Sqltext.Get(99013);
                lcSqlcommand += Sqltext.Get(99120);
                lcSqlcommand += Sqltext.Get(96620);
                lcSqlcommand += Sqltext.Get(99185);
                lcSqlcommand += Sqltext.Get(5566);
                lcSqlcommand += Sqltext.Get(99248);
                lcSqlcommand += Sqltext.Get(95004);
                lcSqlcommand += Sqltext.Get(99386);
                lcSqlcommand += Sqltext.Get(99564);
                lcSqlcommand += Sqltext.Get(99683);
                lcSqlcommand += Sqltext.Get(10267);
                lcSqlcommand += Sqltext.Get(5747);
                lcSqlcommand += Sqltext.Get(99780);
                lcSqlcommand += Sqltext.Get(99845);
                lcSqlcommand += Sqltext.Get(99890);
                lcSqlcommand += Sqltext.Get(5566);
                lcSqlcommand += Sqltext.Get(99248);
                lcSqlcommand += Sqltext.Get(95004);
                lcSqlcommand += Sqltext.Get(95797);
                lcSqlcommand += Sqltext.Get(99943);
                lcSqlcommand += Sqltext.Get(99683);
                lcSqlcommand += Sqltext.Get(10267);
                lcSqlcommand += Sqltext.Get(5747);
                lcSqlcommand += Sqltext.Get(100062);
                lcSqlcommand += Sqltext.Get(100127);
                // With a non-zero product group, one extra fragment is inserted at this point.
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(100236);
                }
                lcSqlcommand += Sqltext.Get(100317);
                lcSqlcommand += Sqltext.Get(100453);
                lcSqlcommand += Sqltext.Get(100494);
                lcSqlcommand += Sqltext.Get(100597);
                lcSqlcommand += Sqltext.Get(100712);
                lcSqlcommand += Sqltext.Get(100817);
                // With tnLoginfirm zero, fixed fragments are used; otherwise gcFirmnumber is
                // inserted between fragments 101232 and 1179.
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(100914);
                    lcSqlcommand += Sqltext.Get(100977);
                    lcSqlcommand += Sqltext.Get(101072);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(101159);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(101232) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                    lcSqlcommand += Sqltext.Get(101072);
                }
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(101295);
                    lcSqlcommand += Sqltext.Get(101354);
                    lcSqlcommand += Sqltext.Get(101445);
                }
                lcSqlcommand += Sqltext.Get(101534);
                // Firm list 3 and restriction filter 1 are joined through fragment 101690. The
                // hierarchy filter follows only for angles 2 and 3, and client variant 2 comes
                // after fragment 101818.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(52641) + lcFirmsetup3 + Sqltext.Get(101690) + lcRestrictionfilter1;
                lcSqlcommand += tnAngleselection == 2 || tnAngleselection == 3 ? lcHierarchyfilter : "";
                lcSqlcommand += Sqltext.Get(101751);
                lcSqlcommand = lcSqlcommand + Sqltext.Get(101818) + lcClientfilter2;
                lcSqlcommand += Sqltext.Get(101915);
                lcSqlcommand += Sqltext.Get(101942);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(102001);
                }
                lcSqlcommand += Sqltext.Get(102054);
                lcSqlcommand += Sqltext.Get(93531);
                lcSqlcommand += Sqltext.Get(102105);
                lcSqlcommand += Sqltext.Get(102190);
                lcSqlcommand += Sqltext.Get(93727);
                lcSqlcommand += Sqltext.Get(93794);
                lcSqlcommand += Sqltext.Get(93869);
                lcSqlcommand += Sqltext.Get(93920);
                // These nine fragments are the same ones used in lcPoolquery, so this part matches
                // that sub-query's extra output for angles 2 and 3.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(77070);
                    lcSqlcommand += Sqltext.Get(77151);
                    lcSqlcommand += Sqltext.Get(77230);
                    lcSqlcommand += Sqltext.Get(77307);
                    lcSqlcommand += Sqltext.Get(77384);
                    lcSqlcommand += Sqltext.Get(77469);
                    lcSqlcommand += Sqltext.Get(77554);
                    lcSqlcommand += Sqltext.Get(77657);
                    lcSqlcommand += Sqltext.Get(77768);
                }
                lcSqlcommand += Sqltext.Get(77849);
                lcSqlcommand += Sqltext.Get(102271);
                lcSqlcommand += Sqltext.Get(78389);
                lcSqlcommand += Sqltext.Get(102318);
                lcSqlcommand += Sqltext.Get(102363);
                lcSqlcommand += Sqltext.Get(78730);
                lcSqlcommand += Sqltext.Get(102408);
                lcSqlcommand += Sqltext.Get(102515);
                lcSqlcommand += Sqltext.Get(102655);
                lcSqlcommand += Sqltext.Get(102702);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(102809);
                }
                lcSqlcommand += Sqltext.Get(102898);
                lcSqlcommand += Sqltext.Get(103032);
                // This repeats the tnLoginfirm choice: fixed fragments for zero, otherwise
                // gcFirmnumber inserted between fragments 103417 and 1179.
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(103087);
                    lcSqlcommand += Sqltext.Get(103148);
                    lcSqlcommand += Sqltext.Get(103251);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(103346);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(103417) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                    lcSqlcommand += Sqltext.Get(103478);
                }
                // The restriction and hierarchy clauses apply for any sub-head-office branch, not
                // only for angles 2 and 3. With angle 2 or 3 and a branch ID that has no filters,
                // only the three fixed fragments are added.
                if (lnSubho || tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(103571);
                    lcSqlcommand += Sqltext.Get(103628);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(103725) + lcRestrictionfilter2 + lcHierarchyfilter;
                }
                // The caller's date is inserted again, followed by client variant 3 and firm list
                // 12, each ending with fragment 52641.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(103814) + tdPoaorIlliquiddate.ToString("dd/MMM/yyyy") + Sqltext.Get(50109);
                lcSqlcommand = lcSqlcommand + lcClientfilter3 + Sqltext.Get(52641) + lcfirmsetup12 + Sqltext.Get(52641);
                lcSqlcommand += Sqltext.Get(31562);
                lcSqlcommand += Sqltext.Get(103887);
                lcSqlcommand += Sqltext.Get(103940);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(103991);
                }
                lcSqlcommand += Sqltext.Get(93531);
                lcSqlcommand += Sqltext.Get(104048);
                lcSqlcommand += Sqltext.Get(104151);
                lcSqlcommand += Sqltext.Get(93727);
                lcSqlcommand += Sqltext.Get(93794);
                lcSqlcommand += Sqltext.Get(93869);
                lcSqlcommand += Sqltext.Get(93920);
                // These are the same nine angle-selection fragments used after firm list 2, added
                // here for angles 2 and 3.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(86951);
                    lcSqlcommand += Sqltext.Get(87040);
                    lcSqlcommand += Sqltext.Get(87127);
                    lcSqlcommand += Sqltext.Get(87212);
                    lcSqlcommand += Sqltext.Get(87297);
                    lcSqlcommand += Sqltext.Get(87390);
                    lcSqlcommand += Sqltext.Get(87483);
                    lcSqlcommand += Sqltext.Get(87594);
                    lcSqlcommand += Sqltext.Get(87713);
                }
                lcSqlcommand += Sqltext.Get(77849);
                lcSqlcommand += Sqltext.Get(102271);
                lcSqlcommand += Sqltext.Get(78389);
                lcSqlcommand += Sqltext.Get(102318);
                lcSqlcommand += Sqltext.Get(102363);
                lcSqlcommand += Sqltext.Get(78730);
                lcSqlcommand += Sqltext.Get(104248);
                lcSqlcommand += Sqltext.Get(78822);
                lcSqlcommand += Sqltext.Get(102655);
                lcSqlcommand += Sqltext.Get(102702);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(104367);
                }
                lcSqlcommand += Sqltext.Get(102898);
                lcSqlcommand += Sqltext.Get(104468);
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(103087);
                    lcSqlcommand += Sqltext.Get(104547);
                    lcSqlcommand += Sqltext.Get(104664);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(103346);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(103417) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                    lcSqlcommand += Sqltext.Get(104775);
                }
                // This matches the block at 793, but with fragments 104884 and 104995, so this
                // part gets its own restriction and hierarchy clause.
                if (lnSubho || tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(103571);
                    lcSqlcommand += Sqltext.Get(104884);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(104995) + lcRestrictionfilter2 + lcHierarchyfilter;
                }
                // The date, client variant 4 and firm list 9 are inserted in the same pattern as
                // the date, variant 3 and firm list 12 above.
                lcSqlcommand = lcSqlcommand + Sqltext.Get(105102) + tdPoaorIlliquiddate.ToString("dd/MMM/yyyy") + Sqltext.Get(50109);
                lcSqlcommand = lcSqlcommand + lcClientfilter4 + Sqltext.Get(52641) + lcFirmsetup9 + Sqltext.Get(52641);
                lcSqlcommand += Sqltext.Get(31562);
                lcSqlcommand += Sqltext.Get(105189);
                lcSqlcommand += Sqltext.Get(105260);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(105327);
                }
                lcSqlcommand += Sqltext.Get(93531);
                lcSqlcommand += Sqltext.Get(105396);
                lcSqlcommand += Sqltext.Get(105421);
                lcSqlcommand += Sqltext.Get(105540);
                lcSqlcommand += Sqltext.Get(16693);
                lcSqlcommand += Sqltext.Get(105607);
                lcSqlcommand += Sqltext.Get(105672);
                lcSqlcommand += Sqltext.Get(105727);
                lcSqlcommand += Sqltext.Get(93727);
                lcSqlcommand += Sqltext.Get(93794);
                lcSqlcommand += Sqltext.Get(93869);
                lcSqlcommand += Sqltext.Get(76981);
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(77070);
                    lcSqlcommand += Sqltext.Get(77151);
                    lcSqlcommand += Sqltext.Get(77230);
                    lcSqlcommand += Sqltext.Get(77307);
                    lcSqlcommand += Sqltext.Get(77384);
                    lcSqlcommand += Sqltext.Get(77469);
                    lcSqlcommand += Sqltext.Get(77554);
                    lcSqlcommand += Sqltext.Get(77657);
                    lcSqlcommand += Sqltext.Get(77768);
                }
                lcSqlcommand += Sqltext.Get(77849);
                lcSqlcommand += Sqltext.Get(102271);
                // The fragments from 105806 to 106696 are used in pairs of matching sequences.
                // Editing one number changes both copies in this part.
                lcSqlcommand += Sqltext.Get(26445);
                lcSqlcommand += Sqltext.Get(105806);
                lcSqlcommand += Sqltext.Get(105855);
                lcSqlcommand += Sqltext.Get(105997);
                lcSqlcommand += Sqltext.Get(106056);
                lcSqlcommand += Sqltext.Get(106111);
                lcSqlcommand += Sqltext.Get(106202);
                lcSqlcommand += Sqltext.Get(106265);
                lcSqlcommand += Sqltext.Get(105855);
                lcSqlcommand += Sqltext.Get(105997);
                lcSqlcommand += Sqltext.Get(106056);
                lcSqlcommand += Sqltext.Get(106111);
                lcSqlcommand += Sqltext.Get(106314);
                lcSqlcommand += Sqltext.Get(16693);
                lcSqlcommand += Sqltext.Get(106363);
                lcSqlcommand += Sqltext.Get(106398);
                lcSqlcommand += Sqltext.Get(102318);
                lcSqlcommand += Sqltext.Get(26445);
                lcSqlcommand += Sqltext.Get(105806);
                lcSqlcommand += Sqltext.Get(106451);
                lcSqlcommand += Sqltext.Get(105997);
                lcSqlcommand += Sqltext.Get(106056);
                lcSqlcommand += Sqltext.Get(106595);
                lcSqlcommand += Sqltext.Get(106696);
                lcSqlcommand += Sqltext.Get(106265);
                lcSqlcommand += Sqltext.Get(106451);
                lcSqlcommand += Sqltext.Get(105997);
                lcSqlcommand += Sqltext.Get(106056);
                lcSqlcommand += Sqltext.Get(106595);
                lcSqlcommand += Sqltext.Get(106314);
                lcSqlcommand += Sqltext.Get(16693);
                lcSqlcommand += Sqltext.Get(106363);
                lcSqlcommand += Sqltext.Get(106759);
                lcSqlcommand += Sqltext.Get(78730);
                lcSqlcommand += Sqltext.Get(78779);
                lcSqlcommand += Sqltext.Get(78822);
                lcSqlcommand += Sqltext.Get(78873);
                lcSqlcommand += Sqltext.Get(102702);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(106810);
                }
                lcSqlcommand += Sqltext.Get(102898);
                lcSqlcommand += Sqltext.Get(106857);
                // With tnLoginfirm non-zero, gcFirmnumber is inserted again, this time between
                // fragments 107214 and 1179.
                if (tnLoginfirm == 0)
                {
                    lcSqlcommand += Sqltext.Get(106904);
                    lcSqlcommand += Sqltext.Get(106961);
                    lcSqlcommand += Sqltext.Get(107058);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(107147);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(107214) + loVelmera.gcFirmnumber + Sqltext.Get(1179);
                    lcSqlcommand += Sqltext.Get(107058);
                }
                // This is the same sub-head-office or angle 2/3 rule as before, using fragments
                // 79774, 107273 and 107364.
                if (lnSubho || tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(79774);
                    lcSqlcommand += Sqltext.Get(107273);
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(107364) + lcRestrictionfilter2 + lcHierarchyfilter;
                }
                // Angle 3 always takes lcCommonfilter and firm list 4. Otherwise, when both common
                // filters have text, they are joined with fragment 2621 and closed with 52641. If
                // either is empty, only firm list 4 is used. For example, a scrip filter given
                // without a client filter fills both common filters, so the middle branch is
                // taken.
                if (tnAngleselection == 3)
                {
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(107445) + lcCommonfilter + lcFirmsetup4;
                }
                else if (!string.IsNullOrEmpty(lcCommonfilter) && !string.IsNullOrEmpty(lcCommonfilter1))
                {
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(107468) + lcCommonfilter + Sqltext.Get(2621) + lcCommonfilter1 + Sqltext.Get(52641) + lcFirmsetup4;
                }
                else
                {
                    lcSqlcommand = lcSqlcommand + Sqltext.Get(107445) + lcFirmsetup4;
                }
                lcSqlcommand += Sqltext.Get(31562);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(107489);
                lcSqlcommand += Sqltext.Get(107606);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(107671);
                lcSqlcommand += Sqltext.Get(107734);
                lcSqlcommand += Sqltext.Get(107757);
                lcSqlcommand += Sqltext.Get(107808);
                lcSqlcommand += Sqltext.Get(107964);
                lcSqlcommand += Sqltext.Get(108053);
                lcSqlcommand += Sqltext.Get(108180);
                lcSqlcommand += Sqltext.Get(108297);
                lcSqlcommand += Sqltext.Get(108402);
                lcSqlcommand += Sqltext.Get(108485);
                // These are the nine extra fragments for angles 2 and 3 in this part, with numbers
                // 108580 to 109338.
                if (tnAngleselection == 2 || tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(108580);
                    lcSqlcommand += Sqltext.Get(108671);
                    lcSqlcommand += Sqltext.Get(108754);
                    lcSqlcommand += Sqltext.Get(108845);
                    lcSqlcommand += Sqltext.Get(108936);
                    lcSqlcommand += Sqltext.Get(109027);
                    lcSqlcommand += Sqltext.Get(109116);
                    lcSqlcommand += Sqltext.Get(109223);
                    lcSqlcommand += Sqltext.Get(109338);
                }
                lcSqlcommand += Sqltext.Get(109425);
                lcSqlcommand += Sqltext.Get(109534);
                lcSqlcommand += Sqltext.Get(109643);
                lcSqlcommand += Sqltext.Get(109748);
                lcSqlcommand += Sqltext.Get(109847);
                lcSqlcommand += Sqltext.Get(109938);
                lcSqlcommand += Sqltext.Get(110043);
                lcSqlcommand += Sqltext.Get(110130);
                // A group starting with fragment 31935 repeats six times below, alternating
                // between two variants (110403/110787 and 112055/112311, and so on). Each group
                // differs only in its last fragment, so the copies must stay in step when the text
                // is edited.
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(110403);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(110787);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(111241);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(111657);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(112004);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(112055);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(112311);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(112553);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(112825);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(113083);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(110403);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(110787);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(111241);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(111657);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(113154);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(113277);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(112311);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(112553);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(112825);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(113533);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(110403);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(110787);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(111241);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(113677);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(113893);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(112055);
                lcSqlcommand += Sqltext.Get(110617);
                lcSqlcommand += Sqltext.Get(112311);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(112553);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(112825);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(114135);
                lcSqlcommand += Sqltext.Get(114397);
                lcSqlcommand += Sqltext.Get(114500);
                lcSqlcommand += Sqltext.Get(114595);
                lcSqlcommand += Sqltext.Get(114757);
                // In this part, groups starting with 115031 and 116099 are repeated. Each ends
                // with 116021 and a different closing fragment, such as 117740, 117820 or 120638.
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(115031);
                lcSqlcommand += Sqltext.Get(115257);
                lcSqlcommand += Sqltext.Get(115475);
                lcSqlcommand += Sqltext.Get(115657);
                lcSqlcommand += Sqltext.Get(115881);
                lcSqlcommand += Sqltext.Get(115936);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(116021);
                lcSqlcommand += Sqltext.Get(116054);
                lcSqlcommand += Sqltext.Get(31935);
                lcSqlcommand += Sqltext.Get(116099);
                lcSqlcommand += Sqltext.Get(116333);
                lcSqlcommand += Sqltext.Get(116549);
                lcSqlcommand += Sqltext.Get(116783);
                lcSqlcommand += Sqltext.Get(115475);
                lcSqlcommand += Sqltext.Get(116965);
                lcSqlcommand += Sqltext.Get(117183);
                lcSqlcommand += Sqltext.Get(117228);
                lcSqlcommand += Sqltext.Get(117410);
                lcSqlcommand += Sqltext.Get(117592);
                lcSqlcommand += Sqltext.Get(117643);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(116021);
                lcSqlcommand += Sqltext.Get(117740);
                lcSqlcommand += Sqltext.Get(117793);
                lcSqlcommand += Sqltext.Get(115031);
                lcSqlcommand += Sqltext.Get(115257);
                lcSqlcommand += Sqltext.Get(115475);
                lcSqlcommand += Sqltext.Get(115657);
                lcSqlcommand += Sqltext.Get(115881);
                lcSqlcommand += Sqltext.Get(115936);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(116021);
                lcSqlcommand += Sqltext.Get(117820);
                lcSqlcommand += Sqltext.Get(117793);
                lcSqlcommand += Sqltext.Get(116099);
                lcSqlcommand += Sqltext.Get(116333);
                lcSqlcommand += Sqltext.Get(116549);
                lcSqlcommand += Sqltext.Get(116783);
                lcSqlcommand += Sqltext.Get(115475);
                lcSqlcommand += Sqltext.Get(116965);
                lcSqlcommand += Sqltext.Get(117183);
                lcSqlcommand += Sqltext.Get(117228);
                lcSqlcommand += Sqltext.Get(117410);
                lcSqlcommand += Sqltext.Get(117592);
                lcSqlcommand += Sqltext.Get(117643);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(116021);
                lcSqlcommand += Sqltext.Get(117937);
                lcSqlcommand += Sqltext.Get(118060);
                lcSqlcommand += Sqltext.Get(118153);
                lcSqlcommand += Sqltext.Get(118315);
                lcSqlcommand += Sqltext.Get(118585);
                lcSqlcommand += Sqltext.Get(118694);
                lcSqlcommand += Sqltext.Get(118872);
                lcSqlcommand += Sqltext.Get(119158);
                lcSqlcommand += Sqltext.Get(119187);
                lcSqlcommand += Sqltext.Get(119421);
                lcSqlcommand += Sqltext.Get(119641);
                lcSqlcommand += Sqltext.Get(119831);
                lcSqlcommand += Sqltext.Get(120045);
                lcSqlcommand += Sqltext.Get(120273);
                lcSqlcommand += Sqltext.Get(120431);
                lcSqlcommand += Sqltext.Get(21293);
                lcSqlcommand += Sqltext.Get(120599);
                lcSqlcommand += Sqltext.Get(120638);
                lcSqlcommand += Sqltext.Get(117793);
                lcSqlcommand += Sqltext.Get(116099);
                lcSqlcommand += Sqltext.Get(116333);
                lcSqlcommand += Sqltext.Get(116549);
                lcSqlcommand += Sqltext.Get(116783);
                lcSqlcommand += Sqltext.Get(115475);
                lcSqlcommand += Sqltext.Get(116965);
                lcSqlcommand += Sqltext.Get(117183);
                lcSqlcommand += Sqltext.Get(117228);
                lcSqlcommand += Sqltext.Get(117410);
                lcSqlcommand += Sqltext.Get(117592);
                lcSqlcommand += Sqltext.Get(117643);
                lcSqlcommand += Sqltext.Get(32321);
                lcSqlcommand += Sqltext.Get(116021);
                // Fragments 121369, 121390, 121770, 122136 and 122163 repeat in four
                // near-identical groups. They differ only in the fragments that come between them.
                lcSqlcommand += Sqltext.Get(120699);
                lcSqlcommand += Sqltext.Get(120941);
                lcSqlcommand += Sqltext.Get(121099);
                lcSqlcommand += Sqltext.Get(121369);
                lcSqlcommand += Sqltext.Get(121390);
                lcSqlcommand += Sqltext.Get(121558);
                lcSqlcommand += Sqltext.Get(121770);
                lcSqlcommand += Sqltext.Get(121938);
                lcSqlcommand += Sqltext.Get(122136);
                lcSqlcommand += Sqltext.Get(122163);
                lcSqlcommand += Sqltext.Get(122194);
                lcSqlcommand += Sqltext.Get(121369);
                lcSqlcommand += Sqltext.Get(121390);
                lcSqlcommand += Sqltext.Get(122237);
                lcSqlcommand += Sqltext.Get(121770);
                lcSqlcommand += Sqltext.Get(122369);
                lcSqlcommand += Sqltext.Get(122136);
                lcSqlcommand += Sqltext.Get(122163);
                lcSqlcommand += Sqltext.Get(122486);
                lcSqlcommand += Sqltext.Get(121369);
                lcSqlcommand += Sqltext.Get(122539);
                lcSqlcommand += Sqltext.Get(122705);
                lcSqlcommand += Sqltext.Get(121770);
                lcSqlcommand += Sqltext.Get(122369);
                lcSqlcommand += Sqltext.Get(122136);
                lcSqlcommand += Sqltext.Get(122163);
                lcSqlcommand += Sqltext.Get(122837);
                lcSqlcommand += Sqltext.Get(121369);
                lcSqlcommand += Sqltext.Get(122539);
                lcSqlcommand += Sqltext.Get(122705);
                lcSqlcommand += Sqltext.Get(121770);
                lcSqlcommand += Sqltext.Get(122890);
                lcSqlcommand += Sqltext.Get(122136);
                lcSqlcommand += Sqltext.Get(122163);
                lcSqlcommand += Sqltext.Get(123060);
                lcSqlcommand += Sqltext.Get(123115);
                lcSqlcommand += Sqltext.Get(123267);
                lcSqlcommand += Sqltext.Get(123405);
                // Both branches add a fragment here. With product group zero, the fragment is
                // 106810, which another part of the command adds only for a non-zero product
                // group.
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(123498);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(106810);
                }
                lcSqlcommand += Sqltext.Get(123587);
                lcSqlcommand += Sqltext.Get(123745);
                lcSqlcommand += Sqltext.Get(121369);
                lcSqlcommand += Sqltext.Get(121390);
                lcSqlcommand += Sqltext.Get(123945);
                lcSqlcommand += Sqltext.Get(124157);
                lcSqlcommand += Sqltext.Get(124194);
                lcSqlcommand += Sqltext.Get(124378);
                lcSqlcommand += Sqltext.Get(124590);
                lcSqlcommand += Sqltext.Get(124788);
                lcSqlcommand += Sqltext.Get(124978);
                lcSqlcommand += Sqltext.Get(6292);
                lcSqlcommand += Sqltext.Get(125198);
                lcSqlcommand += Sqltext.Get(125386);
                lcSqlcommand += Sqltext.Get(125421);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(111241);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(111657);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                // Groups starting with 125505 and 110233 repeat with small changes, such as 125540
                // against 126924 and 126146 against 127138, so each copy can be edited on its own
                // only by changing those differing numbers.
                lcSqlcommand += Sqltext.Get(125448);
                lcSqlcommand += Sqltext.Get(125505);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(110403);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(125540);
                lcSqlcommand += Sqltext.Get(125754);
                lcSqlcommand += Sqltext.Get(125954);
                lcSqlcommand += Sqltext.Get(126146);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(126368);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(126558);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(111657);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(126788);
                lcSqlcommand += Sqltext.Get(125505);
                lcSqlcommand += Sqltext.Get(110233);
                lcSqlcommand += Sqltext.Get(110403);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(126924);
                lcSqlcommand += Sqltext.Get(125754);
                lcSqlcommand += Sqltext.Get(125954);
                lcSqlcommand += Sqltext.Get(127138);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(126368);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(110987);
                lcSqlcommand += Sqltext.Get(111016);
                lcSqlcommand += Sqltext.Get(111055);
                lcSqlcommand += Sqltext.Get(111241);
                lcSqlcommand += Sqltext.Get(111471);
                lcSqlcommand += Sqltext.Get(127360);
                lcSqlcommand += Sqltext.Get(111873);
                lcSqlcommand += Sqltext.Get(111918);
                lcSqlcommand += Sqltext.Get(111967);
                lcSqlcommand += Sqltext.Get(127576);
                lcSqlcommand += Sqltext.Get(127828);
                lcSqlcommand += Sqltext.Get(127881);
                lcSqlcommand += Sqltext.Get(127982);
                lcSqlcommand += Sqltext.Get(128085);
                lcSqlcommand += Sqltext.Get(128194);
                lcSqlcommand += Sqltext.Get(128321);
                lcSqlcommand += Sqltext.Get(128444);
                lcSqlcommand += Sqltext.Get(128549);
                lcSqlcommand += Sqltext.Get(128670);
                lcSqlcommand += Sqltext.Get(128763);
                lcSqlcommand += Sqltext.Get(128878);
                lcSqlcommand += Sqltext.Get(128955);
                lcSqlcommand += Sqltext.Get(31562);
                lcSqlcommand += Sqltext.Get(129062);
                if (tnProductgroup != 0)
                {
                    lcSqlcommand += Sqltext.Get(129121);
                }
                lcSqlcommand += Sqltext.Get(129174);
                lcSqlcommand += Sqltext.Get(129245);
                lcSqlcommand += Sqltext.Get(129405);
                // With tnOnlymismatch zero, nine closing fragments are added; any other value adds
                // five, two of them the same fragment 130174.
                if (tnOnlymismatch == 0)
                {
                    lcSqlcommand += Sqltext.Get(129460);
                    lcSqlcommand += Sqltext.Get(129541);
                    lcSqlcommand += Sqltext.Get(129618);
                    lcSqlcommand += Sqltext.Get(129697);
                    lcSqlcommand += Sqltext.Get(129772);
                    lcSqlcommand += Sqltext.Get(129849);
                    lcSqlcommand += Sqltext.Get(129922);
                    lcSqlcommand += Sqltext.Get(130003);
                    lcSqlcommand += Sqltext.Get(130082);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(130157);
                    lcSqlcommand += Sqltext.Get(130174);
                    lcSqlcommand += Sqltext.Get(130328);
                    lcSqlcommand += Sqltext.Get(130174);
                    lcSqlcommand += Sqltext.Get(130441);
                }
                // Angle 3 ends the command with its own fragments, while every other angle ends
                // with fragments 129062, 130691 and 130786, all after 130548.
                if (tnAngleselection == 3)
                {
                    lcSqlcommand += Sqltext.Get(130548);
                    lcSqlcommand += Sqltext.Get(130567);
                    lcSqlcommand += Sqltext.Get(130624);
                }
                else
                {
                    lcSqlcommand += Sqltext.Get(130548);
                    lcSqlcommand += Sqltext.Get(129062);
                    lcSqlcommand += Sqltext.Get(130691);
                    lcSqlcommand += Sqltext.Get(130786);
                }

                // The final command is filled into loDt. If the query fails, the exception goes to
                // the catch block, and lcSqlcommand still holds the full text for the log.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                int lnFill = loVelmera.moDataadapter.Fill(loDt);

                // The connection is closed after a successful query as well, so a caller has to
                // reopen it before running another query on gcConn.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // A success message is always set, even when the query returned no rows, so
                // callers can tell an empty result from a failure, which returns null.
                loVelmera.gcErrormessage = "Operation Successfull....";
                return loDt;
            }
            catch (Exception ex)
            {
                // lcErrorPage stays empty unless the stack trace ends with a line-number marker,
                // which happens only when debugging symbols are available.
                string lcErrorPage = String.Empty;

                // Without RegexOptions.Multiline, $ matches only at the end of the whole trace, so
                // only the last frame's line number is checked.
                if (Regex.IsMatch(ex.StackTrace, @":line [0-9]+$"))
                {
                    // The text taken starts six characters after the first place fragment 65213
                    // occurs and runs to the end of the trace.
                    if (Regex.Match(ex.StackTrace, @":line [0-9]+$").Index > 0)
                        lcErrorPage = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(Sqltext.Get(65213), 0) + 6));
                }

                // The message combines the exception text, the running method's name from
                // reflection, and lcErrorPage. It replaces any earlier value of gcErrormessage.
                loVelmera.gcErrormessage = "Registration error: " + ex.Message + System.Environment.NewLine + "Error from /" + MethodBase.GetCurrentMethod().Name + " Module in line/" + lcErrorPage;
                // lcSqlcommand is logged as it stands at the failure, so the log shows the lookup,
                // count or main command that was being built or run when the exception occurred.
                loVelmera.WriteToErrorLog("Additional Handler", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, string.Empty, lcSqlcommand);

                // The connection is closed here as on the other failure returns. A closed or
                // never-opened connection is left alone.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Doubles every single quote, so O'Neil becomes O''Neil, and passes null through
        /// unchanged. It is called only on the firm, scrip and product filters, each time before
        /// "!" is replaced.
        /// </summary>
        private static string EscapeSqlliteral(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }

}
