/*
 * Assembles one long Oracle query from numbered SQL fragments in Resources, runs it on the open
 * connection held by loVelmera, and returns the rows as a new DataTable. Caller values and session
 * values from loVelmera, such as firm number, settlement filters, flags, markup and branch lists,
 * are spliced as text between fixed fragments. Before the query is built, guard checks reject a
 * closed connection, a 32-bit process on a 64-bit OS and empty settlement filters. Every failure,
 * including an empty result, sets loVelmera.gcErrormessage and returns null. No return path leaves
 * gcConn open, so callers must open it again before the next call.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using Velmera;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Shortage
{
    /// <summary>
    /// Get the Details of Shortage Delivery Details...
    /// </summary>
    public partial class Shortdelivery
    {
        /// <summary>
        /// To Get the Details of Provisional Auction Delivery and Balance Details
        /// </summary>
        /// <param name="tnAngleselection">0-Only Angleone,1-Only Angle three, 2-Both One and Three</param>
        /// <param name="tnDatasessionid">Data Session Id</param>
        /// <param name="tcBackend">Backend Contracted Selected</param>
        /// <param name="tcMainstring">Mail String</param>
        /// <param name="tcSubstring">Sub String</param>
        /// <param name="tnDratleastavg">DR at least Avg?</param>
        /// <param name="tcInternalsettlementfilter">Introducer or both Free or Both Normal</param>
        /// <param name="tcCashsettlementfilter">Free Settlement - Full or Partial or Nil Free or Any Free</param>
        /// <param name="loVelmera">Velmera Object</param>
        /// <param name="loLdAddon">LdAddon Object</param>
        /// <param name="tnMarkuppercentage">Flat Markup Percentage</param>
        /// <param name="tdTransactiondate">Transaction Date</param>
        /// <param name="tnApplystdrate">Apply Std. Rate</param>
        /// <param name="tnInternalshortage">Is Internal Shortage</param>
        /// <returns>Provisional Auction Details</returns>
        public DataTable Provisionalauctiondr(Int32 tnAngleselection, Int32 tnDatasessionid, string tcBackend,
            string tcMainstring, string tcSubstring, Int32 tnDratleastavg
            , string tcInternalsettlementfilter, string tcCashsettlementfilter, ldclasslibrary loVelmera, 
            LdAddon.ldclasslibrary loLdAddon, double tnMarkuppercentage, DateTime tdTransactiondate,
            Int32 tnApplystdrate, Int32 tnInternalshortage)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log. Starting at null is harmless: C# string concatenation treats null as
            // empty, so the first += yields the fragment text alone.
            string lcSql = null;

            // Any exception thrown while checking, building or filling lands in the catch. There
            // it is reported through gcErrormessage and the error log, and null is returned.
            try
            {
                //Intial Check Goes Here
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    // The connection is not open here, so there is nothing to close before
                    // returning.
                    loVelmera.gcErrormessage = Resources.Attention_Message_Connectiondropped;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    // On a 64-bit OS the method refuses to run in a 32-bit process. It closes the
                    // open connection first so this early exit matches all the others.
                    loVelmera.gcErrormessage = Resources.Attention_Message_RunAs64Bit;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                //One more level of checking has been placed to speed the things up
                if (string.IsNullOrEmpty(tcInternalsettlementfilter))
                {
                    // Both settlement filters are spliced verbatim into the SQL, this one in the
                    // fragment added with Provisionaldr_Sql_071. An empty value is rejected before
                    // any work is done.
                    loVelmera.gcErrormessage = Resources.Attention_Message_NoOption_InternalSettlement;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    // Spliced verbatim after Provisionaldr_Sql_041, immediately ahead of
                    // Resources.Zero and the branch fragment.
                    loVelmera.gcErrormessage = Resources.Attention_Message_NoOption_CashSettlement;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // The three branch fragments start empty. When the branch tests below do not
                // apply, the SQL gets nothing from them at their insertion points.
                string lcBranchho = string.Empty;
                string lcSubbranch = string.Empty;
                string lcBranchwhere = string.Empty;
                // Only the first character of gcBranchid is compared. An empty id makes Substring
                // throw ArgumentOutOfRangeException, which the catch block turns into the usual
                // error message and null.
                if (loVelmera.gcBranchid.Substring(0, 1) == Resources.Head_Office_Branch)
                {
                    // The corporate office branch id skips all branch restriction and keeps the
                    // three fragments empty.
                    if (!(loVelmera.gcBranchid == Resources.Corporate_Office_BranchId))
                    {
                        // With gnSubho set to 1, the filters are built from the array of
                        // sub-branches. With any other value, only the session's own branch code
                        // is used.
                        if (loVelmera.gnSubho == 1)
                        {
                            // The initial 1 is overwritten at once, because the for loop resets
                            // lnCount to 0.
                            int lnCount = 1;
                            lcBranchho = Resources.Branch_Filter_Statement;
                            lcBranchwhere = Resources.Branch_Filter_Statement;
                            // Each array entry adds one "column Equal_In code Comma" term to both
                            // lcBranchho (SubBranch column) and lcBranchwhere (Hserbrl column).
                            // The two strings grow in step and always have the same shape.
                            for (lnCount = 0; lnCount <= loVelmera.gaSubbranchho.Length - 1; lnCount++)
                            {
                                lcBranchho = lcBranchho + Resources.SubBranch + Resources.Equal_In + loVelmera.gaSubbranchho[lnCount] + Resources.Comma;
                                lcBranchwhere = lcBranchwhere + Resources.Hserbrl + Resources.Equal_In + loVelmera.gaSubbranchho[lnCount] + Resources.Comma;
                                // The joiner depends on the next entry. If it is non-blank after
                                // Trim, OR_Command is added. If it is blank, ClosingBrac is added
                                // and the loop stops. For {"A","B",""}: A, then OR, then B, then
                                // ClosingBrac, then break. For the last array element this test is
                                // false, so nothing is appended after its term.
                                if ((lnCount + 1 <= loVelmera.gaSubbranchho.Length - 1))
                                {
                                    if (!(Operators.CompareString(loVelmera.gaSubbranchho[lnCount + 1].Trim(), string.Empty, false) == 0))
                                    {
                                        lcBranchho = lcBranchho + Resources.OR_Command;
                                        lcBranchwhere = lcBranchwhere + Resources.OR_Command;
                                    }
                                    else
                                    {
                                        lcBranchho = lcBranchho + Resources.ClosingBrac;
                                        lcBranchwhere = lcBranchwhere + Resources.ClosingBrac;
                                        break;
                                    }
                                }
                            }

                            //Filter for where clause
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                                || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                // This reset is not needed, since the for statement also starts
                                // lnCount at 0.
                                lnCount = 0;
                                // lcSubbranch is still empty here, so it becomes just the opening
                                // Branch_Filter_Statement.
                                lcSubbranch = lcSubbranch + Resources.Branch_Filter_Statement;
                                for (lnCount = 0; lnCount <= loVelmera.gaSubbranchcode.Length - 1; lnCount++)
                                {
                                    // The chain checks the flags in a fixed order: family,
                                    // sub-family, dealer, current dealer, cross dealer, team
                                    // leader, introducer. The first one set decides the column for
                                    // every code, even when several flags are set.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.ApphobrlSub + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.Int_Aphobrl + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.DealBrl + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.CurDealBrl + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer filtering produces two terms per code
                                        // joined by OR_Command: the code under DealBrl and the
                                        // code under Crossdealbrl.
                                        lcSubbranch = lcSubbranch + Resources.DealBrl + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.OR_Command +
                                            Resources.Crossdealbrl + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.LeadBranchStatement + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + Resources.IntroBranchStatement + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    else
                                    {
                                        // The relationship flag has no branch of its own in the
                                        // chain. When it is the only flag set, each code is
                                        // matched against Cust_Type.
                                        lcSubbranch = lcSubbranch + Resources.Cust_Type + Resources.Equal_In + loVelmera.gaSubbranchcode[lnCount] + Resources.Comma;
                                    }

                                    // The same join and terminate rule as the sub-branch loop
                                    // applies: OR before a non-blank next code, ClosingBrac and
                                    // stop before a blank one.
                                    if ((lnCount + 1 <= loVelmera.gaSubbranchcode.Length - 1))
                                    {
                                        if (!(Operators.CompareString(loVelmera.gaSubbranchcode[lnCount + 1].Trim(), string.Empty, false) == 0))
                                        {
                                            lcSubbranch = lcSubbranch + Resources.OR_Command;
                                        }
                                        else
                                        {
                                            lcSubbranch = lcSubbranch + Resources.ClosingBrac;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-branches, each fragment holds a single term for
                            // gcBranchcode. lcSubbranch stays empty on this path.
                            lcBranchho = Resources.Transbranch + loVelmera.gcBranchcode + Resources.Comma;
                            lcBranchwhere = Resources.Branch_Statement + loVelmera.gcBranchcode + Resources.Comma;
                        }
                    }
                }

                DataTable loDt = new DataTable();

                // The fragments are appended in a fixed order, and that order is the query text.
                // Some fragments are reused: 012 appears twice, and the run 024, 025, 021, 026
                // appears twice. Reordering or dropping a line changes the SQL.
                lcSql += Resources.Provisionaldr_Sql_001;
                lcSql += Resources.Provisionaldr_Sql_002;
                lcSql += Resources.Provisionaldr_Sql_003;
                lcSql += Resources.Provisionaldr_Sql_004;
                lcSql += Resources.Provisionaldr_Sql_005;
                lcSql += Resources.Provisionaldr_Sql_006;
                lcSql += Resources.Provisionaldr_Sql_007;
                lcSql += Resources.Provisionaldr_Sql_008;
                lcSql += Resources.Provisionaldr_Sql_009;
                lcSql += Resources.Provisionaldr_Sql_010;
                lcSql += Resources.Provisionaldr_Sql_011;
                lcSql += Resources.Provisionaldr_Sql_012;
                lcSql += Resources.Provisionaldr_Sql_013;
                lcSql += Resources.Provisionaldr_Sql_014;
                lcSql += Resources.Provisionaldr_Sql_015;
                lcSql += Resources.Provisionaldr_Sql_016;
                lcSql += Resources.Provisionaldr_Sql_017;
                lcSql += Resources.Provisionaldr_Sql_018;
                lcSql += Resources.Provisionaldr_Sql_019;
                lcSql += Resources.Provisionaldr_Sql_020;
                lcSql += Resources.Provisionaldr_Sql_021;
                lcSql += Resources.Provisionaldr_Sql_022;
                lcSql += Resources.Provisionaldr_Sql_023;
                lcSql += Resources.Provisionaldr_Sql_012;
                lcSql += Resources.Provisionaldr_Sql_024;
                lcSql += Resources.Provisionaldr_Sql_025;
                lcSql += Resources.Provisionaldr_Sql_021;
                lcSql += Resources.Provisionaldr_Sql_026;
                lcSql += Resources.Provisionaldr_Sql_027;
                lcSql += Resources.Provisionaldr_Sql_028;
                lcSql += Resources.Provisionaldr_Sql_029;
                lcSql += Resources.Provisionaldr_Sql_030;
                lcSql += Resources.Provisionaldr_Sql_031;
                // The firm number is inserted between Provisionaldr_Sql_032 and Resources.Comma.
                // The same pattern recurs later after fragments 071, 158, 164, 167, 170 and 173.
                lcSql = lcSql + Resources.Provisionaldr_Sql_032 + loVelmera.gcFirmnumber + Resources.Comma;
                lcSql += Resources.Provisionaldr_Sql_033;
                lcSql += Resources.Provisionaldr_Sql_034;
                lcSql += Resources.Provisionaldr_Sql_035;
                lcSql += Resources.Provisionaldr_Sql_036;
                lcSql += Resources.Provisionaldr_Sql_037;
                lcSql += Resources.Provisionaldr_Sql_038;
                lcSql += Resources.Provisionaldr_Sql_039;
                lcSql += Resources.Provisionaldr_Sql_040;
                // The cash settlement filter, then Resources.Zero, then lcBranchho go here. This
                // is the only place where the sub-branch or single-branch fragment built above
                // enters the query.
                lcSql = lcSql + Resources.Provisionaldr_Sql_041 + tcCashsettlementfilter + Resources.Zero + lcBranchho;
                lcSql += Resources.Provisionaldr_Sql_042;
                lcSql += Resources.Provisionaldr_Sql_043;
                lcSql += Resources.Provisionaldr_Sql_044;
                lcSql += Resources.Provisionaldr_Sql_045;
                lcSql += Resources.Provisionaldr_Sql_046;
                lcSql += Resources.Provisionaldr_Sql_047;
                lcSql += Resources.Provisionaldr_Sql_048;
                lcSql += Resources.Provisionaldr_Sql_049;
                lcSql += Resources.Provisionaldr_Sql_050;
                lcSql += Resources.Provisionaldr_Sql_051;
                lcSql += Resources.Provisionaldr_Sql_052;
                lcSql += Resources.Provisionaldr_Sql_053;
                lcSql += Resources.Provisionaldr_Sql_024;
                lcSql += Resources.Provisionaldr_Sql_025;
                lcSql += Resources.Provisionaldr_Sql_021;
                lcSql += Resources.Provisionaldr_Sql_026;
                lcSql += Resources.Provisionaldr_Sql_054;
                lcSql += Resources.Provisionaldr_Sql_055;
                lcSql += Resources.Provisionaldr_Sql_056;
                lcSql += Resources.Provisionaldr_Sql_057;
                lcSql += Resources.Provisionaldr_Sql_058;
                lcSql += Resources.Provisionaldr_Sql_059;
                lcSql += Resources.Provisionaldr_Sql_060;
                lcSql += Resources.Provisionaldr_Sql_061;
                lcSql += Resources.Provisionaldr_Sql_062;
                // The internal-shortage flag is inserted as its plain integer text. For example, 1
                // becomes "1" between fragments 063 and 064.
                lcSql = lcSql + Resources.Provisionaldr_Sql_063 + tnInternalshortage.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_065;
                lcSql += Resources.Provisionaldr_Sql_066;
                lcSql += Resources.Provisionaldr_Sql_067;
                lcSql += Resources.Provisionaldr_Sql_068;
                lcSql += Resources.Provisionaldr_Sql_069;
                lcSql += Resources.Provisionaldr_Sql_070;
                // The internal settlement filter follows the firm number and Comma directly, with
                // no separator of its own.
                lcSql = lcSql + Resources.Provisionaldr_Sql_071 + loVelmera.gcFirmnumber + Resources.Comma + tcInternalsettlementfilter;
                lcSql += Resources.Provisionaldr_Sql_072;
                lcSql += Resources.Provisionaldr_Sql_073;
                lcSql += Resources.Provisionaldr_Sql_074;
                // Only the value 0 selects fragment 075. Any other value, including negative
                // numbers, selects 076.
                if (tnInternalshortage == 0)
                {
                    lcSql += Resources.Provisionaldr_Sql_075;
                }
                else
                {
                    lcSql += Resources.Provisionaldr_Sql_076;
                }

                lcSql += Resources.Provisionaldr_Sql_077;
                lcSql += Resources.Provisionaldr_Sql_078;
                lcSql += Resources.Provisionaldr_Sql_079;
                lcSql += Resources.Provisionaldr_Sql_080;
                lcSql += Resources.Provisionaldr_Sql_081;
                lcSql += Resources.Provisionaldr_Sql_082;
                lcSql += Resources.Provisionaldr_Sql_083;
                lcSql += Resources.Provisionaldr_Sql_084;
                lcSql += Resources.Provisionaldr_Sql_085;
                lcSql += Resources.Provisionaldr_Sql_086;
                lcSql += Resources.Provisionaldr_Sql_087;
                lcSql += Resources.Provisionaldr_Sql_088;
                lcSql += Resources.Provisionaldr_Sql_089;
                lcSql += Resources.Provisionaldr_Sql_090;
                lcSql += Resources.Provisionaldr_Sql_091;
                lcSql += Resources.Provisionaldr_Sql_092;
                lcSql += Resources.Provisionaldr_Sql_093;
                lcSql += Resources.Provisionaldr_Sql_094;
                lcSql += Resources.Provisionaldr_Sql_095;
                lcSql += Resources.Provisionaldr_Sql_096;
                lcSql += Resources.Provisionaldr_Sql_097;
                lcSql += Resources.Provisionaldr_Sql_098;
                lcSql += Resources.Provisionaldr_Sql_099;
                // tnApplystdrate is inserted as integer text between fragment 100 and 064. The
                // same value is inserted again later after fragments 100, 112, 118, 126, 133 and
                // 141 (twice).
                lcSql = lcSql + Resources.Provisionaldr_Sql_100 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_101;
                lcSql += Resources.Provisionaldr_Sql_102;
                lcSql += Resources.Provisionaldr_Sql_103;
                // The markup uses the invariant culture, so the decimal point is always '.'. For
                // example, 2.5 becomes "2.5" even where the thread culture would write "2,5". It
                // appears four times, each time closed by fragment 105 or 131.
                lcSql = lcSql + Resources.Provisionaldr_Sql_104 + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + Resources.Provisionaldr_Sql_105;
                lcSql += Resources.Provisionaldr_Sql_106;
                lcSql = lcSql + Resources.Provisionaldr_Sql_100 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_101;
                lcSql += Resources.Provisionaldr_Sql_102;
                lcSql += Resources.Provisionaldr_Sql_103;
                lcSql += Resources.Provisionaldr_Sql_107;
                lcSql += Resources.Provisionaldr_Sql_108;
                // The DR-at-least-average flag is inserted once as integer text, between fragments
                // 109 and 064.
                lcSql = lcSql + Resources.Provisionaldr_Sql_109 + tnDratleastavg.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_110;
                lcSql += Resources.Provisionaldr_Sql_111;
                lcSql = lcSql + Resources.Provisionaldr_Sql_112 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_113;
                lcSql += Resources.Provisionaldr_Sql_114;
                lcSql += Resources.Provisionaldr_Sql_115;
                lcSql = lcSql + Resources.Provisionaldr_Sql_116 + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + Resources.Provisionaldr_Sql_105;
                lcSql += Resources.Provisionaldr_Sql_117;
                lcSql = lcSql + Resources.Provisionaldr_Sql_118 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_119;
                lcSql += Resources.Provisionaldr_Sql_120;
                lcSql += Resources.Provisionaldr_Sql_121;
                lcSql += Resources.Provisionaldr_Sql_122;
                lcSql += Resources.Provisionaldr_Sql_123;
                lcSql += Resources.Provisionaldr_Sql_124;
                lcSql += Resources.Provisionaldr_Sql_125;
                lcSql = lcSql + Resources.Provisionaldr_Sql_126 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_127;
                lcSql += Resources.Provisionaldr_Sql_128;
                lcSql += Resources.Provisionaldr_Sql_129;
                lcSql = lcSql + Resources.Provisionaldr_Sql_130 + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + Resources.Provisionaldr_Sql_131;
                lcSql += Resources.Provisionaldr_Sql_132;
                lcSql = lcSql + Resources.Provisionaldr_Sql_133 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_134;
                lcSql += Resources.Provisionaldr_Sql_135;
                lcSql += Resources.Provisionaldr_Sql_136;
                lcSql += Resources.Provisionaldr_Sql_137;
                lcSql += Resources.Provisionaldr_Sql_138;
                lcSql += Resources.Provisionaldr_Sql_139;
                lcSql += Resources.Provisionaldr_Sql_140;
                lcSql = lcSql + Resources.Provisionaldr_Sql_141 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_142;
                lcSql += Resources.Provisionaldr_Sql_143;
                lcSql += Resources.Provisionaldr_Sql_144;
                lcSql = lcSql + Resources.Provisionaldr_Sql_145 + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + Resources.Provisionaldr_Sql_131;
                lcSql += Resources.Provisionaldr_Sql_146;
                lcSql = lcSql + Resources.Provisionaldr_Sql_141 + tnApplystdrate.ToString() + Resources.Provisionaldr_Sql_064;
                lcSql += Resources.Provisionaldr_Sql_142;
                lcSql += Resources.Provisionaldr_Sql_143;
                lcSql += Resources.Provisionaldr_Sql_144;
                lcSql += Resources.Provisionaldr_Sql_147;
                lcSql += Resources.Provisionaldr_Sql_148;
                lcSql += Resources.Provisionaldr_Sql_149;
                lcSql += Resources.Provisionaldr_Sql_150;
                lcSql += Resources.Provisionaldr_Sql_151;
                lcSql += Resources.Provisionaldr_Sql_152;
                lcSql += Resources.Provisionaldr_Sql_153;
                lcSql += Resources.Provisionaldr_Sql_154;
                lcSql += Resources.Provisionaldr_Sql_155;
                lcSql += Resources.Provisionaldr_Sql_156;
                lcSql += Resources.Provisionaldr_Sql_157;
                lcSql = lcSql + Resources.Provisionaldr_Sql_158 + loVelmera.gcFirmnumber + Resources.Comma;
                lcSql += Resources.Provisionaldr_Sql_159;
                lcSql += Resources.Provisionaldr_Sql_160;
                lcSql += Resources.Provisionaldr_Sql_161;
                lcSql += Resources.Provisionaldr_Sql_162;
                lcSql += Resources.Provisionaldr_Sql_163;
                lcSql = lcSql + Resources.Provisionaldr_Sql_164 + loVelmera.gcFirmnumber + Resources.Comma;
                // lcSubbranch is inserted here and is empty unless one of the eight per-code
                // filter flags was set under a sub-branch head office.
                lcSql = lcSql + Resources.Provisionaldr_Sql_165 + lcSubbranch;
                lcSql += Resources.Provisionaldr_Sql_166;
                lcSql = lcSql + Resources.Provisionaldr_Sql_167 + loVelmera.gcFirmnumber + Resources.Comma;
                lcSql += Resources.Provisionaldr_Sql_168;
                lcSql += Resources.Provisionaldr_Sql_169;
                lcSql = lcSql + Resources.Provisionaldr_Sql_170 + loVelmera.gcFirmnumber + Resources.Comma;
                lcSql += Resources.Provisionaldr_Sql_171;
                lcSql += Resources.Provisionaldr_Sql_172;
                lcSql = lcSql + Resources.Provisionaldr_Sql_173 + loVelmera.gcFirmnumber + Resources.Comma;
                lcSql += Resources.Provisionaldr_Sql_174;
                lcSql += Resources.Provisionaldr_Sql_175;
                lcSql += Resources.Provisionaldr_Sql_176;
                lcSql += Resources.Provisionaldr_Sql_177;
                lcSql += Resources.Provisionaldr_Sql_178;
                lcSql += Resources.Provisionaldr_Sql_179;
                lcSql += Resources.Provisionaldr_Sql_180;

                // The adapter is stored on loVelmera and replaces any earlier one. It runs on
                // gcConn, which was confirmed open at the start, so Fill uses that existing
                // connection.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDt);

                // An empty result is treated as a failure. Callers see null and the
                // record-not-found message, the same shape as an error, so gcErrormessage is the
                // only way to tell the two apart.
                if (loDt.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = Resources.Attention_Message_RecordNotFound;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                else
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    // DefaultView.ToTable returns a new DataTable. No sort or row filter is set on
                    // the view here, so it holds the same rows in the same order as loDt.
                    return loDt.DefaultView.ToTable();
                }
            }
            catch (Exception Ex)
            {
                // lcMethodMaskName is taken from the stack trace only when the AngleInIdentify
                // pattern matches at a position greater than 0. The text taken starts six
                // characters past the first occurrence of InKeyword. Otherwise it stays empty.
                string lcMethodMaskName = string.Empty;
                if (Regex.IsMatch(Ex.StackTrace, Resources.AngleInIdentify))
                {
                    if (Regex.Match(Ex.StackTrace, Resources.AngleInIdentify).Index > 0)
                    {
                        lcMethodMaskName = Convert.ToString(Ex.StackTrace.Substring((Ex.StackTrace.IndexOf(Resources.InKeyword, 0)) + 6));
                    }
                }
                // The message combines the exception text, a newline, this method's name from
                // reflection ("Provisionalauctiondr") and the stack-trace piece found above.
                loVelmera.gcErrormessage = Resources.Attention_Message_Error + Ex.Message + Environment.NewLine + Resources.Attention_Message_Method
                                                      + MethodBase.GetCurrentMethod().Name + Resources.Attention_Message_At + lcMethodMaskName;
                // lcSql holds whatever was built before the failure. It is null if the exception
                // happened before Provisionaldr_Sql_001 was appended, and the full query text if
                // Fill failed.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, Ex.StackTrace, loVelmera.gcErrormessage, string.Empty, Resources.Zero, lcSql);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    // The connection may still be open if the failure happened during building or
                    // Fill. It is closed here so this path also leaves it closed.
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
