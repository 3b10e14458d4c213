/*
 * Lists pending order quantities per customer by building one of several union queries picked by
 * the absolute value of tnAngleselection, and returns the rows as a DataTable. Before any query is
 * built, it requires an already open connection on the shared loVelmera object and rejects a
 * 32-bit process on a 64-bit system. For branch ids starting with "Y" it builds branch and
 * family/dealer restrictions from loVelmera's arrays, escaping each value with EscapeSqlValue. All
 * values, including the caller's raw tcMainstring and tcSubstring fragments, are inlined into the
 * SQL text rather than bound. The query fills a table through loVelmera.moDataadapter; the count
 * or the error text goes to gcErrormessage, and errors are logged before null is returned.
 */
using System;
using System.Data;
using System.Collections;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// Doubles every single quote so a value stays inside its quoted SQL literal; for example,
        /// O'NEIL becomes O''NEIL. A null value comes back as null, and string concatenation then
        /// adds nothing for it.
        /// </summary>
        private static string EscapeSqlValue(string tcValue)
        {
            if (tcValue == null)
            {
                return null;
            }
            return tcValue.Replace("'", "''");
        }

        /// <summary>
        /// tcMainstring filters the rows that have no poanumber and tcSubstring filters the rows
        /// that have one, though several cases apply both to every part. Both are pasted raw after
        /// the WHERE clause, so each must be empty or begin with "and". tdPoadate is used only by
        /// cases 18 and 19, and tcOrdercriteria only by cases 16, 17, 18 and 21.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Velmera.ldclasslibrary loVelmera, DateTime tdPoadate)
        {
            // Declared outside the try so the catch block can log the query text built so far.
            String myQuerystring = string.Empty;
            DataTable myresulttable;
            string storebranchlist = "";
            string subbranchlist = "";
            int ta;

            try
            {
                // The method never opens the connection itself. The caller must open it first, or
                // the method returns null with a connection message.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "DATABASE CONNECTION ERROR " + "\r\n" + "Please try again" + "Please call software helpdesk for intervention";
                    return null;
                }
                // Only a 32-bit process on a 64-bit operating system is rejected; a 32-bit
                // operating system passes this check. The connection is closed before returning
                // null.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "This software requires 64 Bit Windows processing, Please contact Ralravel for updated version";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Fresh table that the adapter fills at the end.
                myresulttable = new DataTable();
     
                storebranchlist = "";
                subbranchlist = "";
                ta = 0;
                storebranchlist = "";
                // Branch restrictions apply only to ids starting with "Y" other than "Y0579";
                // every other id gets no branch limit. An empty id makes Substring throw, which
                // the catch block turns into a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "Y")
                {
                    if (loVelmera.gcBranchid != "Y0579")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            ta = 0;
                            // The group is seeded with a blank branch code so that every real code
                            // can be appended with a leading "or". With {"B1","B2",""} it becomes
                            // "and (a.branch_code=' '  or a.branch_code= 'B1'  or a.branch_code=
                            // 'B2' )".
                            storebranchlist = "and (a.branch_code=' ' ";
                            for (ta = 0; ta <= loVelmera.gaSubbranchho.Length - 1; ta++)
                            {
                                storebranchlist = storebranchlist + " or a.branch_code= " + "'" + EscapeSqlValue(loVelmera.gaSubbranchho[ta]) + "' ";
                                // The next entry decides what happens. A blank entry closes the
                                // parenthesis and stops the loop, so trailing blank slots add
                                // nothing.
                                if (ta + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[ta + 1].Trim() != string.Empty)
                                    {
                                        // A non-blank next entry needs no joiner here, because the
                                        // next pass starts its own term with " or ".
                                        storebranchlist += "";
                                    }
                                    else
                                    {
                                        storebranchlist += ")";
                                        break;
                                    }
                                }
                            }
                            // If any of these flags is set, a second group on the customer table
                            // (alias d) is ANDed with the branch group.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1
                                || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                ta = 0;
                                // This group is also seeded with the blank a.branch_code term so
                                // each following term can begin with "or".
                                subbranchlist += "and (a.branch_code=' ' ";
                                for (ta = 0; ta <= loVelmera.gaSubbranchcode.Length - 1; ta++)
                                {
                                    // Only the first flag that is set is used, in the order
                                    // family, subfamily, dealer, current dealer, cross dealer,
                                    // team leader, introducer.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.family_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.subfamily_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.dealer_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.curdealer_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer mode matches each code against either the
                                        // dealer code or the team code.
                                        subbranchlist = subbranchlist + " or d.dealer_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "'" + " or d.team_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.team_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        subbranchlist = subbranchlist + " or d.intro_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    else
                                    {
                                        // Reached when only the relationship flag is set among
                                        // those in the guard; each code is then matched against
                                        // d.branch_code.
                                        subbranchlist = subbranchlist + " or d.branch_code=" + "'" + EscapeSqlValue(loVelmera.gaSubbranchcode[ta]) + "' ";
                                    }
                                    // Same stopping rule as the branch group: the first blank
                                    // entry closes the parenthesis and ends the loop.
                                    if (ta + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[ta + 1].Trim() != string.Empty)
                                        {
                                            subbranchlist += "";
                                        }
                                        else
                                        {
                                            subbranchlist += ")";
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Without sub-HO mode the rows are limited to the single branch in
                            // gcBranchcode.
                            storebranchlist = "and (a.branch_code='" + EscapeSqlValue(loVelmera.gcBranchcode) + "' )";
                        }
                    }
                }

                int tlcase;
                // The sign of tnAngleselection is ignored. Only 16 to 21 and 29 build a query; any
                // other value leaves the query text empty, and it is still passed to the adapter.
                tlcase = Math.Abs(tnAngleselection);
                switch (tlcase)
                {
                    // Case 16 unions two parts. The first groups order lines that have neither a
                    // poanumber nor remarks, filtered by tcMainstring; the second groups lines
                    // that have a poanumber, filtered by tcSubstring.
                    case 16:
                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " ( select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        // pendingqty treats a missing shortdelqty as 0. For example, poaqty 100
                        // with shortdelqty 30 gives 70.
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        // godownpendingqty also subtracts green stock and branch-booked
                        // quantities, each counted as 0 when null. Continuing the example with
                        // greenstockqty 10 and no branch booking gives 100 - 30 - 10 - 0 = 60.
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        // When no document row matches, or its value is null, the fixed default
                        // literal is used. MAX then picks one value per group.
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile ";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        // The document view is matched on firm to branch_code, poanumber to
                        // document_finyear and ponumber to document_number.
                        myQuerystring = myQuerystring + " left join vw_document01 cc  on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        // The first part keeps only lines with neither a poanumber nor remarks.
                        myQuerystring = myQuerystring + " and a.poanumber is null and a.remarks is null ";
                        // Caller filter first, then the branch group, then the family/dealer
                        // group, each already starting with "and".
                        myQuerystring = myQuerystring + tcMainstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence ";
                        // Groups whose delivered quantity covers the ordered quantity drop out.
                        // For example, poaqty 50 with shortdelqty 50 sums to 0 and is excluded.
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " ( select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,'' as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc  on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        // The second part takes every line with a poanumber and is filtered by
                        // tcSubstring instead of tcMainstring.
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        myQuerystring = myQuerystring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence ";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";   
                        // The union is wrapped as derived table d so that a single ORDER BY can
                        // sort both parts together.
                        myQuerystring = myQuerystring + " ))d";
                        // "Operationday" sorts by customer code, "Customername" by name, and
                        // anything else, including null, falls to the default and sorts by date.
                        switch (tcOrdercriteria)
                        {
                            case "Operationday":
                                myQuerystring = myQuerystring + " order by customer_code,poanumber,poadate,ponumber,gradecode";
                                break;
                            case "Customername":
                                myQuerystring = myQuerystring + " order by customername,poanumber,poadate,ponumber,gradecode";
                                break;
                            default:
                                myQuerystring = myQuerystring + " order by poadate,poanumber,ponumber,gradecode";
                                break;
                        }
                        break;

                    // Case 17 repeats case 16 and adds the person category code and its name to
                    // the select list and the grouping.
                    case 17:

                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " ( select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc  on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        // Left join, so lines without a category still appear. Because the
                        // category is grouped, each category forms its own row.
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is null and a.remarks is null ";
                        myQuerystring = myQuerystring + tcMainstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,'' as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc  on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        myQuerystring = myQuerystring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";   
                        myQuerystring = myQuerystring + " ))d";
                        switch (tcOrdercriteria)
                        {
                            case "Operationday":
                                myQuerystring = myQuerystring + " order by customer_code,poanumber,poadate,ponumber,gradecode";
                                break;
                            case "Customername":
                                myQuerystring = myQuerystring + " order by customername,poanumber,poadate,ponumber,gradecode";
                                break;
                            default:
                                myQuerystring = myQuerystring + " order by poadate,poanumber,ponumber,gradecode";
                                break;
                        }
                        break;
                    // Case 18 unions three parts and applies both tcMainstring and tcSubstring to
                    // every part.
                    case 18:

                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " ( select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate, a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        // Purchase category is joined through the document view's pur_type.
                        myQuerystring = myQuerystring + " left join tbat_pocategory pcc on cc.pur_type=pcc.pocategory_code";
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is null and a.remarks is null ";
                        // Requiring cc.branch_code turns the left join on the document view into a
                        // filter: lines with no matching document row are dropped.
                        myQuerystring = myQuerystring + " and cc.branch_code='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        // Both caller fragments apply here, unlike cases 16 and 17, which use one
                        // fragment per part.
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,'' as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " left join tbat_pocategory pcc on cc.pur_type=pcc.pocategory_code";
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        // The second part also keeps only lines that have a matching document row.
                        myQuerystring = myQuerystring + " and cc.branch_code='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,'' as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " left join tbat_pocategory pcc on cc.pur_type=pcc.pocategory_code";
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        // The third part has no document condition and instead keeps lines dated
                        // on or after tdPoadate. The date is formatted yyyy-MM-dd and parsed back
                        // with the matching Oracle mask, so the text never depends on the culture.
                        myQuerystring = myQuerystring + " and a.poadate>=to_date('" + tdPoadate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";   
                        // Same three-way sort choice as cases 16 and 17.
                        myQuerystring = myQuerystring + " ))d";
                        switch (tcOrdercriteria)
                        {
                            case "Operationday":
                                myQuerystring = myQuerystring + " order by customer_code,poanumber,poadate,ponumber,gradecode";
                                break;
                            case "Customername":
                                myQuerystring = myQuerystring + " order by customername,poanumber,poadate,ponumber,gradecode";
                                break;
                            default:
                                myQuerystring = myQuerystring + " order by poadate,poanumber,ponumber,gradecode";
                                break;
                        }
                        break;
                    // Case 19 unions three parts without person category and with both caller
                    // fragments in each; the date bound appears only in the second part.
                    case 19:
                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " ( select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is null and a.remarks is null ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        // The grouping includes f.order_sequence even though that column is not
                        // selected, so lines from depots with different sequences stay in separate
                        // rows.
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence ";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        // Lower date bound built the same way as in case 18.
                        myQuerystring = myQuerystring + " and a.poadate>=to_date('" + tdPoadate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence ";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";
                        myQuerystring = myQuerystring + " )";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        // The third part has no date bound, so it takes every line with a
                        // poanumber.
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence ";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";   
                        myQuerystring = myQuerystring + " ))d";
                        // The outer filter repeats the positive-pending rule on the combined rows.
                        // There is no ORDER BY, so the database decides the row order.
                        myQuerystring = myQuerystring + " where d.pendingqty>0";

                        break;
                    // Case 29 is a single grouped query with no poanumber or remarks condition and
                    // no branch groups appended. Only the caller fragments narrow it.
                    case 29:
                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        // Here xlstockqty is added back. For example, poaqty 50, shortdelqty 60
                        // and xlstockqty 20 give 10, so the line still counts as pending.
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) + nvl(a.xlstockqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        // In this case godownpendingqty subtracts only branch-booked quantity and
                        // ignores green stock.
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence";
                        myQuerystring = myQuerystring + ")d";
                        // There is no HAVING clause here, so this outer filter alone drops rows
                        // whose pending quantity is 0 or less.
                        myQuerystring = myQuerystring + " where d.pendingqty>0";
                        break;
                    // Case 20 unions two plain selects without inner parentheses. Both use the
                    // xlstockqty pending formula and take confromfile from the customer view
                    // instead of the document view.
                    case 20:

                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) + nvl(a.xlstockqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch";
                        // This value is not aggregated, so the same expression appears in the
                        // GROUP BY of both selects.
                        myQuerystring = myQuerystring + " ,nvl(cs.confromfile,'1001010101000001') as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        // The first select keeps lines with no poanumber and no remarks, filtered
                        // by tcMainstring and the branch groups.
                        myQuerystring = myQuerystring + " and a.poanumber is null and a.remarks is null ";
                        myQuerystring = myQuerystring + tcMainstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence";
                        myQuerystring = myQuerystring + " ,nvl(cs.confromfile,'1001010101000001')";
                        myQuerystring = myQuerystring + " union all";
                        myQuerystring = myQuerystring + " select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0) + nvl(a.xlstockqty,0)) as pendingqty,cast(a.remarks as varchar(75)) as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)-nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch";
                        myQuerystring = myQuerystring + " ,nvl(cs.confromfile,'1001010101000001') as confromfile";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                         myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        // The second select keeps lines with a poanumber, filtered only by
                        // tcSubstring and the branch groups.
                        myQuerystring = myQuerystring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence";
                        myQuerystring = myQuerystring + " ,nvl(cs.confromfile,'1001010101000001')";
                        myQuerystring = myQuerystring + " )d";
                        // With no HAVING clause, this outer filter is what removes non-pending
                        // rows.
                        myQuerystring = myQuerystring + " where d.pendingqty>0";
                        break;
                    // Case 21 is a single part: lines with a poanumber that also have a matching
                    // document row, filtered by both caller fragments and the branch groups.
                    case 21:  
                        myQuerystring = " select * from ( ";
                        myQuerystring = myQuerystring + " (select a.firmnumber,a.customer_code,a.customername,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,sum(a.poaqty) as poaqty,";
                        myQuerystring = myQuerystring + " sum(a.pondqty) as pondqty,sum(a.poaqty) as poaqty,sum(a.grswt) as grswt,sum(a.ntwt) as ntwt,a.remarks,a.remarks1,";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)) as pendingqty,'' as \"DESC\",";
                        myQuerystring = myQuerystring + " sum(a.poaqty - nvl(a.shortdelqty,0)  -nvl(a.greenstockqty,0) -nvl(a.branchbookedqty,0)) as godownpendingqty,a.depot_code,j.branch,";
                        myQuerystring = myQuerystring + " max(nvl(cc.confromfile,'1001010101000001')) as confromfile";
                        myQuerystring = myQuerystring + " ,a.personcategorycode,pc.personcategory as personcategory";
                        myQuerystring = myQuerystring + " from tbat_poadtl a ";
                        myQuerystring = myQuerystring + " join tbat_customer d on a.customer_code=d.subbranchcode  ";
                        myQuerystring = myQuerystring + " join tbat_depot f on d.depot_code=f.depot_code  ";
                        myQuerystring = myQuerystring + " join tbat_productgrp h on a.productgroupcode=h.productgroup_code  ";
                        myQuerystring = myQuerystring + " left join tbat_branch j on a.depot_code=j.branchcode";
                        myQuerystring = myQuerystring + " left join vw_customer01 cs   on a.customer_code=cs.customer_code";
                        myQuerystring = myQuerystring + " left join vw_document01 cc   on a.firmnumber=cc.branch_code and a.poanumber=cc.document_finyear and a.ponumber=cc.document_number";
                        myQuerystring = myQuerystring + " left join tbat_customerexcdelivery ce on ce.customer_code=a.customer_code ";
                        myQuerystring = myQuerystring + " left join tbat_pocategory pcc on cc.pur_type=pcc.pocategory_code";
                        myQuerystring = myQuerystring + " left join tbat_personcategory pc on a.personcategorycode=pc.personcategory_code";
                        myQuerystring = myQuerystring + " where a.firmnumber='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + " and a.poanumber is not null ";
                        myQuerystring = myQuerystring + " and cc.branch_code='" + EscapeSqlValue(loVelmera.gcFirmnumber) + "' ";
                        myQuerystring = myQuerystring + tcMainstring + tcSubstring + storebranchlist + subbranchlist;
                        myQuerystring = myQuerystring + " group by a.firmnumber,a.poanumber,a.poadate,a.ponumber,a.gradecode,a.productgroupcode,";
                        myQuerystring = myQuerystring + " a.remarks,a.remarks1,cast(a.remarks as varchar(75)),a.customer_code,a.customername,a.depot_code,j.branch,f.order_sequence,";
                        myQuerystring = myQuerystring + " a.personcategorycode,pc.personcategory";
                        myQuerystring = myQuerystring + " having  sum(a.poaqty - nvl(a.shortdelqty,0))>0 ";   
                        // The single part is still wrapped as d so it can share the ORDER BY
                        // switch used by the other cases.
                        myQuerystring = myQuerystring + " ))d";
                        switch (tcOrdercriteria)
                        {
                            case "Operationday":
                                myQuerystring = myQuerystring + " order by customer_code,poanumber,poadate,ponumber,gradecode";
                                break;
                            case "Customername":
                                myQuerystring = myQuerystring + " order by customername,poanumber,poadate,ponumber,gradecode";
                                break;
                            default:
                                myQuerystring = myQuerystring + " order by poadate,poanumber,ponumber,gradecode";
                                break;
                        }
                        break;
                }
       
               
                // The adapter is built straight from the query text with no parameters, because
                // every value is already inlined. It is stored on the shared loVelmera object.
                loVelmera.moDataadapter = new OracleDataAdapter(myQuerystring, loVelmera.gcConn);
                // Fill returns the number of rows added, which is stored in ta.
                ta = loVelmera.moDataadapter.Fill(myresulttable);
                // The row count is reported through gcErrormessage for the caller to show.
                loVelmera.gcErrormessage = "PO Count is " + myresulttable.Rows.Count;
                // On success the connection is left as it was; only the catch block closes it.
                return myresulttable;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;
                // Only a ":line" marker followed by digits, found after the start of the trace,
                // leads to a parsed value; otherwise it stays 0.
                if (Regex.IsMatch(ex.StackTrace, ":line \\d+"))
                {
                    if (Regex.Match(ex.StackTrace, ":line \\d+").Index > 0)
                    {
                        // Converts the text that follows the first ":line " marker into the
                        // reported number.
                        lnErrorLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }
                
                // The message names the method through reflection and includes the parsed number.
                loVelmera.gcErrormessage = "Library Function Error" + ex.Message + Environment.NewLine + "Stack Trace Shortdelivery." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": Line " + lnErrorLine.ToString();
                // The connection is closed on this path so a failed call does not leave it open.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
            // The log gets a source tag built from the method name, the stack trace, the message,
            // the firm, the user id joined with the login IP, and the query text built so far.
            loVelmera.WriteToErrorLog("ldclasslibrary. " + System.Reflection.MethodBase.GetCurrentMethod().Name,ex.StackTrace, loVelmera.gcErrormessage,loVelmera.gcFirmnumber,loVelmera.gcUserid + loVelmera.gcLoginipaddress,myQuerystring);
                // A null return marks failure; the caller reads the reason from gcErrormessage.
                return null;
            }


        }
    }

}
