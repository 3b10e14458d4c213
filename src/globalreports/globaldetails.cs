/*
 * Builds one Oracle query, chosen by the absolute value of the angle selection, runs it, and
 * returns the rows as a DataTable. The query lists enrolments, report requests or prospects. It
 * reads connection, firm, user and branch state from the passed ldclasslibrary object. It returns
 * null early if that connection is not open, or if the process is 32-bit on a 64-bit OS. For
 * branch ids that start with "F", other than "FHO0001", it first builds sub-queries that limit
 * nfhm_code to the user's permitted head-office or sub-branch codes. It appends these, along with
 * caller-supplied filter text, to the chosen query. Outcomes are reported through gcErrormessage,
 * and any exception closes the connection, is logged and yields null.
 */
using Velmera;
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// Returns a filled DataTable, or null when the connection check fails, when the bitness
        /// check fails, or when any exception is thrown. tcMainstring and tcSubstring are pasted
        /// verbatim after the WHERE conditions, so each must be empty or begin with a space and a
        /// connective such as " and ...". tcFirmFilter chooses between the current firm and every
        /// firm listed for a user id. If tnAngleselection matches no case, lcsqlcmd stays empty and
        /// that empty text is what reaches the adapter.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, ldclasslibrary loVelmera, string tcFirmFilter)
        {
            // Declared outside the try so the catch block can pass the text of the query that
            // failed to the error log.
            String lcsqlcmd = string.Empty;
            DataTable loTable;
            string lcSubbranchho, lcSubbranchcode;
            int lnAm;
            try
            {
                // This method never opens the connection itself. It expects the caller to hand it
                // an open one and otherwise gives back null with a message.
                if (((DbConnection)loVelmera.gcConn).State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Unable to connect to oracle backend. Please contact Eltanex Support Department";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused before any SQL is built.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "No 32bit ODBC driver is installed. Please install it and further processing and reporting...";
                        // Closing here means the caller has to reopen gcConn before the next call.
                        if (((DbConnection)loVelmera.gcConn).State == ConnectionState.Open)
                        {
                            ((DbConnection)loVelmera.gcConn).Close();
                        }
                        return null;
                    }
                }
                loTable = new DataTable();

                // An empty string means no restriction. The checks that wrap these fragments into
                // nfhm_code filters skip them while they stay empty.
                lcSubbranchho = "";
                lcSubbranchcode = "";
                lnAm = 0;

                // Substring(0, 1) throws on an empty gcBranchid, and that exception is caught
                // below and turns into a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "F")
                {
                    // "FHO0001" is excluded from this block, so that branch id gets no nfhm_code
                    // restriction from these sub-queries.
                    if (loVelmera.gcBranchid != "FHO0001")
                    {
                        // When gnSubho is 1 the filters come from the gaSubbranchho and
                        // gaSubbranchcode arrays. Otherwise only the single gcBranchcode is used,
                        // as set in the else branch further down.
                        if (loVelmera.gnSubho == 1)
                        {
                            lnAm = 0;

                            // When there are more than 75 sub-branch entries and the user is not
                            // an individual login, the code drops the long IN list. It instead
                            // takes the firm values from the enter table for this firm number and
                            // user.
                            if (loVelmera.gaSubbranchho.Length > 75 && loVelmera.gnIndividuallogin != 1)
                            {
                                lcSubbranchho = "select a.firm page_header from enter a";
                                lcSubbranchho = lcSubbranchho + " where a.firm_number = '" + loVelmera.gcFirmnumber + "'  and a.user_id = '" + loVelmera.gcUserid + "'";
                            }
                            else
                            {
                                // Each array entry is compared with firm_number||nfhm_code, so an
                                // entry must hold the firm number and the code joined together.
                                lcSubbranchho = "select nfhm_code page_header from head_office_nfhm where firm_number||nfhm_code in (";

                                lnAm = 0;
                                // Walks the entries and adds a comma only while the next entry is
                                // non-blank. The first blank entry closes the list and stops the
                                // loop, so entries after it are ignored. For example,
                                // ["F1A","F1B"," "] gives in ('F1A','F1B').
                                for (lnAm = 0; lnAm <= loVelmera.gaSubbranchho.Length - 1; lnAm++)
                                {
                                    lcSubbranchho = lcSubbranchho + "'" + loVelmera.gaSubbranchho[lnAm] + "'";
                                    if (lnAm + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[lnAm + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchho = lcSubbranchho + ",";
                                        }
                                        else
                                        {
                                            lcSubbranchho = lcSubbranchho + ")";
                                            break;
                                        }
                                    }
                                    else { lcSubbranchho = lcSubbranchho + ")"; }
                                }
                            }

                            // Only one filter wins even if several flags are set. The if/else
                            // chain inside the loop checks them in a fixed order, with family
                            // first and introducer last.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1
                                || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnAm = 0;
                                // Unlike the head-office list, this IN list is filled with
                                // sub-selects joined by " union ", one sub-select per
                                // gaSubbranchcode entry.
                                lcSubbranchcode = lcSubbranchcode + "select nfhm_code page_header from head_office_nfhm where firm_number||nfhm_code in (";

                                lnAm = 0;
                                // Same closing rule as the head-office loop: a blank next entry
                                // appends ")" and breaks. For example, two entries give (select
                                // ... 'A' union select ... 'B').
                                for (lnAm = 0; lnAm <= loVelmera.gaSubbranchcode.Length - 1; lnAm++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT family_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT sub_family_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT dealer_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT cur_dealer_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // The second half matches dealer_fields.dealer_code
                                        // against the whole array entry, not against
                                        // firm_number||branch_code.
                                        lcSubbranchcode = lcSubbranchcode + "SELECT dealer_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "' UNION SELECT dealer_code FROM dealer_fields WHERE dealer_code = '" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT team_leader_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "SELECT introducer_code FROM dealer WHERE firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }
                                    else
                                    {
                                        // Reached when gnRelationshipfilter is the only flag set,
                                        // since it is the one flag in the outer test that has no
                                        // branch of its own.
                                        lcSubbranchcode = lcSubbranchcode + "select branch_code from branch where firm_number||branch_code='" + loVelmera.gaSubbranchcode[lnAm] + "'";
                                    }

                                    if (lnAm + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnAm + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + " union ";
                                        }
                                        else
                                        {
                                            lcSubbranchcode = lcSubbranchcode + ")";
                                            break;
                                        }
                                    }
                                    else { lcSubbranchcode = lcSubbranchcode + ")"; }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-head-office mode, the user is limited to the single code
                            // gcBranchcode, again compared with firm_number||nfhm_code.
                            lcSubbranchho = "select nfhm_code page_header from head_office_nfhm where firm_number||nfhm_code = '" + loVelmera.gcBranchcode + "'";
                        }
                    }
                }
                // Turns a bare sub-query into a filter fragment. For example, "select ... in
                // ('F1A')" becomes " and nfhm_code in (select ... in ('F1A'))", ready to append
                // after the other conditions.
                if (lcSubbranchho != "") lcSubbranchho = " and nfhm_code in (" + lcSubbranchho + ")";
                if (lcSubbranchcode != "") lcSubbranchcode = " and nfhm_code in (" + lcSubbranchcode + ")";

                // With no firm filter the only firm allowed is gcFirmnumber, selected from dual.
                // With a filter, every distinct firm_number that the enter table links to that
                // user id is allowed, after single quotes are stripped from the user id.
                string lcFirminn = string.IsNullOrEmpty(tcFirmFilter) ? " and firm_number||firm in (select '" + loVelmera.gcFirmnumber + "' from dual)" : " and firm_number||firm in (select distinct(firm_number) from enter where user_id='" +
                        tcFirmFilter.Replace("'", "") + "')";

                // Taking the absolute value means a negative selection, such as -18, runs the same
                // query as 18.
                var lnAngselect = Math.Abs(tnAngleselection);
                switch (lnAngselect)
                {
                    // Two selects joined by UNION: rows that pass the firm filter are tagged
                    // DEFAULT, and OC-status rows for gcFirmnumber are tagged NEW. Both halves
                    // must keep the same 16 columns in the same order for the UNION to work.
                    case 5:

                        // sno is the constant 1 in every case, so the ORDER BY 6,1 used below
                        // sorts by the sixth column alone, which here is enrol_date.
                        lcsqlcmd = " select to_number(1) sno,";
                        lcsqlcmd = lcsqlcmd + " firm_number,";
                        lcsqlcmd = lcsqlcmd + " enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name2,'') client_name2,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount2,0) accrual_amount2,";
                        // am and dim are constant zero columns, present in every case so that
                        // result tables share these column names.
                        lcsqlcmd = lcsqlcmd + " to_number(0) am, ";
                        lcsqlcmd = lcsqlcmd + " to_number(0) dim,";
                        lcsqlcmd = lcsqlcmd + " 'DEFAULT' CLAIM_REFERENCE  ";
                        lcsqlcmd = lcsqlcmd + " From enrol where 1 = 1" + lcFirminn + " ";
                        lcsqlcmd = lcsqlcmd + " and enrol_number is not null";
                        lcsqlcmd = lcsqlcmd + " and enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and nfhm_code is not null";
                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        // UNION removes exact duplicate rows, but a row that appears in both
                        // halves stays twice because the CLAIM_REFERENCE tag differs.
                        lcsqlcmd = lcsqlcmd + " Union ";
                        lcsqlcmd = lcsqlcmd + " select to_number(1) sno,";
                        lcsqlcmd = lcsqlcmd + " firm_number,";
                        lcsqlcmd = lcsqlcmd + " enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name2,'') client_name2,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount2,0) accrual_amount2,";
                        lcsqlcmd = lcsqlcmd + " to_number(0) am, ";
                        lcsqlcmd = lcsqlcmd + " to_number(0) dim,";
                        lcsqlcmd = lcsqlcmd + " 'NEW' CLAIM_REFERENCE  ";
                        // The NEW half filters on gcFirmnumber directly and ignores lcFirminn. A
                        // firm filter given through tcFirmFilter therefore only narrows the
                        // DEFAULT half.
                        lcsqlcmd = lcsqlcmd + " From enrol where firm_number = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlcmd = lcsqlcmd + " and (opt_status_1 IN ('OC') OR opt_status_2 IN ('OC'))";
                        lcsqlcmd = lcsqlcmd + " and enrol.firm_number = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlcmd = lcsqlcmd + " and enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and nfhm_code is not null";
                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        lcsqlcmd = lcsqlcmd + " ";
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;

                    // These cases share one enrolment query and differ only in the action_type
                    // they require. 18 maps to PENSIONS, 22 to ISA, 28 to GI and 20 to PROTECTION,
                    // each compared after leading spaces are trimmed.
                    case 18:
                    case 20:
                    case 22:
                    case 28:

                        lcsqlcmd = " select to_number(1) sno,";
                        lcsqlcmd = lcsqlcmd + " firm_number,";
                        lcsqlcmd = lcsqlcmd + " enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name2,'') client_name2,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount2,0) accrual_amount2,";
                        lcsqlcmd = lcsqlcmd + " to_number(0) am, ";
                        lcsqlcmd = lcsqlcmd + " to_number(0) dim,";
                        lcsqlcmd = lcsqlcmd + " 'DEFAULT' CLAIM_REFERENCE  ";
                        lcsqlcmd = lcsqlcmd + " From enrol where 1 = 1" + lcFirminn + " ";
                        lcsqlcmd = lcsqlcmd + " and enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and action_type is not null";

                        if (lnAngselect == 18)
                        {
                            lcsqlcmd = lcsqlcmd + " and enrol_number is not null";
                            lcsqlcmd = lcsqlcmd + " and ltrim(action_type,' ') = 'PENSIONS'";
                        }
                        else if (lnAngselect == 22)
                        {
                            lcsqlcmd = lcsqlcmd + " and enrol_number is not null";
                            lcsqlcmd = lcsqlcmd + " and ltrim(action_type,' ') = 'ISA'";
                        }
                        else if (lnAngselect == 28)
                        {
                            lcsqlcmd = lcsqlcmd + " and enrol_number is not null";
                            lcsqlcmd = lcsqlcmd + " and ltrim(action_type,' ') = 'GI'";
                        }
                        else if (lnAngselect == 20)
                        {
                            lcsqlcmd = lcsqlcmd + " and ltrim(action_type,' ') = 'PROTECTION'";
                        }

                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        lcsqlcmd = lcsqlcmd + " ";
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;

                    // Lists rows from report_request instead of enrolments. The column set differs
                    // from the enrolment cases, so callers must handle different columns depending
                    // on the selection.
                    case 38:
                    case 40:
                    case 42:
                        lcsqlcmd = " select to_number(1) sno,";
                        // get_report_url is a database function called for each row with that
                        // row's trigger_code.
                        lcsqlcmd = lcsqlcmd + " get_report_url(trigger_code) report_url,trigger_code,";
                        lcsqlcmd = lcsqlcmd + " trigger_date,log_date,";
                        lcsqlcmd = lcsqlcmd + " firm_number,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code";
                        // decode maps the stored state codes to readable labels and passes any
                        // other code through unchanged. The raw code is kept as status_code.
                        lcsqlcmd = lcsqlcmd + ", decode(state,'XP','WAITING','PROCESS','COMPLETED (IN PROCESS)','DEFER','DEFERRED',state) state,";
                        lcsqlcmd = lcsqlcmd + " state status_code,";
                        lcsqlcmd = lcsqlcmd + " to_number(0) am,";
                        // Case 40 adds no request_type column at all, so its result has one column
                        // fewer than cases 38 and 42.
                        if (lnAngselect == 38)
                        {
                            lcsqlcmd = lcsqlcmd + " 'KFI' request_type,";
                        }
                        else if (lnAngselect == 42)
                        {
                            lcsqlcmd = lcsqlcmd + " 'OUT SERVICE TC' request_type,";
                        }
                        lcsqlcmd = lcsqlcmd + " to_number(0) dim ";
                        lcsqlcmd = lcsqlcmd + " from report_request";
                        lcsqlcmd = lcsqlcmd + " where 1 = 1";
                        lcsqlcmd = lcsqlcmd + " and nfhm_code is not null" + lcFirminn + " ";
                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        lcsqlcmd = lcsqlcmd + " ";
                        // In this column list the sixth column is firm_number, so these rows are
                        // ordered by firm number.
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;

                    // Enrolments for gcFirmnumber that have any opt_status_1 value. The firm is
                    // fixed here, so lcFirminn and tcFirmFilter play no part.
                    case 5018:
                    case 5020:
                    case 5022:
                        lcsqlcmd = " select to_number(1) sno, firm_number,";
                        lcsqlcmd = lcsqlcmd + " enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name2,'') client_name2,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code";
                        lcsqlcmd = lcsqlcmd + " From enrol where firm_number = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlcmd = lcsqlcmd + " and opt_status_1 is not null";
                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        lcsqlcmd = lcsqlcmd + " ";
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;

                    // Reads prospect_source, kept to the listed status codes and the PEN and PHN
                    // disposition methods. Column 6 is ENTRY_DATE (date_assigned), so that is the
                    // sort key.
                    case 19:
                    case 21:
                    case 23:
                        lcsqlcmd = " select to_number(1) sno,";
                        lcsqlcmd = lcsqlcmd + " prospect_cpd, prospect_id, prospect_source SOURCE, prospect_type TYPE,";
                        lcsqlcmd = lcsqlcmd + " date_assigned ENTRY_DATE, pd_pr_status_code status, pd_pr_dsp_method method,";
                        // to_signed_date is a database function applied to the stored PTP and
                        // call-date values.
                        lcsqlcmd = lcsqlcmd + " to_signed_date(pd_pr_ptp) PTP, to_signed_date(pd_pr_date_called) CALL_DATE, disposition_date DISP_DATE, to_number(0) am, to_number(0) dim ";
                        lcsqlcmd = lcsqlcmd + " from prospect_source ";
                        lcsqlcmd = lcsqlcmd + " where firm_number = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlcmd = lcsqlcmd + " and pd_pr_status_code IN ('RR','CB','NC','WR','DN','BF')";
                        lcsqlcmd = lcsqlcmd + " and pd_pr_dsp_method IN ('PEN','PHN')";
                        lcsqlcmd = lcsqlcmd + " and prospect_id is not null";
                        lcsqlcmd = lcsqlcmd + " and date_assigned is not null";
                        // 19 adds a PENSIONS prospect_type filter and 23 adds PROTECTION, while 21
                        // applies no type filter.
                        if (lnAngselect == 19)
                        {
                            lcsqlcmd = lcsqlcmd + " and prospect_type = 'PENSIONS'";
                        }
                        else if (lnAngselect == 23)
                        {
                            lcsqlcmd = lcsqlcmd + " and prospect_type = 'PROTECTION'";
                        }
                        lcsqlcmd = lcsqlcmd + tcMainstring;
                        lcsqlcmd = lcsqlcmd + tcSubstring;
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + lcSubbranchcode;
                        lcsqlcmd = lcsqlcmd + " ";
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;

                    // Four selects joined by UNION, one for each of the status codes OC, UP, UW
                    // and VF, labelled NEW, UPDATED, UNDERWRITING and VERIFICATION. A record can
                    // match more than one code and then appears once under each label.
                    case 4:
                        // In this column order the sixth column is SUBMITTED_CODE2, so ORDER BY
                        // 6,1 sorts by that and then by the CLAIM_REFERENCE label.
                        lcsqlcmd = " select 'NEW' CLAIM_REFERENCE, enrol.firm_number,";
                        // ltrim with '0' strips leading zeros, so an enrol_number of '000123'
                        // comes back as '123'.
                        lcsqlcmd = lcsqlcmd + " ltrim(enrol.enrol_number,'0') enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " enrol.opt_status_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code From enrol";
                        lcsqlcmd = lcsqlcmd + " where enrol.firm_number = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and 'OC' in (opt_status_1, opt_status_2)";
                        // This case applies only lcSubbranchho and tcMainstring to each select.
                        // tcSubstring, the lcSubbranchcode filter and lcFirminn are not used here.
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_number is not null" + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ";
                        lcsqlcmd = lcsqlcmd + " select 'UPDATED' CLAIM_REFERENCE, enrol.firm_number,";
                        lcsqlcmd = lcsqlcmd + " ltrim(enrol_number,'0') enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " opt_status_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol.enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code From enrol";
                        lcsqlcmd = lcsqlcmd + " where enrol.firm_number = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and 'UP' in (opt_status_1, opt_status_2)";
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_number is not null" + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ";
                        lcsqlcmd = lcsqlcmd + " select 'UNDERWRITING' CLAIM_REFERENCE, enrol.firm_number,";
                        lcsqlcmd = lcsqlcmd + " ltrim(enrol_number,'0') enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " opt_status_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol.enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code From enrol";
                        lcsqlcmd = lcsqlcmd + " where enrol.firm_number = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and 'UW' in (opt_status_1, opt_status_2)";
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_number is not null" + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ";
                        lcsqlcmd = lcsqlcmd + " select 'VERIFICATION' CLAIM_REFERENCE, enrol.firm_number,";
                        lcsqlcmd = lcsqlcmd + " ltrim(enrol_number,'0') enrol_number,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code1,'') SUBMITTED_CODE1,";
                        lcsqlcmd = lcsqlcmd + " opt_status_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.submitted_code2,'') SUBMITTED_CODE2,";
                        lcsqlcmd = lcsqlcmd + " enrol.enrol_date,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.client_name1,'') client_name1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_1,'') from_to_1,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.from_to_2,'') from_to_2,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_value,0) accrual_value,";
                        lcsqlcmd = lcsqlcmd + " nvl(enrol.accrual_amount1,0) accrual_amount1,";
                        lcsqlcmd = lcsqlcmd + " nfhm_code From enrol";
                        lcsqlcmd = lcsqlcmd + " where enrol.firm_number = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_date is not null";
                        lcsqlcmd = lcsqlcmd + " and 'VF' in (opt_status_1, opt_status_2)";
                        lcsqlcmd = lcsqlcmd + lcSubbranchho;
                        lcsqlcmd = lcsqlcmd + " and enrol.enrol_number is not null" + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " ";
                        lcsqlcmd = lcsqlcmd + " ORDER BY 6,1 ";
                        break;
                }

                // The adapter is stored on loVelmera, so it stays reachable after this method
                // returns. On success the connection is left open for the caller.
                loVelmera.moDataadapter = new OracleDataAdapter(lcsqlcmd, (OracleConnection)loVelmera.gcConn);
                // Fill runs the query and adds the rows to loTable, creating its columns from the
                // select list.
                int lnSuc = loVelmera.moDataadapter.Fill(loTable);
                // gcErrormessage is also set on success. A non-empty message therefore does not
                // mean failure; for example, 12 rows give "Client List Len: 12".
                loVelmera.gcErrormessage = "Client List Len: " + loTable.Rows.Count;
                return loTable;
            }
            catch (Exception ex)
            {
                // Line number of the failure, taken from the stack trace. It stays 0 when the
                // trace carries no ":line" information, as happens when no debug symbols are
                // loaded.
                int lnErrorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        // Reads the text that follows the first ":line " in the trace, which is
                        // the first frame that has line information.
                        lnErrorline = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(@":line ", 0) + 6));
                    }
                }

                loVelmera.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + ", Line: " + lnErrorline.ToString();
                // The connection is closed on every failure, so after a null result from this path
                // the caller must reopen gcConn.
                if (((DbConnection)loVelmera.gcConn).State == ConnectionState.Open)
                {
                    ((DbConnection)loVelmera.gcConn).Close();
                }

                // The user id and login IP are joined into one argument, and the full SQL text is
                // logged with the stack trace.
                loVelmera.WriteToErrorLog("Error occurred in fucntion " + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcsqlcmd);

                // Callers tell failure apart by the null return and read the reason from
                // gcErrormessage.
                return null;
            }
        }
    }
}
