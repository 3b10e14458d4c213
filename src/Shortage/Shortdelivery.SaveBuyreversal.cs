/*
 * Reverses buy-side royalty book entries listed in an XML file by writing them to the database as
 * one batch. SaveBuyreversal checks the connection, the process bitness and the file, then loads
 * the XML rows and optionally resolves a buy-in code. For each row it checks the settlement period
 * and fills parallel lists: an "A" and a "C" entry per row for the main insert, one entry per row
 * for a second insert, and de-duplicated lists for four follow-up statements. All six statements
 * run as Oracle array-bound commands inside a single transaction that is committed at the end or
 * rolled back in the catch block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LdAddon;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Renci.SshNet;
using System.Diagnostics;


namespace Shortage
{
        public partial class Shortdelivery
        {
            /// <summary>
            /// Returns "" on success and null on failure, leaving the reason in
            /// loVelmera.gcErrormessage. Before returning it closes loVelmera.gcConn whenever that
            /// connection is open, so the caller must reopen it before any further call.
            /// tcBuyincode is optional; tcBuyBooktypecode selects the transaction history and is
            /// part of several statement texts.
            /// </summary>
            public string SaveBuyreversal(Velmera.ldclasslibrary loVelmera, string tcXmlFilename, DateTime tdReversalDate, string tcBuyBooktypecode, LdAddon.ldclasslibrary loLdAddon, string tcBuyincode)
            {
                // Stays null until every row has been checked, so the catch block rolls back only
                // when the writes have actually started.
                OracleTransaction loTransaction = null;
                // This one command object runs all six writes in turn; each write clears its
                // parameters and sets its own text and ArrayBindCount first.
                OracleCommand ldinsertcomm = loVelmera.gcConn.CreateCommand();
                DataTable ldsourcetab = new DataTable();
                string lcSelcommand = string.Empty;
                DataTable ldbuyin = new DataTable();
                // Two entries per XML row go into larequestid, larequestnum, latrans,
                // lareversalnumber, larequestcode, laprocessflag, lainincode, laRH1, the three
                // quantity lists, lanoofinst, laupdtrequestnum and laupdtrevrequestnum, in the
                // order A then C. They are bound together in the first insert, so they must all
                // stay the same length.
                List<string> larequestid = new List<string>();
                List<long> larequestnum = new List<long>();
                List<long> laupdtrequestnum = new List<long>();
                // Receives only one key per row, added with the C entry. It feeds the second
                // insert, which binds one element per row.
                List<long> larevrequestnum = new List<long>();
                List<long> laupdtrevrequestnum = new List<long>();
                List<string> larequestcode = new List<string>();
                List<string> lainincode = new List<string>();
                List<double> laestqty = new List<double>();
                List<string> laRH1 = new List<string>();
                List<int> lanoofinst = new List<int>();
                List<string> laprocessflag = new List<string>();
                List<double> laestarr = new List<double>();
                List<double> larequestqty = new List<double>();
                // laRH1L, lainserieslist, laserexplist and laserbroadlist each receive one value
                // per row and set the ArrayBindCount of the second insert.
                List<string> laRH1L = new List<string>();
                List<string> lainserieslist = new List<string>();
                List<string> laserexplist = new List<string>();
                List<string> laserbroadlist = new List<string>();
                List<string> latrans = new List<string>();
                List<long> lareversalnumber = new List<long>();
                // laserexp, labooktypedc, laserbrod and lanoofins get one entry per distinct key
                // held in labookdup; that key joins SeriesCode, book type, InSeries and SerialNum.
                List<string> laserexp = new List<string>();
                List<string> labooktypedc = new List<string>();
                List<string> laserbrod = new List<string>();
                List<string> labookdup = new List<string>();
                List<int> lanoofins = new List<int>();
                List<string> labiid = new List<string>();
                // labiid and varTransactionhistory get one entry per distinct RequestedId and
                // history pair, tracked in laMS.
                List<string> varTransactionhistory = new List<string>();
                List<string> laMS = new List<string>();
                // laMBI, laMBH and laMBS get one entry per distinct RequestedId, InSeries and
                // history triple, tracked in laMB.
                List<string> laMBI = new List<string>();
                List<string> laMBH = new List<string>();
                List<string> laMBS = new List<string>();
                List<string> laMB = new List<string>();
                // laMBRI, laMBRS, labooktypecode and laMBRT get one entry per distinct SeriesCode,
                // SerialNum, book type and InSeries key, tracked in laMBR.
                List<string> laMBRI = new List<string>();
                List<int> laMBRS = new List<int>();
                List<string> labooktypecode = new List<string>();
                List<string> laMBRT = new List<string>();
                List<string> laMBR = new List<string>();
                // The parameters are created once and reused by several statements with different
                // value arrays. Because of BindByName, only their names must match the
                // placeholders in each statement, not their order.
                OracleParameter pMAINROYALTYREQUESTKEY = new OracleParameter("MAINROYALTYREQUESTKEY", OracleDbType.NChar);
                OracleParameter pRRQ_RKEY = new OracleParameter("RRQ_RKEY", OracleDbType.NChar);
                OracleParameter pRRQ_REQID = new OracleParameter("RRQ_REQID", OracleDbType.Char);
                OracleParameter pRRQ_REQNUM = new OracleParameter("RRQ_REQNUM", OracleDbType.NChar);
                OracleParameter pRRQ_BROADCODE = new OracleParameter("RRQ_BROADCODE", OracleDbType.Char);
                OracleParameter pRRQ_INCODE = new OracleParameter("RRQ_INCODE", OracleDbType.Char);
                OracleParameter pRRQ_ESTQTY = new OracleParameter("RRQ_ESTQTY", OracleDbType.NChar);
                OracleParameter pRRQ_INSERIES = new OracleParameter("RRQ_INSERIES", OracleDbType.NChar);
                OracleParameter pRRQ_INSERIESNUM = new OracleParameter("RRQ_INSERIESNUM", OracleDbType.Char);
                OracleParameter pRRQ_ORBRAND = new OracleParameter("RRQ_ORBRAND", OracleDbType.Char);
                OracleParameter pRRQ_SEREXP = new OracleParameter("RRQ_SEREXP", OracleDbType.Double);
                OracleParameter pRRQ_SERBRDCST = new OracleParameter("RRQ_SERBRDCST", OracleDbType.Double);
                OracleParameter pRRQ_OYEAR = new OracleParameter("RRQ_OYEAR", OracleDbType.Char);
                OracleParameter pRRQ_SEQUENCE = new OracleParameter("RRQ_SEQUENCE", OracleDbType.Char);
                OracleParameter pRRQ_MDSTITLE = new OracleParameter("RRQ_MDSTITLE", OracleDbType.Char);
                OracleParameter pTRANSTRACKINGID1 = new OracleParameter("TRANSTRACKINGID1", OracleDbType.Char);
                OracleParameter pTRANSTRACKINGID2 = new OracleParameter("TRANSTRACKINGID2", OracleDbType.Char);
                OracleParameter pTRANSTRACKINGID2a = new OracleParameter("TRANSTRACKINGID2a", OracleDbType.Char);
                OracleParameter pMDSTITLE1 = new OracleParameter("MDSTITLE1", OracleDbType.NChar);
                try
                {
                    // No other check runs when the connection is not open, and the connection is
                    // left untouched.
                    if (loVelmera.gcConn.State != ConnectionState.Open)
                    {
                        loVelmera.gcErrormessage = "L001: Database is not open. Kindly ask END USER to restart Royalty software..";
                        return null;
                    }
                    // A 32-bit process on a 64-bit OS is rejected with L026.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (Environment.Is64BitProcess == false)
                        {
                            loVelmera.gcErrormessage = "L026: Database is not open. Kindly ask END USER to restart Royalty software...";
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                    }
                    // An empty file name and a missing file each close the connection and return
                    // null before the XML is read.
                    if (string.IsNullOrEmpty(tcXmlFilename))
                    {
                        loVelmera.gcErrormessage = "VL001: XML file name is empty. Please try again with correct file.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                    if (File.Exists(tcXmlFilename) == false)
                    {
                        loVelmera.gcErrormessage = "VL002: XML File '" + tcXmlFilename.Trim() + "' doesn't exist. Please re-check.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                    // The XML must supply every column read in the loop below; a missing column
                    // raises an exception that ends in the catch block.
                    ldsourcetab.ReadXml(tcXmlFilename);
                    DataTable ldBuyin = new DataTable();
                    // With a buy-in code, every A entry takes that code and its association;
                    // without one, each row supplies its own RequestedId and AssoCode.
                    if (!string.IsNullOrEmpty(tcBuyincode))
                    {
                        lcSelcommand = "SELECT BUYIN_BUYINCODE, BUYIN_BUYINNAME,BUYIN_ASSOCODE, ASSO_NAME";
                        lcSelcommand += " FROM ROYALTY.BUYIN B, ROYALTY.ASSOCIATION A WHERE BUYIN_ASSOCODE = ASSO_CODE";
                        lcSelcommand += " AND BUYIN_FIRMNUMBER = :FIRMNUMBER AND UPPER(NVL(BUYIN_DELFLAG,'N'))= 'N'";
                        lcSelcommand += " AND UPPER(NVL(ASSO_DELFLAG,'N'))= 'N' ";
                        // The column is trimmed and upper-cased but the bound value is not, so the
                        // caller must pass the code upper-case and without spaces for it to match.
                        lcSelcommand += " AND UPPER(TRIM(BUYIN_BUYINCODE)) = :BUYINCODE";
                        OracleDataAdapter ldBuyinadapter = new OracleDataAdapter(lcSelcommand, loVelmera.gcConn);
                        ldBuyinadapter.SelectCommand.BindByName = true;
                        ldBuyinadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loVelmera.gcFirmnumber));
                        ldBuyinadapter.SelectCommand.Parameters.Add(new OracleParameter("BUYINCODE", tcBuyincode));
                        // The adapter is kept on loVelmera.moDataadapter; the key queries in the
                        // loop replace it with their own.
                        loVelmera.moDataadapter = ldBuyinadapter;
                        loVelmera.moDataadapter.Fill(ldBuyin);
                        // A code that is unknown, deleted, or tied to a deleted association
                        // returns no row and stops the save with VL003.
                        if (ldBuyin.Rows.Count == 0)
                        {
                            loVelmera.gcErrormessage = "VL003: Buyin " + tcBuyincode + " does not exists or deleted please create buyin. Then try to save.";
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                    }

                    // Each row is only validated and collected here and nothing is written yet, so
                    // a failure on any row leaves the database unchanged. A row whose SerialNum or
                    // EstQty can't be converted throws into the catch block.
                    for (int i = 0; i < ldsourcetab.Rows.Count; i++)
                    {
                        // The per-row values for the second insert, added once per row and stored
                        // as empty strings when null.
                        laRH1L.Add(!string.IsNullOrEmpty(Convert.ToString(ldsourcetab.Rows[i]["TransTrackingID"])) ? Convert.ToString(ldsourcetab.Rows[i]["TransTrackingID"]) : string.Empty);
                        lainserieslist.Add(!string.IsNullOrEmpty(Convert.ToString(ldsourcetab.Rows[i]["SerialNum"])) ? Convert.ToString(ldsourcetab.Rows[i]["SerialNum"]) : string.Empty);
                        laserexplist.Add(!string.IsNullOrEmpty(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"])) ? Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) : string.Empty);
                        laserbroadlist.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                        // This starts the A entry for the row; its C twin is added after the
                        // de-duplication checks.
                        larequestid.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                        larequestnum.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                        latrans.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                        lareversalnumber.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                        larequestcode.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                        DataTable sldbSettle = new DataTable();
                        // Looks up the settlement period for the row's SeriesCode, book type and
                        // SerialNum. The helper reports its outcome through
                        // loVelmera.gcErrormessage, which is checked next.
                        sldbSettle = loLdAddon.getSettlementmaster(1, 5, Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]),
                                                                    tcBuyBooktypecode, Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]), DateTime.Now, loVelmera);
                        // Any message that doesn't begin with "OK" stops the save, keeping the
                        // helper's message for the caller.
                        if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                        {
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                        // Only the first settlement row is used, and both bounds are inclusive.
                        // For a period from 01/04 to 31/03, a reversal dated 31/03 passes while
                        // 01/04 of the next year fails with VL013. An empty result throws into the
                        // catch block.
                        if (Convert.ToDateTime(sldbSettle.Rows[0]["SETTLED_FROM"]) > tdReversalDate ||
                            Convert.ToDateTime(sldbSettle.Rows[0]["SETTLED_TODATE"]) < tdReversalDate)
                        {
                            loVelmera.gcErrormessage = "VL013: Royalty books '" + Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) + "-"
                                + Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]).ToString() + "' " + Convert.ToString(tcBuyBooktypecode) + "is not belongs to settlement period '" + Convert.ToString(sldbSettle.Rows[0]["SETTLED_FROM"])
                                + "' to '" + Convert.ToString(sldbSettle.Rows[0]["SETTLED_TODATE"]);
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                        string lcTransactionhistory;
                        // The book types ST, SB and SY map to BH_SALES and every other type to
                        // BH_RETURN. The chosen value is part of the de-duplication keys and goes
                        // into the history statements.
                        if (tcBuyBooktypecode == "ST" || tcBuyBooktypecode == "SB" || tcBuyBooktypecode == "SY")
                        {
                            lcTransactionhistory = "BH_SALES";
                        }
                        else
                        {
                            lcTransactionhistory = "BH_RETURN";
                        }
                        // The A entry's flag, bound later through RRQ_ORBRAND.
                        laprocessflag.Add("A");
                        if (!string.IsNullOrEmpty(tcBuyincode))
                        {
                            lainincode.Add(tcBuyincode);
                            // Takes the association of the first buy-in row, the same value for
                            // every XML row.
                            laRH1.Add(Convert.ToString(ldBuyin.Rows[0]["BUYIN_ASSOCODE"]));
                        }
                        else
                        {
                            lainincode.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                            laRH1.Add(Convert.ToString(ldsourcetab.Rows[i]["AssoCode"]));
                        }
                        // EstQty is added to three lists, so three parameters of the first insert
                        // carry the same quantity.
                        laestqty.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        laestarr.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        larequestqty.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        lanoofinst.Add(Convert.ToInt32(ldsourcetab.Rows[i]["NoOfInst"]));
                        ldbuyin = new DataTable();
                        // Reads the next free key above MAX and the next below MIN. Nothing is
                        // inserted during the loop, so every row gets the same base values.
                        // Offsetting by i spreads them: with MAX 100 and MIN 1, row 0 gets 101 and
                        // 0, and row 2 gets 103 and -2.
                        lcSelcommand = "SELECT nvl(MAX(royaltyrequest_key),0)+1 as royaltyrequest_key,nvl(MIN(royaltyrequest_key),0)-1 as REVROYALTYREQUEST_KEY FROM  royaltyrequest ";
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSelcommand, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(ldbuyin);
                        laupdtrequestnum.Add(Convert.ToInt64(ldbuyin.Rows[0]["royaltyrequest_key"]) + i);
                        laupdtrevrequestnum.Add(Convert.ToInt64(ldbuyin.Rows[0]["REVROYALTYREQUEST_KEY"]) - i);
                        // The same SeriesCode, book type, InSeries and SerialNum combination
                        // across rows yields one entry in the book lists, which feed the fourth
                        // follow-up statement.
                        if (labookdup.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) + "-" + tcBuyBooktypecode + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]).ToString()) < 0)
                        {
                            labookdup.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) + "-" + tcBuyBooktypecode + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]).ToString());
                            laserexp.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                            labooktypedc.Add(tcBuyBooktypecode);
                            laserbrod.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                            lanoofins.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                        }
                        // -- Revlog
                        if (laMS.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + lcTransactionhistory) < 0)
                        {
                            // Reached only the first time a RequestedId and history pair appears,
                            // so the first follow-up statement runs once per buy-in and history.
                            laMS.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + lcTransactionhistory);
                            labiid.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                            varTransactionhistory.Add(lcTransactionhistory);
                        }
                        if (laMB.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + lcTransactionhistory) < 0)
                        {
                            // Tracked per RequestedId, InSeries and history, so one buy-in with
                            // two InSeries values yields two entries here.
                            laMB.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + lcTransactionhistory);
                            laMBI.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                            laMBH.Add(lcTransactionhistory);
                            laMBS.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                        }
                        if (laMBR.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) + "-" + Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]).ToString() + "-" + tcBuyBooktypecode + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"])) < 0)
                        {
                            // This key puts SerialNum before the book type, unlike labookdup; both
                            // combinations are built from the same four values.
                            laMBR.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]) + "-" + Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]).ToString() + "-" + tcBuyBooktypecode + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                            laMBRI.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                            laMBRS.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                            labooktypecode.Add(tcBuyBooktypecode);
                            laMBRT.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                        }
                        // --
                        larequestid.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                        // These lines begin the C entry for the row, mirroring the A entry's
                        // identifiers so that both share position k and k+1 in the paired lists.
                        larequestnum.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                        latrans.Add(Convert.ToString(ldsourcetab.Rows[i]["SeriesCode"]));
                        lareversalnumber.Add(Convert.ToInt32(ldsourcetab.Rows[i]["SerialNum"]));
                        larequestcode.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                        // The C flag marks the second of the two entries per row; the even-index
                        // filters below depend on A always coming first.
                        laprocessflag.Add("C");
                        // Unlike the A entry, the C entry always takes RequestedId and ASSOCODE
                        // from the row, even when a buy-in code was given.
                        lainincode.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                        laRH1.Add(Convert.ToString(ldsourcetab.Rows[i]["ASSOCODE"]));
                        laestqty.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        laestarr.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        larequestqty.Add(Convert.ToDouble(ldsourcetab.Rows[i]["EstQty"]));
                        lanoofinst.Add(Convert.ToInt32(ldsourcetab.Rows[i]["NoOfInst"]));
                        // The C entry reuses offset i, so it gets the same MAX-based key as its A
                        // entry, and larevrequestnum receives that value as well.
                        laupdtrequestnum.Add(Convert.ToInt64(ldbuyin.Rows[0]["royaltyrequest_key"]) + i);
                        larevrequestnum.Add(Convert.ToInt64(ldbuyin.Rows[0]["royaltyrequest_key"]) + i);
                        ldbuyin = new DataTable();
                        lcSelcommand = "SELECT nvl(MAX(royaltyrequest_key),0)+1 as royaltyrequest_key,nvl(MIN(royaltyrequest_key),0)-1 as REVROYALTYREQUEST_KEY FROM  royaltyrequest ";
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSelcommand, loVelmera.gcConn);
                        // The table is unchanged since the query earlier in this iteration, so
                        // this returns the same MIN-based value, and row i again gets MIN-1-i.
                        loVelmera.moDataadapter.Fill(ldbuyin);
                        laupdtrevrequestnum.Add(Convert.ToInt64(ldbuyin.Rows[0]["REVROYALTYREQUEST_KEY"]) - i);

                        // -- Revlog
                        if (laMS.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + lcTransactionhistory) < 0)
                        {
                            laMS.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + lcTransactionhistory);
                            labiid.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                            varTransactionhistory.Add(lcTransactionhistory);
                        }
                        if (laMB.IndexOf(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + lcTransactionhistory) < 0)
                        {
                            laMB.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]) + "-" + Convert.ToString(ldsourcetab.Rows[i]["InSeries"]) + "-" + lcTransactionhistory);
                            laMBI.Add(Convert.ToString(ldsourcetab.Rows[i]["RequestedId"]));
                            laMBH.Add(lcTransactionhistory);
                            laMBS.Add(Convert.ToString(ldsourcetab.Rows[i]["InSeries"]));
                        }
                    }

                    // When the XML has no rows, no transaction is opened, nothing is written, and
                    // the method still returns "".
                    if (larequestid.Count() > 0)
                    {
                        // Every statement below runs on ldinsertcomm inside this transaction, so
                        // they commit or roll back together.
                        loTransaction = loVelmera.gcConn.BeginTransaction();
                        ldinsertcomm.Transaction = loTransaction;
                        lcSelcommand = "";
                        lcSelcommand += "";
                        lcSelcommand += "";
                        lcSelcommand += "";
                        lcSelcommand += "";
                        // The firm number and book type are concatenated into the statement text,
                        // while all per-row values go through array-bound parameters.
                        lcSelcommand += "" + loVelmera.gcFirmnumber + "" + tcBuyBooktypecode + "";
                        // The reversal date is written into the text as a dd/MM/yyyy string and
                        // not bound as a date parameter.
                        lcSelcommand += "" + tdReversalDate.ToString("dd/MM/yyyy") + "";
                        lcSelcommand += "" + tcBuyBooktypecode + "";
                        ldinsertcomm.CommandType = CommandType.Text;
                        ldinsertcomm.CommandText = lcSelcommand;
                        ldinsertcomm.BindByName = true;
                        // Two array elements per row, so every array bound below must hold exactly
                        // larequestid.Count values; a shorter one makes the insert fail.
                        ldinsertcomm.ArrayBindCount = larequestid.Count();
                        ldinsertcomm.Parameters.Clear();
                        pMAINROYALTYREQUESTKEY.Value = laupdtrequestnum.ToArray();
                        pRRQ_RKEY.Value = laupdtrevrequestnum.ToArray();
                        pRRQ_REQID.Value = larequestid.ToArray();
                        pRRQ_REQNUM.Value = larequestnum.ToArray();
                        pRRQ_BROADCODE.Value = larequestcode.ToArray();
                        pRRQ_INCODE.Value = lainincode.ToArray();
                        pRRQ_ESTQTY.Value = laestqty.ToArray();
                        // The parameter names do not describe what they carry: RRQ_ORBRAND gets
                        // the A/C flag, RRQ_INSERIESNUM the association code, RRQ_INSERIES the
                        // instalment count and MDSTITLE1 the serial number.
                        pRRQ_ORBRAND.Value = laprocessflag.ToArray();
                        pRRQ_SEREXP.Value = laestarr.ToArray();
                        pRRQ_SERBRDCST.Value = larequestqty.ToArray();
                        pRRQ_INSERIESNUM.Value = laRH1.ToArray();
                        pRRQ_INSERIES.Value = lanoofinst.ToArray();
                        pTRANSTRACKINGID2a.Value = latrans.ToArray();
                        pMDSTITLE1.Value = lareversalnumber.ToArray();
                        ldinsertcomm.Parameters.Add(pMAINROYALTYREQUESTKEY);
                        ldinsertcomm.Parameters.Add(pRRQ_RKEY);
                        ldinsertcomm.Parameters.Add(pRRQ_REQID);
                        ldinsertcomm.Parameters.Add(pRRQ_REQNUM);
                        ldinsertcomm.Parameters.Add(pRRQ_BROADCODE);
                        ldinsertcomm.Parameters.Add(pRRQ_INCODE);
                        ldinsertcomm.Parameters.Add(pRRQ_ESTQTY);
                        ldinsertcomm.Parameters.Add(pRRQ_ORBRAND);
                        ldinsertcomm.Parameters.Add(pRRQ_SEREXP);
                        ldinsertcomm.Parameters.Add(pRRQ_SERBRDCST);
                        ldinsertcomm.Parameters.Add(pRRQ_INSERIESNUM);
                        ldinsertcomm.Parameters.Add(pRRQ_INSERIES);
                        ldinsertcomm.Parameters.Add(pTRANSTRACKINGID2a);
                        ldinsertcomm.Parameters.Add(pMDSTITLE1);
                        // Runs the statement once per array element, two rows per XML row.
                        ldinsertcomm.ExecuteNonQuery();

                        lcSelcommand = "";
                        lcSelcommand += "";
                        lcSelcommand += "";
                        lcSelcommand += "";
                        lcSelcommand += "" + loVelmera.gcFirmnumber + "" + tcBuyBooktypecode + "";
                        lcSelcommand += "" + tcBuyBooktypecode + "";
                        ldinsertcomm.CommandType = CommandType.Text;
                        ldinsertcomm.CommandText = lcSelcommand;
                        ldinsertcomm.BindByName = true;
                        // One element per XML row, taken from a list filled once per row.
                        ldinsertcomm.ArrayBindCount = laRH1L.Count();
                        ldinsertcomm.Parameters.Clear();
                        pMAINROYALTYREQUESTKEY.Value = larevrequestnum.ToArray();
                        // Even positions hold the A entries. With rows r0 and r1, the list [r0A,
                        // r0C, r1A, r1C] filtered on k % 2 == 0 gives [r0A, r1A], which matches
                        // the one-per-row count.
                        pRRQ_REQID.Value = larequestid.Where((x, k) => k % 2 == 0).ToArray();
                        pRRQ_REQNUM.Value = larequestnum.Where((x, k) => k % 2 == 0).ToArray();
                        // The remaining values come from the one-per-row lists filled at the top
                        // of the loop.
                        pRRQ_OYEAR.Value = laRH1L.ToArray();
                        pRRQ_SEQUENCE.Value = lainserieslist.ToArray();
                        pTRANSTRACKINGID1.Value = laserbroadlist.ToArray();
                        pRRQ_MDSTITLE.Value = laserexplist.ToArray();
                        pTRANSTRACKINGID2a.Value = latrans.Where((x, k) => k % 2 == 0).ToArray();
                        pMDSTITLE1.Value = lareversalnumber.Where((x, k) => k % 2 == 0).ToArray();
                        ldinsertcomm.Parameters.Add(pMAINROYALTYREQUESTKEY);
                        ldinsertcomm.Parameters.Add(pRRQ_REQID);
                        ldinsertcomm.Parameters.Add(pRRQ_REQNUM);
                        ldinsertcomm.Parameters.Add(pRRQ_OYEAR);
                        ldinsertcomm.Parameters.Add(pRRQ_SEQUENCE);
                        ldinsertcomm.Parameters.Add(pRRQ_MDSTITLE);
                        ldinsertcomm.Parameters.Add(pTRANSTRACKINGID1);
                        ldinsertcomm.Parameters.Add(pTRANSTRACKINGID2a);
                        ldinsertcomm.Parameters.Add(pMDSTITLE1);
                        ldinsertcomm.ExecuteNonQuery();

                        // One statement execution per distinct buy-in and history pair, with the
                        // firm number written into the text.
                        if (labiid.Count > 0)
                        {
                            lcSelcommand = "";
                            lcSelcommand += "" + loVelmera.gcFirmnumber + "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            ldinsertcomm.CommandText = lcSelcommand;
                            // The array count follows labiid; varTransactionhistory was filled
                            // alongside it and so has the same length.
                            ldinsertcomm.ArrayBindCount = labiid.Count();
                            ldinsertcomm.Parameters.Clear();
                            pRRQ_INCODE.Value = labiid.ToArray();
                            pTRANSTRACKINGID2.Value = varTransactionhistory.ToArray();
                            ldinsertcomm.Parameters.Add(pRRQ_INCODE);
                            ldinsertcomm.Parameters.Add(pTRANSTRACKINGID2);
                            ldinsertcomm.ExecuteNonQuery();
                        }
                        // One execution per distinct buy-in, InSeries and history triple.
                        if (laMBI.Count > 0)
                        {
                            lcSelcommand = "";
                            lcSelcommand += "" + loVelmera.gcFirmnumber + "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            ldinsertcomm.CommandText = lcSelcommand;
                            ldinsertcomm.ArrayBindCount = laMBI.Count();
                            ldinsertcomm.Parameters.Clear();
                            pRRQ_INCODE.Value = laMBI.ToArray();
                            pRRQ_BROADCODE.Value = laMBS.ToArray();
                            pTRANSTRACKINGID2.Value = laMBH.ToArray();
                            ldinsertcomm.Parameters.Add(pRRQ_INCODE);
                            ldinsertcomm.Parameters.Add(pRRQ_BROADCODE);
                            ldinsertcomm.Parameters.Add(pTRANSTRACKINGID2);
                            ldinsertcomm.ExecuteNonQuery();
                        }
                        // One execution per distinct book key from labookdup, with the firm number
                        // and book type in the text.
                        if (laserexp.Count() > 0)
                        {
                            lcSelcommand = "";
                            lcSelcommand += "" + loVelmera.gcFirmnumber + "";
                            lcSelcommand += "" + tcBuyBooktypecode + "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            ldinsertcomm.CommandText = lcSelcommand;
                            // laserexp, lanoofins and laserbrod were appended together and have
                            // equal lengths.
                            ldinsertcomm.ArrayBindCount = laserexp.Count();
                            ldinsertcomm.Parameters.Clear();
                            pRRQ_REQID.Value = laserexp.ToArray();
                            pRRQ_REQNUM.Value = lanoofins.ToArray();
                            pRRQ_BROADCODE.Value = laserbrod.ToArray();
                            ldinsertcomm.Parameters.Add(pRRQ_REQID);
                            ldinsertcomm.Parameters.Add(pRRQ_REQNUM);
                            ldinsertcomm.Parameters.Add(pRRQ_BROADCODE);
                            ldinsertcomm.ExecuteNonQuery();
                        }
                        // Uses the laMBR-de-duplicated lists, which hold the same book
                        // combinations as the previous block but are collected under a different
                        // key.
                        if (laMBRI.Count > 0)
                        {
                            lcSelcommand = "";
                            lcSelcommand += "" + loVelmera.gcFirmnumber + "";
                            lcSelcommand += "" + tcBuyBooktypecode + "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            lcSelcommand += "";
                            ldinsertcomm.CommandText = lcSelcommand;
                            // Counted from laMBRT, which grows together with laMBRI and laMBRS.
                            ldinsertcomm.ArrayBindCount = laMBRT.Count();
                            ldinsertcomm.Parameters.Clear();
                            pRRQ_REQID.Value = laMBRI.ToArray();
                            pRRQ_REQNUM.Value = laMBRS.ToArray();
                            pRRQ_BROADCODE.Value = laMBRT.ToArray();
                            ldinsertcomm.Parameters.Add(pRRQ_REQID);
                            ldinsertcomm.Parameters.Add(pRRQ_REQNUM);
                            ldinsertcomm.Parameters.Add(pRRQ_BROADCODE);
                            ldinsertcomm.ExecuteNonQuery();
                        }
                        // The transaction is committed only after all six statements have
                        // succeeded; an exception before this point leads to a rollback in the
                        // catch block.
                        loTransaction.Commit();
                    }
                    // The connection is also closed on success, as on every error path.
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    // An empty string signals success to the caller, as opposed to null.
                    return "";
                }
                catch (Exception ex)
                {
                    // Stays 0 unless a line number can be parsed out of the stack trace.
                    int lnLinenumber = 0;
                    if (Regex.IsMatch(ex.StackTrace, ""))
                    {
                        if (Regex.Match(ex.StackTrace, "").Index > 0)
                        {
                            lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("", 0) + 6));
                        }
                    }
                    // The message is built from the exception text, the method name and the parsed
                    // line number, and is returned to the caller through gcErrormessage.
                    loVelmera.gcErrormessage = "" + ex.Message + Environment.NewLine + "" + MethodBase.GetCurrentMethod().Name + "" + lnLinenumber.ToString();
                    // Undoes any statements already run; when the exception came from validation
                    // or reading, no transaction exists and nothing is rolled back.
                    if (loTransaction != null)
                    {
                        loTransaction.Rollback();
                    }
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    // Logs the method name, stack trace, message, firm number, and user id joined
                    // with login IP address.
                    loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, "");
                    // Null tells the caller to read loVelmera.gcErrormessage.
                    return null;
                }
            }
        }
}
