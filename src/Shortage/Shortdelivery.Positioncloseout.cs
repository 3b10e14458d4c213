/*
 * Finds delivery-order lines that qualify for a shortage closeout and returns them as a DataTable
 * read from Oracle through the open connection held by loVelmera. Positioncloseout first checks
 * its preconditions, then derives up to three SQL filter fragments from the branch settings on
 * loVelmera. It splices those fragments, the caller's filter strings and the numeric thresholds
 * into one query. The query's first UNION ALL branch takes order lines that have position
 * transactions, and its second takes lines that have no transactions and no stock. On any failure
 * the method sets loVelmera.gcErrormessage, closes the connection if it is open, and returns null.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// The caller must pass a connection that is already open, because this method never opens
        /// one. The DataTable holds 17 columns, one row per qualifying order line, sorted by
        /// branch, order number, order item, item and size. A null return always comes with a
        /// message in loVelmera.gcErrormessage. That message tells an empty result apart from a
        /// failed check or an exception.
        /// </summary>
        public DataTable Positioncloseout(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnDratleastavg, string tcInternalfilter, string tcCashsettlementfilter, Velmera.ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, double tnMarkuppercentage, DateTime tdTransactiondate, string tcCloseoutbooktypecode, DateTime tdCloseoutdate, int tnOnmarketrate)
        {
            // strCmdTxt is declared outside the try block so the catch block can log whatever SQL
            // was built before the exception. It is still null if the exception happens before the
            // query text is started.
            string strCmdTxt = null;
            try
            {
                // This is the only early return that leaves the connection alone, since the
                // connection is not open at this point.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                        loVelmera.gcErrormessage = "ORACLE DATABASE ERROR: DATABASE CONNECTION IS NOT OPEN.";

                    return null;
                }

                // A 32-bit process on a 64-bit operating system is refused here, and the method
                // ends with null after closing the connection. On a 32-bit operating system the
                // check is skipped.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                            loVelmera.gcErrormessage = "ORACLE DATABASE ERROR: THE HOSTING SYSTEM IS 64 BIT. KINDLY RUN THE SYSTEM'S .NET VIRTUAL ENVIRONMENT IN 64BIT TOO.";

                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }

                // tcInternalfilter is appended raw to the WHERE clause of the order-line subquery.
                // It must therefore be SQL text that can continue that clause. An empty or null
                // value stops the method before any query is built.
                if (String.IsNullOrEmpty(tcInternalfilter))
                {
                        loVelmera.gcErrormessage = "ORACLE DATABASE ERROR: NO INTERNAL FILTER IS CONFIGURED.";

                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }

                    return null;
                }

                // tcCashsettlementfilter is appended raw after the WHERE clause of the
                // position-transaction subquery, so the same rule holds: it must continue that
                // clause, and empty or null ends the method.
                if (String.IsNullOrEmpty(tcCashsettlementfilter))
                {
                        loVelmera.gcErrormessage = "ORACLE DATABASE ERROR: NO CASHSETTLEMENT FILTER IS CONFIGURED.";

                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }

                    return null;
                }

                // strDealerfilter restricts dealer attributes inside the dealer EXISTS check of
                // the second branch. An empty string adds no restriction.
                string strDealerfilter = string.Empty;
                // strfilter restricts DODOMAINLIST.BRANCHCODE in both UNION branches. An empty
                // string adds no restriction.
                string strfilter = string.Empty;

                // strCurrentfilter restricts DEALER.DEALERCODE inside the dealer EXISTS check of
                // the second branch. An empty string adds no restriction.
                string strCurrentfilter = string.Empty;

                //To Get Dealer List
                if (loVelmera.gcBranchid.Substring(0, 1) == "Z")
                {
                    // Filters are built only when gcBranchid starts with "Z" and is not "ZZNHQ";
                    // any other branch id leaves all three filters empty. An empty gcBranchid
                    // makes Substring throw, and the catch block below handles it.
                    if (loVelmera.gcBranchid != "ZZNHQ")
                    {
                        // When gnSubho is 1, the filters list every entry of gaSubbranchho.
                        // Otherwise they match the single gcBranchcode, and no dealer-attribute
                        // filter is built.
                        if (loVelmera.gnSubho == 1)
                        {
                            int lnI = 1;
                            // Both IN lists grow side by side from the same array. For example,
                            // gaSubbranchho {"A","B",""} yields "AND (DEALER.DEALERCODE IN
                            // ('A','B'))" and the matching BRANCHCODE list.
                            strCurrentfilter = "AND (DEALER.DEALERCODE IN (";
                            strfilter = "AND (DODOMAINLIST.BRANCHCODE IN (";

                            for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
                            {
                                strCurrentfilter = strCurrentfilter + "'" + loVelmera.gaSubbranchho[lnI] + "'";
                                strfilter = strfilter + "'" + loVelmera.gaSubbranchho[lnI] + "'";

                                // The loop looks one entry ahead. A non-empty next entry adds a
                                // comma, and a blank next entry closes the list. A blank entry
                                // therefore marks the end of the used part of the array.
                                if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                        strCurrentfilter = strCurrentfilter + ",";
                                        strfilter = strfilter + ",";
                                    }
                                    else
                                    {
                                            // The "))" closes both the IN list and the bracket
                                            // opened after AND. The break then stops the loop at
                                            // the first blank entry.
                                            strCurrentfilter += "))";
                                            strfilter = strfilter + "))";
                                        break;
                                    }
                                }
                            }
                            // A dealer-attribute filter is built only when at least one of these
                            // eight flags equals 1.
                            if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
                            {
                                lnI = 0;
                                    // The filter becomes a chain of OR terms inside one bracket,
                                    // so any single match passes.
                                    strDealerfilter += "AND (";

                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    // Only one attribute is used per run. It is the first flag set
                                    // to 1, in the order family, sub-family, dealer, current
                                    // dealer, cross dealer, team leader, introducer. The
                                    // relationship code is used when none of those is set.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        strDealerfilter = strDealerfilter + "(DEALER.FAMILYCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        strDealerfilter = strDealerfilter + "(DEALER.SUBFAMILYCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        strDealerfilter = strDealerfilter + "(DEALER.DEALERCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        // This term points at the outer DODOMAINLIST row, so it
                                        // works only because the fragment sits in a subquery
                                        // correlated with that row.
                                        strDealerfilter = strDealerfilter + "(DODOMAINLIST.PRIMECURUASTCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // In cross-dealer mode each code matches either the
                                        // dealer's own code or the order line's cross-dealer code.
                                        strDealerfilter = strDealerfilter + "(DEALER.DEALERCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR (DODOMAINLIST.CROSSDEALERCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        strDealerfilter = strDealerfilter + "(DEALER.TEAMLEADERCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        strDealerfilter = strDealerfilter + "(DEALER.INTRODUCERCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }
                                    else
                                    {
                                        // Reached only when the relationship flag is the one that
                                        // passed the check above.
                                        strDealerfilter = strDealerfilter + "(DEALER.RELATIONSHIPCODE = '" + loVelmera.gaSubbranchcode[lnI] + "') OR ";
                                    }

                                    // The same look-ahead as above: a blank next entry ends the
                                    // chain.
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            strDealerfilter = strDealerfilter + "";
                                        }
                                        else
                                        {
                                            // "1=0" is never true, so it closes the trailing OR
                                            // without adding a match. For example, code "X" in
                                            // dealer mode gives "AND ((DEALER.DEALERCODE = 'X') OR
                                            // 1=0)".
                                            strDealerfilter += "1=0)";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A single branch code gives equality tests in place of IN lists.
                            strCurrentfilter = "AND (DEALER.DEALERCODE = '" + loVelmera.gcBranchcode + "') ";
                                strfilter = "AND (DODOMAINLIST.BRANCHCODE = '" + loVelmera.gcBranchcode + "') ";
                        }
                    }
                }

                // The first UNION ALL branch joins open order lines to their stock history and
                // position transactions. It groups them back to one row per order line and keeps
                // only the groups that pass the HAVING conditions.
                DataTable loDatatable = new DataTable();
                strCmdTxt = strCmdTxt + "SELECT DODOMAINLIST.BRANCHCODE, ";
                strCmdTxt = strCmdTxt + "       DODOMAINLIST.FIRMNUMBER, ";
                // Item and size come from the position transaction when one joined, and otherwise
                // from the order line.
                strCmdTxt = strCmdTxt + "       NVL(POSITIONTRANS.ITEMNUMBER, DODOMAINLIST.ITEMNUMBER) AS ITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "       NVL(POSITIONTRANS.SIZECODE, DODOMAINLIST.SIZECODE) AS SIZECODE, ";
                strCmdTxt = strCmdTxt + "       DODOMAINLIST.DONUMBER, ";
                strCmdTxt = strCmdTxt + "       DONITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "       DODATE, ";
                strCmdTxt = strCmdTxt + "       DODOMAINLIST.DEALERCODE, ";
                // The stock is summed over every joined transaction row, so an order line with
                // several transactions counts its stock once per row.
                strCmdTxt = strCmdTxt + "       SUM(NVL(DEALERSTOCK, 0)) AS DEALERSTOCK_HISTORY, ";
                strCmdTxt = strCmdTxt + "       NVL(DONETQTYINPC, 0) AS DONETQTYINPC, ";
                strCmdTxt = strCmdTxt + "       SUM(NVL(POSITIONTRANS.QUANTITYINPC, 0)) AS QUANTITYINPC, ";
                // These columns are per-piece values. For example, an ORDERINPUTTAX of 50 on a
                // DONETQTYINPC of 10 gives 5.
                strCmdTxt = strCmdTxt + "       NVL((NVL(ORDERINPUTTAX, 0) / NVL(DONETQTYINPC, 0)), 0) AS ORDERINPUTTAX, ";
                strCmdTxt = strCmdTxt + "       NVL((NVL(ORDERINPUTSURCHARGE, 0) / NVL(DONETQTYINPC, 0)), 0) AS ORDERINPUTSURCHARGE, ";
                strCmdTxt = strCmdTxt + "       NVL((NVL(ORDERINPUTADDITIONALTAX, 0) / NVL(DONETQTYINPC, 0)), 0) AS ORDERINPUTADDITIONALTAX, ";
                // Withholding tax is always reported as 0 in both branches.
                strCmdTxt = strCmdTxt + "       0 AS ORDERINPUTWITHHOLDINGTAX, ";
                strCmdTxt = strCmdTxt + "       SUM(NVL(TRANSQUANTITYINPC, 0)) AS TRANSQUANTITYINPC, ";
                strCmdTxt = strCmdTxt + "       SUM(NVL(TRANSNORMALQTY, 0)) AS TRANSNORMALQTY ";
                // Only open lines are kept: they have a remaining quantity, a non-zero order
                // quantity and no null keys. The caller's internal filter and the branch filter
                // also apply here.
                strCmdTxt = strCmdTxt + "  FROM (SELECT * FROM LD.DODOMAINLIST ";
                strCmdTxt = strCmdTxt + "         WHERE FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "           AND DOTYPECODE <> 'BC' AND DOTYPECODE <> 'OT' " + tcInternalfilter + " " + strfilter;
                // Remaining quantity is the ordered quantity minus the cancelled and fulfilled
                // quantities. For example, 100 - 20 - 80 = 0 drops the line.
                strCmdTxt = strCmdTxt + "           AND DOQTYINPC - NVL(CANCELEDQTY, 0) - NVL(FULFILLEDQTY, 0) > 0 ";
                strCmdTxt = strCmdTxt + "           AND ORDERQTYINPC <> 0 ";
                strCmdTxt = strCmdTxt + "           AND DONUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "           AND DOITEMNUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "           AND ITEMNUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "           AND SIZECODE IS NOT NULL ";
                // tnOnmarketrate equal to 1 limits the markup percentage to at most 200. Any other
                // value instead requires the marked-up rate to be no lower than the base rate.
                if (tnOnmarketrate == 1)
                {
                    strCmdTxt = strCmdTxt + "          AND DOMARKUPPERCENTAGE <= 200 ";
                }
                else
                {
                    strCmdTxt = strCmdTxt + "          AND DORATEWITHMARKUP >= DORATE ";
                }
                strCmdTxt = strCmdTxt + "           ) DODOMAINLIST ";
                // Stock history is summed per client, item and size over the window from
                // tdCloseoutdate to tdTransactiondate, both ends included. The client code is
                // matched against the order line's branch code.
                strCmdTxt = strCmdTxt + "  LEFT JOIN (SELECT CLIENTCODE, ITEMNUMBER, SIZECODE, ROUND(SUM(DRONHANDPC), 2) AS DEALERSTOCK, FIRMNUMBER FROM LD.CLIOSTOCKDETAILHISTORY WHERE FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "                   AND STOCKTRANSDATE <= '" + tdTransactiondate.ToString("yyyy-MM-dd") + "' ";
                strCmdTxt = strCmdTxt + "                   AND STOCKTRANSDATE >= '" + tdCloseoutdate.ToString("yyyy-MM-dd") + "' ";
                strCmdTxt = strCmdTxt + "                 GROUP BY CLIENTCODE, ITEMNUMBER, SIZECODE, FIRMNUMBER) CLIOSTOCKDETAILHISTORY ";
                strCmdTxt = strCmdTxt + "    ON CLIOSTOCKDETAILHISTORY.FIRMNUMBER = DODOMAINLIST.FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "   AND CLIOSTOCKDETAILHISTORY.CLIENTCODE = DODOMAINLIST.BRANCHCODE ";
                strCmdTxt = strCmdTxt + "   AND CLIOSTOCKDETAILHISTORY.ITEMNUMBER = DODOMAINLIST.ITEMNUMBER AND CLIOSTOCKDETAILHISTORY.SIZECODE = DODOMAINLIST.SIZECODE ";
                // The position transactions are the DR, DX and PS rows with sub-number '0'. Each
                // is paired with its normal-quantity and price figures.
                strCmdTxt = strCmdTxt + "  LEFT JOIN (SELECT DOT.BRANCHCODE, ";
                strCmdTxt = strCmdTxt + "       DOT.FIRMNUMBER, ";
                strCmdTxt = strCmdTxt + "       DOT.ITEMNUMBER AS ITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "       DOT.SIZECODE AS SIZECODE, ";
                strCmdTxt = strCmdTxt + "       DOT.DONUMBER, ";
                strCmdTxt = strCmdTxt + "       DOT.DOITEMNUMBER AS DONITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "       DOT.TRANSACTIONDATE, ";
                strCmdTxt = strCmdTxt + "       DEALERCODE, ";
                strCmdTxt = strCmdTxt + "       DOT.QUANTITYINPC, ";
                strCmdTxt = strCmdTxt + "       NORMALEXPORTANDBULK.NORMALQTY AS TRANSNORMALQTY, ";
                strCmdTxt = strCmdTxt + "       NORMALEXPORTANDBULK.NORMALEXTENDEDPRICE AS TRANSPOSEXTENDEDPRICE, ";
                strCmdTxt = strCmdTxt + "       NORMALEXPORTANDBULK.NORMALTAX AS TRANSTAX, ";
                strCmdTxt = strCmdTxt + "       NORMALEXPORTANDBULK.NORMALSURCHARGE AS TRANSSURCHARGE, ";
                strCmdTxt = strCmdTxt + "       NORMALEXPORTANDBULK.NORMALADDITIONALTAX AS TRANSADDITIONALTAX, ";
                strCmdTxt = strCmdTxt + "       DOT.CLOSEOUTONMARKETDIFF, ";
                strCmdTxt = strCmdTxt + "       DOT.CLOSEOUTONMARKETRATE, ";
                strCmdTxt = strCmdTxt + "       DOT.QUANTITYINPC AS TRANSQUANTITYINPC ";
                strCmdTxt = strCmdTxt + "  FROM (SELECT * FROM LD.DOTRANSACTIONS ";
                strCmdTxt = strCmdTxt + "         WHERE FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "           AND DOSUBTNNUMBER = '0' ";
                strCmdTxt = strCmdTxt + "           AND TRANSACTIONTYPECODE IN ('DR', 'DX', 'PS')) DOT ";
                // NORMALEXPORTANDBULK combines type 101 rows and type 207 rows with UNION ALL.
                // Type 101 rows are summed per order item, while type 207 rows take the MAX. A
                // transaction matching both types joins twice.
                strCmdTxt = strCmdTxt + " INNER JOIN (SELECT FIRMNUMBER, ";
                strCmdTxt = strCmdTxt + "                    DONUMBER, ";
                strCmdTxt = strCmdTxt + "                    DOITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "                    SUM(NVL(NORMALTAX, 0)) AS NORMALTAX, ";
                strCmdTxt = strCmdTxt + "                    SUM(NVL(NORMALSURCHARGE, 0)) AS NORMALSURCHARGE, ";
                strCmdTxt = strCmdTxt + "                    SUM(NVL(NORMALADDITIONALTAX, 0)) AS NORMALADDITIONALTAX, ";
                strCmdTxt = strCmdTxt + "                    SUM(NVL(NORMALWITHHOLDINGTAX, 0)) AS NORMALWITHHOLDINGTAX, ";
                strCmdTxt = strCmdTxt + "                    MAX(POWLINECHARGE) AS POWLINECHARGE, ";
                strCmdTxt = strCmdTxt + "                    MAX(POWCRATERESPONSIBILITYFACTOR) AS POWCRATERESPONSIBILITYFACTOR, ";
                strCmdTxt = strCmdTxt + "                    POWTRANSTYPE, ";
                strCmdTxt = strCmdTxt + "                    POWACTIVE, ";
                strCmdTxt = strCmdTxt + "                    SUM(CASE ";
                // Rows of the dealer codes DXXX2 and DXXX4 yield NULL here, and SUM and MAX ignore
                // NULL. Their quantity and price are therefore left out of the totals.
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALQTY ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALQTY";
                strCmdTxt = strCmdTxt + ", ";
                strCmdTxt = strCmdTxt + "                    SUM(CASE ";
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALEXTENDEDPRICE ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALEXTENDEDPRICE";
                strCmdTxt = strCmdTxt + ", ";
                strCmdTxt = strCmdTxt + "                    SUM(CASE ";
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALQTY ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALQTYTOTAL ";
                strCmdTxt = strCmdTxt + "               FROM LD.POWERTRANSACTIONSNORMAL ";
                strCmdTxt = strCmdTxt + "              WHERE POWTRANSTYPE = 101 ";
                // The second half must list its columns in the same order as the first, because
                // UNION ALL matches columns by position.
                strCmdTxt = strCmdTxt + "              GROUP BY FIRMNUMBER, DONUMBER, DOITEMNUMBER, POWTRANSTYPE, POWACTIVE UNION ALL SELECT FIRMNUMBER, DONUMBER, DOITEMNUMBER, SUM(NVL(NORMALTAX, 0)), SUM(NVL(NORMALSURCHARGE, 0)), SUM(NVL(NORMALADDITIONALTAX, 0)), SUM(NVL(NORMALWITHHOLDINGTAX, 0)), MAX(POWLINECHARGE), MAX(POWCRATERESPONSIBILITYFACTOR), ";
                strCmdTxt = strCmdTxt + "                    POWTRANSTYPE, ";
                strCmdTxt = strCmdTxt + "                    POWACTIVE, ";
                strCmdTxt = strCmdTxt + "                    MAX(CASE ";
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALQTY ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALQTY";
                strCmdTxt = strCmdTxt + ", ";
                strCmdTxt = strCmdTxt + "                    MAX(CASE ";
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALEXTENDEDPRICE ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALEXTENDEDPRICE";
                strCmdTxt = strCmdTxt + ", ";
                strCmdTxt = strCmdTxt + "                    MAX(CASE ";
                strCmdTxt = strCmdTxt + "                          WHEN DEALERCODE <> 'DXXX2'  AND DEALERCODE <> 'DXXX4'  THEN NORMALQTY ";
                strCmdTxt = strCmdTxt + "                          ELSE NULL ";
                strCmdTxt = strCmdTxt + "                        END)";
                strCmdTxt = strCmdTxt + " AS NORMALQTYTOTAL ";
                strCmdTxt = strCmdTxt + "               FROM LD.POWERTRANSACTIONSNORMAL ";
                strCmdTxt = strCmdTxt + "              WHERE POWTRANSTYPE = 207 ";
                strCmdTxt = strCmdTxt + "              GROUP BY FIRMNUMBER, DONUMBER, DOITEMNUMBER, POWTRANSTYPE, POWACTIVE) NORMALEXPORTANDBULK ";
                strCmdTxt = strCmdTxt + "    ON DOT.FIRMNUMBER = NORMALEXPORTANDBULK.FIRMNUMBER AND DOT.DONUMBER = NORMALEXPORTANDBULK.DONUMBER AND DOT.DOITEMNUMBER = NORMALEXPORTANDBULK.DOITEMNUMBER ";
                strCmdTxt = strCmdTxt + "         WHERE DOT.FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + tcCashsettlementfilter;
                // A position transaction attaches to an order line only when firm, order number,
                // order item and branch all match.
                strCmdTxt = strCmdTxt + "       ) POSITIONTRANS ON DODOMAINLIST.FIRMNUMBER = POSITIONTRANS.FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DONUMBER = POSITIONTRANS.DONUMBER ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.BRANCHCODE = POSITIONTRANS.BRANCHCODE ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DOITEMNUMBER = POSITIONTRANS.DONITEMNUMBER ";
                // Both the transaction's and the order line's item and size are grouped, because
                // the SELECT combines them with NVL.
                strCmdTxt = strCmdTxt + " GROUP BY DODOMAINLIST.BRANCHCODE, ";
                strCmdTxt = strCmdTxt + "          DODOMAINLIST.FIRMNUMBER, ";
                strCmdTxt = strCmdTxt + "          DODOMAINLIST.DONUMBER, ";
                strCmdTxt = strCmdTxt + "          DONITEMNUMBER, DODOMAINLIST.DOITEMNUMBER, DODOMAINLIST.QUANTITYINPC, ";
                strCmdTxt = strCmdTxt + "          DODATE, ";
                strCmdTxt = strCmdTxt + "          POSITIONTRANS.ITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "          DODOMAINLIST.ITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "          POSITIONTRANS.SIZECODE, ";
                strCmdTxt = strCmdTxt + "          DODOMAINLIST.SIZECODE, ";
                strCmdTxt = strCmdTxt + "          DODOMAINLIST.DEALERCODE, ";
                strCmdTxt = strCmdTxt + "          DONETQTYINPC, ";
                strCmdTxt = strCmdTxt + "          ORDERINPUTTAX, ";
                strCmdTxt = strCmdTxt + "          ORDERINPUTSURCHARGE, ";
                strCmdTxt = strCmdTxt + "          ORDERINPUTADDITIONALTAX ";
                // Every HAVING condition must hold. Lines with positive stock in the window, or
                // with no joined position quantity, are dropped.
                strCmdTxt = strCmdTxt + "  HAVING SUM(NVL(CLIOSTOCKDETAILHISTORY.DEALERSTOCK, 0)) <= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.QUANTITYINPC, 0)) <> 0 ";
                // If the order line's dealer is DXXX2 or DXXX4, the CASE has no ELSE and returns
                // NULL. A NULL difference never passes "<> 0", so those lines never come from this
                // branch.
                strCmdTxt = strCmdTxt + "     AND (SUM(NVL(POSITIONTRANS.QUANTITYINPC, 0)) - (CASE WHEN DODOMAINLIST.DEALERCODE <> 'DXXX2' AND DODOMAINLIST.DEALERCODE <> 'DXXX4' THEN SUM(CASE WHEN POSITIONTRANS.DEALERCODE <> 'DXXX2'  AND POSITIONTRANS.DEALERCODE <> 'DXXX4'  THEN TRANSNORMALQTY ELSE NULL END) END)) <> 0 ";
                strCmdTxt = strCmdTxt + "     AND NVL((NVL(DODOMAINLIST.QUANTITYINPC, 0) - SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0))), 0) <> 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)) <> 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSNORMALQTY, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSTAX, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSSURCHARGE, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSADDITIONALTAX, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND (MAX(POSITIONTRANS.CLOSEOUTONMARKETDIFF) IS NULL ";
                // The markup is formatted with the invariant culture so the SQL always gets a
                // period as its decimal separator. For example, 12.5 becomes "12.5", never "12,5".
                strCmdTxt = strCmdTxt + "          OR MAX(POSITIONTRANS.CLOSEOUTONMARKETDIFF) + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " > 100.00 ";
                strCmdTxt = strCmdTxt + "          OR MAX(POSITIONTRANS.CLOSEOUTONMARKETRATE) IS NULL ";
                strCmdTxt = strCmdTxt + "          OR MAX(POSITIONTRANS.CLOSEOUTONMARKETRATE) + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " > 100.00) ";
                // This compares the average normal quantity per piece against tnDratleastavg. For
                // example, sums of 40 and 10 give 4, which passes when tnDratleastavg is 5.
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSNORMALQTY, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0)";
                strCmdTxt = strCmdTxt + " < " + tnDratleastavg + " ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSTAX, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0)";
                strCmdTxt = strCmdTxt + " + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " > 100.00 ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSSURCHARGE, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSADDITIONALTAX, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSPOSEXTENDEDPRICE, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) ";
                strCmdTxt = strCmdTxt + " * (1 + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " / 100) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND MAX(NVL(POSITIONTRANS.CLOSEOUTONMARKETRATE, 0))";
                // The highest closeout rate must stay below tnOnmarketrate + 1. For example, a
                // tnOnmarketrate of 1 allows rates below 2, and a tnOnmarketrate of 0 allows rates
                // below 1.
                strCmdTxt = strCmdTxt + " < " + tnOnmarketrate + " + 1 ";
                strCmdTxt = strCmdTxt + "     AND MAX(NVL(POSITIONTRANS.CLOSEOUTONMARKETDIFF, 0)) + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " > 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSPOSEXTENDEDPRICE, 0)) <> 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(ORDERINPUTEXTENDEDPRICE, 0)) * " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " / 100 >= 0 ";
                // An order line is dropped once an active 'CO' transaction exists for it. That
                // transaction must match the given book type and financial year and be dated on or
                // before tdTransactiondate. Without this check, the same line could be closed out
                // again.
                strCmdTxt = strCmdTxt + "     AND NOT EXISTS (SELECT 1 ";
                strCmdTxt = strCmdTxt + "                       FROM LD.DOTRANSACTIONS CLOSEOUT ";
                strCmdTxt = strCmdTxt + "                      WHERE CLOSEOUT.FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.FINANCIALYEAR = :FINANCIALYEAR ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.DONUMBER = DODOMAINLIST.DONUMBER ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.BOOKTYPECODE = :CLOSEOUTBOOKTYPECODE ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.DOITEMNUMBER = DODOMAINLIST.DOITEMNUMBER ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.BRANCHCODE = DODOMAINLIST.BRANCHCODE ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.TRANSACTIONTYPECODE = 'CO' ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.DOSUBTNNUMBER = '0' ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.ACTIVE = '1' ";
                strCmdTxt = strCmdTxt + "                        AND CLOSEOUT.TRANSACTIONDATE <= '" + tdTransactiondate.ToString("yyyy-MM-dd") + "') ";
                strCmdTxt = strCmdTxt + "     AND MAX(NVL(POSITIONTRANS.TRANSACTIONDATE, DODOMAINLIST.DODATE)) IS NOT NULL ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSNORMALQTY, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) ";
                strCmdTxt = strCmdTxt + " <= " + tnDratleastavg + " ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSSURCHARGE, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) ";
                strCmdTxt = strCmdTxt + " + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " > 100.00 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(CLIOSTOCKDETAILHISTORY.DEALERSTOCK, 0)) <= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)) <> 0 ";
                strCmdTxt = strCmdTxt + "     AND NVL(SUM(NVL(POSITIONTRANS.TRANSADDITIONALTAX, 0)) / SUM(NVL(POSITIONTRANS.TRANSQUANTITYINPC, 0)), 0) ";
                strCmdTxt = strCmdTxt + " * (1 + " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " / 100) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSPOSEXTENDEDPRICE, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(POSITIONTRANS.TRANSTAX, 0)) >= 0 ";
                strCmdTxt = strCmdTxt + "     AND SUM(NVL(ORDERINPUTEXTENDEDPRICE, 0)) * " + tnMarkuppercentage.ToString(CultureInfo.InvariantCulture) + " / 100 >= 0 ";
                // The second branch adds open order lines that have no transactions at all, with
                // zero in every measure column.
                strCmdTxt = strCmdTxt + " UNION ALL ";
                // These columns match the first branch's 17 columns in the same order, which UNION
                // ALL requires.
                strCmdTxt = strCmdTxt + "SELECT DODOMAINLIST.BRANCHCODE, DODOMAINLIST.FIRMNUMBER, DODOMAINLIST.ITEMNUMBER, DODOMAINLIST.SIZECODE, ";
                strCmdTxt = strCmdTxt + "       DODOMAINLIST.DONUMBER, DODOMAINLIST.DOITEMNUMBER AS DONITEMNUMBER, DODOMAINLIST.DODATE, DODOMAINLIST.DEALERCODE, ";
                strCmdTxt = strCmdTxt + "       0 AS DEALERSTOCK_HISTORY, ";
                strCmdTxt = strCmdTxt + "       NVL(DODOMAINLIST.DONETQTYINPC, 0) AS DONETQTYINPC, ";
                strCmdTxt = strCmdTxt + "       0 AS QUANTITYINPC, ";
                strCmdTxt = strCmdTxt + "       0 AS ORDERINPUTTAX, 0 AS ORDERINPUTSURCHARGE, 0 AS ORDERINPUTADDITIONALTAX, 0 AS ORDERINPUTWITHHOLDINGTAX, ";
                strCmdTxt = strCmdTxt + "       0 AS TRANSQUANTITYINPC, 0 AS TRANSNORMALQTY ";
                strCmdTxt = strCmdTxt + "  FROM LD.DODOMAINLIST DODOMAINLIST ";
                strCmdTxt = strCmdTxt + " WHERE DODOMAINLIST.FIRMNUMBER = :FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DOTYPECODE <> 'BC' AND DODOMAINLIST.DOTYPECODE <> 'OT' ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.ORDERQTYINPC <> 0 ";
                // The item must be active, the dealer must be unblocked, and the book type must
                // exist for the same firm.
                strCmdTxt = strCmdTxt + "   AND EXISTS (SELECT 1 FROM LD.ITEMMASTER ITEM ";
                strCmdTxt = strCmdTxt + "                WHERE ITEM.ITEMNUMBER = DODOMAINLIST.ITEMNUMBER AND ITEM.ACTIVE = '1' ";
                strCmdTxt = strCmdTxt + "                  AND ITEM.FIRMNUMBER = :FIRMNUMBER) ";
                strCmdTxt = strCmdTxt + "   AND EXISTS (SELECT 1 FROM LD.DEALERMASTER DEALER ";
                strCmdTxt = strCmdTxt + "                WHERE DEALER.DEALERCODE = DODOMAINLIST.DEALERCODE ";
                strCmdTxt = strCmdTxt + "                  AND DEALER.BLOCKED = '0' ";
                // The dealer code and dealer-attribute filters apply only in this branch. They use
                // the DEALER alias defined in this subquery.
                strCmdTxt = strCmdTxt + "                  AND DEALER.FIRMNUMBER = :FIRMNUMBER " + strCurrentfilter + strDealerfilter + ") ";
                strCmdTxt = strCmdTxt + "   AND EXISTS (SELECT 1 FROM LD.BOOKTYPEMASTER BOOKTYPE ";
                strCmdTxt = strCmdTxt + "                WHERE BOOKTYPE.BOOKTYPEKEY = DODOMAINLIST.BOOKTYPEKEY ";
                strCmdTxt = strCmdTxt + "                  AND BOOKTYPE.FIRMNUMBER = :FIRMNUMBER) ";
                // Any transaction for the order item, whatever its type, excludes the line from
                // this branch.
                strCmdTxt = strCmdTxt + "   AND NOT EXISTS (SELECT 1 FROM LD.DOTRANSACTIONS DOT ";
                strCmdTxt = strCmdTxt + "                    WHERE DOT.DONUMBER = DODOMAINLIST.DONUMBER AND DOT.DOITEMNUMBER = DODOMAINLIST.DOITEMNUMBER ";
                strCmdTxt = strCmdTxt + "                      AND DOT.FIRMNUMBER = :FIRMNUMBER) ";
                // Unlike the first branch, any positive stock row for the branch, item and size
                // excludes the line, whatever its date.
                strCmdTxt = strCmdTxt + "   AND NOT EXISTS (SELECT 1 FROM LD.CLIOSTOCKDETAILHISTORY CLIO ";
                strCmdTxt = strCmdTxt + "                    WHERE CLIO.CLIENTCODE = DODOMAINLIST.BRANCHCODE ";
                strCmdTxt = strCmdTxt + "                      AND CLIO.FIRMNUMBER = DODOMAINLIST.FIRMNUMBER ";
                strCmdTxt = strCmdTxt + "                      AND CLIO.ITEMNUMBER = DODOMAINLIST.ITEMNUMBER ";
                strCmdTxt = strCmdTxt + "                      AND CLIO.SIZECODE = DODOMAINLIST.SIZECODE ";
                strCmdTxt = strCmdTxt + "                      AND CLIO.DRONHANDPC > 0) ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DOQTYINPC - NVL(DODOMAINLIST.CANCELEDQTY, 0) - NVL(DODOMAINLIST.FULFILLEDQTY, 0) > 0 ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DONETQTYINPC > 0 ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DONUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DOITEMNUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.ITEMNUMBER IS NOT NULL ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.SIZECODE IS NOT NULL ";
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DEALERCODE <> 'DXXX2' ";
                // strfilter is appended again so the branch restriction applies to this branch as
                // well.
                strCmdTxt = strCmdTxt + "   AND DODOMAINLIST.DEALERCODE <> 'DXXX4' " + strfilter;
                // The ORDER BY sorts the combined result of both branches by the shared column
                // names.
                strCmdTxt = strCmdTxt + " ORDER BY BRANCHCODE, ";
                strCmdTxt = strCmdTxt + "          DONUMBER, ";
                strCmdTxt = strCmdTxt + "          DONITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "          ITEMNUMBER, ";
                strCmdTxt = strCmdTxt + "          SIZECODE ";

                OracleDataAdapter loAdapter = new OracleDataAdapter(strCmdTxt, loVelmera.gcConn);
                // :FIRMNUMBER appears many times in the query. Binding by name lets the one
                // parameter fill every occurrence; positional binding would need one parameter per
                // placeholder.
                loAdapter.SelectCommand.BindByName = true;
                // Null values are sent as DBNull.Value. A null firm number or financial year then
                // compares as unknown in SQL, so those rows do not match.
                loAdapter.SelectCommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = (object)loVelmera.gcFirmnumber ?? DBNull.Value;
                loAdapter.SelectCommand.Parameters.Add("FINANCIALYEAR", OracleDbType.Varchar2).Value = (object)loVelmera.gcFinancialyear ?? DBNull.Value;
                loAdapter.SelectCommand.Parameters.Add("CLOSEOUTBOOKTYPECODE", OracleDbType.Varchar2).Value = (object)tcCloseoutbooktypecode ?? DBNull.Value;
                // The adapter is also stored on loVelmera, where it stays after this method
                // returns.
                loVelmera.moDataadapter = loAdapter;

                // The connection is already open, so Fill uses it without opening it.
                int intQR = loAdapter.Fill(loDatatable);
                // An empty result is treated as a failure: the method sets its own message and
                // returns null instead of an empty table.
                if (loDatatable.Rows.Count == 0)
                {
                        loVelmera.gcErrormessage = "ERROR: NO DATA FOUND FOR THE SPECIFIED FILTER.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }

                    return null;
                }

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // DefaultView.ToTable returns a new table. No sort or filter is set on the view,
                // so it keeps the rows in the SQL order.
                return loDatatable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                string strMethodname = string.Empty;

                // The regex and IndexOf find the same "at L" text in the stack trace. A match at
                // position 0 leaves strMethodname empty.
                if ((Regex.IsMatch(ex.StackTrace, @"at L")))
                {
                    if (Regex.Match(ex.StackTrace, @"at L").Index > 0)
                    {
                            // The extracted text starts six characters past the start of the first
                            // "at L" and runs to the end of the stack trace.
                            strMethodname = Convert.ToString((ex.StackTrace.Substring(ex.StackTrace.IndexOf("at L", 0) + 6)));
                    }
                }

                // The message joins the exception text, this method's name and the extracted
                // stack-trace text.
                loVelmera.gcErrormessage = "ORACLE DATABASE ERROR: " + ex.Message + Environment.NewLine + "METHOD NAME: " + MethodBase.GetCurrentMethod().Name + "  LINE NUMBER: " + strMethodname;
                // The log entry includes the SQL built so far, so a failing query can be seen as
                // it was sent.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "WINDOWSSERVICE", strCmdTxt);

                // The connection is closed here as well, so on a caught exception the caller gets
                // null with the connection closed.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }
        }
    }
}
