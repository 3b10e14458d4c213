/*
 * Selects demat short-delivery records that are candidates for reversal and returns them as a
 * DataTable, or returns null with loVelmera.gcErrormessage set. The method first checks the open
 * connection, the process bitness and two caller-supplied SQL fragments. It then builds an
 * optional branch filter from the session's sub-branch settings and collects branch codes for
 * binding. Next it assembles one Oracle query from four selects over transfer, sales-ledger, ESOP
 * and backend-demat sources, binds firm, branch and internal-code values by name, and fills the
 * table through loVelmera.moDataadapter. Each exit after the first check closes loVelmera.gcConn,
 * so callers must reopen it before the next database call.
 */
using Shortage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Shortage
{
    /// <summary>
    /// This Class is used for Alloting Short deliveries.
    /// </summary>
    public partial class Shortdelivery
    {
        /// <summary>
        /// Dematreversal is used for dematreversal and dematother selection
        /// </summary>
        public System.Data.DataTable Dematreversal(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, string tcInternalfilter, string tcDematsettlementfilter, Velmera.ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, string tcInternalcode)
        {

            // lcSqlstring is declared outside the try so the catch block can pass whatever part of
            // the query was built to WriteToErrorLog. Concatenation treats the initial null as
            // empty text.
            string lcSqlstring = null;
            try
            {
                // A closed connection returns null without calling Close, unlike the later exits,
                // and leaves the connection state as the caller had it.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "C9900 : Database connection is not open.";
                    return null;
                }

                // Both conditions must hold. Only a 32-bit process on a 64-bit operating system is
                // refused, and a 32-bit operating system passes.
                if ((Environment.Is64BitOperatingSystem))
                {
                    if ((Environment.Is64BitProcess == false))
                    {
                        loVelmera.gcErrormessage = "R2100 : A 64-bit operating system needs a 64-bit process.";
                        if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }
                // tcInternalfilter and tcDematsettlementfilter are appended to the SQL text as
                // they stand, so each must be a complete condition fragment that starts with its
                // own connective, such as " and ...". The first goes only into the transfer select
                // and the second only into the sales-ledger select.
                if (string.IsNullOrEmpty(tcInternalfilter))
                {
                    loVelmera.gcErrormessage = "R2000 : Internal filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                if (string.IsNullOrEmpty(tcDematsettlementfilter))
                {
                    loVelmera.gcErrormessage = "R2000 : Demat settlement filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                string lcAdvisorfilter = string.Empty;
                string lcSubAdvisorfilter = string.Empty;
                string lcSubBranchhofilter = string.Empty;
                // loHocodes holds the head-office codes in bind order. The index of each code
                // becomes the suffix of its :hocN placeholder, and the same list drives the
                // parameter loop after the query is built, so placeholders and parameters stay
                // matched.
                List<string> loHocodes = new List<string>();
                // The branch filter applies only when the session branch id starts with "1" and is
                // not exactly "1002". Any other branch id leaves all three filter strings empty,
                // so the query is limited only by firm and the other conditions. An empty
                // gcBranchid throws in Substring and reaches the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "1")
                {
                    if ((loVelmera.gcBranchid != "1002"))
                    {
                        #region HO Filter
                        // With gnSubho set to 1, the filter lists the sub-branch head-office codes
                        // from gaSubbranchho. Otherwise only the session's own gcBranchcode is
                        // bound.
                        if ((loVelmera.gnSubho == 1))
                        {
                            int n = 1;
                            lcSubAdvisorfilter = "(";
                            lcAdvisorfilter = " and (";
                            // Each entry adds an OR term and one bound code, and a blank next
                            // entry closes the parenthesis and stops the loop. For gaSubbranchho =
                            // {"A","B",""}: n=0 adds " br_ro_hoc=:hoc0" and " or" because the next
                            // entry is "B". n=1 adds " br_ro_hoc=:hoc1", sees the blank and
                            // appends ")". The result is " and ( br_ro_hoc=:hoc0 or
                            // br_ro_hoc=:hoc1)" with loHocodes {"A","B"}.
                            for (n = 0; (n <= (loVelmera.gaSubbranchho.Length - 1)); n++)
                            {
                                // loHocodes.Count is read before Add, so it equals the index the
                                // code is about to take. That keeps the placeholder name equal to
                                // the parameter added later as "hoc" + i.
                                lcSubAdvisorfilter = lcSubAdvisorfilter + " pr_ro_hoc=:hoc" + loHocodes.Count;
                                lcAdvisorfilter = lcAdvisorfilter + " br_ro_hoc=:hoc" + loHocodes.Count;
                                loHocodes.Add(loVelmera.gaSubbranchho[n]);
                                if ((n + 1) <= (loVelmera.gaSubbranchho.Length - 1))
                                {
                                    if ((loVelmera.gaSubbranchho[n + 1].Trim() != string.Empty))
                                    {
                                        lcSubAdvisorfilter = lcSubAdvisorfilter + " or";
                                        lcAdvisorfilter = lcAdvisorfilter + " or";
                                    }
                                    else
                                    {
                                        lcSubAdvisorfilter = lcSubAdvisorfilter + ")";
                                        lcAdvisorfilter = lcAdvisorfilter + ")";
                                        break;
                                    }
                                }
                            }
                            // The sub-branch code filter is built only for sub-HO sessions, and
                            // only when at least one of these eight person-level flags is 1. The
                            // column it compares against comes from the first flag that is set in
                            // the if-chain below, so when several flags are set the earlier branch
                            // wins.
                            if ((((((((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1)) || (loVelmera.gnDealerfilter == 1)) || (loVelmera.gnTeamleaderfilter == 1)) || (loVelmera.gnIntroducerfilter == 1)) || (loVelmera.gnRelationshipfilter == 1)) || (loVelmera.gnCurDealerfilter == 1)) || (loVelmera.gnCrossdealerfilter == 1))
                            {
                                n = 0;
                                lcSubBranchhofilter += " and (";
                                // The walk over gaSubbranchcode follows the head-office list: "
                                // or" goes between entries, and a blank next entry closes the
                                // parenthesis and stops. These codes are written into the SQL text
                                // as quoted literals.
                                for (n = 0; (n <= (loVelmera.gaSubbranchcode.Length - 1)); n++)
                                {
                                    if ((loVelmera.gnFamilyfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_roho_code='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnSubFamilyfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_rosho_code='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnDealerfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_rosd_code='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnCurDealerfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " br_curdealer='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnCrossdealerfilter == 1))
                                    {
                                        // The cross-dealer case compares the code against both
                                        // pr_rosd_code and br_curdealer in one OR pair, so a row
                                        // matches when either column holds the code.
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_rosd_code='" + loVelmera.gaSubbranchcode[n] + "' or  br_curdealer='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnTeamleaderfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_rotl_code='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else if ((loVelmera.gnIntroducerfilter == 1))
                                    {
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_roit_code='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    else
                                    {
                                        // Reached only when none of the seven earlier flags is 1.
                                        // Under the outer test, that means gnRelationshipfilter is
                                        // the flag that let this block run, and it filters on
                                        // pr_ro_rmcode.
                                        lcSubBranchhofilter = lcSubBranchhofilter + " pr_ro_rmcode='" + loVelmera.gaSubbranchcode[n] + "'";
                                    }
                                    if ((n + 1) <= (loVelmera.gaSubbranchcode.Length - 1))
                                    {
                                        if ((loVelmera.gaSubbranchcode[n + 1].Trim() != string.Empty))
                                        {
                                            lcSubBranchhofilter = lcSubBranchhofilter + " or";
                                        }
                                        else
                                        {
                                            lcSubBranchhofilter = lcSubBranchhofilter + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-sub-HO sessions get a single head-office term. loHocodes is
                            // empty at this point, so the placeholder is :hoc0 and gcBranchcode
                            // becomes its value.
                            lcSubAdvisorfilter = " pr_ro_hoc=:hoc" + loHocodes.Count;
                            lcAdvisorfilter = " and br_ro_hoc=:hoc" + loHocodes.Count;
                            loHocodes.Add(loVelmera.gcBranchcode);
                        }
                        #endregion
                    }
                }

                // The query wraps a union of three sources in select * and groups it on every
                // selected column, then unions a fourth source onto that result. Every select
                // returns the same 21 columns in the same order, which UNION requires.
                DataTable loDTShortdeliverydemat = new DataTable();
                lcSqlstring += " select * from (  ";
                // First source: records whose delivery order equals a transfer order named
                // IRTCADIL or DEPOTRANSFER, joined to the transfer detail for trd_quantity.
                lcSqlstring += " select a.pr_co_code, a.pr_br_code, a.pr_br_accsrno, a.pr_br_srno, a.pr_br_branch, a.pr_br_fullinst, a.pr_deliveryorder, tr_name, br_type, c.pr_roho_code, c.pr_rosho_code, c.pr_ro_cmpl";
                lcSqlstring += " , tr_date, a.pr_br_nobtimes,tr_quantity,trd_quantity, pr_ro_rmcode,a.pr_br_fromdate, a.pr_br_ex_code, a.pr_br_business, a.pr_br_sb_code";
                lcSqlstring += " from ah_primarydtl a ";
                lcSqlstring += " join ah_recorddtl c on c.pr_co_code = a.pr_co_code and c.pr_br_branch = a.pr_br_branch and a.pr_br_accsrno = c.pr_br_accsrno ";
                lcSqlstring += " LEFT join ah_transfer_hdr temp on temp.tr_transferorderno=a.pr_deliveryorder";
                lcSqlstring += " LEFT join ah_transfer_dtl on tr_code=trd_code";
                lcSqlstring += " WHERE (tr_name='IRTCADIL' or tr_name='DEPOTRANSFER')";
                // Delivery orders of "0" or null are excluded on both sides, so only records
                // linked to a real transfer order are considered.
                lcSqlstring += " and (pr_deliveryorder <> '0' and pr_deliveryorder is not null) and upper(trim(nvl(tr_transferorderno,'0'))) <> '0' ";
                lcSqlstring += " and tr_transferorderno = pr_deliveryorder ";
                // :firmnumber recurs in every select. With name binding it is supplied once and
                // serves every occurrence.
                lcSqlstring += " and a.pr_co_code = :firmnumber and (a.pr_br_partialyn<>'Y' or a.pr_br_partialyn is null)";
                lcSqlstring += " and (a.pr_br_sb_code in ('DEMAT','E-DEMAT') OR pr_br_business = 'CRTRN' )";
                lcSqlstring += " and (a.pr_br_stlgbasis='W' or a.pr_br_stlgbasis is null) " + tcInternalfilter + lcAdvisorfilter + lcSubBranchhofilter;
                lcSqlstring += " and (a.pr_tr_nature like 'ETI%' or a.pr_tr_nature like 'INT%' or a.pr_tr_nature like '%CLIENTCOLLATER%')";
                // Only internal records qualify. A null pr_internalyn counts as "N", so a row
                // needs either an explicit "Y" or a non-blank internal number.
                lcSqlstring += " and (nvl(pr_internalyn,'N') = 'Y' or trim(a.pr_int_npsno) is not null)";
                // nvl turns a null flag into "1", so only rows whose status and cancel flags are
                // both explicitly "0" pass.
                lcSqlstring += " and trim(nvl(tr_status_flag,'1')) = '0'";
                lcSqlstring += " and trim(nvl(tr_cancel_flag,'1')) = '0'";
                // The record's from-date must be on or after both the transfer date and its own
                // execution date.
                lcSqlstring += " and a.pr_br_fromdate >= tr_date";
                lcSqlstring += " and a.pr_br_fromdate >= a.pr_br_executiondate";
                // These five NOT IN subqueries drop any serial number already present in a backend
                // header, a backend reversal, the excluded list, a hidden backend-demat row or a
                // demat-reversal entry. nvl replaces null keys with 0, because a single null in a
                // NOT IN list would make the condition unknown for every row.
                lcSqlstring += " and a.pr_br_srno not in (select nvl(bh_srno,0) from ah_backend_hdr)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(br_srno,0) from ah_dmat_backendreversal)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_excluded)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_backenddemat where pr_hide_backendyn='Y')";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(dr_br_srno,0) from ah_dematreversal_backend)";
                lcSqlstring += " union ";
                lcSqlstring += " select a.pr_co_code, a.pr_br_code, a.pr_br_accsrno, a.pr_br_srno, a.pr_br_branch, a.pr_br_fullinst, a.pr_deliveryorder, tr_name, br_type, c.pr_roho_code, c.pr_rosho_code, c.pr_ro_cmpl";
                lcSqlstring += " , tr_date, a.pr_br_nobtimes,tr_quantity,trd_quantity, pr_ro_rmcode,a.pr_br_fromdate, a.pr_br_ex_code, a.pr_br_business, a.pr_br_sb_code";
                lcSqlstring += " from ah_primarydtl a ";
                lcSqlstring += " join ah_recorddtl c on c.pr_co_code = a.pr_co_code and c.pr_br_branch = a.pr_br_branch and a.pr_br_accsrno = c.pr_br_accsrno ";
                // Second source: delivery orders found in the sales DP ledger through
                // sp_sh_rlvnce. The transfer tables are still joined so that tr_name, tr_date and
                // the quantities come from them, and only tr_name DPWITHINSALE is kept.
                lcSqlstring += " LEFT join ah_sales_dp_lgr_hdr temp on sp_sh_rlvnce=pr_deliveryorder";
                lcSqlstring += " LEFT join ah_sales_dp_lgr_dtl on sp_sh_code=sp_shd_code";
                lcSqlstring += " LEFT join ah_transfer_hdr on tr_transferorderno=pr_deliveryorder LEFT join ah_transfer_dtl on tr_code=trd_code";
                lcSqlstring += " WHERE tr_name not in ('IRTCADIL','DEPOTRANSFER') and tr_name='DPWITHINSALE' ";
                lcSqlstring += " and (pr_deliveryorder <> '0' and pr_deliveryorder is not null) and upper(trim(nvl(sp_sh_rlvnce,'0'))) <> '0'";
                lcSqlstring += " and sp_sh_rlvnce = pr_deliveryorder";
                lcSqlstring += " and a.pr_co_code = :firmnumber and (a.pr_br_partialyn<>'Y' or a.pr_br_partialyn is null)" + tcDematsettlementfilter;
                lcSqlstring += " and (a.pr_br_sb_code in ('DEMAT','E-DEMAT') OR pr_br_business = 'CRTRN' )";
                lcSqlstring += " and (a.pr_br_stlgbasis='W' or a.pr_br_stlgbasis is null) " + lcAdvisorfilter + lcSubBranchhofilter;
                // The :internalcode condition is added here and in the next two selects only when
                // tcInternalcode has text; the first select never receives it. The binding step
                // adds the parameter under the same test, so placeholder and parameter always
                // appear together.
                if (!string.IsNullOrEmpty(tcInternalcode))
                {
                    lcSqlstring += " and trim(a.pr_int_npsno) = :internalcode";
                }
                lcSqlstring += " and (a.pr_tr_nature like 'ETI%' or a.pr_tr_nature like 'INT%' or a.pr_tr_nature like '%CLIENTCOLLATER%')";
                lcSqlstring += " and (nvl(pr_internalyn,'N') = 'Y' or trim(a.pr_int_npsno) is not null)";
                // In this select the status, cancel and date checks use the sales-ledger header
                // columns instead of the transfer ones.
                lcSqlstring += " and trim(nvl(sp_sh_status,'1')) = '0'";
                lcSqlstring += " and trim(nvl(sp_sh_cancel,'1')) = '0'";
                lcSqlstring += " and a.pr_br_fromdate >= sp_sh_date";
                lcSqlstring += " and a.pr_br_fromdate >= a.pr_br_executiondate";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(bh_srno,0) from ah_backend_hdr)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(br_srno,0) from ah_dmat_backendreversal)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_excluded)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_backenddemat where pr_hide_backendyn='Y')";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(dr_br_srno,0) from ah_dematreversal_backend)";
                lcSqlstring += " union ";
                lcSqlstring += " select a.pr_co_code, a.pr_br_code, a.pr_br_accsrno, a.pr_br_srno, a.pr_br_branch, a.pr_br_fullinst, a.pr_deliveryorder, tr_name, br_type, c.pr_roho_code, c.pr_rosho_code, c.pr_ro_cmpl";
                lcSqlstring += " , tr_date, a.pr_br_nobtimes,tr_quantity,trd_quantity, pr_ro_rmcode,a.pr_br_fromdate, a.pr_br_ex_code, a.pr_br_business, a.pr_br_sb_code";
                lcSqlstring += " from ah_primarydtl a ";
                lcSqlstring += " join ah_recorddtl c on c.pr_co_code = a.pr_co_code and c.pr_br_branch = a.pr_br_branch and a.pr_br_accsrno = c.pr_br_accsrno ";
                // Third source: ESOP entries from en_esc_hdr whose es_code equals the delivery
                // order, restricted to tr_name ESOPTRANSFER.
                lcSqlstring += " LEFT join en_esc_hdr temp on es_code=pr_deliveryorder";
                lcSqlstring += " LEFT join en_esc_dtl on es_code=esd_code";
                lcSqlstring += " LEFT join ah_transfer_hdr on tr_transferorderno=pr_deliveryorder LEFT join ah_transfer_dtl on tr_code=trd_code";
                lcSqlstring += " WHERE tr_name not in ('IRTCADIL','DEPOTRANSFER','DPWITHINSALE') and tr_name = 'ESOPTRANSFER'";
                lcSqlstring += " and (pr_deliveryorder <> '0' and pr_deliveryorder is not null) and upper(trim(nvl(es_code,'0'))) <> '0'";
                lcSqlstring += " and es_code = pr_deliveryorder";
                lcSqlstring += " and a.pr_co_code = :firmnumber and (a.pr_br_partialyn<>'Y' or a.pr_br_partialyn is null)";
                lcSqlstring += " and (a.pr_br_sb_code in ('DEMAT','E-DEMAT') OR pr_br_business = 'CRTRN' )";
                lcSqlstring += " and (a.pr_br_stlgbasis='W' or a.pr_br_stlgbasis is null) " + lcAdvisorfilter + lcSubBranchhofilter;
                if (!string.IsNullOrEmpty(tcInternalcode))
                {
                    lcSqlstring += " and trim(a.pr_int_npsno) = :internalcode";
                }
                lcSqlstring += " and (a.pr_tr_nature like 'ETI%' or a.pr_tr_nature like 'INT%' or a.pr_tr_nature like '%CLIENTCOLLATER%')";
                lcSqlstring += " and (nvl(pr_internalyn,'N') = 'Y' or trim(a.pr_int_npsno) is not null)";
                lcSqlstring += " and trim(nvl(es_status_flag,'1')) = '0'";
                lcSqlstring += " and trim(nvl(es_cancel_flag,'1')) = '0'";
                lcSqlstring += " and a.pr_br_fromdate >= es_date";
                lcSqlstring += " and a.pr_br_fromdate >= a.pr_br_executiondate";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(bh_srno,0) from ah_backend_hdr)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(br_srno,0) from ah_dmat_backendreversal)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_excluded)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_backenddemat where pr_hide_backendyn='Y')";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(dr_br_srno,0) from ah_dematreversal_backend)";
                lcSqlstring += " ) ";
                // The GROUP BY lists every selected column of the inner union, so it only merges
                // identical rows. The following UNION then adds the backend-demat rows and also
                // removes duplicates across both parts.
                lcSqlstring += " group by pr_co_code, pr_br_code, pr_br_accsrno, pr_br_srno, pr_br_branch, pr_br_fullinst, pr_deliveryorder, tr_name, br_type, pr_roho_code, pr_rosho_code, pr_ro_cmpl, tr_date, pr_br_nobtimes,pr_ro_rmcode,pr_br_fromdate,tr_quantity,trd_quantity, pr_br_ex_code, pr_br_business, pr_br_sb_code ";
                lcSqlstring += " union ";
                // Fourth source: starts from ah_prtbackenddemat_dtl and reaches the primary record
                // through a left join. tr_name is returned as an empty string, de_date is exposed
                // as tr_date, and pr_br_quantity fills both quantity columns so the column list
                // lines up with the other selects.
                lcSqlstring += " select a.pr_co_code, a.pr_br_code, a.pr_br_accsrno, a.pr_br_srno, a.pr_br_branch, a.pr_br_fullinst, a.pr_deliveryorder, '' tr_name, br_type, c.pr_roho_code, c.pr_rosho_code, c.pr_ro_cmpl";
                lcSqlstring += " , de_date tr_date, a.pr_br_nobtimes, pr_br_quantity tr_quantity, pr_br_quantity trd_quantity, pr_ro_rmcode,a.pr_br_fromdate pr_br_fromdate, a.pr_br_ex_code, a.pr_br_business, a.pr_br_sb_code";
                lcSqlstring += " from ah_prtbackenddemat_dtl p ";
                lcSqlstring += " join ah_recorddtl c on c.pr_co_code = p.pr_co_code and c.pr_br_branch = p.pr_br_branch and p.pr_br_accsrno = c.pr_br_accsrno ";
                lcSqlstring += " LEFT join ah_primarydtl a  on a.pr_co_code=p.pr_co_code and a.pr_br_code=p.pr_br_code and a.pr_br_branch=p.pr_br_branch and a.pr_br_srno=p.pr_br_srno";
                lcSqlstring += " LEFT join ah_de_dplgrbal_hdr temp on de_drfnumber=pr_deliveryorder";
                lcSqlstring += " WHERE trim(nvl(pr_deliveryorder,'0')) <> '0' ";
                // Rows need a blank transfer or DRF reference, a zero opening balance and a zero
                // de_irqty. A later condition also requires de_credit to equal de_debit plus
                // de_iqty.
                lcSqlstring += " and (nvl(de_trfdrfno,' ') =' ' or mp_deliveryorderno=' ') AND fd_trfcode=' ' and pr_obalance=0 and de_irqty=0 ";
                lcSqlstring += " and (de_drfnumber = pr_deliveryorder)";
                lcSqlstring += " and a.pr_co_code = :firmnumber and (a.pr_br_partialyn<>'Y' or a.pr_br_partialyn is null)";
                lcSqlstring += " and (a.pr_br_sb_code in ('DEMAT','E-DEMAT') OR pr_br_business = 'CRTRN' )";
                lcSqlstring += " and (a.pr_br_stlgbasis='W' or a.pr_br_stlgbasis is null) " + lcAdvisorfilter + lcSubBranchhofilter;
                if (!string.IsNullOrEmpty(tcInternalcode))
                {
                    lcSqlstring += " and trim(a.pr_int_npsno) = :internalcode";
                }
                lcSqlstring += " and (a.pr_tr_nature like 'ETI%' or a.pr_tr_nature like 'INT%' or a.pr_tr_nature like '%CLIENTCOLLATER%')";
                lcSqlstring += " and (nvl(pr_internalyn,'N') = 'Y' or trim(a.pr_int_npsno) is not null)";
                lcSqlstring += " and de_credit=(de_debit+de_iqty)";
                // Here the date test runs the other way: the ledger date must be on or after the
                // record's from-date.
                lcSqlstring += " and de_date >= pr_br_fromdate";
                lcSqlstring += " and trim(nvl(de_status_flag,'1')) = '0'";
                lcSqlstring += " and trim(nvl(de_cancel_flag,'1')) = '0'";
                lcSqlstring += " and a.pr_br_fromdate >= a.pr_br_executiondate";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(bh_srno,0) from ah_backend_hdr)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(br_srno,0) from ah_dmat_backendreversal)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_excluded)";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(pr_br_srno,0) from ah_primaryseries_backenddemat where pr_hide_backendyn='Y')";
                lcSqlstring += " and a.pr_br_srno not in (select nvl(dr_br_srno,0) from ah_dematreversal_backend)";

                Oracle.ManagedDataAccess.Client.OracleCommand loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlstring, loVelmera.gcConn);
                // Name binding is required because :firmnumber and the other placeholders repeat
                // across the selects. Positional binding would need one parameter per occurrence,
                // in text order.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber ?? string.Empty);
                // One hocN parameter is added per collected code, and a null code is bound as an
                // empty string.
                for (int i = 0; i < loHocodes.Count; i++)
                {
                    loCommand.Parameters.Add("hoc" + i, loHocodes[i] ?? string.Empty);
                }
                if (!string.IsNullOrEmpty(tcInternalcode))
                {
                    loCommand.Parameters.Add("internalcode", tcInternalcode);
                }
                // The adapter is stored on loVelmera.moDataadapter and replaces any adapter an
                // earlier call kept there.
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                int lnModifiedrecords = loVelmera.moDataadapter.Fill(loDTShortdeliverydemat);
                // An empty result returns null with code R1991, the same return value as a
                // failure. Callers must read gcErrormessage to tell "no rows" from an error.
                if ((loDTShortdeliverydemat.Rows.Count == 0))
                {
                    loVelmera.gcErrormessage = "R1991 : No records found.";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }

                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                // DefaultView.ToTable builds a new DataTable from the default view. No sort or
                // filter is set on it, so it holds the same rows as the filled table.
                return loDTShortdeliverydemat.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                #region Exception

                string lcLinenumber = string.Empty;
                // The catch block builds the error text from the exception message, the method
                // name and whatever the stack trace holds after the "linenumber" match. It logs
                // that text with the SQL built so far, closes the connection and returns null.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "linenumber"))
                {
                    if ((System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "linenumber").Index > 0))
                    {
                        lcLinenumber = System.Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("linenumber", 0) + 6));
                    }
                }
                loVelmera.gcErrormessage = "R6111 : " + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line Number :" + lcLinenumber;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "1002", lcSqlstring);
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                return null;
                #endregion

            }
        }
    }
}
