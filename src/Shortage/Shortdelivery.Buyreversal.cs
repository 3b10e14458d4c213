/*
 * Buyreversal builds one Oracle SQL statement by string concatenation, fills a DataTable from it
 * over the connection held by the Velmera session, and returns a copy of the rows, or null with a
 * code in gcErrormessage. The session object is shared state throughout. Its open gcConn is a
 * precondition. Its branch fields (gcBranchid, gnSubho, gaSubbranchho, gcBranchcode) decide the
 * branch lists spliced into the query, gcFirmnumber is pasted in repeatedly, and the adapter used
 * is left in moDataadapter. tnAngleselection picks one of two query layouts and tnInterexchangebuy
 * swaps fragments inside each. Every exit that finds gcConn open closes it, so each call needs a
 * freshly opened connection.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net.Mail;
using System.Transactions;
using Renci.SshNet;

namespace Shortage
{
    /// <summary>
    /// Defines the <see cref="Shortdelivery" />
    /// </summary>
    public partial class Shortdelivery
    {
        /// <summary>
        /// Returns null on every failure and sets gcErrormessage: processsqlerror@connopen when
        /// gcConn is not open, processsqlerror@operatingsystem for a 32-bit process on a 64-bit OS,
        /// processsqlerror@nosfvaluegenerated when the query yields no rows, or an EXCEPTION text
        /// after any thrown error. Parameter values are pasted into the SQL text as they are, so
        /// their content becomes part of the statement.
        /// </summary>
        public DataTable Buyreversal(
            int tnAngleselection,
            int tnDatasessionid,
           string tcBackend, string tcMainstring, string tcSubstring,
           int tnDratleastavg, Velmera.ldclasslibrary loVelmera,
           LdAddon.ldclasslibrary loLdAddon, double tnMarkuppercentage,
           DateTime tdTransactiondate, DateTime tdReversaldate,
           int tnApplystdrate, int tnInternalshortage,
           string tcBuyincode, string tcBseTerminalnumber,
           int tnReversalTime, string tcStartTime, string tcEndTime, string tcNseTerminalnumber,
           int tnInterexchangebuy)
        {
            // Declared outside the try so the catch block can hand whatever text was built so far
            // to WriteToErrorLog; it is still null if the exception is thrown before the first
            // append.
            string lcSqlcommand = null;
            try
            {
                // The method never opens the connection itself and only checks its state, so the
                // caller must open gcConn first. This early return leaves the connection as it
                // was.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "processsqlerror@connopen";
                    return default(DataTable);
                }

                // Only a 64-bit operating system running a 32-bit process is refused; on a 32-bit
                // OS the outer test is false and work continues. Unlike the check above, this path
                // closes the open connection before returning.
                if (Environment.Is64BitOperatingSystem == true)
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "processsqlerror@operatingsystem";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                            loVelmera.gcConn.Close();
                        return default(DataTable);
                    }

                // tbranchf holds branches as parenthesised one-value tuples and tbranche as a
                // plain comma list of quoted codes. Both stay empty unless the branch-id test
                // below fills them, and then the query segments that splice them in get nothing.
                string lcTmpbranchcodes = string.Empty;
                string tbranche = string.Empty;
                string tbranchf = string.Empty;
                int lnBuyincode;
                DataTable lodata;

                // Only branch ids whose first character is M get branch lists. An empty gcBranchid
                // makes Substring throw, and a null one throws on access; both land in the catch
                // and return null with an EXCEPTION message.
                if (loVelmera.gcBranchid.Substring(0, 1) == "M")
                {
                    // The id M001 itself is excluded, so for exactly M001 both lists stay empty.
                    // The else further down belongs to the gnSubho test, so it runs for M-prefixed
                    // ids other than M001 when gnSubho is not 1.
                    if (loVelmera.gcBranchid != "M001")
                        if ((loVelmera.gnSubho == 1))
                        {
                            int lnCount = 1;
                            // Both lists start with M001 before any sub-branch entry is added, so
                            // even an empty gaSubbranchho leaves them holding M001 alone.
                            tbranchf = ("('M001')");
                            tbranche = ("'M001'");
                            lnCount = 0;
                            // Walks gaSubbranchho from index 0, appending each entry to both
                            // lists, and stops early at the first blank following entry: it adds a
                            // trailing space instead of a separator and breaks, so that blank and
                            // everything after it are skipped. Example: {"B1", ""} gives tbranchf
                            // "('M001'),('B1') " and tbranche "'M001','B1' "; {"B1"} gives the
                            // same without the trailing space.
                            while ((lnCount <= loVelmera.gaSubbranchho.Length - 1))
                            {
                                tbranchf = tbranchf + (",('" + loVelmera.gaSubbranchho[lnCount] + "')");
                                tbranche = tbranche + ",'" + loVelmera.gaSubbranchho[lnCount] + "'";
                                // The look-ahead is skipped for the last entry, so nothing is
                                // appended after the final element. Because of Trim, an entry made
                                // only of spaces counts as blank and ends the list.
                                if (lnCount + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnCount + 1].Trim() != string.Empty)
                                    {
                                        tbranchf = tbranchf + ",";
                                        tbranche = tbranche + ",";
                                    }
                                    else
                                    {
                                        tbranchf = tbranchf + " ";
                                        tbranche = tbranche + " ";
                                        break;
                                    }
                                }
                                lnCount++;
                            }
                            // Any one of the eight filter flags triggers a second list,
                            // lcTmpbranchcodes, built from gaSubbranchcode with one function call
                            // per code in place of the code itself; it starts with the quoted
                            // M001.
                            if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
                            {
                                lnCount = 0;
                                lcTmpbranchcodes = lcTmpbranchcodes + ("'M001'");
                                lnCount = 0;
                                while ((lnCount <= loVelmera.gaSubbranchcode.Length - 1))
                                {
                                    // The first set flag in this chain wins, in the order Family,
                                    // SubFamily, Dealer, CurDealer, Crossdealer, Teamleader,
                                    // Introducer. The final else is reached only when
                                    // gnRelationshipfilter is the sole flag set, because the outer
                                    // test guarantees at least one of the eight is 1. The
                                    // Crossdealer branch appends two calls per code, joined by a
                                    // comma.
                                    if (loVelmera.gnFamilyfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_familybrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_subfamilybrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if (loVelmera.gnDealerfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_dealerbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_curdealerbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if(loVelmera.gnCrossdealerfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_dealerbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + ("," + "recalls_user.lfn_get_crossdealerbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_teamleaderbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_introducerbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    else
                                        lcTmpbranchcodes = lcTmpbranchcodes + ("recalls_user.lfn_get_relationshipbrokers('" + loVelmera.gaSubbranchcode[lnCount] + "')") + "";
                                    // Same stopping rule as the loop above: a blank next code ends
                                    // the list with a space and breaks out of the loop.
                                    if (lnCount + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnCount + 1].Trim() != string.Empty)
                                            lcTmpbranchcodes = lcTmpbranchcodes + ",";
                                        else
                                        {
                                            lcTmpbranchcodes = lcTmpbranchcodes + " ";
                                            break;
                                        }
                                    }
                                    lnCount++;
                                }
                            }
                        }

                        else
                        {
                            // A branch that is not a sub head office gets only its own code,
                            // without M001. Example: gcBranchcode B7 gives tbranchf "('B7')" and
                            // tbranche "'B7'".
                            tbranchf = "('" + loVelmera.gcBranchcode + "')";
                            tbranche = "'" + loVelmera.gcBranchcode + "'";
                        }
                }
                // Turns the optional buy-in code into a 0/1 flag that is spliced into the query as
                // a single digit, while the code text itself is spliced separately; null and empty
                // both give 0.
                lnBuyincode = string.IsNullOrEmpty(tcBuyincode) == false ? 1 : 0; ;
                // Empty table for the adapter to fill; it stays empty if the command returns no
                // rows, which is treated as failure below.
                lodata = new DataTable();
                // Exactly 1 selects the first layout. Any other value, including 0 and negatives,
                // takes the else layout, which never uses tnMarkuppercentage or tnDratleastavg.
                if (tnAngleselection == 1)
                {
                    // The statement is built as a fixed sequence of fragments, with values pasted
                    // between them rather than bound as parameters. Each value's position in this
                    // sequence decides where it lands in the SQL, so inserting, removing or
                    // reordering a line shifts everything after it.
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The buy-in code is pasted here with no null check. A null string
                    // concatenates as nothing in C#, so the surrounding fragments simply close up
                    // around it. This layout pastes the code three times in all.
                    lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The firm number comes from session state, not from a parameter. The first
                    // layout pastes gcFirmnumber nine times and the else layout six.
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tdTransactiondate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Zero chooses the first block and any non-zero value, not just 1, chooses the
                    // second. Every such switch below reads the same parameter, so one call takes
                    // either all first blocks or all second blocks.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tdTransactiondate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Here the alternatives differ in length: nine fragments for zero against
                    // eleven for any other value.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The parenthesised branch list goes in with no separator of its own and is
                    // followed at once by the reversal-date value. When tbranchf is empty, the
                    // fragments on either side meet directly.
                    lcSqlcommand = lcSqlcommand + "" + tbranchf;
                    lcSqlcommand = lcSqlcommand + "" + tdReversaldate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Terminal numbers go in only as a pair: both must be non-empty, otherwise
                    // neither is appended, always BSE before NSE. The else layout expresses the
                    // same rule with a single && test.
                    if (!string.IsNullOrEmpty(tcBseTerminalnumber))
                    {
                        if (!string.IsNullOrEmpty(tcNseTerminalnumber))
                        {
                            lcSqlcommand = lcSqlcommand + "" + tcBseTerminalnumber + "";
                            lcSqlcommand = lcSqlcommand + "" + tcNseTerminalnumber + "";
                        }
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The time window is added only when tnReversalTime is exactly 1. Start and
                    // end text are pasted as given, with no format check here.
                    if (tnReversalTime == 1)
                    {
                        lcSqlcommand = lcSqlcommand + "" + tcStartTime + "";
                        lcSqlcommand = lcSqlcommand + "" + tcEndTime + "";
                    }
                    // Unlike the two pastes near the top, this one is conditional, so with no
                    // buy-in code nothing is added at this point.
                    if (!string.IsNullOrEmpty(tcBuyincode))
                    {
                        lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Eleven fragments on either side of this switch, so the choice changes
                    // content but not fragment count.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The 0/1 flag from lnBuyincode, written as one digit; default int formatting
                    // has no decimals or separators, so the output is exactly 0 or 1.
                    lcSqlcommand = lcSqlcommand + "" + lnBuyincode.ToString();
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + lnBuyincode.ToString();
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Second splice of the parenthesised branch list, again followed directly by
                    // the reversal-date value.
                    lcSqlcommand = lcSqlcommand + "" + tbranchf;
                    lcSqlcommand = lcSqlcommand + "" + tdReversaldate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Third splice of the branch list, this time paired with the transaction-date
                    // value rather than the reversal date.
                    lcSqlcommand = lcSqlcommand + "" + tbranchf;
                    lcSqlcommand = lcSqlcommand + "" + tdTransactiondate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Invariant culture keeps the decimal point a period whatever the machine's
                    // regional settings. For example, 2.5 is written as 2.5 rather than 2,5 under
                    // a culture that uses a decimal comma. The same formatting is used at all
                    // three pastes of this value.
                    lcSqlcommand = lcSqlcommand + "" + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + "";
                    lcSqlcommand += "";
                    // tnDratleastavg is pasted once, as a plain integer, between the first and
                    // second markup pastes.
                    lcSqlcommand = lcSqlcommand + "" + tnDratleastavg.ToString() + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Three fragments for zero against one otherwise.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    // Three firm-number pastes follow in close order, the last two each followed
                    // directly by a form of tbranche.
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand = lcSqlcommand + "" + tbranche;
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    // The same branch list again, with each single quote doubled. Example:
                    // 'M001','B1' becomes ''M001'',''B1'', the form that can sit inside a quoted
                    // SQL string literal. An empty tbranche gives nothing in both pastes.
                    lcSqlcommand = lcSqlcommand + "" + tbranche.Replace("'", "''");
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Four fragments for zero against one otherwise; the switch just after repeats
                    // the same shape.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                }
                else
                {
                    // Second layout: it opens with the same sequence as the first (buy-in code
                    // twice, firm number, transaction-date value) but takes no markup values,
                    // splices tbranchf once, and uses tbranche once and unescaped.
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tdTransactiondate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Second firm-number paste here, again paired with the transaction-date value
                    // a few fragments later.
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tdTransactiondate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The only splice of tbranchf in this layout, followed directly by the
                    // reversal-date value.
                    lcSqlcommand = lcSqlcommand + "" + tbranchf;
                    lcSqlcommand = lcSqlcommand + "" + tdReversaldate.ToString("'dd/MM/yyyy'") + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Same pairing rule as in the first layout: both terminal numbers or neither.
                    if (!string.IsNullOrEmpty(tcBseTerminalnumber) && !string.IsNullOrEmpty(tcNseTerminalnumber))
                    {
                        lcSqlcommand = lcSqlcommand + "" + tcBseTerminalnumber + "";
                        lcSqlcommand = lcSqlcommand + "" + tcNseTerminalnumber + "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Time window only when tnReversalTime is exactly 1, as in the first layout.
                    if (tnReversalTime == 1)
                    {
                        lcSqlcommand = lcSqlcommand + "" + tcStartTime + "";
                        lcSqlcommand = lcSqlcommand + "" + tcEndTime + "";
                    }
                    // Conditional third paste of the buy-in code, skipped when it is null or
                    // empty.
                    if (!string.IsNullOrEmpty(tcBuyincode))
                    {
                        lcSqlcommand = lcSqlcommand + "" + tcBuyincode + "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Nine fragments on each side of this switch.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // The buy-in flag appears twice in this layout, before and after an
                    // interexchange switch of three fragments against one.
                    lcSqlcommand = lcSqlcommand + "" + lnBuyincode.ToString();
                    lcSqlcommand += "";
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + lnBuyincode.ToString();
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Three fragments for zero against one otherwise.
                    if (tnInterexchangebuy == 0)
                    {
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                        lcSqlcommand += "";
                    }
                    else
                    {
                        lcSqlcommand += "";
                    }
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    // Firm number pasted three times, with tbranche between the second and third;
                    // an empty tbranche leaves the surrounding fragments adjacent.
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + tbranche;
                    lcSqlcommand += "";
                    lcSqlcommand = lcSqlcommand + "" + loVelmera.gcFirmnumber + "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                    lcSqlcommand += "";
                }
                // The adapter is stored on the session object, replacing any earlier one, so
                // moDataadapter refers to this query after the call. Fill on a connection that is
                // already open leaves it open, which is why each exit below closes gcConn itself.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(lodata);
                // An empty result is reported as failure with a null return, so callers cannot
                // tell no data from an error by the return value alone; gcErrormessage carries the
                // difference.
                if (lodata.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "processsqlerror@nosfvaluegenerated";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return default(DataTable);
                }
                // The success path closes the connection too, so a following call must reopen it
                // or it fails the open-state check at the top.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    loVelmera.gcConn.Close();
                // DefaultView.ToTable copies the rows into a new DataTable; with no row filter or
                // sort set on the view, the copy holds the same rows in the same order.
                return lodata.DefaultView.ToTable();
            }
            catch (Exception loError)
            {
                // Keeps a slice of the stack trace only when the marker text is matched after
                // position 0; the slice starts six characters past the position IndexOf finds.
                // Example: with the marker at index 40, the kept text begins at index 46.
                // Otherwise tcStacktrace stays empty.
                string tcStacktrace = string.Empty;
                if (Regex.IsMatch(loError.StackTrace, "com.aquila.beans"))
                    if (Regex.Match(loError.StackTrace, "com.aquila.beans").Index > 0)
                        tcStacktrace = Convert.ToString(loError.StackTrace.Substring(loError.StackTrace.IndexOf("com.aquila.beans", 0) + 6));
                // Overwrites any earlier gcErrormessage. The method name is read by reflection, so
                // the message follows the method's current name.
                loVelmera.gcErrormessage = "EXCEPTION : " + loError.Message + System.Environment.NewLine + "FUNCTION : " + MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + "File Name : " + tcStacktrace;
                // The log receives the full stack trace, the composed message and the SQL text
                // built so far, which is partial or null depending on where the exception was
                // thrown.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loVelmera.gcErrormessage, "", "ptp", lcSqlcommand);
                // The catch also closes an open connection, so no exit that found gcConn open
                // leaves it open.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    loVelmera.gcConn.Close();
                return default(DataTable);
            }
        }
    }
}
