/*
 * Builds Oracle SELECT statements, runs them through the connection held on the
 * Velmera.ldclasslibrary object that each method receives, and returns the rows as a DataTable, or
 * null on failure. getAccountlisttable first checks the connection state and the process bitness.
 * It then turns Velmera's branch settings into a branch and client filter, picks a SELECT and FROM
 * shape from the absolute value of tnAngleselection, and appends the caller's text and that
 * filter. getSettlementmaster runs a fixed query with three bound values, and getExchangeparameter
 * appends a where clause and an ordering built by the caller. All three report through
 * Velmera.gcErrormessage and log exceptions through Velmera.WriteToErrorLog, so gcConn must
 * already be open before any call.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LdAddon
{
    /// <summary>
    /// Holds no fields of its own: the connection, the adapter, the error text, the branch settings
    /// and the firm schema name all live on the Velmera.ldclasslibrary instance passed to each
    /// method. Two calls that share that instance also share its gcErrormessage and moDataadapter,
    /// so the message read after a call belongs to the most recent call only.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// Returns the rows of one report query, or null when the connection is not open, when a
        /// 64-bit OS runs a 32-bit process, or when anything throws. The query is the SELECT chosen
        /// by Math.Abs(tnAngleselection), followed by the caller's tcMainstring and tcSubstring and
        /// then the branch filter built from Velmera's settings. tnAngleselection values 1 to 59
        /// each have a case, and 40/50 and 41/51 share one. A negative value picks the same case as
        /// its positive, so -5 and 5 build identical SQL.
        /// </summary>
        public System.Data.DataTable getAccountlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, Velmera.ldclasslibrary Velmera)
        {
            // Created before the try so that the success path can fill and return it. Every early
            // exit returns null rather than this empty table, so an empty table means the query
            // ran and matched no rows.
            System.Data.DataTable lodtSql_1 = new System.Data.DataTable();
            // Starts as an empty string outside the try so that the catch can pass whatever has
            // been built so far to WriteToErrorLog. When an exception occurs before the switch,
            // for example in the branch filter, the logged query text is empty.
            string vcQuery = string.Empty;
            try
            {
                // Any state other than Open, including Closed, Connecting or Broken, ends the call
                // here. The connection is not touched on this path, and the message is set so the
                // caller can tell why null came back.
                if (Velmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "111;New connection object not created";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused before any SQL is built. Unlike the
                // first check, this path closes the open connection, so a caller that wants to
                // retry must open gcConn again. On a 32-bit OS the inner test is skipped entirely.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        Velmera.gcErrormessage = "111;64 Bit Operating System requires 64 Bit Process";
                        // Closing here leaves gcConn closed on return. The next call to any method
                        // in this class will then stop at its own connection check until the
                        // connection is reopened.
                        if (Velmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Stays empty unless gcBranchid starts with Y and is not exactly Y/YY. Each SELECT
                // below still appends vcSubbranch, and appending an empty string adds no branch or
                // client condition to the SQL.
                string vcSubbranch = "";
                // Substring(0, 1) throws when gcBranchid is empty, and a null gcBranchid throws
                // before that. Either exception lands in the catch, which closes the connection,
                // logs the error and returns null. gcBranchid must therefore hold at least one
                // character.
                if (Velmera.gcBranchid.Substring(0, 1) == "Y")
                {
                    // The comparison is exact and case-sensitive. Only the string Y/YY skips
                    // filtering here; any other value that starts with Y goes on to the gnSubho
                    // test.
                    if (Velmera.gcBranchid.ToString() != "Y/YY")
                    {
                        // With gnSubho equal to 1, the filter is an OR list over gaSubbranchho,
                        // optionally followed by a client list. Any other value gives a single
                        // equality on gcBranchcode. The client list can only be added on this
                        // path.
                        if (Velmera.gnSubho == 1)
                        {
                            Int32 lnLoop;
                            // Opens the group that the " ) " appended in the look-ahead step is
                            // meant to close. With it, the OR list binds as one unit when it
                            // follows other predicates in the WHERE text.
                            vcSubbranch = " ( ";
                            // Walks gaSubbranchho from index 0 and adds one predicate per entry.
                            // The first entry is always used, even if it is blank. The loop stops
                            // early at the first blank entry that follows a used one, so trailing
                            // blank slots in the array are ignored.
                            for (lnLoop = 0; lnLoop <= Velmera.gaSubbranchho.Length - 1; lnLoop++)
                            {
                                // The column prefix must match an alias that the SELECT chosen
                                // later puts in scope. Cases 1, 3, 7, 27 and 47 declare acc, cases
                                // 5 and 6 declare ptsacc, cases 31, 32, 55 and 56 declare
                                // prospect, and case 57 uses the bare account table. The same
                                // grouping is repeated in the client loop and in the single-branch
                                // switch, so a new tnAngleselection value must be added to all
                                // three switches.
                                switch (Math.Abs(tnAngleselection))
                                {
                                    case 1:
                                    case 3:
                                    case 27:
                                    case 7:
                                    case 47:
                                        vcSubbranch = vcSubbranch + " (acc.branch_number = '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                    case 5:
                                    case 6:
                                        vcSubbranch = vcSubbranch + " (ptsacc.branch_number = '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                    case 17:
                                        vcSubbranch = vcSubbranch + " (mtr.branch_number = '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                    case 31:
                                    case 32:
                                    case 55:
                                    case 56:
                                        vcSubbranch = vcSubbranch + " (prospect.branch_number = '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                    case 57:
                                        vcSubbranch = vcSubbranch + " (account.branch_number = '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                    default:
                                        // Every value not listed above, including 2 and 8 to 26,
                                        // produces a predicate on mtr. None of the FROM lists
                                        // built below declares mtr, so when this filter is
                                        // non-empty, tcMainstring or tcSubstring has to bring that
                                        // alias into scope.
                                        vcSubbranch = vcSubbranch + " (mtr.branch_number= '" + Velmera.gaSubbranchho[lnLoop] + "')";
                                        break;
                                }

                                // Looks ahead one slot to decide what joins this predicate to the
                                // next. Example with gaSubbranchho {"01","02",""} and
                                // tnAngleselection 1: at index 0 the next entry "02" is non-blank,
                                // so " OR  " is added. At index 1 the next entry is blank, so " )
                                // " is added and the loop stops. The result is " (
                                // (acc.branch_number = '01') OR   (acc.branch_number = '02') ) ".
                                if ((lnLoop + 1) <= Velmera.gaSubbranchho.Length - 1)
                                {
                                    if (Velmera.gaSubbranchho[lnLoop + 1].Trim() != string.Empty)
                                    {
                                        vcSubbranch = vcSubbranch + " OR  ";
                                    }
                                    else
                                    {
                                        // Appending the closer and leaving the loop together means
                                        // a blank slot ends the list. Entries stored after a blank
                                        // slot never reach the SQL.
                                        vcSubbranch = vcSubbranch + " ) ";
                                        break;
                                    }
                                }
                            }
                            // The client list is added only when gnSubho is 1 and gnClientfilter
                            // is 1. It is ANDed after the branch group, so a row must match one of
                            // the listed branches and one of the listed clients.
                            if (Velmera.gnClientfilter == 1)
                            {
                                // Opens the client group with its own parenthesis. The look-ahead
                                // inside the loop closes it with " ) " in the same way as the
                                // branch list.
                                vcSubbranch = vcSubbranch + " AND ( ";
                                for (lnLoop = 0; lnLoop <= Velmera.gaSubbranchclient.Length - 1; lnLoop++)
                                {
                                    switch (Math.Abs(tnAngleselection))
                                    {
                                        case 1:
                                        case 3:
                                        case 27:
                                        case 7:
                                        case 47:
                                            vcSubbranch = vcSubbranch + " (acc.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                        case 5:
                                        case 6:
                                            vcSubbranch = vcSubbranch + " (ptsacc.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                        // For 31 and 32 the client column comes from pros_det, and
                                        // for 55 and 56 it comes from prodet, while the branch
                                        // column for these four values comes from prospect. These
                                        // are the aliases those SELECTs give the prospect detail
                                        // table.
                                        case 31:
                                        case 32:
                                            vcSubbranch = vcSubbranch + " (pros_det.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                        case 55:
                                        case 56:
                                            vcSubbranch = vcSubbranch + " (prodet.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                        case 57:
                                            vcSubbranch = vcSubbranch + " (account.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                        default:
                                            vcSubbranch = vcSubbranch + " (mtr.client_id = '" + Velmera.gaSubbranchclient[lnLoop] + "')";
                                            break;
                                    }

                                    // Same look-ahead rule as the branch loop. A blank next entry
                                    // closes the group with " ) " and stops, and a non-blank one
                                    // adds " OR  ".
                                    if ((lnLoop + 1) <= Velmera.gaSubbranchclient.Length - 1)
                                    {
                                        if (Velmera.gaSubbranchclient[lnLoop + 1].Trim() != string.Empty)
                                        {
                                            vcSubbranch = vcSubbranch + " OR  ";
                                        }
                                        else
                                        {
                                            vcSubbranch = vcSubbranch + " ) ";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Builds one equality on gcBranchcode with no surrounding parentheses
                            // and no client list. Value 17 falls to the default here and names
                            // mtr, which is the same alias the branch loop uses for 17 explicitly.
                            switch (Math.Abs(tnAngleselection))
                            {
                                case 1:
                                case 3:
                                case 27:
                                case 7:
                                case 47:
                                    vcSubbranch = " acc.branch_number = '" + Velmera.gcBranchcode + "' ";
                                    break;
                                case 5:
                                case 6:
                                    vcSubbranch = " ptsacc.branch_number = '" + Velmera.gcBranchcode + "' ";
                                    break;
                                case 31:
                                case 32:
                                case 55:
                                case 56:
                                    vcSubbranch = " prospect.branch_number = '" + Velmera.gcBranchcode + "' ";
                                    break;
                                case 57:
                                    vcSubbranch = " account.branch_number = '" + Velmera.gcBranchcode + "' ";
                                    break;
                                default:
                                    vcSubbranch = " mtr.branch_number = '" + Velmera.gcBranchcode + "' ";
                                    break;
                            }
                        }
                    }
                }
                // The same absolute value that chose the filter alias now chooses the SELECT list
                // and the FROM tables. vcQuery is empty at this point, so each case effectively
                // assigns the whole statement. A value with no case, such as 0 or 60, leaves
                // vcQuery empty, and that empty text is what reaches the adapter and Fill.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, ";
                        vcQuery = vcQuery + "asd.work_institution Firm, emp.employer_name Employer, cln.phone Phone, cln.ssn_sin_id SSN, cln.date_of_birth DOB, ";
                        vcQuery = vcQuery + "adv.last_name ISAdvisors, backoff.bookkeeper BackOffice, au.first_name || ' ' || au.last_name AssesUpload, mtr.institution_number, mtr.branch_number, mtr.client_id ";
                        // Each table name is prefixed with gcFirmnumber inside double quotes.
                        // Oracle therefore treats the firm number as a case-sensitive schema name,
                        // and every case reads from that firm's schema rather than from the
                        // session's default schema.
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        // The tail joins tcMainstring, tcSubstring, vcSubbranch and a closing
                        // parenthesis with no separators added here. For valid SQL, the caller's
                        // text must finish the FROM list after the trailing comma and open the
                        // WHERE parenthesis. tcSubstring must also end where a predicate can
                        // follow, because vcSubbranch is appended without AND.
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + vcSubbranch + ") ";
                        break;
                    case 2:
                        vcQuery = vcQuery + "SELECT  prp.prospect_last_name Prospect, prp.prospect_number ProspectNumber, pt.title ProspectType, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "prp.referred_by ReferredBy, ps.title Status, pdet.client_id Client_Name, cln.ssn_sin_id TaxId, pdet.advisor_id Advisor_Name, prp.prospect_number, ";
                        vcQuery = vcQuery + "prp.referral_type referraltype, prp.client_group Clienttype, psi.sic_code Industry, prp.branch_number, mtr.institution_number, mtr.client_id ";
                        // The SELECT list names mtr.institution_number and mtr.client_id, but the
                        // FROM list declares only prp, pt, ps, eisa, pdet, cln and psi. The mtr
                        // alias therefore has to arrive in tcMainstring or tcSubstring.
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".prospect prp,\"" + Velmera.gcFirmnumber + "\".prospect_type pt,\"" + Velmera.gcFirmnumber + "\".prospect_status ps,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".prospect_eisa eisa, \"" + Velmera.gcFirmnumber + "\".prospect_details pdet,\"";
                        vcQuery = vcQuery + Velmera.gcFirmnumber + "\".client cln, \"" + Velmera.gcFirmnumber + "\".prospect_sic psi, " + tcMainstring + tcSubstring + vcSubbranch + ") ";
                        break;
                    case 3:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client_Last_Name,acc.account_number Account_Number,cln.ssn_sin_id SSN,cln.phone Phone,addr.line_1 Address, ";
                        vcQuery = vcQuery + "addr.city City,reg.region_code Province,addr.country_code Country,cln.email_id Email,adv.first_name || ' ' || adv.last_name Advisor_Name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".address_relationship addrel,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address addr,\"" + Velmera.gcFirmnumber + "\".region reg, \"";
                        vcQuery = vcQuery + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, " + tcMainstring + tcSubstring + vcSubbranch + " ) ";
                        break;
                    case 4:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client_Last_Name,acc.account_number Account_Number,cln.ssn_sin_id SSN,cln.phone Phone,addr.line_1 Address, ";
                        vcQuery = vcQuery + "addr.city City,reg.region_code Province,addr.country_code Country,cln.email_id Email,adv.first_name || ' ' || adv.last_name Advisor_Name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".address_relationship addrel,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address addr,\"" + Velmera.gcFirmnumber + "\".region reg, \"";
                        // Same columns and tables as case 3, with two extra conditions placed
                        // inside the closing parenthesis: the account's tax_treatment equals '001'
                        // and the client's tax_id_type equals 'SIN'.
                        vcQuery = vcQuery + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, " + tcMainstring + tcSubstring + vcSubbranch + " AND acc.tax_treatment = '001' AND cln.tax_id_type = 'SIN' ) ";
                        break;
                    case 5:
                        vcQuery = vcQuery + "SELECT ptsacc.account_number,acctype.account_type,cln.last_name,ptsacc.branch_number,ptsacc.advisor_id,cln.ssn_sin_id,";
                        vcQuery = vcQuery + "ptsacc.agency_code, ptsacc.institution_number, ptsacc.client_id ";
                        // Cases 5 and 6 build character-for-character identical SQL. Any
                        // difference between them comes only from the caller's tcMainstring and
                        // tcSubstring.
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account   ptsacc, \"" + Velmera.gcFirmnumber + "\".account_pts  ptsacc1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type acctype, \"" + Velmera.gcFirmnumber + "\".client cln, " + tcMainstring + tcSubstring + vcSubbranch + ") ";
                        break;
                    case 6:
                        vcQuery = vcQuery + "SELECT ptsacc.account_number,acctype.account_type,cln.last_name,ptsacc.branch_number,ptsacc.advisor_id,cln.ssn_sin_id,";
                        vcQuery = vcQuery + "ptsacc.agency_code, ptsacc.institution_number, ptsacc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account   ptsacc, \"" + Velmera.gcFirmnumber + "\".account_pts  ptsacc1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type acctype, \"" + Velmera.gcFirmnumber + "\".client cln, " + tcMainstring + tcSubstring + vcSubbranch + ") ";
                        break;
                    case 7:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, cln.date_of_birth, ";
                        vcQuery = vcQuery + "adv.last_name, backoff.bookkeeper, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        // Unlike case 1, a space is inserted before vcSubbranch, and the SELECT
                        // has no column aliases. The DataTable columns therefore take the raw
                        // column names, and the concatenated user name column gets the expression
                        // text Oracle reports for it.
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        break;
                    case 8:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, adv.last_name, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 9:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, adv.last_name, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 10:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, adv.last_name, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 11:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, adv.last_name, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        // This case appends vcSubbranch without the closing parenthesis that most
                        // cases add. The next line then adds its own condition and the closer.
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + vcSubbranch;
                        // Writes AND only when a branch filter exists. An empty vcSubbranch would
                        // otherwise leave the text reading ...tcSubstring AND..., which would
                        // depend on tcSubstring's ending. Example: with vcSubbranch "
                        // acc.branch_number = 'B' " the tail becomes that predicate, then " AND
                        // acc.back_office_assignment_user_id = au.user_id(+) )", an Oracle outer
                        // join to user_profile.
                        vcQuery = vcQuery + (vcSubbranch == "" ? "" : " AND") + " acc.back_office_assignment_user_id = au.user_id(+) )";
                        break;
                    case 12:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client,acc.account_number Account,atype.account_type Type,status.title Status, ";
                        vcQuery = vcQuery + "asd.work_institution Firm,emp.employer_name Employer,cln.phone Phone,cln.ssn_sin_id SSN,cln.date_of_birth DOB,adv.last_name ISAdvisors,";
                        vcQuery = vcQuery + "backoff.bookkeeper BackOffice, au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff,";
                        // vcSubbranch is not appended in this case, so the branch and client
                        // filter built above has no effect on its result. Only the caller's
                        // strings restrict the rows.
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au," + tcMainstring + tcSubstring + ") ";
                        break;
                    case 13:
                        vcQuery = vcQuery + "SELECT enrol.last_name, enrol.account_number, enrol.tax_id, enrol.first_name, enrol.last_name";
                        // Cases 13, 14 and 15 append vcSubbranch after two spaces and add no
                        // closing parenthesis. The caller's text and the filter must therefore
                        // leave the statement balanced on their own.
                        vcQuery = vcQuery + " FROM \"" + Velmera.gcFirmnumber + "\".enrollment   enrol, " + tcMainstring + tcSubstring + "  " + vcSubbranch + "";
                        break;
                    case 14:
                        vcQuery = vcQuery + "SELECT   enrol.first_name, enrol.last_name, enrol.account_number, enrol.tax_id, enrol.client_id";
                        vcQuery = vcQuery + " FROM \"" + Velmera.gcFirmnumber + "\".enrollment  enrol, " + tcMainstring + tcSubstring + "  " + vcSubbranch + "";
                        break;
                    case 15:
                        vcQuery = vcQuery + "SELECT   acc.account_number,cln.last_name, acc.branch_number, acc.advisor_id, acc.agency_code, acc.institution_number, acc.client_id";
                        // Reads only account and client from the firm schema and adds no closer.
                        // Because vcSubbranch for 15 uses the default mtr alias, a non-empty
                        // filter here relies on the caller's text declaring mtr.
                        vcQuery = vcQuery + " FROM  \"" + Velmera.gcFirmnumber + "\".account   acc,  \"" + Velmera.gcFirmnumber + "\".client   cln, " + tcMainstring + tcSubstring + "  " + vcSubbranch + "";
                        break;
                    case 16:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors,";
                        vcQuery = vcQuery + "   emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".account   acc, \"" + Velmera.gcFirmnumber + "\".client   cln,\"" + Velmera.gcFirmnumber + "\".account_type   atype,\"" + Velmera.gcFirmnumber + "\".account_status   status,";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        // Ends with vcSubbranch and no closing parenthesis. The extra address
                        // table add1 is declared in FROM but not used in the SELECT list, so any
                        // join condition for it must come from the caller's text.
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + vcSubbranch;
                        break;
                    case 17:
                        vcQuery = vcQuery + "SELECT   prd.agency_code, prd.product_id, prd.product_type, pt.title, prdt.product_name, prd.cusip_id, prd.issuer_number, prd.load_description, prd.load_code, prd.load_schedule_id, prd.market_value,";
                        vcQuery = vcQuery + " prd.brokerage_price, prd.payor_category, prd.wholesaler_category, prd.wholesaler_id, prd.wholesaler_extra_interest, whole.title, whole.first_name, whole.last_name, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".product   prd,   \"" + Velmera.gcFirmnumber + "\".product_type   pt, \"" + Velmera.gcFirmnumber + "\".product_name   prdt ,";
                        // Reads product, product type, product name and wholesaler rows together
                        // with acc and cln. The branch columns in the SELECT come from acc, but
                        // the branch filter for 17 names mtr, so the two can refer to different
                        // tables.
                        vcQuery = vcQuery + "  \"" + Velmera.gcFirmnumber + "\".wholesaler whole,       \"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln, " + tcMainstring + tcSubstring + vcSubbranch + ")";
                        break;
                    case 18:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,acttype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Employer,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type acttype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        break;
                    case 19:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Employer, au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        break;
                    case 20:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Employer,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        break;
                    case 21:
                        vcQuery = vcQuery + "SELECT acc.account_number Account,cln.last_name,cln.first_name,al.land_value,al.sold,al.buy,";
                        vcQuery = vcQuery + "  al.advice,atype.account_type Type, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_land al, \"" + Velmera.gcFirmnumber + "\".account acc,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 22:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account_Number,acttype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Firm,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id        ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type acttype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // The outer join to user_profile is added after the closing parenthesis.
                        // It therefore sits outside the parenthesised group that the caller's text
                        // opens.
                        vcQuery = vcQuery + "  AND   acc.back_office_assignment_user_id = au.user_id(+) ";
                        break;
                    case 23:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Firm,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // The alias j2 is not declared in this FROM list, so tcMainstring or
                        // tcSubstring must supply it, for instance as an inline view. Case 24 does
                        // the same with j3, and case 25 joins on j2.employer_id instead of
                        // client_id.
                        vcQuery = vcQuery + " AND cln.client_id = j2.client_id ";
                        break;
                    case 24:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Firm,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // Same statement as case 23 except that the client is matched against j3,
                        // which must likewise come from the caller's text.
                        vcQuery = vcQuery + " AND cln.client_id = j3.client_id ";
                        break;
                    case 25:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Employer,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, \"" + Velmera.gcFirmnumber + "\".address_relationship asd," + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        // The join here is on employer rather than client. The j2 supplied by the
                        // caller must therefore expose an employer_id column.
                        vcQuery = vcQuery + "AND emp.employer_id = j2.employer_id ";
                        break;
                    case 26:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,asd.work_institution Employer,";
                        vcQuery = vcQuery + "sv.service_code Services,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, \"" + Velmera.gcFirmnumber + "\".account_service sv, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 27:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,acc.market_value Market_Value,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".product prod,\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 28:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".product prod,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + " " + vcSubbranch + ") ";
                        break;
                    case 29:
                        vcQuery = vcQuery + "SELECT cln.last_name client, acc.account_number account, stat.title status, psup.title psu_status, pc.title plan_category, ";
                        vcQuery = vcQuery + "    pt.title plan_type, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM  \"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln, ";
                        vcQuery = vcQuery + "       \"" + Velmera.gcFirmnumber + "\".plan_status stat, \"" + Velmera.gcFirmnumber + "\".plan_psu psu, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".plan_psu_status psup, \"" + Velmera.gcFirmnumber + "\".plan_category pc, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".plan_type pt, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // The psu status title join is added after the closing parenthesis.
                        // plan_psu and plan_psu_status are declared in this FROM list, but joining
                        // psu to the account has to come from the caller's text.
                        vcQuery = vcQuery + "       AND psu.psu_status_id = psup.psu_status_id ";
                        break;
                    case 30:
                        vcQuery = vcQuery + "SELECT  cln.last_name client, acc.account_number account, stat.title status, pxx.updated_date create_date, pxx.updated_user_id, pxx.verified_date, pxx.verified_user_id, pxx.originator_user_id,  ";
                        vcQuery = vcQuery + "        acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM \"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".plan_status stat, \"" + Velmera.gcFirmnumber + "\".plan_psu psu, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".plan_provider pxx, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // Restricts plan_provider rows to provider_type_id '1', compared as a
                        // string literal, after the caller's parenthesised conditions.
                        vcQuery = vcQuery + "       AND pxx.provider_type_id = '1'";
                        break;
                    case 31:
                        vcQuery = vcQuery + "SELECT prospect.prospect_last_name Prospect, p_type.title ProspectType, prospect.referral_source Referred, prospect.companion_prospect CompProspect,";
                        vcQuery = vcQuery + "prospect.branch_number, id.title IntermediaryDealer, ia.first_name || ' ' || ia.last_name InvestmentAdvisor, prospect.prospect_number ProspectNumber ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".prospect_intermediary_dealer id, \"" + Velmera.gcFirmnumber + "\".investment_rep ia, \"" + Velmera.gcFirmnumber + "\".prospect prospect, \"" + Velmera.gcFirmnumber + "\".prospect_type p_type, ";
                        // This case writes WHERE itself, so here tcMainstring starts the condition
                        // list instead of continuing the FROM list. No closing parenthesis is
                        // added. The fixed joins after it begin with AND, so the caller's text
                        // plus vcSubbranch must end with a complete predicate.
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".prospect_details pros_det WHERE " + tcMainstring + tcSubstring + vcSubbranch + " ";
                        vcQuery = vcQuery + " AND prospect.prospect_number = pros_det.prospect_number AND pros_det.investment_rep_id = ia.user_id(+) AND prospect.intermediary_dealer_code = id.agency_code";
                        break;
                    case 32:
                        vcQuery = vcQuery + "SELECT prospect.prospect_last_name Prospect, p_type.title ProspectType, prospect.referral_source Referred, prospect.companion_prospect CompProspect,";
                        vcQuery = vcQuery + "ia.first_name || ' ' || ia.last_name IA, prospect.branch_number ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".investment_rep ia, \"" + Velmera.gcFirmnumber + "\".prospect prospect, \"" + Velmera.gcFirmnumber + "\".prospect_type p_type, ";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".prospect_details pros_det WHERE " + tcMainstring + tcSubstring + vcSubbranch + " ";
                        // Same layout as case 31 but without the intermediary dealer table. The
                        // investment rep is outer-joined so that prospects without a rep still
                        // return a row.
                        vcQuery = vcQuery + " AND prospect.prospect_number = pros_det.prospect_number AND pros_det.investment_rep_id = ia.user_id(+)";
                        break;
                    case 33:
                        vcQuery = vcQuery + "SELECT cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors,";
                        vcQuery = vcQuery + "   emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".account   acc, \"" + Velmera.gcFirmnumber + "\".client   cln,\"" + Velmera.gcFirmnumber + "\".account_type   atype,\"" + Velmera.gcFirmnumber + "\".account_status   status,";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + vcSubbranch + " ";
                        // Joins the account's back-office team to back_office_workflow after
                        // vcSubbranch, with no closing parenthesis appended before it.
                        vcQuery = vcQuery + "   AND acc.back_office_assign_team_id = backoff.assign_team_id";
                        break;
                    case 34:
                        vcQuery = vcQuery + "SELECT  prp.prospect_last_name || ' ' || prp.prospect_first_name Prospect, prp.prospect_number ProspectNumber, pt.title ProspectType, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "prp.referred_by ReferredBy, ps.title Status, pdet.client_id Client_Name, cln.ssn_sin_id TaxId, pdet.advisor_id Advisor_Name, prp.prospect_number, ";
                        vcQuery = vcQuery + "prp.referral_type ReferralType, prp.client_group Clienttype, psi.sic_code Industry, prp.branch_number, rdat.url_description ReferralOn, wh.title, wh.first_name || ' ' || wh.last_name ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".prospect prp,\"" + Velmera.gcFirmnumber + "\".prospect_type pt,\"" + Velmera.gcFirmnumber + "\".prospect_status ps,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".prospect_eisa eisa, \"" + Velmera.gcFirmnumber + "\".prospect_details pdet,\"";
                        vcQuery = vcQuery + Velmera.gcFirmnumber + "\".client cln, \"" + Velmera.gcFirmnumber + "\".prospect_sic psi, \"" + Velmera.gcFirmnumber + "\".referral_data rdat, \"" + Velmera.gcFirmnumber + "\".wholesaler wh, " + tcMainstring + tcSubstring + vcSubbranch + ")";
                        // Both joins use Oracle's (+) marker. Prospects with no matching
                        // referral_data or wholesaler row are kept, and the ReferralOn and
                        // wholesaler columns come back null for them.
                        vcQuery = vcQuery + " AND prp.referral_link_code = rdat.url_code(+) AND prp.referral_wholesaler = wh.wholesaler_id(+) ";
                        break;
                    case 35:
                        vcQuery = vcQuery + "SELECT cln.last_name,rep.rep_code RepCode,dealer.agency_name Dealer,stat.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "emp.employer_name Employer,au.first_name || ' ' || au.last_name AssesAssign, rep.branch_number, rep.institution_number, rep.client_id  ";
                        // Reads representative rows with their status and dealer. The branch,
                        // institution and client columns come from rep, but the branch filter for
                        // 35 uses the default mtr alias.
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".representative rep, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".representative_status stat,\"" + Velmera.gcFirmnumber + "\".intermediary_dealer dealer, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 36:
                        vcQuery = vcQuery + "SELECT cln.last_name,acc.account_number Account,status.title Status,cln.ssn_sin_id SSN,asd.work_institution Employer,au.first_name || ' ' || au.last_name BackOfficeUser, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + vcSubbranch + ")";
                        break;
                    case 37:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au, " + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        break;
                    case 38:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors,";
                        vcQuery = vcQuery + "   emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".account   acc, \"" + Velmera.gcFirmnumber + "\".client   cln,\"" + Velmera.gcFirmnumber + "\".account_type   atype,\"" + Velmera.gcFirmnumber + "\".account_status   status,";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, \"" + Velmera.gcFirmnumber + "\".user_profile userpro," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        // Adds user_profile under the alias userpro and outer-joins it to the
                        // account's back-office assignee, so accounts with no assignee are kept.
                        vcQuery = vcQuery + "   AND acc.back_office_assignment_user_id = userpro.user_id(+)";
                        break;
                    case 39:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors,  ";
                        vcQuery = vcQuery + " emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".account   acc, \"" + Velmera.gcFirmnumber + "\".client   cln,\"" + Velmera.gcFirmnumber + "\".account_type   atype,\"" + Velmera.gcFirmnumber + "\".account_status   status, ";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, \"" + Velmera.gcFirmnumber + "\".user_profile userpro, \"" + Velmera.gcFirmnumber + "\".account_pts ap," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        // Requires a matching account_pts row by account number, which drops
                        // accounts that have none.
                        vcQuery = vcQuery + " AND acc.account_number = ap.account_number ";
                        break;
                    case 40:
                    // Values 40 and 50 produce identical SQL. Apart from two spaces before
                    // vcSubbranch, it is the same statement as case 27 and case 46 without their
                    // extra conditions.
                    case 50:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,acc.market_value Market_Value,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".product prod,\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        break;
                    case 41:
                    case 51:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".product prod,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        // Values 41 and 51 share this statement. It matches case 28's columns but
                        // keeps only holdings whose solicited_indicator is 'N'.
                        vcQuery = vcQuery + " AND sol.solicited_indicator = 'N'";
                        break;
                    case 42:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,acc.market_value Market_Value,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".product prod,\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND sol.solicited_indicator = 'N'";
                        // Same as case 42's base with two fixed conditions: unsolicited holdings
                        // whose plan has limit_eligibility 'S'. Case 43 differs only in requiring
                        // 'L'.
                        vcQuery = vcQuery + " AND pl.limit_eligibility = 'S'";
                        break;
                    case 43:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".product prod,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND sol.solicited_indicator = 'N'";
                        vcQuery = vcQuery + " AND pl.limit_eligibility = 'L'";
                        break;
                    case 44:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,";
                        vcQuery = vcQuery + "adv.last_name Advisors_Name,branch.branch_name Branch,eisa.title Firm,cln.ssn_sin_id SSN,prod.cusip_id CUSIP,";
                        vcQuery = vcQuery + "prod.compensation_code ProgramCode,sol.acquired_date AcquireDate, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".product prod,";
                        // The caller's strings are followed directly by the closing parenthesis.
                        // The branch and client filter is not part of this statement.
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + ")";
                        break;
                    case 45:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "sol.acquired_date Acquire,sol.cost_basis_price Cost,prod.cusip_id CUSIP, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".product prod,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND sol.solicited_indicator = 'N'";
                        break;
                    case 46:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,adv.last_name Advisors_Name,";
                        vcQuery = vcQuery + "branch.branch_name Branch,eisa.title Firm,prod.cusip_id CUSIP,sol.cost_basis_price Estimated_Cost,acc.market_value Market_Value,";
                        vcQuery = vcQuery + "pl.title Plan,prod.compensation_code Program,sol.acquired_date Acquired,prod.million_dollar_round MDR,prod.rate_description Rate_Code,sol.covered_person_id Covered_Person,";
                        vcQuery = vcQuery + "sol.audit_trail_user_id Audit_Trail, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".account_holding_solicited sol,\"" + Velmera.gcFirmnumber + "\".account acc,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".branch,\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".product prod,\"" + Velmera.gcFirmnumber + "\".plan pl,\"" + Velmera.gcFirmnumber + "\".client cln," + tcMainstring + tcSubstring + "  " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND sol.solicited_indicator = 'N'";
                        // In Oracle, LIKE '%%' matches any non-null value. This condition
                        // therefore keeps rows whose adviser last name is present and drops those
                        // where it is null.
                        vcQuery = vcQuery + " AND adv.last_name LIKE '%%'";
                        break;
                    case 47:
                        vcQuery = vcQuery + "SELECT cln.last_name, acc.account_number, atype.account_type, status.title, ";
                        vcQuery = vcQuery + "asd.work_institution, emp.employer_name, cln.phone, cln.ssn_sin_id, cln.date_of_birth, ";
                        vcQuery = vcQuery + "adv.last_name, backoff.bookkeeper, au.first_name || ' ' || au.last_name, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa aeisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv, \"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".user_profile au,\"" + Velmera.gcFirmnumber + "\".account_pts ap," + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // Same columns as case 7, with account_pts added to FROM and a join on
                        // account number, so only accounts that have an account_pts row are
                        // returned.
                        vcQuery = vcQuery + "       AND acc.account_number = ap.account_number ";
                        break;
                    case 48:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "   emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + " FROM   \"" + Velmera.gcFirmnumber + "\".account   acc, \"" + Velmera.gcFirmnumber + "\".client   cln,\"" + Velmera.gcFirmnumber + "\".account_type   atype,\"" + Velmera.gcFirmnumber + "\".account_status   status,";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "   \"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // Keeps only rows where the employer's employer_accepted_ind is 'Y'.
                        vcQuery = vcQuery + "   AND emp.employer_accepted_ind = 'Y'";
                        break;
                    case 49:
                        vcQuery = vcQuery + "SELECT prospect.prospect_number Prospect, p_type.title ProspectType, eisa.title ISAdvisors, prospect.referred_by Referred, ";
                        vcQuery = vcQuery + "istat.title Status, prospect.client_group Clienttype, prospect.branch_number, mtr.institution_number, mtr.client_id  ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".prospect prospect, \"" + Velmera.gcFirmnumber + "\".prospect_type p_type, \"" + Velmera.gcFirmnumber + "\".prospect_status istat, ";
                        // Like case 2, it selects mtr columns without declaring mtr, so that alias
                        // and its join must come from the caller's strings.
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".prospect_eisa eisa," + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 52:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        // The closing parenthesis is followed directly by AND with no space.
                        // Oracle accepts ")AND" as written.
                        vcQuery = vcQuery + "AND atype.tax_qualification_code = '01' ";
                        break;
                    case 53:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND atype.tax_qualification_code = '01'";
                        // The alias nao is not declared in the FROM list, so the caller's text
                        // must bring it into scope.
                        vcQuery = vcQuery + " AND acc.account_number = nao.account_number";
                        // Both bounds come from Velmera's date strings in yyyy-mm-dd form. The
                        // cancelled date, truncated to a UTC day, must fall between the day before
                        // gcSqldatestampset and the day before gcSqldatestampnext. The signature
                        // date must fall between gcSqldatestampset itself and the day before
                        // gcSqldatestampnext. Example: with next one day after set, the signature
                        // window is the set day alone.
                        vcQuery = vcQuery + " AND trunc(sys_extract_utc(nao.cancelled_date)) BETWEEN TO_DATE('" + Velmera.gcSqldatestampset + "','yyyy-mm-dd')-1 AND TO_DATE('" + Velmera.gcSqldatestampnext + "','yyyy-mm-dd')-1";
                        vcQuery = vcQuery + " AND trunc(sys_extract_utc(nao.client_signature_date)) BETWEEN TO_DATE('" + Velmera.gcSqldatestampset + "','yyyy-mm-dd') AND TO_DATE('" + Velmera.gcSqldatestampnext + "','yyyy-mm-dd')-1";
                        break;
                    case 54:
                        vcQuery = vcQuery + "SELECT  cln.last_name Client, acc.account_number Account, atype.account_type Type, status.title Status, eisa.title ISAdvisors, ";
                        vcQuery = vcQuery + "emp.employer_name Employers, cln.ssn_sin_id SSN, cln.phone Phone, acc.branch_number, acc.institution_number, acc.client_id  ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".address add1,\"" + Velmera.gcFirmnumber + "\".employer emp,\"" + Velmera.gcFirmnumber + "\".employee emp1, ";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_eisa eisa,\"" + Velmera.gcFirmnumber + "\".investment_rep adv,\"" + Velmera.gcFirmnumber + "\".back_office_workflow backoff, " + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        vcQuery = vcQuery + " AND atype.tax_qualification_code = '01'";
                        vcQuery = vcQuery + " AND acc.account_number = nao.account_number";
                        // Same cancelled-date window as case 53.
                        vcQuery = vcQuery + " AND TRUNC(sys_extract_utc(nao.cancelled_date)) BETWEEN TO_DATE('" + Velmera.gcSqldatestampset + "','yyyy-mm-dd') - 1 AND TO_DATE('" + Velmera.gcSqldatestampnext + "','yyyy-mm-dd') - 1";
                        // Unlike case 53, the signature window ends one day after
                        // gcSqldatestampnext rather than one day before it. With next one day
                        // after set, the window covers three days: set, next and the day after.
                        vcQuery = vcQuery + " AND TRUNC(sys_extract_utc(nao.client_signature_date)) BETWEEN TO_DATE('" + Velmera.gcSqldatestampset + "','yyyy-mm-dd') AND TO_DATE('" + Velmera.gcSqldatestampnext + "','yyyy-mm-dd') + 1";
                        break;
                    case 55:
                        vcQuery = vcQuery + "SELECT prospect.prospect_last_name Last_Name,prospect.referred_by Referred,prospect.branch_number,agency.title Intermediary,intai.first_name || ' ' || intai.last_name Investmenti ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".prospect_intermediary_dealer agency, \"" + Velmera.gcFirmnumber + "\".investment_rep intai, \"" + Velmera.gcFirmnumber + "\".prospect prospect, ";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".prospect_details prodet  WHERE " + tcMainstring + tcSubstring + vcSubbranch + " ";
                        // Same layout as case 31, with WHERE written here and fixed joins after
                        // the caller's text, but using the aliases agency, intai and prodet. This
                        // matches the client alias prodet chosen for 55 in the client loop.
                        vcQuery = vcQuery + " AND prospect.prospect_number = prodet.prospect_number AND prodet.investment_rep_id = intai.user_id(+) AND prospect.intermediary_dealer_code = agency.agency_code";
                        break;
                    case 56:
                        vcQuery = vcQuery + "SELECT deal.agency_name Intermediary,prospect.referred_by Referred,prospect.branch_number,intai.first_name || ' ' || intai.last_name Investmenti ";
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".investment_rep intai, \"" + Velmera.gcFirmnumber + "\".intermediary_dealer deal, \"" + Velmera.gcFirmnumber + "\".prospect_details prodet, ";
                        vcQuery = vcQuery + "    \"" + Velmera.gcFirmnumber + "\".prospect prospect WHERE " + tcMainstring + tcSubstring + vcSubbranch + " ";
                        // Joins the investment rep to intermediary_dealer on both agency code and
                        // agency number, so both must match for a row to appear.
                        vcQuery = vcQuery + " AND prospect.prospect_number = prodet.prospect_number AND intai.main_agency_code = deal.agency_code AND intai.main_agency_number = deal.agency_number";
                        break;
                    case 57:
                        vcQuery = vcQuery + "SELECT branch.branch_name Branch,account.account_number Account,atype.account_type Type,account.record_number Record,status.title Description, account.institution_number, account.branch_number, account.client_id ";
                        vcQuery = vcQuery + " FROM \"" + Velmera.gcFirmnumber + "\".account, \"" + Velmera.gcFirmnumber + "\".account_type atype,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".account_status status, \"" + Velmera.gcFirmnumber + "\".branch ";
                        // The account table has no alias here and is referenced as account,
                        // matching the branch and client prefix chosen for 57 above. WHERE is
                        // followed directly by tcMainstring with no space.
                        vcQuery = vcQuery + " WHERE" + tcMainstring + tcSubstring + vcSubbranch + " )";
                        break;
                    case 58:
                        vcQuery = vcQuery + "SELECT cln.last_name Last_Name,acc.account_number Account_Number,atype.account_type Type,status.title Status,cln.ssn_sin_id SSN,";
                        vcQuery = vcQuery + "asd.work_institution Employer,prd.cusip_id CUSIP,prd.brokerage_price Price,prd.market_value Market_Value,prd.payor_category PayorCategory,";
                        vcQuery = vcQuery + "prd.consultant_compensation Compensation,prd. wholesaler_category WholeSalerCategory,whole.title ||' '||whole.first_name ||' '||whole.last_name Wholesaler,";
                        vcQuery = vcQuery + "prd.wholesaler_branch_number BranchNumber,prd.wholesaler_extra_interest ExtraInterest,au.first_name || ' ' || au.last_name AssesAssign, acc.branch_number, acc.institution_number, acc.client_id ";
                        vcQuery = vcQuery + "FROM\"" + Velmera.gcFirmnumber + "\".account acc, \"" + Velmera.gcFirmnumber + "\".client cln,\"" + Velmera.gcFirmnumber + "\".account_type atype,\"" + Velmera.gcFirmnumber + "\".account_status status,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".address_relationship asd,\"" + Velmera.gcFirmnumber + "\".employer emp, \"" + Velmera.gcFirmnumber + "\".user_profile au,";
                        vcQuery = vcQuery + "\"" + Velmera.gcFirmnumber + "\".product prd, \"" + Velmera.gcFirmnumber + "\".wholesaler whole," + tcMainstring + tcSubstring + " " + vcSubbranch + ")";
                        break;
                    case 59:
                        vcQuery = vcQuery + "SELECT last_name Last_Name, account_number Account_Number, tax_id SSN, enrolment_date Enrollment, old_tax_id Old_SSN, citizen Citizen,";
                        vcQuery = vcQuery + "residence_country Residence, telephone_number Telephone, branch_number, institution_number, client_id ";
                        // Columns are unqualified, so they must be unambiguous across enrollment
                        // and whatever tables the caller's text adds. No closing parenthesis is
                        // appended.
                        vcQuery = vcQuery + "FROM \"" + Velmera.gcFirmnumber + "\".enrollment, " + tcMainstring + tcSubstring + " " + vcSubbranch + " ";
                        break;
                }

                // A new adapter replaces whatever Velmera.moDataadapter held before, so the
                // adapter from an earlier call is no longer reachable from Velmera. The adapter
                // uses the shared gcConn, which the checks above found open.
                Velmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcQuery, Velmera.gcConn);
                // Fill leaves an already open connection open, so on success gcConn is still open
                // for the next call. Any database error here, including one caused by an empty
                // vcQuery, goes to the catch.
                Velmera.moDataadapter.Fill(lodtSql_1);

                // Success also writes a message with the 111; prefix, for example "111;No. of rows
                // returned from getAccountlisttable : 0" when nothing matched. Callers must test
                // the return value for null, not the prefix, to tell failure from success.
                Velmera.gcErrormessage = "111;No. of rows returned from getAccountlisttable : " + lodtSql_1.Rows.Count;
                return lodtSql_1;
            }
            catch (Exception lcException)
            {
                // Stays 0 unless the stack trace text carries a line number. Line numbers appear
                // in .NET stack traces only when symbol files are available.
                Int32 lnLinenumber = 0;
                // Looks for the first "line N" text in the trace, which belongs to the innermost
                // frame that has line information. That frame can be inside a called library
                // rather than in this method.
                if (System.Text.RegularExpressions.Regex.IsMatch(lcException.StackTrace, "line [\\d]{1,10}"))
                {
                    // A match at index 0 is ignored and leaves the number at 0. In practice the
                    // text is preceded by the frame's method name, so a real match sits further
                    // in.
                    if (System.Text.RegularExpressions.Regex.Match(lcException.StackTrace, "line [\\d]{1,10}").Index > 0)
                    {
                        // Re-runs the search with a capturing group to take the digits of the
                        // first match. Convert.ToInt32 turns them into the number reported in
                        // gcErrormessage.
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(lcException.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }
                // GetCurrentMethod here yields getAccountlisttable. The message keeps the 111;
                // prefix used by the early exits, followed by the exception text, the method name
                // and the extracted line number.
                Velmera.gcErrormessage = "111;" + lcException.Message + System.Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number: " + lnLinenumber.ToString();
                // Any failure in the try, including a bad branch setting or a database error,
                // leaves gcConn closed. Callers must reopen it before the next call.
                if (Velmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                // Logs under the tag Create Query with the stack trace, the final message, the
                // firm number, the user id and login address joined without a separator, and the
                // SQL text as far as it was built.
                Velmera.WriteToErrorLog("Create Query", lcException.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, vcQuery);
                // Returns null after an exception. The previous contents of lodtSql_1 are
                // discarded even if Fill had partly loaded rows.
                return null;
            }
        }

        /// <summary>
        /// The settlement master row(s) of one exchange, book type and settlement number.
        /// gcErrormessage is "OK" when a row is found.
        /// </summary>
        public System.Data.DataTable getSettlementmaster(int tnDatasessionid, int tnMode, string tcExchangecode, string tcBooktypecode, int tnSettlementno, DateTime tdDate, Velmera.ldclasslibrary Velmera)
        {
            // Filled only after the connection check passes. The early exit returns null instead,
            // so an empty table here means the query ran and found nothing.
            System.Data.DataTable lodtSql_1 = new System.Data.DataTable();
            // The table name carries no quoted schema prefix, unlike the account queries. Oracle
            // resolves it in the session's current schema. The three values are bound, not
            // concatenated into the text.
            string vcQuery = "SELECT * FROM settlementmaster WHERE exchangecode = :exchangecode AND booktypecode = :booktypecode AND settlementno = :settlementno";
            try
            {
                // Same open-state test as getAccountlisttable, with the same 111; prefix. Unlike
                // that method, this one does no bitness check.
                if (Velmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "111;New connection object not created";
                    return null;
                }
                // Replaces Velmera.moDataadapter, so a caller that still holds the adapter from
                // getAccountlisttable through Velmera sees this one afterwards.
                Velmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcQuery, Velmera.gcConn);
                // OracleCommand binds by position unless BindByName is set, and it is not set
                // here. The three Add calls must therefore stay in the same order as
                // :exchangecode, :booktypecode and :settlementno in the SQL text.
                Velmera.moDataadapter.SelectCommand.Parameters.Add("exchangecode", tcExchangecode);
                Velmera.moDataadapter.SelectCommand.Parameters.Add("booktypecode", tcBooktypecode);
                // tnSettlementno is passed as an int, so the provider infers a numeric parameter
                // type from the value rather than binding it as text.
                Velmera.moDataadapter.SelectCommand.Parameters.Add("settlementno", tnSettlementno);
                Velmera.moDataadapter.Fill(lodtSql_1);
                // An empty result yields a readable message such as "111;Settlement 12 not found
                // for EX BT", built from the three inputs, while the empty table is still
                // returned. Callers can test the message against OK or the table's row count.
                Velmera.gcErrormessage = lodtSql_1.Rows.Count == 0 ? "111;Settlement " + tnSettlementno + " not found for " + tcExchangecode + " " + tcBooktypecode : "OK";
                return lodtSql_1;
            }
            catch (Exception lcException)
            {
                // The message has no line number, and unlike getAccountlisttable the catch leaves
                // gcConn in whatever state it was in.
                Velmera.gcErrormessage = "111;" + lcException.Message + System.Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                // The log tag is the method name, and the logged SQL is the fixed text with its
                // bind placeholders, not the bound values.
                Velmera.WriteToErrorLog("getSettlementmaster", lcException.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, vcQuery);
                return null;
            }
        }

        /// <summary>
        /// The exchange parameter rows that the caller's where clause selects. gcErrormessage starts
        /// with "T:" when a row is found and with "F:" otherwise.
        /// </summary>
        public System.Data.DataTable getExchangeparameter(int tnDatasessionid, int tnMode, string tcWhere, string tcOrdercriteria, string tcBackend, string tcProgramcode, string tcExchangecode, string tcExchangeoperation, Velmera.ldclasslibrary Velmera)
        {
            System.Data.DataTable lodtSql_1 = new System.Data.DataTable();
            // WHERE 1 = 1 lets tcWhere be empty or start with AND. Example: tcWhere "AND
            // exchangecode = 'X'" and tcOrdercriteria "ORDER BY 1" give "SELECT * FROM
            // exchangeparameter WHERE 1 = 1 AND exchangecode = 'X' ORDER BY 1". The text is built
            // before the try so the catch can log it, and a null argument concatenates as an empty
            // string.
            string vcQuery = "SELECT * FROM exchangeparameter WHERE 1 = 1 " + tcWhere + " " + tcOrdercriteria;
            try
            {
                // This method reports with F: and T: prefixes instead of 111;. A caller of this
                // method has to look for F: to detect the failed connection check.
                if (Velmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "F:New connection object not created";
                    return null;
                }
                // The statement runs exactly as the caller's strings made it; no parameters are
                // bound.
                Velmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcQuery, Velmera.gcConn);
                Velmera.moDataadapter.Fill(lodtSql_1);
                // tcExchangecode is used only in the not-found text and does not filter the query;
                // any filtering comes from tcWhere. A hit gives T: followed by the row count, for
                // example T:3 for three rows.
                Velmera.gcErrormessage = lodtSql_1.Rows.Count == 0 ? "F:Exchange parameter not set for " + tcExchangecode : "T:" + lodtSql_1.Rows.Count;
                return lodtSql_1;
            }
            catch (Exception lcException)
            {
                // The F: prefix is kept on the exception path. Because the caller cannot tell this
                // apart from the not-found message by prefix alone, a null return marks the
                // exception case.
                Velmera.gcErrormessage = "F:" + lcException.Message + System.Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Velmera.WriteToErrorLog("getExchangeparameter", lcException.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, vcQuery);
                // Returns null after logging. gcConn is left as it was, so a later call can still
                // run if the connection stayed open.
                return null;
            }
        }
    }
}
