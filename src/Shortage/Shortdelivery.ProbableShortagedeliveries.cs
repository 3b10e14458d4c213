/*
 * Builds and runs one Oracle query for one exchange, book type and settlement. The query sums
 * outstanding obligation quantity (delqty) and delivered demat quantity per settlement, scrip, BP
 * id and names, keeps groups whose delqty is positive, then adds a composed "result" string to
 * each row. Input checks, a settlement check through loLdAddon, a financial-year lookup and the
 * latest login row come first; that row's authorisedby code picks the word spliced into each
 * result. Branch filter fragments are derived from loVelmera before the SQL is assembled, because
 * later pieces embed them. After the connection check, each exit closes gcConn if it is open, and
 * failures return null with the reason in gcErrormessage.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Data.SqlClient;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// tcNodelfilter, tcDematfilter and tcPoatomarketpayinsettlementfilter are pasted into
        /// WHERE clauses as they stand, so each must be blank or a complete fragment that starts
        /// with a connective such as "and". tcNodelfilter lands in both obligation legs (alias obl)
        /// and stock-movement legs (aliases stktrnd and benmst), so any column it names must
        /// resolve in both. tcDematfilter goes only into stock-movement legs, and the payin filter
        /// only into obligation legs. tnIncludeNonPoastocks of 1 or 2 appends one extra query part;
        /// other values add none.
        /// </summary>
        public DataTable ProbableShortagedeliveries(int tnAngleselection,int tnDatasessionid,string tcBackend,string tcMainstring, string tcSubstring,string tcExchangecode,string tcBooktypecode,int tnStartsettlement,string tcNodelfilter,
                                                    string tcPhysicalfilter,string tcDematfilter,Velmera.ldclasslibrary loVelmera,string tcSettlementfilter,LdAddon.ldclasslibrary loLdAddon, DateTime tdTransferdate, DateTime tdPayoutdate,
                                                    int tnIncludemarginqty,string tcNbfcfirm,int tnIncludeNonPoastocks,int tnMarketHoursPayin, string tcPoatomarketpayinsettlementfilter)
        {
            string lcSqlstring = null;
            DataTable tbl;
            // Holds the latest login row; a result column is added to it later.
            DataTable loChilkatresult;
            string lcAuthorizedby, lcBranchho, lcBrancheshoandsubbranches, lcBeneficiaryaccno;


            try
            {
                // When the connection is not open the method returns at once without closing it;
                // every later exit closes gcConn if it is still open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = Velmera.constants.connection;
                    return null;
                }


                // A 32-bit process on a 64-bit OS is rejected before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = Velmera.constants.os64notsupported;
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                            loVelmera.gcConn.Close();
                        return null;
                    }

                }
                // The four checks return on the first failure, so the message names only the first
                // missing filter. A whitespace-only value passes because only null and empty are
                // rejected.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {
                    loVelmera.gcErrormessage = Velmera.constants.settlementfilternullorempty;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(tcNodelfilter))
                {
                    loVelmera.gcErrormessage = Velmera.constants.nodelfilternullorempty;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(tcPhysicalfilter))
                {
                    loVelmera.gcErrormessage = Velmera.constants.physicalfilternullorempty;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(tcDematfilter))
                {
                    loVelmera.gcErrormessage = Velmera.constants.dematfilternullorempty;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                DataTable oltbl = new DataTable();
                // Called for the start settlement with DateTime.Now. Success is read from
                // gcErrormessage, which must afterwards start with "OK" or the method returns
                // null.
                oltbl = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcBooktypecode, tnStartsettlement, DateTime.Now, loVelmera);
                // A message shorter than two characters makes Substring throw, and a null message
                // throws too; both end in the catch block with logging instead of this plain
                // return. No new message is set here, so the caller sees the callee's text.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }


                tbl = new DataTable();

                lcSqlstring = string.Empty;
                // Only whether the firm has a financial-year row with issystem=1 matters; with no
                // row the method stops with the financialyearnot message.
                lcSqlstring += "select f_name as financialyear,NumConvert(financial_lock) as financiallock from financialsystemmaster where issystem=1";
                lcSqlstring = lcSqlstring + " and firmnumber='" + loVelmera.gcFirmnumber + @"'";

                // moDataadapter is a field on loVelmera and is replaced for each query, so after
                // the call it holds the adapter of the last query run.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(tbl);
                if (tbl.Rows.Count == 0)
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    loVelmera.gcErrormessage = Velmera.constants.financialyearnot;
                    return null;
                }


                loChilkatresult = new DataTable();

                lcSqlstring = "";
                // The inner query orders the firm's login rows for the current financial year
                // whose F_NAME contains "Login" by F_NAME descending, and the outer rownum=1 keeps
                // the first of them. rownum must sit outside the ordered subquery, because in the
                // same query Oracle numbers rows before sorting.
                lcSqlstring += @"select * from (
                                select F_NAME as logintime,F_AUTHORISEDBY as authorisedby
                                from loginmaster
                                where (firmnumber='" + loVelmera.gcFirmnumber + @"') and (F_NAME like '%Login%') and  (financialyear='" + loVelmera.gcFinancialyear + @"')
                                order by f_name desc)
                                where rownum=1";


                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loChilkatresult);
                // With no matching login row the method stops. The row kept here is also the one
                // whose result cell is later read as a template.
                if (loChilkatresult.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = Velmera.constants.loginnotpresent;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                //F_AUTHORISEDBY 
                lcAuthorizedby = string.Empty;
                // A null authorisedby counts as 0 and falls to INVESTOR. Code 5 gives BROKER,
                // codes 2, 6, 7, 10 and 11 give AUTHORISER, and any other code gives INVESTOR. A
                // negative stored value makes Convert.ToUInt32 throw into the catch block. The
                // chosen word is spliced after every field of the result string.
                switch (loChilkatresult.Rows[0].IsNull("authorisedby") ? 0 : Convert.ToUInt32(loChilkatresult.Rows[0]["authorisedby"]))
                {
                    case 5:
                        lcAuthorizedby = "BROKER";
                        break;

                    case 6:
                    case 10:
                    case 11:
                        lcAuthorizedby = "AUTHORISER";
                        break;
                    case 2:
                        lcAuthorizedby = "AUTHORISER";
                        break;
                    case 7:
                        lcAuthorizedby = "AUTHORISER";
                        break;

                    default:
                        lcAuthorizedby = "INVESTOR";
                        break;

                }
                // All three fragments start empty, so for a branch id not starting with "B", or
                // for exactly B0001, they add nothing to the SQL.
                lcBranchho = string.Empty;
                lcBrancheshoandsubbranches = string.Empty;
                lcBeneficiaryaccno = string.Empty;
                // Substring(0, 1) needs at least one character in gcBranchid; otherwise it throws
                // into the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "B")
                {

                    if (loVelmera.gcBranchid != "B0001")
                    {
                        // With gnSubho set to 1 the fragments list the codes in gaSubbranchho;
                        // otherwise they restrict to the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i;
                            // lcBranchho is for stock-movement rows and lcBeneficiaryaccno extends
                            // beneficiarymaster join conditions; the loop builds both in step from
                            // the same codes. For {"X","Y",""} it writes the condition for X, then
                            // " or " because "Y" is not blank, then the condition for Y, then ")"
                            // on meeting the blank entry, and stops. The closing parenthesis is
                            // written only when a blank entry follows a code, so the array is
                            // expected to end with one. Entries after the first blank are ignored.
                            lcBranchho = " and (";
                            lcBeneficiaryaccno = " and (";
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {

                                lcBranchho = lcBranchho + " (stktrnd.firmnumber='" + loVelmera.gaSubbranchho[i] + @"')";
                                lcBeneficiaryaccno = lcBeneficiaryaccno + " (F_benbranchaccno='" + loVelmera.gaSubbranchho[i] + @"')";
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchho = lcBranchho + @" or ";
                                        lcBeneficiaryaccno = lcBeneficiaryaccno + @" or ";
                                    }
                                    else
                                    {
                                        lcBranchho = lcBranchho + ")";
                                        lcBeneficiaryaccno = lcBeneficiaryaccno + ")";
                                        break;
                                    }
                                }
                            }

                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1
                                || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {


                                i = 0;
                                lcBrancheshoandsubbranches += "(";
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {

                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_familycode='" + loVelmera.gaSubbranchcode[i] + @"') or";

                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_sfamilycode='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_DEALERCODE='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }

                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (f_dealercodecur='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_DEALERCODE='" + loVelmera.gaSubbranchcode[i] + @"') or (f_dealercodecur='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_landlordcode='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_branchid='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }
                                    else
                                    {
                                        lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + " (F_RELATIONSHIPMGR='" + loVelmera.gaSubbranchcode[i] + @"') or";
                                    }




                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + @" ";
                                        }
                                        else
                                        {
                                            lcBrancheshoandsubbranches = lcBrancheshoandsubbranches + ")";
                                            break;
                                        }
                                    }
                                }




                            }


                        }
                        else
                        {

                            // Single-branch case: one firm-number condition for stock movements
                            // and one beneficiary-branch condition for the joins, both on
                            // gcBranchcode.
                            lcBranchho = " and (stktrnd.firmnumber='" + loVelmera.gcBranchcode + @"') ";
                            lcBeneficiaryaccno = " and (F_benbranchaccno='" + loVelmera.gcBranchcode + @"') ";


                        }

                    }


                }

                DataTable oltbl1 = new DataTable();

                lcSqlstring = string.Empty;
                // Part A: the outer select groups the legs of the derived table systemmaster by
                // settlement, scrip, BP id, BP name, scrip name and cusip number, and takes ABS of
                // each summed quantity. Its aliases delqty, demat and phy name the columns of the
                // whole UNION ALL result, which is why the code after the fill reads demat and not
                // demat_qty.
                lcSqlstring += @"select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)) as delqty,
                                ABS(SUM(systemmaster.demat_qty)) as demat,ABS(SUM(systemmaster.phy_qty)) as phy from (";
                lcSqlstring = lcSqlstring + " ";
                // Leg A1: the outstanding quantity per obligation row is clobqty + obqty +
                // marginqty + captialbenifitqty − deliveredqty − poatomarketpendingqty, with nulls
                // as 0; for example 100 + 0 + 20 + 0 − 30 − 10 gives 80. Scrip and DP rows are
                // matched on trimmed codes. The piece ends inside the beneficiarymaster ON clause,
                // and the next piece closes it.
                lcSqlstring = lcSqlstring + @" select obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)+NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0)-NVL(obl.poatomarketpendingqty,0)) as delqty,
0 as demat_qty,
0 as phy_qty
  from obligationmktmaster obl
inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
                                inner join dpmaster dp on (trim(dp.bpid)=trim(obl.bpid) and trim(obl.bpblno)=trim(dp.bpblno))

                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)   ";

                // The blocks split at an open beneficiarymaster ON clause so that
                // lcBeneficiaryaccno can be appended there in the blocks that use it. Here nothing
                // is appended, so the join matches on account number alone. The order of these
                // concatenations carries the parentheses the SQL depends on.
                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                // The settlement subquery and the WHERE both pin exchange, book type and
                // tnStartsettlement, so only that settlement contributes. A DP counts when dptype
                // is 2, or when dptype is 1 and the beneficiary's state registration number
                // differs from the firm number; a missing left-joined beneficiary yields null and
                // fails that test. The four non-zero differences drop rows in which every quantity
                // equals deliveredqty. A null bpcashorderqty or marketdealfor also fails its <>
                // test, so such rows drop out.
                lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
                                and (DP.dptype=2  or (dp.dptype=1 and beneficiarymaster.f_stateregistrationnumber<>'" + loVelmera.gcFirmnumber + @"'))

                                " + tcNodelfilter + @"
                                and obl.scripcode not like 'ZATRADE-%' 
                                and dp.recordtype<>15

and obl.bpcashorderqty!=1

and obl.marketdealfor<>'BENEFICIARY'

                                and (ABS(NVL(obl.clobqty,0)-NVL(obl.deliveredqty,0))<>0 
or 
 ABS(NVL(obl.obqty,0)-NVL(obl.deliveredqty,0))<>0 
or
 ABS(NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0))<>0 
 or 
 ABS(NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0))<>0
 )
and ABS(NVL(obl.deliveredqty,0))>=0
 
 " + tcPoatomarketpayinsettlementfilter + @"


  group by obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber
                                union all 
                                 select obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)+NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0)-NVL(obl.poatomarketpendingqty,0)) as delqty,
0 as demat_qty,
0 as phy_qty
  from obligationmktmaster obl
inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
                                inner join dpmaster dp on (trim(dp.bpid)=trim(obl.bpid) and trim(obl.bpblno)=trim(dp.bpblno))

                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";




                // Leg A2 uses A1's quantity formula for beneficiaries whose personsegmentmaster
                // row has F_SEGMENT '0002', without the difference test or the payin filter. The
                // WHERE on the left-joined segment table drops accounts that have no segment row.
                lcSqlstring = lcSqlstring + @")
left join familymaster
                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                lcSqlstring = lcSqlstring + @"

left join personsegmentmaster on (personsegmentmaster.accountno=beneficiarymaster.accountno) inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
                                and (DP.dptype=2  or (dp.dptype=1 and beneficiarymaster.f_stateregistrationnumber<>'" + loVelmera.gcFirmnumber + @"'))

                                " + tcNodelfilter + @"
                                and obl.scripcode not like 'ZATRADE-%' 
                                and dp.recordtype<>15

and obl.bpcashorderqty!=1

and obl.marketdealfor<>'BENEFICIARY'
and personsegmentmaster.F_SEGMENT='0002'
  group by obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber";




                lcSqlstring = lcSqlstring + " union all ";
                // Leg A3 contributes delivered quantity as demat_qty, with delqty and phy_qty at
                // 0, for rows with deliveredqty of at least 0 and margin and capital-benefit
                // quantities of at most 0, with nulls as 0.
                lcSqlstring = lcSqlstring + @"select obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
                                inner join dpmaster dp on (trim(dp.bpid)=trim(obl.bpid) and trim(obl.bpblno)=trim(dp.bpblno))

                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";



                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                // The derived table is built from f_stockmovementdaybooklog joined to its order
                // log. Its beneficiarymaster join is where lcBeneficiaryaccno lands, extending
                // that ON clause with the branch condition.
                lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE  from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno) " + lcBeneficiaryaccno;


                lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";

                // Closes the derived table under the name F_STOCKMOVEMENTDAYBOOKLOG and left-joins
                // it on scrip, settlement, BP id, DP type 2, firm number and a description
                // containing "Demat Delivery". Being a left join, it does not remove obligation
                // rows.
                lcSqlstring = lcSqlstring + ") F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
                                and obl.scripcode not like 'ZATRADE-%' 
                                and (DP.dptype=2  or (dp.dptype=1 and beneficiarymaster.f_stateregistrationnumber<>'" + loVelmera.gcFirmnumber + @"'))

                                " + tcNodelfilter + @"
and obl.bpcashorderqty!=1


                        and nvl(obl.deliveredqty,0)>=0
                        and nvl(obl.marginqty,0)<=0
                        and nvl(obl.captialbenifitqty,0)<=0

and dp.recordtype<>15
and obl.marketdealfor<>'BENEFICIARY'

    


  group by obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber ";



                lcSqlstring = lcSqlstring + " union all ";
                // Leg A4 is leg A3 limited to personsegmentmaster F_SEGMENT '0002'.
                lcSqlstring = lcSqlstring + @"select obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) )
                                inner join dpmaster dp on (trim(dp.bpid)=trim(obl.bpid) and trim(obl.bpblno)=trim(dp.bpblno))

                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";



                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                lcSqlstring = lcSqlstring + @"

left join personsegmentmaster on (personsegmentmaster.accountno=beneficiarymaster.accountno) inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)

left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno) " + lcBeneficiaryaccno;


                // After the UNION ALL in this piece, leg A5 reads F_STOCKMOVEMENTDAYBOOKLOG as
                // stktrnd and sums positive F_QTY as demat_qty, with BP id and name from DPMASTER.
                // The stktrnd alias is what lcBranchho refers to, and lcBeneficiaryaccno again
                // extends the benmst join.
                lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) 
 
 
 ) F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and (DP.dptype=2  or (dp.dptype=1 and beneficiarymaster.f_stateregistrationnumber<>'" + loVelmera.gcFirmnumber + @"'))

                                " + tcNodelfilter + @"
and obl.bpcashorderqty!=1


                     and nvl(obl.deliveredqty,0)>=0                        

                        and nvl(obl.marginqty,0)<=0
                        and nvl(obl.captialbenifitqty,0)<=0


and personsegmentmaster.f_segment='0002'
and dp.recordtype<>15
and obl.marketdealfor<>'BENEFICIARY'
  group by obl.settlementno,obl.scripcode,dp.bpid,dp.bpname,scrip.scripname,scrip.cusipnumber 
                        UNION ALL 
 select stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty 
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid ) 
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)


LEFT JOIN DPMASTER dpm ON (dpm.bpblno=stktrnd.F_BPBLNO and dpm.bpid=stktrnd.F_BPID)   
LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;


                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                // The window keeps movements whose settlement trade date runs from the start
                // settlement's trade date up to payout − (transfer − payout). With transfer two
                // days after payout, the bound is two days before payout; with equal dates it is
                // the payout date. Dates are written as "dd MMM yyyy" in the current culture and
                // read by Oracle's 'dd mon yyyy', so the month abbreviations must match the
                // session language. Description filters drop Payout, issue, Account Opening,
                // header, trailer, Export, Import, Cr.Void, Demat Delivery and Bonus(Demat)
                // entries.
                lcSqlstring = lcSqlstring + @"

inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE     /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'  */
          NVL(stktrnd.F_QTY,0)>0  
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))

AND   trn_desc not like '%Payout%'

and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 
 
AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/


AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
AND stktrnd.trn_desc not like '%Demat Delivery%' " + lcBranchho + @" 
 " + tcDematfilter + @"

 and stktrnd.F_scripcode not like 'ZATRADE-%' 
 and trn_lowleveldesc not like 'Bonus(Demat)%'
AND  DPM.dptype = 2
GROUP BY stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber



                union all
                 select 
stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty 
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE) 

LEFT JOIN DPMASTER dpm ON (dpm.bpblno=stktrnd.F_BPBLNO and dpm.bpid=stktrnd.F_BPID)   
LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber)";

                // Leg A6 repeats A5's sum for accounts with personsegmentmaster f_segment '0003';
                // A5 itself has no segment condition.
                lcSqlstring = lcSqlstring + @"

inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE     /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   */
          NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'


and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */

and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
              /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%'  
and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%'  

AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
               AND stktrnd.trn_desc not like '%Demat Delivery%' " + lcBranchho + @" 
   "+ tcDematfilter + @"
and personsegmentmaster.f_segment='0003' 

  and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
AND  DPm.dptype = 2
GROUP BY stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber




                union all

                 select 
 stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid ) 
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)


LEFT JOIN DPMASTER dpm ON (dpm.bpblno=stktrnd.F_BPBLNO and dpm.bpid=stktrnd.F_BPID)   
LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber)";

                // Leg A7 repeats the sum for segment '0002' and then closes the derived table.
                // Rows with a null scrip code, which a SCRIPMASTER miss in the left join produces,
                // are removed.
                lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE  /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   */
          NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'
and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
              /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%'  
and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 

AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' 
AND stktrnd.f_filterqty<>0  AND stktrnd.trn_desc not like '%Demat Delivery%' 
and personsegmentmaster.f_segment='0002' " + lcBranchho + @" 

   " + tcDematfilter + @" and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
AND  DPm.dptype = 2
GROUP BY stktrnd.settlementno,scrip.scripcode,dpm.bpid,dpm.bpname,scrip.scripname,scrip.cusipnumber
                         ) systemmaster

 
                        where systemmaster.scripcode is not null ";


                // HAVING keeps groups whose summed delqty, before ABS, is above zero, so a group
                // with only delivered or moved quantity never appears. Legs giving delqty 80, 0, 0
                // and demat 30 and 10 yield one row with delqty 80 and demat 40.
                lcSqlstring = lcSqlstring + @"
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber having sum(nvl(systemmaster.delqty,0))>0
                    ";

                // Part B covers beneficiaries whose F_STATEREGISTRATIONNUMBER equals the firm
                // number, and takes BP id and name from beneficiarymaster with no DPMASTER join.
                // Leg B1 applies A1's formula and difference test to categories other than '0040'.
                lcSqlstring = lcSqlstring + @"
                    union all

                    select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)),ABS(SUM(systemmaster.demat_qty)),ABS(SUM(systemmaster.phy_qty)) from (
                    select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)+NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0)-NVL(obl.poatomarketpendingqty,0)) as delqty,
                    0 as demat_qty,
                    0 as phy_qty
                  from obligationmktmaster obl
                                inner join scripmaster scrip 
                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";


                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno  and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'

" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%'  " +

tcPoatomarketpayinsettlementfilter + @"

and (ABS(NVL(obl.clobqty,0)-NVL(obl.deliveredqty,0))<>0 
or 
 ABS(NVL(obl.obqty,0)-NVL(obl.deliveredqty,0))<>0 
or
 ABS(NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0))<>0 
 or 
 ABS(NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0))<>0
 )
and ABS(NVL(obl.deliveredqty,0))>=0

  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber
                                union all 
                                 select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)+NVL(obl.captialbenifitqty,0)-NVL(obl.deliveredqty,0)-NVL(obl.poatomarketpendingqty,0)) as delqty,
                        0 as demat_qty,
                        0 as phy_qty
                      from obligationmktmaster obl
                                inner join scripmaster scrip 

                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno) ";


                // Leg B2 covers category '0040', without the difference test or
                // tcPoatomarketpayinsettlementfilter.
                lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)
                                

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE  from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE='0040'
" + tcNodelfilter + @"

and obl.scripcode not like 'ZATRADE-%' 

  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber";




                lcSqlstring = lcSqlstring + " union all ";
                // Leg B3 sums delivered quantity as demat for categories other than '0040' where
                // bpcashorderqty equals 1, the reverse of part A's bpcashorderqty != 1.
                lcSqlstring = lcSqlstring + @"select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
 
                              left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)    ";


                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE  from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno) " + lcBeneficiaryaccno;


                lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";
  
                lcSqlstring = lcSqlstring + ") F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'
                        and nvl(obl.deliveredqty,0)>=0                        

                        and nvl(obl.marginqty,0)<=0
                        and nvl(obl.captialbenifitqty,0)<=0



" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 
and obl.bpcashorderqty=1

  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber 



                union all 
                select 
                        obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
 
                              left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)   ";

                lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";


                lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE  from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno) " + lcBeneficiaryaccno;


                lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";
                // After the UNION ALL in this piece, leg B5 sums stock movements for the firm's
                // own beneficiaries outside category '0040'. It places tcNodelfilter where part
                // A's stock legs put lcBranchho and tcDematfilter.
                lcSqlstring = lcSqlstring + @" ) F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'
                        and nvl(obl.deliveredqty,0)>=0                        

                        and nvl(obl.marginqty,0)<=0
                        and nvl(obl.captialbenifitqty,0)<=0


--and (obl.isoldffd='03' or obl.isoldffd='07')

" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 
and obl.bpcashorderqty=1

  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber 
                        UNION ALL 

                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)


LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                // benmst comes from a left join, but the WHERE tests on
                // benmst.F_STATEREGISTRATIONNUMBER drop movements without a matching beneficiary.
                // The branch condition that lcBeneficiaryaccno adds to that join therefore ends up
                // excluding other branches' movements.
                lcSqlstring = lcSqlstring + @"

inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE      stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0  
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'


and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */

and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
                AND stktrnd.trn_desc not like '%Demat Delivery%' 
                " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber
                union all

                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)


LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                // Leg B6 limits B5's conditions to personsegmentmaster f_segment '0002' and adds
                // lcBranchho.
                lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'


and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%'  
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' 
AND stktrnd.f_filterqty<>0  
           AND stktrnd.trn_desc not like '%Demat Delivery%' 
            " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
--and benmst.f_memtype='04' 
and personsegmentmaster.f_segment='0002' 
    " + lcBranchho + @" 
AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber

union all
                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid ) 
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)


LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber)";

                // Leg B7 takes members whose f_memtype is not '04' and whose segment is not
                // '0002'. A null in either fails <>, so accounts without a segment row are left
                // out. The piece then closes the derived table.
                lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'
and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' 
AND stktrnd.f_filterqty<>0 
               AND stktrnd.trn_desc not like '%Demat Delivery%' " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'

and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
and benmst.f_memtype<>'04' 
and personsegmentmaster.f_segment<>'0002' " + lcBranchho + @" 


AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber
                        ) systemmaster

--left join beneficiarymaster on (beneficiarymaster.accountno=systemmaster.beneficiaryaccno and beneficiarymaster.f_stateregistrationnumber='" + loVelmera.gcFirmnumber + @"')
                        where systemmaster.scripcode is not null ";

                // Part B's branch filter acts on the aggregated rows. In the list case, lcBranchho
                // is reused with stktrnd.firmnumber renamed to systemmaster.bpid, so the
                // sub-branch codes are matched against BP ids; otherwise bpid must equal
                // gcBranchcode. B0001 is not exempt here and gets the bpid condition when gnSubho
                // is not 1. Part A gets no outer filter of this kind.
                if (loVelmera.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loVelmera.gnSubho == 1)
                    {
                        lcSqlstring += lcBranchho.Replace("stktrnd.firmnumber", "systemmaster.bpid");
                    }
                    else
                    {
                        lcSqlstring += " and systemmaster.bpid ='" + loVelmera.gcBranchcode + "' ";
                    }
                }
                // Part B uses the same positive-delqty HAVING as part A, applied after the branch
                // filter.
                lcSqlstring = lcSqlstring + @"
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber having sum(nvl(systemmaster.delqty,0))>0
";



                // Option 1 appends part C, whose delqty leaves out captialbenifitqty and
                // poatomarketpendingqty: clobqty + obqty + marginqty − deliveredqty, for example
                // 100 + 0 + 20 − 30 = 90.
                if (tnIncludeNonPoastocks == 1)
                {


                    // Leg C1 follows B1 with the shorter formula and a three-way difference test
                    // that no longer checks the capital-benefit quantity.
                    lcSqlstring = lcSqlstring + @"
                    union all
                    select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)),ABS(SUM(systemmaster.demat_qty)),ABS(SUM(systemmaster.phy_qty)) from (
                  select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0)) as delqty,
                    0 as demat_qty,
                    0 as phy_qty
                  from obligationmktmaster obl
                                inner join scripmaster scrip 

                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno) ";


                    lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno  and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'

" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 

and (ABS(NVL(obl.clobqty,0)-NVL(obl.deliveredqty,0))<>0 
or 
 ABS(NVL(obl.obqty,0)-NVL(obl.deliveredqty,0))<>0 
or
 ABS(NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0))<>0 
 ) 

 " + tcPoatomarketpayinsettlementfilter + @"
and ABS(NVL(obl.deliveredqty,0))>=0 
 
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber
                                union all 
                                 select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0)) as delqty,
                        0 as demat_qty,
                        0 as phy_qty
                      from obligationmktmaster obl
                                inner join scripmaster scrip 

                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno) ";


                    lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    // Leg C2 is the category '0040' leg, limited to segment '0002'.
                    lcSqlstring = lcSqlstring + @"

left join personsegmentmaster on (personsegmentmaster.accountno=beneficiarymaster.accountno) inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE  from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE='0040'
" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 
and personsegmentmaster.f_segment='0002'
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber";




                    lcSqlstring = lcSqlstring + " union all ";
                    // Leg C3 sums delivered quantity for rows with deliveredqty ≥ 0 and marginqty
                    // ≤ 0. Unlike B3, it tests neither the capital-benefit quantity nor
                    // bpcashorderqty.
                    lcSqlstring = lcSqlstring + @"select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
 
                              left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)   ";


                    lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate, settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno)  " + lcBeneficiaryaccno;


                    lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";
                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + ") F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"')  

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'
and obl.scripcode not like 'ZATRADE-%' 
                        and nvl(obl.deliveredqty,0)>=0                        
                        and nvl(obl.marginqty,0)<=0
and  obl.settlementno=" + tnStartsettlement + @"


" + tcNodelfilter + @"
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber 

  


                union all 
                select 
                        obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
 
                              left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)    ";


                    lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno) " + lcBeneficiaryaccno;


                    lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";
                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + ") F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'
and obl.scripcode not like 'ZATRADE-%' 
                        and nvl(obl.deliveredqty,0)>=0                        
                        and nvl(obl.marginqty,0)<=0


--NW                     and obl.isoldffd='05' and obl.settlementno=" + tnStartsettlement + @"


" + tcNodelfilter + @"
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber 
  ";

                    // Leg C5 sums stock movements for the firm's own beneficiaries outside
                    // category '0040' in segment '0002', with lcBranchho and tcDematfilter.
                    lcSqlstring = lcSqlstring + @"
                        UNION ALL 

                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    lcSqlstring = lcSqlstring + @"

inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE     /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'  */
          NVL(stktrnd.F_QTY,0)>0  
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))

AND   trn_desc not like '%Payout%'

and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
 and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
               AND stktrnd.trn_desc not like '%Demat Delivery%' " + lcBranchho + @" 
   " + tcDematfilter + @"
 and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
 and personsegmentmaster.f_segment='0002' 
  
AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber




                union all

                 select 
stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    // Leg C6 writes its settlement joins in the order sm1, then sm; with inner
                    // joins this gives the same rows. It takes f_memtype not '04' with segment not
                    // '0002'.
                    lcSqlstring = lcSqlstring + @" inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
WHERE    /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   */
          NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'

and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
 and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%'  
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' 
AND stktrnd.f_filterqty<>0 
              AND stktrnd.trn_desc not like '%Demat Delivery%' 
              " + tcNodelfilter + @"
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
and benmst.f_memtype<>'04' 
and personsegmentmaster.f_segment<>'0002' " + lcBranchho + @" 
 
 and stktrnd.F_scripcode not like 'ZATRADE-%' 
    and trn_lowleveldesc not like 'Bonus(Demat)%' AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber

 
                union all

                 select 
 stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd    
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  
left join systemmaster s on (s.firmnumber=stktrnd.firmnumber and s.settlementno=stktrnd.settlementno and s.scripcode=stktrnd.F_SCRIPCODE)

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    // Leg C7 is segment '0002' with tcNodelfilter and lcBranchho. It has no
                    // stktrnd.firmnumber condition, so movements of any firm count as long as the
                    // beneficiary's state registration number matches.
                    lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE     /* stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   */
          NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'
and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
 and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.f_filterqty<>0 
               AND stktrnd.trn_desc not like '%Demat Delivery%' 
               " + tcNodelfilter + @"
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
 and personsegmentmaster.f_segment='0002' " + lcBranchho + @" 

 and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%' AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber
                        ) systemmaster

--left join beneficiarymaster on (beneficiarymaster.accountno=systemmaster.beneficiaryaccno and beneficiarymaster.f_stateregistrationnumber='" + loVelmera.gcFirmnumber + @"')
                        where systemmaster.scripcode is not null 
";
                    // Part C uses the same outer branch filter as part B.
                    if (loVelmera.gcBranchid.Substring(0, 1) == "B")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            lcSqlstring += lcBranchho.Replace("stktrnd.firmnumber", "systemmaster.bpid");
                        }
                        else
                        {
                            lcSqlstring += " and systemmaster.bpid ='" + loVelmera.gcBranchcode + "' ";
                        }
                    }

                    // Part C also drops ZATRADE- scrip codes at group level before its
                    // positive-delqty HAVING.
                    lcSqlstring = lcSqlstring + @"

and  systemmaster.scripcode not like 'ZATRADE-%'
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber having sum(nvl(systemmaster.delqty,0))>0";

                }


                // Option 2 appends part D: three parenthesised selects, each filtering inner rows
                // on positive delqty before grouping instead of with HAVING. ABS is applied only
                // to delqty here, so demat and physical sums keep their sign.
                if (tnIncludeNonPoastocks == 2)
                {


                    // The first select, marked margin in the SQL, groups C1-style obligation rows
                    // for the firm's own beneficiaries outside category '0040'.
                    lcSqlstring = lcSqlstring + @"
                    union all
                    select * from (
                    ----margin
select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)) as delqty,SUM(systemmaster.demat_qty) as demat_qty,SUM(systemmaster.phy_qty) as phy_qty from (

	
                    ----margin
                  
                    select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0)) as delqty,
                    0 as demat_qty,
                    0 as phy_qty
                  from obligationmktmaster obl
                                inner join scripmaster scrip 

                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";


                    lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno  and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'

" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 

and (ABS(NVL(obl.clobqty,0)-NVL(obl.deliveredqty,0))<>0 
or 
 ABS(NVL(obl.obqty,0)-NVL(obl.deliveredqty,0))<>0 
or
 ABS(NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0))<>0 
 ) 

 " + tcPoatomarketpayinsettlementfilter + @"
and ABS(NVL(obl.deliveredqty,0))>=0 
 
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber
  
   )systemmaster
                        where systemmaster.scripcode is not null ";

                    // With tnIncludemarginqty at 0, rows of this select must also have zero or
                    // null demat and physical quantities.
                    if (tnIncludemarginqty == 0)
                    {
                        lcSqlstring = lcSqlstring + @"
                    ---settlement,scripcode,bpid,bpnamescripname,cusipnumber,
                    and (NVL(systemmaster.demat_qty,0)=0 and NVL(systemmaster.phy_qty,0)=0)";
                    }

                    // The filter works on inner rows before GROUP BY: inner rows with delqty 50
                    // and −20 keep only the 50, where a HAVING on the sum would see 30.
                    lcSqlstring = lcSqlstring + @"
                    and nvl(systemmaster.delqty,0)>0
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber)
";



                    // The second select, marked payin in the SQL, uses the same obligation leg and
                    // row filter; the tnIncludemarginqty condition is not applied to it.
                    lcSqlstring = lcSqlstring + @"
                    union all
                    select * from (
                    ---poato mkt,non margin & margin payin
select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)) as delqty,SUM(systemmaster.demat_qty) as demat_qty,SUM(systemmaster.phy_qty) as phy_qty from (

	
                  
                    select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME bpname,scrip.scripname,scrip.cusipnumber,SUM(NVL(obl.clobqty,0)+NVL(obl.obqty,0)+NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0)) as delqty,
                    0 as demat_qty,
                    0 as phy_qty
                  from obligationmktmaster obl
                                inner join scripmaster scrip 

                                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                                )
                                left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)  ";


                    lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate,settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'   and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno  and s.settlementno=" + tnStartsettlement + @")
                                
                                where  obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'

" + tcNodelfilter + @"
and obl.scripcode not like 'ZATRADE-%' 

and (ABS(NVL(obl.clobqty,0)-NVL(obl.deliveredqty,0))<>0 
or 
 ABS(NVL(obl.obqty,0)-NVL(obl.deliveredqty,0))<>0 
or
 ABS(NVL(obl.marginqty,0)-NVL(obl.deliveredqty,0))<>0 
 ) 

 " + tcPoatomarketpayinsettlementfilter + @"
and ABS(NVL(obl.deliveredqty,0))>=0 
    
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber
  
   )systemmaster
                        where systemmaster.scripcode is not null ";


                    lcSqlstring = lcSqlstring + @"
                    and nvl(systemmaster.delqty,0)>0
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber)
                    
";


                    lcSqlstring = lcSqlstring + " union all ";

                    // The third select nests two levels. An inner grouping of delivered quantity
                    // (delqty 0) is followed by stock-movement legs inside the same outer derived
                    // table, and all of it is regrouped with ABS on each sum. The outer select
                    // also requires positive delqty on each inner row.
                    lcSqlstring = lcSqlstring + @"
                    select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)),ABS(SUM(systemmaster.demat_qty)),ABS(SUM(systemmaster.phy_qty)) from (
                    ----demat delivery
select systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber,ABS(SUM(systemmaster.delqty)) as delqty,SUM(systemmaster.demat_qty) as demat_qty,SUM(systemmaster.phy_qty) as phy_qty from (

	
                    select obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME bpname,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(NVL(obl.deliveredqty,0)) as demat_qty,0 as phy_qty from obligationmktmaster obl
                                inner join scripmaster scrip 

                                on (trim(scrip.scripcode)=trim(obl.scripcode) 
                                )
 
                              left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(obl.beneficiaryaccno)    ";


                    lcSqlstring = lcSqlstring + @") 

left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + @"

inner join (select settlementno,tradedate, settlementtype,case settlementtype when 'N' then '17' else '18' end as F_DOCUMENTYYPE from settlementmaster
                                where  exchangecode='" + tcExchangecode + "' and booktypecode='" + tcBooktypecode + @"'  and settlementno=" + tnStartsettlement + @") s
 on (s.settlementno=obl.settlementno and s.settlementno=" + tnStartsettlement + @")

 left join 
 (
select f_stockmovementdaybooklog.*,f_stockmovementorderlog.f_dptype,F_AMOUNT from f_stockmovementdaybooklog
inner join f_stockmovementorderlog on (f_stockmovementorderlog.f_orderid=f_stockmovementdaybooklog.f_orderid and f_stockmovementorderlog.firmnumber=f_stockmovementdaybooklog.firmnumber)
 left join beneficiarymaster on (trim(beneficiarymaster.accountno)=trim(F_STOCKMOVEMENTORDERLOG.F_benaccno)  " + lcBeneficiaryaccno;


                    lcSqlstring = lcSqlstring + @") left join familymaster
                                                on (familymaster.f_familycode=beneficiarymaster.f_family
                                                and familymaster.firmnumber=beneficiarymaster.firmnumber) ";
                    lcSqlstring = lcSqlstring + " left join persondetail on (beneficiarymaster.f_stateregistrationnumber=persondetail.firmnumber) ";

                    lcSqlstring = lcSqlstring + ") F_STOCKMOVEMENTDAYBOOKLOG on (F_STOCKMOVEMENTDAYBOOKLOG.F_scripCODE=obl.scripcode and F_STOCKMOVEMENTDAYBOOKLOG.settlementno=obl.settlementno and F_STOCKMOVEMENTDAYBOOKLOG.trn_desc like '%Demat Delivery%' and F_STOCKMOVEMENTDAYBOOKLOG.F_BPID=obl.bpid  and F_STOCKMOVEMENTDAYBOOKLOG.F_DPTYPE=2 and F_STOCKMOVEMENTDAYBOOKLOG.firmnumber='" + loVelmera.gcFirmnumber + @"') 

where obl.exchangecode='" + tcExchangecode + "' and obl.booktypecode='" + tcBooktypecode + "' and obl.settlementno=" + tnStartsettlement + @" and obl.settlementno=" + tnStartsettlement + @"
and beneficiarymaster.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and beneficiarymaster.F_CATEGORYCODE<>'0040'
and obl.scripcode not like 'ZATRADE-%' 
                        and nvl(obl.deliveredqty,0)>=0                        
                        and nvl(obl.marginqty,0)<=0
and  obl.settlementno=" + tnStartsettlement + @"


" + tcNodelfilter + @"
  group by obl.settlementno,obl.scripcode,beneficiarymaster.bpid,beneficiarymaster.F_BPNAME,scrip.scripname,scrip.cusipnumber 
  )systemmaster
                        where systemmaster.scripcode is not null 
";


                    lcSqlstring = lcSqlstring + @"
                    and nvl(systemmaster.delqty,0)>0
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber
  ";



                    // Leg D5 sums the firm's stock movements outside category '0040' with no
                    // segment or member-type condition. Part D's movement legs have no
                    // systemmaster join.
                    lcSqlstring = lcSqlstring + @"
                  
                        UNION ALL 


                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    lcSqlstring = lcSqlstring + @"

inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE      stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0  
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'


and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */

and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
                AND stktrnd.trn_desc not like '%Demat Delivery%' 
                " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber
                union all

                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty,SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid )  

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber) ";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    // Leg D6 takes f_memtype '04' and adds lcBranchho. personsegmentmaster is not
                    // joined here, and its condition stays commented out in the SQL.
                    lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'
and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
and stktrnd.trn_desc not like '%Demat Delivery%' 
                " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
and benmst.f_memtype='04' 
--and personsegmentmaster.f_segment='0002' 
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
    " + lcBranchho + @" 
AND  benmst.F_CATEGORYCODE <> '0040' GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber

union all
                         select stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber,0 as delqty, SUM(stktrnd.f_qty) as demat_qty,0 as phy_qty
FROM F_STOCKMOVEMENTDAYBOOKLOG stktrnd  
LEFT JOIN SCRIPMASTER scrip  ON (stktrnd.F_SCRIPCODE=scrip.SCRIPCODE)  
left join F_STOCKMOVEMENTORDERLOG stkinst on (stktrnd.firmnumber=stkinst.firmnumber and stktrnd.F_orderid=stkinst.f_orderid ) 

LEFT JOIN beneficiarymaster benmst ON (benmst.accountno=stkinst.F_benaccno)   " + lcBeneficiaryaccno;

                    lcSqlstring = lcSqlstring + @" left join familymaster F_FM3 on (F_FM3.f_familycode=benmst.f_family and F_FM3.firmnumber=stktrnd.firmnumber)";

                    lcSqlstring = lcSqlstring + " left join persondetail on (benmst.f_stateregistrationnumber=persondetail.firmnumber) ";
                    // Leg D7 takes f_memtype not '04' with segment not '0002', then appends
                    // lcBranchho and tcDematfilter before its GROUP BY and closes the derived
                    // table.
                    lcSqlstring = lcSqlstring + @"
inner join settlementmaster sm on (sm.settlementno=stktrnd.settlementno and sm.exchangecode=stktrnd.exchangecode and sm.booktypecode=stktrnd.booktypecode)
left join personsegmentmaster on (personsegmentmaster.accountno=benmst.accountno) inner join settlementmaster sm1 on (sm1.settlementno=" + tnStartsettlement + @"  and sm1.exchangecode='" + tcExchangecode + @"' and sm1.booktypecode='" + tcBooktypecode + @"')
WHERE stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"'   
          AND NVL(stktrnd.F_QTY,0)>0 
          /*AND stktrnd.trn_type  IN ('DP','DI','CN')*/ 
AND ( sm.tradedate >=sm1.tradedate and sm.tradedate<=(to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') - (to_date('" + tdTransferdate.ToString("dd MMM yyyy") + @"','dd mon yyyy') -to_date('" + tdPayoutdate.ToString("dd MMM yyyy") + @"','dd mon yyyy'))))
AND   trn_desc not like '%Payout%'
and trn_desc not like '%issue%'  /*commented by jdoe 18-03-2016 to remove issue records ie.nur, nsr, et */
and stktrnd.trn_lowleveldesc not like '%Account Opening%' /*added by jdoe 07-07-2016 to remove account opening records*/
                /*and STKTRND.TRN_DESC   not like '%Issue%'   */
and STKTRND.TRN_DESC   not like '%Headerrecord%' and STKTRND.TRN_DESC   not like '%Trailrecord%' 
 and STKTRND.TRN_DESC   not like '%Export%' and STKTRND.TRN_DESC   not like '%Import%' 


AND STKTRND.TRN_DESC  <>'Cr.Void' /*added by jdoe 27-08-2016 to remove authorisation records*/
AND stktrnd.firmnumber = '" + loVelmera.gcFirmnumber + @"' AND stktrnd.f_filterqty<>0 
                AND stktrnd.trn_desc not like '%Demat Delivery%' 
                " + tcNodelfilter + @"
                     and stktrnd.F_scripcode not like 'ZATRADE-%' 
   and trn_lowleveldesc not like 'Bonus(Demat)%'
and benmst.F_STATEREGISTRATIONNUMBER='" + loVelmera.gcFirmnumber + @"'
and benmst.F_CATEGORYCODE<>'0040'
and benmst.f_memtype<>'04' 
and personsegmentmaster.f_segment<>'0002' " + lcBranchho + @" 

AND  benmst.F_CATEGORYCODE <> '0040' " +

tcDematfilter + "  GROUP BY stktrnd.settlementno,scrip.scripcode,benmst.bpid,benmst.F_BPNAME,scrip.scripname,scrip.cusipnumber) systemmaster where systemmaster.scripcode is not null ";



                    // Part D ends with this group. Unlike parts B and C, it gets no outer bpid
                    // branch filter.
                    lcSqlstring = lcSqlstring + @"
                    and  nvl(systemmaster.delqty,0)>0
                    group by systemmaster.settlementno,systemmaster.scripcode,systemmaster.bpid,systemmaster.bpname,systemmaster.scripname,systemmaster.cusipnumber";


                }

                oltbl1 = new DataTable();
                // Runs the assembled text. Any SQL error, including one from a badly formed filter
                // fragment, throws into the catch block, which logs the full SQL.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                int ddn = loVelmera.moDataadapter.Fill(oltbl1);
                // An empty result is reported through the noprobableshortages message rather than
                // returned as an empty table.
                if (oltbl1.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = Velmera.constants.noprobableshortages;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }



                // The column is added to both tables. On loChilkatresult, the login row, the new
                // cell starts as DBNull, which Convert.ToString turns into an empty string.
                oltbl1.Columns.Add("result");
                loChilkatresult.Columns.Add("result");
                int i2 = 0;
                while (i2 <= oltbl1.Rows.Count - 1)
                {
                    // Rows whose demat sum is null are skipped and keep a DBNull result.
                    if (!string.IsNullOrEmpty(Convert.ToString(oltbl1.Rows[i2]["demat"])))
                    {
                        // With no template text in the login row's result cell, the string is
                        // composed from fields with lcAuthorizedby after each one; otherwise that
                        // cell is used as a template.
                        if (loChilkatresult.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loChilkatresult.Rows[0]["result"])))
                        {
                            // With settlementno 101, lcAuthorizedby BROKER, scripcode S1, bpid X,
                            // delqty 80, bpname N and demat 30, the text is
                            // {101BROKER,BROKER'S1'BROKER,'X'BROKER,'80BROKER','NBROKER',30BROKER.
                            // Convert.ToInt32 rounds delqty half to even, so 80.5 gives 80, and
                            // throws beyond int range. The replacements run in order: a quoted '&'
                            // becomes PCTRADING without its quotes, any other & becomes PCTRADING,
                            // and ; becomes _semicolon_.
                            oltbl1.Rows[i2]["result"] = ("{" + Convert.ToString(oltbl1.Rows[i2]["settlementno"]) + lcAuthorizedby + "," + lcAuthorizedby
                                + "'" + Convert.ToString(oltbl1.Rows[i2]["scripcode"]).Trim() + "'" + lcAuthorizedby
                                + ",'" + Convert.ToString(oltbl1.Rows[i2]["bpid"]).Trim() + "'" + lcAuthorizedby
                                + ",'" + Convert.ToString(Convert.ToInt32(oltbl1.Rows[i2]["delqty"])) + lcAuthorizedby
                                + "','" + Convert.ToString(oltbl1.Rows[i2]["bpname"]).Trim() + lcAuthorizedby
                                + "'," + Convert.ToString(Math.Abs(Convert.ToDouble(oltbl1.Rows[i2]["demat"]))) + lcAuthorizedby)
                                .Replace("'&'", "PCTRADING").Replace("&", "PCTRADING").Replace(";", "_semicolon_");


                        }
                        else
                        {
                            // The placeholders are replaced in turn: $$settlementno$$,
                            // $$scripcode$$ and $$qty$$ take settlement, scrip and delqty,
                            // $$qty1$$ takes the BP name, and $$qty3$$ takes the demat sum without
                            // ABS. bpid and lcAuthorizedby are not substituted, and the same
                            // character replacements follow.
                            string lcSetvarstring = Convert.ToString(loChilkatresult.Rows[0]["result"]).Replace("$$settlementno$$", Convert.ToString(oltbl1.Rows[i2]["settlementno"]).Trim());
                            lcSetvarstring = lcSetvarstring.Replace("$$scripcode$$", Convert.ToString(oltbl1.Rows[i2]["scripcode"]).Trim());
                            lcSetvarstring = lcSetvarstring.Replace("$$qty$$", Convert.ToString(oltbl1.Rows[i2]["delqty"]).Trim());
                            lcSetvarstring = lcSetvarstring.Replace("$$qty1$$", Convert.ToString(oltbl1.Rows[i2]["bpname"]).Trim());
                            lcSetvarstring = lcSetvarstring.Replace("$$qty3$$", Convert.ToString(Convert.ToDouble(oltbl1.Rows[i2]["demat"])).Trim());
                            oltbl1.Rows[i2]["result"] = lcSetvarstring.Replace("'&'", "PCTRADING").Replace("&", "PCTRADING").Replace(";", "_semicolon_");
                        }
                    }

                    i2++;
                }



                // The success path also closes the shared connection, so the caller must reopen
                // gcConn before the next call.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();


                // DefaultView has no sort or filter set here, so ToTable returns a new table with
                // the same rows and columns, including result.
                return oltbl1.DefaultView.ToTable();


            }

            catch (Exception ex)
            {
                string lcLinenumber = string.Empty;
                // Looks for the word "line" followed by whitespace. The text from five characters
                // past the first "line" to the end of the trace becomes lcLinenumber.
                if (Regex.IsMatch(ex.StackTrace, @"\blin[e]\s"))
                {
                    if (Regex.Match(ex.StackTrace, @"\blin[e]\s").Index > 0)
                    {
                        lcLinenumber = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5));

                    }

                }
                // The NOK: prefix marks failure in gcErrormessage, in contrast to the OK prefix
                // checked after getSettlementmaster.
                loVelmera.gcErrormessage = "NOK:Error in reading data.Message:" + ex.Message + System.Environment.NewLine + "Method:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "...." + lcLinenumber;

                // The SQL built so far is logged as the last argument. It is still null if the
                // exception came before the first query string was set.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", Velmera.constants.logtypefinancialyear, lcSqlstring);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();
                return null;
            }
        }





    }
}
