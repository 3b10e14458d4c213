/*
 * Posts the rows of an XML file to Oracle stock tables in two passes that share one transaction.
 * The first pass books every row under the caller's reversal booktype; the second books each row
 * under a booktype taken from its INDICATOR column, with a document date looked up per item. Each
 * pass loops over the rows to fill parallel lists, one element per row, plus de-duplicated lists
 * for the merges. It then runs array-bound inserts into the history tables and MERGE statements
 * into TRKSTKBAL and ICSTKBAL, reusing one command and one set of parameter objects. The order is
 * fixed: checks, XML load, status read, first pass, list reset, second pass, commit. AddRepeated
 * spreads one scalar value over the current array-bind size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

using Oracle.ManagedDataAccess.Client;  //This is needed to use the OracleDataAdapter.
using System.Text.RegularExpressions;   //For reading the line number of an error

namespace Shortage
{
    public partial class Shortdelivery
    {

        /// <summary>
        /// Returns "Done" after the commit, or null after setting loVelmera.gcErrormessage when a
        /// check fails or an exception is caught. loVelmera supplies the connection gcConn, the
        /// firm number, user details and the error log. The connection is closed on every return
        /// except when it was not open to begin with. tcReversalbooktype is the first-pass
        /// booktype. tnRevStockexchange set to 1 takes each row's exchange from its STOCKEXCHANGE
        /// column; any other value uses FIN. tdReversalDate bounds STO_ENTRYDATE in the first pass
        /// and is the fallback document date in the second.
        /// </summary>
        public string SaveProvauctiondr(Velmera.ldclasslibrary loVelmera, string tcXmlFilename, string tcReversalbooktype, int tnRevStockexchange, DateTime tdReversalDate, DateTime tdTransactiondate)
        {
            // Stays null until BeginTransaction, so the catch block rolls back only when the
            // failure came after the transaction had started.
            OracleTransaction loTran = null;
            // One command object serves every insert and merge below. Its text, ArrayBindCount and
            // parameter collection are reset before each statement. The finally block disposes it
            // on every path, including the early returns, because those returns sit inside the
            // try.
            OracleCommand cmd = loVelmera.gcConn.CreateCommand();
            // Holds the XML rows. Both loops read the columns by name: UNIQUENO, MERCHNUMBER,
            // LOCATIONCODE, MERCHQUANTITY, DEFECTIVEQUANTITY, TRACKINGNO and INVENTITEM, plus
            // INDICATOR in the second pass and STOCKEXCHANGE when tnRevStockexchange is 1. A
            // missing column or a value the Convert calls cannot parse throws, and the catch block
            // reports it.
            DataTable loDatatable = new DataTable();
            string lcQ = string.Empty;
            string lcStockexchange = string.Empty;
            // Scratch table for the INB_VIRTWHSTAT query. The id queries replace it with a new
            // instance for each row.
            DataTable ldt = new DataTable();

            try
            {
                // This check comes first. The return leaves the connection as it is, since it is
                // not open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection to Local DB not open.";
                    return null;
                }
                // The connection is closed before this return, as on every later failure, so the
                // caller always gets it back closed.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        // This is not allowed running 32bit on 64bit systems then connections will be faulty
                        loVelmera.gcErrormessage = "Run in 64bit is not allowed on this system. Please contact Bellefen helpdesk.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // A null or empty name is caught here with its own message, before File.Exists or
                // ReadXml can see it.
                if (string.IsNullOrEmpty(tcXmlFilename))
                {
                    loVelmera.gcErrormessage = "Xml filename is not set.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // The message shows the trimmed path. After this check the file is loaded with
                // DataTable.ReadXml, which does not infer a schema, so the file must carry one or
                // the load throws into the catch block.
                if (!File.Exists(tcXmlFilename))
                {
                    loVelmera.gcErrormessage = "The Xml file " + tcXmlFilename.Trim() + " could not be located.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                //Lets read the Xml file content into the datatable
                XmlReadMode oReadxml = loDatatable.ReadXml(tcXmlFilename);

                //Lists to hold all the information.
                List<System.Int64> lnEntryid = new List<long>();
                // Every list from lnEntryid down to lcExchange, including lcU, lcU2 and lnU, gets
                // exactly one element per XML row, in row order, so index k of each list describes
                // row k. The array-bound statements depend on this, because every array bound to a
                // command must have ArrayBindCount elements.
                List<System.Int64> lnTrackid = new List<long>();
                List<string> lcStockid = new List<string>();
                List<string> lcDocrev = new List<string>();
                List<string> lcBooktype = new List<string>();
                List<string> lcSetupby = new List<string>();

                // Quantities are kept as Double and bound as Double arrays to :p_transqty and
                // :p_defectiveqty.
                List<Double> lnTransqty = new List<Double>();
                List<Double> lnDefectiveqty = new List<Double>();
                List<string> lcDocnumber = new List<string>();
                List<int> lnDocitem = new List<int>();

                // lcTrackingno and lcUniqueno receive the same generated string for each row.
                List<string> lcTrackingno = new List<string>();
                List<string> lcUniqueno = new List<string>();
                // lcTStkB1 is filled with "1" for each row and becomes DNC_MAIN in the DNCONTENT
                // inserts.
                List<string> lcTStkB1 = new List<string>();
                List<int> lnItem = new List<int>();

                // lcU, lcU2 and lnU repeat the stock id, booktype and item of each row. They are
                // bound only to the null guards at the end of the insert statements.
                List<string> lcU = new List<string>();
                List<string> lcU2 = new List<string>();
                List<int> lnU = new List<int>();
                // One exchange code per row, bound to :p_stockexchange in the stkbalhistory and
                // DNCONTENT inserts.
                List<string> lcExchange = new List<string>();

                // Filled once from intbal and then used unchanged for every row of both passes.
                string lcVirtwhstatus = string.Empty;

                // lcDrZer1, lcDrZer2, lcDrZer3 and lnDrZerItem get one element per distinct key in
                // lcDrZerKey (stock id, booktype, location, item). They feed the first ICSTKBAL
                // merge of each pass.
                List<string> lcDrZer1 = new List<string>();
                List<string> lcDrZer2 = new List<string>();
                List<string> lcDrZer3 = new List<string>();
                List<string> lcDrZerKey = new List<string>();
                List<int> lnDrZerItem = new List<int>();

                // lcTStkB and lcTStkBStatus get one element per distinct merchant and status pair
                // recorded in lcZet1. lcTStkLoc, lcTStkLocCode and lcTStkLocStatus get one per
                // distinct merchant, location and status recorded in lcZet2. Both groups feed
                // TRKSTKBAL merges.
                List<string> lcTStkB = new List<string>();
                List<string> lcTStkBStatus = new List<string>();
                List<string> lcZet1 = new List<string>();
                List<string> lcTStkLoc = new List<string>();
                List<string> lcTStkLocStatus = new List<string>();
                List<string> lcTStkLocCode = new List<string>();
                List<string> lcZet2 = new List<string>();
                // lcZerStock, lnZetItem, lcZerBooktype and lcZerSetupby get one element per
                // distinct key in lcZerKey (stock id, item, booktype, location). They feed the
                // second ICSTKBAL merge of each pass.
                List<string> lcZerStock = new List<string>();
                List<int> lnZetItem = new List<int>();
                List<string> lcZerBooktype = new List<string>();
                List<string> lcZerSetupby = new List<string>();
                List<string> lcZerKey = new List<string>();

                // Set to Y or N inside each loop from the booktype. After a loop ends, it holds
                // the last row's value.
                string lcTstkStockstatus = string.Empty;

                // Reads INB_VIRTWHSTAT from the firm's bookcode 0 row in intbal. Only the first
                // returned row is used, and that value applies to every XML row. An empty result
                // throws at Rows[0], and the method ends in the catch block.
                lcQ = "select inb_virtwhstat as INB_VIRTWHSTAT ";
                lcQ = lcQ + "from intbal ";
                lcQ = lcQ + "where inb_bookcode=0 and inb_firmnumber=:p_firmnumber ";
                OracleDataAdapter loVirtwhadapter = new OracleDataAdapter(lcQ, loVelmera.gcConn);
                loVirtwhadapter.SelectCommand.BindByName = true;
                loVirtwhadapter.SelectCommand.Parameters.Add("p_firmnumber", OracleDbType.Varchar2).Value = loVelmera.gcFirmnumber;
                // The adapter is stored on loVelmera.moDataadapter and filled through that
                // reference. Every later adapter is handled the same way, so moDataadapter ends up
                // holding the last one used.
                loVelmera.moDataadapter = loVirtwhadapter;
                int lni = loVelmera.moDataadapter.Fill(ldt);
                //set the virtwhstatus value
                lcVirtwhstatus = Convert.ToString(ldt.Rows[0]["INB_VIRTWHSTAT"]);

                // First pass: collects the parallel lists with tcReversalbooktype as the booktype
                // of every row. Nothing is written until the loop ends and the transaction has
                // begun.
                for (int i = 0; i < loDatatable.Rows.Count; i++)
                {
                    //Find the correct stock exchange code from the expected incoming code in the XML
                    if (tnRevStockexchange == 1)
                    {
                        // Uses whatever loVelmera.getStockexchangecode returns for the trimmed
                        // STOCKEXCHANGE text of the row.
                        lcStockexchange = loVelmera.getStockexchangecode(Convert.ToString(loDatatable.Rows[i]["STOCKEXCHANGE"]).Trim());
                    }
                    else
                    {
                        // With tnRevStockexchange other than 1, every row gets FIN. This is why
                        // the FIN-only merges later can bind the single lcStockexchange value left
                        // over from the loop.
                        lcStockexchange = "FIN";
                    }
                    lcExchange.Add(lcStockexchange);

                    //Get the official entry and trackid numbers
                    ldt = new DataTable();
                    // One database round trip per XML row. The two function results become the
                    // row's :p_entryid and :p_trackid in every insert of this pass.
                    lcQ = "select logicnext_official_entryno() as ENTRYID,logicnext_official_trackno() as TRACKID FROM DUAL";
                    using (OracleDataAdapter loEntryadapter = new OracleDataAdapter(lcQ, loVelmera.gcConn))
                    {
                        loVelmera.moDataadapter = loEntryadapter;
                        loVelmera.moDataadapter.Fill(ldt);
                    }
                    lnEntryid.Add(Convert.ToInt64(ldt.Rows[0]["ENTRYID"]));
                    lnTrackid.Add(Convert.ToInt64(ldt.Rows[0]["TRACKID"]));

                    //Log header
                    lcStockid.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                    // The booktype is the same tcReversalbooktype for all rows in this pass.
                    // lcDocrev takes MERCHNUMBER (bound as :p_docrev), lcSetupby takes
                    // LOCATIONCODE (bound as :p_setupby), and lcDocnumber repeats the single
                    // INB_VIRTWHSTAT value as :p_docnumber.
                    lcBooktype.Add(Convert.ToString(tcReversalbooktype));
                    lcDocrev.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                    lcSetupby.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    lcDocnumber.Add(lcVirtwhstatus);

                    lnTransqty.Add(Convert.ToDouble(loDatatable.Rows[i]["MERCHQUANTITY"]));
                    lnDefectiveqty.Add(Convert.ToDouble(loDatatable.Rows[i]["DEFECTIVEQUANTITY"]));
                    // TRACKINGNO becomes :p_docitem and INVENTITEM becomes :p_item. Both pass
                    // through Convert.ToInt32, so a non-integer value throws.
                    lnDocitem.Add(Convert.ToInt32(loDatatable.Rows[i]["TRACKINGNO"]));
                    lnItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));

                    //The trackingnumber for the zero tracking - we fill these NULL spaces/col with something
                    lcTrackingno.Add(Convert.ToString(loDatatable.Rows[i]["INVENTITEM"]).Trim() + Convert.ToString(i).PadRight(15, ' ').Trim());
                    // Same value as the tracking number above. PadRight(15) followed by Trim takes
                    // the padding off again, so the result is the trimmed INVENTITEM followed by
                    // the row index. For example, item "42" on row 3 gives "423".
                    lcUniqueno.Add(Convert.ToString(loDatatable.Rows[i]["INVENTITEM"]).Trim() + Convert.ToString(i).PadRight(15, ' ').Trim());

                    //trkstatbal defaults
                    lcTStkB1.Add("1");

                    // Kept alongside the main lists only for the :p_u, :p_u2 and :p_u1 guards.
                    lcU.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                    lcU2.Add(Convert.ToString(tcReversalbooktype));
                    lnU.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));

                    // Y only for the booktypes 0REV, 1REV and 2REV, otherwise N. The value is part
                    // of the lcZet1 and lcZet2 keys, so one merchant can be listed once with Y and
                    // once with N.
                    if (tcReversalbooktype == "0REV" || tcReversalbooktype == "1REV" || tcReversalbooktype == "2REV")
                    {
                        lcTstkStockstatus = "Y";
                    }
                    else
                    {
                        lcTstkStockstatus = "N";
                    }

                    // Builds a comma-joined key of stock id, booktype, location and item. A row
                    // whose key is already in lcDrZerKey adds nothing, so the ICSTKBAL merge gets
                    // one element per distinct key. For example, rows (S1,L1,5), (S1,L1,5) and
                    // (S1,L2,5) under booktype 0REV give the keys "S1,0REV,L1,5" twice and
                    // "S1,0REV,L2,5", which adds two elements.
                    if (lcDrZerKey.IndexOf(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + tcReversalbooktype + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString()) < 0)
                    {
                        lcDrZerKey.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + tcReversalbooktype + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString());
                        lcDrZer1.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                        lcDrZer2.Add(tcReversalbooktype);
                        lcDrZer3.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                        lnDrZerItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));
                    }

                    // Keyed by merchant number and status only. For example, merchant M1 appearing
                    // at locations L1, L1 and L2 with status N gives one entry, "M1,N".
                    if (lcZet1.IndexOf(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + lcTstkStockstatus) < 0)
                    {
                        lcZet1.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + lcTstkStockstatus);
                        lcTStkB.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                        lcTStkBStatus.Add(lcTstkStockstatus);
                    }

                    // Adds the location to the key. The same M1 rows at L1, L1 and L2 give two
                    // entries, "M1,L1,N" and "M1,L2,N", each with its own element in the three
                    // lcTStkLoc lists.
                    if (lcZet2.IndexOf(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + lcTstkStockstatus) < 0)
                    {
                        lcZet2.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + lcTstkStockstatus);
                        lcTStkLoc.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                        lcTStkLocStatus.Add(lcTstkStockstatus);
                        lcTStkLocCode.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    }

                    // Uses the same fields as lcDrZerKey but with the item before the booktype.
                    // Each key list is compared only with keys built in its own order, so the two
                    // orders never need to agree.
                    if (lcZerKey.IndexOf(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString() + "," + tcReversalbooktype + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"])) < 0)
                    {
                        lcZerKey.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString() + "," + tcReversalbooktype + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                        lcZerStock.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                        lnZetItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));
                        lcZerBooktype.Add(tcReversalbooktype);
                        lcZerSetupby.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    }
                }

                // Each parameter object is created once and reused by every statement below.
                // Values are reassigned before each execution because the previous statement may
                // have left an array of a different length in them. For example, oMlsetupby holds
                // lcTStkLocCode after a location merge and is reset to lcSetupby before the next
                // sohistory insert.
                OracleParameter oMlentryid = new OracleParameter("p_entryid", OracleDbType.NChar);
                OracleParameter oMltrackid = new OracleParameter("p_trackid", OracleDbType.NChar);
                OracleParameter oMlstockid = new OracleParameter("p_stockid", OracleDbType.Char);
                OracleParameter oMlbooktype = new OracleParameter("p_booktype", OracleDbType.Char);
                OracleParameter oMlsetupby = new OracleParameter("p_setupby", OracleDbType.Char);
                OracleParameter oMldocrev = new OracleParameter("p_docrev", OracleDbType.Char);
                OracleParameter oMldocitem = new OracleParameter("p_docitem", OracleDbType.NChar);
                OracleParameter oMldocnumber = new OracleParameter("p_docnumber", OracleDbType.Char);
                OracleParameter oMldefectiveqty = new OracleParameter("p_defectiveqty", OracleDbType.Double);
                OracleParameter oMltrackingno = new OracleParameter("p_trackingno", OracleDbType.Char);
                OracleParameter oMluniqueno = new OracleParameter("p_uniqueno", OracleDbType.Char);
                OracleParameter oMltstkb1 = new OracleParameter("p_tstkb1", OracleDbType.Char);
                OracleParameter oMltransqty = new OracleParameter("p_transqty", OracleDbType.Double);
                OracleParameter oMlitem = new OracleParameter("p_item", OracleDbType.NChar);
                OracleParameter oMlstockstatus = new OracleParameter("p_stockstatus", OracleDbType.Char);
                OracleParameter oMlu = new OracleParameter("p_u", OracleDbType.Char);
                OracleParameter oMlu2 = new OracleParameter("p_u2", OracleDbType.Char);
                OracleParameter oMlu1 = new OracleParameter("p_u1", OracleDbType.NChar);
                OracleParameter oMlfirmnumber = new OracleParameter("p_firmnumber", OracleDbType.Char);
                OracleParameter oMlstockexchange = new OracleParameter("p_stockexchange", OracleDbType.Char);
                OracleParameter oMlvirtwhstatus = new OracleParameter("p_virtwhstatus", OracleDbType.Char);

                //Set up a transaction
                loTran = loVelmera.gcConn.BeginTransaction();
                // Every write from here to the commit goes through cmd inside this one
                // transaction, so a failure in either pass rolls back both passes.
                cmd.Transaction = loTran;

                // With no XML rows, this pass writes nothing. The second loop then collects
                // nothing either, and the method commits an empty transaction and returns "Done".
                if (lcStockid.Count > 0)
                {
                    // Chooses the second column of the stkbalhistory insert: each stockmaster
                    // row's own STO_STOCKEXCHANGE when tnRevStockexchange is 1, otherwise the
                    // literal 'FIN'. Both are wrapped in upper(), and the closing parenthesis is
                    // part of the string. The same string later decides whether the FIN-only
                    // TRKSTKBAL merges run.
                    string lcStockexchangeInsert = string.Empty;
                    if (tnRevStockexchange == 1)
                    {
                        lcStockexchangeInsert = "STO_STOCKEXCHANGE) ";
                    }
                    else
                    {
                        lcStockexchangeInsert = "'FIN') ";
                    }

                    // The values after select are positional, so their order must match the column
                    // order of stkbalhistory. For each bound element, the statement copies every
                    // stockmaster row for the firm and stock id whose exchange is FIN or the row's
                    // code. The not exists check skips an element whose entry id is already
                    // recorded under that exchange and INB_VIRTWHSTAT.
                    lcQ = "insert into stkbalhistory select :p_trackid,upper(" + lcStockexchangeInsert;
                    lcQ = lcQ + ",:p_entryid ";
                    lcQ = lcQ + ",STO_ENTRYID ";
                    lcQ = lcQ + ",sysdate ";
                    lcQ = lcQ + ",:p_booktype,:p_setupby,:p_transqty,:p_defectiveqty,:p_docnumber,:p_docitem,:p_item,STO_VIRTWHSTAT ";
                    lcQ = lcQ + "from stockmaster ";
                    // tdReversalDate is written into the SQL as a yyyy-MM-dd literal and parsed
                    // back with to_date, so its time of day is dropped before the comparison with
                    // STO_ENTRYDATE.
                    lcQ = lcQ + "where STO_FIRMNUMBER=:p_firmnumber and STO_STOCKID=:p_stockid and STO_ENTRYDATE<=to_date('" + tdReversalDate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                    lcQ = lcQ + "and STO_STOCKEXCHANGE in ('FIN',:p_stockexchange) ";
                    lcQ = lcQ + "and not exists (select 1 from stkbalhistory where STH_STOCKEXCHANGE=:p_stockexchange and STH_VIRTWHSTAT=:p_virtwhstatus and STH_ENTRYID=:p_entryid) ";
                    // An element is inserted only if at least one of the stock id, the booktype or
                    // the item text is not null.
                    lcQ = lcQ + "and coalesce(:p_u,:p_u2,to_char(:p_u1)) is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    // With ArrayBindCount set, ExecuteNonQuery runs the statement once per array
                    // index, and every bound value must be an array of exactly this length. The
                    // count must be set before AddRepeated is called, because AddRepeated sizes
                    // its arrays from it.
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    oMlentryid.Value = lnEntryid.ToArray();
                    oMltrackid.Value = lnTrackid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlsetupby.Value = lcSetupby.ToArray();
                    oMltransqty.Value = lnTransqty.ToArray();
                    oMldefectiveqty.Value = lnDefectiveqty.ToArray();
                    oMldocnumber.Value = lcDocnumber.ToArray();
                    oMldocitem.Value = lnDocitem.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    // Because BindByName is set, the order of these Add calls does not matter. A
                    // placeholder used twice in the text, such as :p_entryid or :p_stockexchange,
                    // is filled from the one parameter.
                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMltrackid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMlsetupby);
                    cmd.Parameters.Add(oMltransqty);
                    cmd.Parameters.Add(oMldefectiveqty);
                    cmd.Parameters.Add(oMldocnumber);
                    cmd.Parameters.Add(oMldocitem);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    // The firm number and INB_VIRTWHSTAT are single values. AddRepeated turns each
                    // into an array of ArrayBindCount copies so it lines up with the per-row
                    // arrays.
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    oMlstockexchange.Value = lcExchange.ToArray();
                    cmd.Parameters.Add(oMlstockexchange);
                    AddRepeated(cmd, oMlvirtwhstatus, lcVirtwhstatus);

                    int rowaffected = cmd.ExecuteNonQuery();

                    // This branch runs only when tnRevStockexchange is not 1. In that case every
                    // row's lcStockexchange was FIN, so the lcStockexchange bound below is FIN.
                    if (lcStockexchangeInsert == "'FIN') ")
                    {
                        if (lcTStkB.Count > 0)
                        {
                            // Repeats the loop's booktype test on tcReversalbooktype, so
                            // lcTstkStockstatus has the same Y or N as every first-pass row.
                            if (tcReversalbooktype == "0REV" || tcReversalbooktype == "1REV" || tcReversalbooktype == "2REV")
                            {
                                lcTstkStockstatus = "Y";
                            }
                            else
                            {
                                lcTstkStockstatus = "N";
                            }
                            // Touches every MERCHANTHIERARCHY merchant for the firm and exchange
                            // whose status, with null counted as N, differs from
                            // lcTstkStockstatus. It is not limited to the XML merchants. An
                            // existing TRKSTKBAL row keyed by merchant and firm gets
                            // INTERNALTRANSDATE set to now, and a missing one is inserted. The
                            // status is concatenated into the text as a literal Y or N.
                            lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER ";
                            lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and MERCH_STOCKEXCHANGE=:p_stockexchange and nvl(MERCH_STATUS,'N')<>'" + lcTstkStockstatus + "' ";
                            lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                            lcQ = lcQ + "when matched then ";
                            lcQ = lcQ + "update set ";
                            lcQ = lcQ + "t.INTERNALTRANSDATE=sysdate ";
                            lcQ = lcQ + "when not matched then ";
                            lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBFIRMNUMBER,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBFIRMNUMBER,sysdate)";
                            cmd.CommandText = lcQ;
                            // Both parameters are single values, so the merge runs once with
                            // one-element arrays.
                            cmd.ArrayBindCount = 1;
                            cmd.Parameters.Clear();
                            AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                            AddRepeated(cmd, oMlstockexchange, lcStockexchange);
                            cmd.ExecuteNonQuery();
                        }
                        if (lcTStkLocCode.Count > 0)
                        {
                            // For each merchant, location and status element from lcZet2, the
                            // source holds every hierarchy merchant of the firm and exchange,
                            // paired with that location and status. Here a null MERCH_STATUS fails
                            // the <> test, so such merchants are left out. Matched rows keep
                            // TSBVARQTY and get a new INTERNALTRANSDATE; new rows start with
                            // quantity 0.
                            lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER,:p_setupby as TSBLOCATIONCODE,:p_stockstatus as TSBSTATUS ";
                            lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER = :p_firmnumber and MERCH_STOCKEXCHANGE=:p_stockexchange and MERCH_STATUS<>'" + lcTstkStockstatus + "' ";
                            lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBLOCATIONCODE=src.TSBLOCATIONCODE and t.TSBSTATUS=src.TSBSTATUS and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                            lcQ = lcQ + "when matched then ";
                            lcQ = lcQ + "update set ";
                            lcQ = lcQ + "t.TSBVARQTY=t.TSBVARQTY,t.INTERNALTRANSDATE=sysdate ";
                            lcQ = lcQ + "when not matched then ";
                            lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBLOCATIONCODE,TSBSTATUS,TSBFIRMNUMBER,TSBVARQTY,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBLOCATIONCODE,src.TSBSTATUS,src.TSBFIRMNUMBER,0,sysdate)";
                            cmd.CommandText = lcQ;
                            // Sized by lcTStkLocCode, which was filled in step with
                            // lcTStkLocStatus. The firm number and exchange are repeated to the
                            // same length.
                            cmd.ArrayBindCount = lcTStkLocCode.Count();
                            cmd.Parameters.Clear();
                            oMlsetupby.Value = lcTStkLocCode.ToArray();
                            oMlstockstatus.Value = lcTStkLocStatus.ToArray();
                            cmd.Parameters.Add(oMlsetupby);
                            cmd.Parameters.Add(oMlstockstatus);
                            AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                            AddRepeated(cmd, oMlstockexchange, lcStockexchange);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Inserts positionally into sohistory: the merchant number first, then the new
                    // entry id, stockmaster's STO_ENTRYID, today's date without time, and the row
                    // values. Unlike stkbalhistory, it has no exchange filter, requires a non-null
                    // STO_VIRTWHSTAT, and skips an element whose entry id is already in sohistory.
                    lcQ = "insert into sohistory select :p_docrev ";
                    lcQ = lcQ + ",:p_entryid ";
                    lcQ = lcQ + ",STO_ENTRYID ";
                    lcQ = lcQ + ",trunc(sysdate) ";
                    lcQ = lcQ + ",:p_booktype,:p_setupby,:p_transqty,:p_defectiveqty,:p_docnumber,:p_docitem,:p_item,STO_VIRTWHSTAT ";
                    lcQ = lcQ + "from stockmaster ";
                    lcQ = lcQ + "where STO_FIRMNUMBER=:p_firmnumber and STO_STOCKID = :p_stockid ";
                    lcQ = lcQ + "and STO_ENTRYDATE<=to_date('" + tdReversalDate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and STO_VIRTWHSTAT is not null ";
                    lcQ = lcQ + "and not exists (select 1 from sohistory where SOHIST_ENTRYID=:p_entryid) ";
                    lcQ = lcQ + "and coalesce(:p_u,:p_u2,to_char(:p_u1)) is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    // All arrays are set again because the TRKSTKBAL merges above may have
                    // replaced oMlsetupby with location codes of a different length.
                    oMlentryid.Value = lnEntryid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlsetupby.Value = lcSetupby.ToArray();
                    oMldocrev.Value = lcDocrev.ToArray();
                    oMltransqty.Value = lnTransqty.ToArray();
                    oMldefectiveqty.Value = lnDefectiveqty.ToArray();
                    oMldocnumber.Value = lcDocnumber.ToArray();
                    oMldocitem.Value = lnDocitem.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMlsetupby);
                    cmd.Parameters.Add(oMldocrev);
                    cmd.Parameters.Add(oMltransqty);
                    cmd.Parameters.Add(oMldefectiveqty);
                    cmd.Parameters.Add(oMldocnumber);
                    cmd.Parameters.Add(oMldocitem);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    cmd.ExecuteNonQuery();

                    // Adds one DNCONTENT row per matching stockmaster row, holding the generated
                    // tracking and unique numbers, DNC_MAIN from lcTStkB1 and DNC_CANCELED 'N'.
                    // The exchange and firm are copied from stockmaster. Unlike the history
                    // inserts, there is no not exists check here.
                    lcQ = "insert into DNCONTENT (DNC_ENTRYID,DNC_STOCKID,DNC_BOOKTYPE,DNC_INVENTITEM,DNC_TRACKINGNO,DNC_UNIQUENO,DNC_MAIN,DNC_STOCKEXCHANGE,DNC_FIRMNUMBER,DNC_CANCELED) ";
                    lcQ = lcQ + "select :p_entryid,:p_stockid,:p_booktype,:p_item ";
                    lcQ = lcQ + ",:p_trackingno,:p_uniqueno,:p_tstkb1,STO_STOCKEXCHANGE,STO_FIRMNUMBER,'N' ";
                    lcQ = lcQ + "from stockmaster ";
                    lcQ = lcQ + "where STO_STOCKID=:p_stockid and STO_FIRMNUMBER=:p_firmnumber and STO_ENTRYID is not null ";
                    lcQ = lcQ + "and STO_STOCKEXCHANGE in ('FIN',:p_stockexchange) and rownum>0 ";
                    lcQ = lcQ + "and coalesce(:p_u,:p_u2,to_char(:p_u1)) is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    oMlentryid.Value = lnEntryid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMltrackingno.Value = lcTrackingno.ToArray();
                    oMluniqueno.Value = lcUniqueno.ToArray();
                    oMltstkb1.Value = lcTStkB1.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMltrackingno);
                    cmd.Parameters.Add(oMluniqueno);
                    cmd.Parameters.Add(oMltstkb1);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    oMlstockexchange.Value = lcExchange.ToArray();
                    cmd.Parameters.Add(oMlstockexchange);
                    rowaffected = cmd.ExecuteNonQuery();

                    // Runs for either exchange setting and limits the source to the listed
                    // merchant numbers through :p_docrev. For each element, it touches or inserts
                    // the TRKSTKBAL row for that merchant and firm. The status is bound only to
                    // require a non-null value; it does not select rows.
                    if (lcTStkB.Count > 0)
                    {
                        lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and MERCH_NUMBER=:p_docrev and :p_stockstatus is not null ";
                        lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.INTERNALTRANSDATE=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBFIRMNUMBER,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcTStkB.Count();
                        cmd.Parameters.Clear();
                        oMldocrev.Value = lcTStkB.ToArray();
                        oMlstockstatus.Value = lcTStkBStatus.ToArray();
                        cmd.Parameters.Add(oMldocrev);
                        cmd.Parameters.Add(oMlstockstatus);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        cmd.ExecuteNonQuery();
                    }

                    // For each distinct merchant, location and status, merges the TRKSTKBAL row
                    // keyed by all four fields plus the firm. A source row exists only if the
                    // merchant is listed in MERCHANTHIERARCHY for the firm.
                    if (lcTStkLoc.Count > 0)
                    {
                        lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER,:p_setupby as TSBLOCATIONCODE,:p_stockstatus as TSBSTATUS ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER = :p_firmnumber and MERCH_NUMBER=:p_docrev ";
                        lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBLOCATIONCODE=src.TSBLOCATIONCODE and t.TSBSTATUS=src.TSBSTATUS and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.TSBVARQTY=t.TSBVARQTY,t.INTERNALTRANSDATE=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBLOCATIONCODE,TSBSTATUS,TSBFIRMNUMBER,TSBVARQTY,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBLOCATIONCODE,src.TSBSTATUS,src.TSBFIRMNUMBER,0,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcTStkLoc.Count();
                        cmd.Parameters.Clear();
                        oMldocrev.Value = lcTStkLoc.ToArray();
                        oMlsetupby.Value = lcTStkLocCode.ToArray();
                        oMlstockstatus.Value = lcTStkLocStatus.ToArray();
                        cmd.Parameters.Add(oMldocrev);
                        cmd.Parameters.Add(oMlsetupby);
                        cmd.Parameters.Add(oMlstockstatus);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        cmd.ExecuteNonQuery();
                    }

                    // MERCHANTHIERARCHY supplies only the firm number, through the first row for
                    // the firm that has a merchant number. If the firm has no such row, nothing is
                    // merged. The match ignores ICITEM, so two keys that differ only in item reach
                    // the same ICSTKBAL row: the first may insert it with its item, and the second
                    // only updates gircode.
                    if (lcDrZer1.Count() > 0)
                    {
                        lcQ = "merge into ICSTKBAL t using (select :p_stockid as ICSTOCKID,:p_booktype as ICBOOKTYPE,:p_setupby as ICSETUPBY,:p_item as ICITEM,MERCH_FIRMNUMBER as ICFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and rownum=1 ";
                        lcQ = lcQ + "and MERCH_NUMBER is not null ";
                        lcQ = lcQ + ") src on (t.ICSTOCKID=src.ICSTOCKID and t.ICBOOKTYPE=src.ICBOOKTYPE and t.ICSETUPBY=src.ICSETUPBY and t.ICFIRMNUMBER=src.ICFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.gircode=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (ICSTOCKID,ICBOOKTYPE,ICSETUPBY,ICITEM,ICFIRMNUMBER,GIRCODE) values (src.ICSTOCKID,src.ICBOOKTYPE,src.ICSETUPBY,src.ICITEM,src.ICFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        // Sized by lcDrZer1. lcDrZer2, lcDrZer3 and lnDrZerItem were filled in
                        // step with it, so all four arrays have this length.
                        cmd.ArrayBindCount = lcDrZer1.Count();
                        cmd.Parameters.Clear();
                        oMlstockid.Value = lcDrZer1.ToArray();
                        oMlitem.Value = lnDrZerItem.ToArray();
                        oMlbooktype.Value = lcDrZer2.ToArray();
                        oMlsetupby.Value = lcDrZer3.ToArray();
                        cmd.Parameters.Add(oMlstockid);
                        cmd.Parameters.Add(oMlbooktype);
                        cmd.Parameters.Add(oMlitem);
                        cmd.Parameters.Add(oMlsetupby);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        cmd.ExecuteNonQuery();
                    }

                    // Here a source row exists only when a hierarchy merchant number for the firm
                    // equals the stock id. The match is on stock id, item, location and firm, and
                    // the booktype is written only on insert. Matched rows keep giicgoodsqty and
                    // get a new gircode.
                    if (lcZerStock.Count > 0)
                    {
                        lcQ = "merge into ICSTKBAL t using (select :p_stockid as ICSTOCKID,:p_item as ICITEM,:p_booktype as ICBOOKTYPE,:p_setupby as ICLOCATIONCODE,MERCH_FIRMNUMBER as ICFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and rownum=1 ";
                        lcQ = lcQ + "and MERCH_NUMBER=:p_stockid ";
                        lcQ = lcQ + ") src on (t.ICSTOCKID=src.ICSTOCKID and t.ICITEM=src.ICITEM and t.ICLOCATIONCODE=src.ICLOCATIONCODE and t.ICFIRMNUMBER=src.ICFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.giicgoodsqty=t.giicgoodsqty,t.gircode=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (ICSTOCKID,ICITEM,ICBOOKTYPE,ICLOCATIONCODE,ICFIRMNUMBER,GIRCODE) values (src.ICSTOCKID,src.ICITEM,src.ICBOOKTYPE,src.ICLOCATIONCODE,src.ICFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        // Sized by lcZerSetupby, which was filled in step with the other three
                        // lcZer lists.
                        cmd.ArrayBindCount = lcZerSetupby.Count();
                        cmd.Parameters.Clear();
                        oMlstockid.Value = lcZerStock.ToArray();
                        oMlitem.Value = lnZetItem.ToArray();
                        oMlbooktype.Value = lcZerBooktype.ToArray();
                        oMlsetupby.Value = lcZerSetupby.ToArray();
                        cmd.Parameters.Add(oMlstockid);
                        cmd.Parameters.Add(oMlbooktype);
                        cmd.Parameters.Add(oMlitem);
                        cmd.Parameters.Add(oMlsetupby);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        cmd.ExecuteNonQuery();
                    }
                }

                //We clear our lists for the second part
                lnEntryid.Clear();
                // The per-row and merge lists are emptied so the second pass starts its arrays
                // from length zero. lcDrZerKey, lcZet1, lcZet2 and lcZerKey are not cleared. A key
                // already seen in the first pass is therefore not added again in the second, and
                // its merge element is not repeated.
                lnTrackid.Clear();
                lcStockid.Clear();
                lcDocrev.Clear();
                lcBooktype.Clear();
                lcSetupby.Clear();
                lnTransqty.Clear();
                lnDefectiveqty.Clear();
                lcDocnumber.Clear();
                lnDocitem.Clear();
                lcTrackingno.Clear();
                lcUniqueno.Clear();
                lcTStkB1.Clear();
                lnItem.Clear();
                lcTStkB.Clear();
                lcTStkBStatus.Clear();
                lcTStkLoc.Clear();
                lcTStkLoc.Clear();
                lcTStkLocCode.Clear();
                lcTStkLocStatus.Clear();
                lcDrZer1.Clear();
                lnDrZerItem.Clear();
                lcDrZer2.Clear();
                lcDrZer3.Clear();
                lcZerStock.Clear();
                lnZetItem.Clear();
                lcZerBooktype.Clear();
                lcZerSetupby.Clear();
                lcU.Clear();
                lcU2.Clear();
                lnU.Clear();
                lcExchange.Clear();

                //We reset the variables
                List<string> lcTransdate = new List<string>();
                // lncurrbookcode starts at 0, so the first row triggers a date lookup unless its
                // INVENTITEM is 0. In that case the row keeps tdReversalDate as its date.
                DateTime ldtTransdate = tdReversalDate;
                int lncurrbookcode = 0;
                lcTstkStockstatus = string.Empty;
                // Holds the second-pass booktype for the current row, derived from INDICATOR.
                string lcZerStockstatus = string.Empty;
                DataTable loTransdatetable = new DataTable();
                // Binds the yyyyMMdd strings in lcTransdate, which the second-pass statements read
                // back with to_date(:p_docdate,'yyyymmdd').
                OracleParameter oMldocdate = new OracleParameter("p_docdate", OracleDbType.Char);

                // Second pass: the same collection as the first, except that each row's booktype
                // comes from its INDICATOR and each row carries a document date.
                for (int i = 0; i < loDatatable.Rows.Count; i++)
                {
                    // INDICATOR "0" or "1" gives booktype "1", "2" gives "2", and any other value
                    // gives an empty string.
                    switch (Convert.ToString(loDatatable.Rows[i]["INDICATOR"]))
                    {
                        case "0":
                        case "1":
                            lcZerStockstatus = "1";
                            break;
                        case "2":
                            lcZerStockstatus = "2";
                            break;
                        default:
                            lcZerStockstatus = string.Empty;
                            break;
                    }

                    //We check for when a new transaction is to occur.
                    if (lncurrbookcode.Equals(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"])) == false)
                    {
                        // Clear removes the old rows but keeps the columns. This matters because
                        // Fill appends, and Rows[0] must be this lookup's result.
                        loTransdatetable.Clear();

                        // Takes the first returned invorderstktrans row's date without time, or
                        // today's date if that date is null. If no row matches, the date falls
                        // back to tdReversalDate. The booktype and item are concatenated into the
                        // text as literals, while the firm and stock id are bound.
                        lcQ = "select nvl(trunc(iso_transdate),trunc(sysdate)) as STOCKTRANSDATE ";
                        lcQ = lcQ + "from invorderstktrans ";
                        lcQ = lcQ + "where ISO_FIRMNUMBER=:p_firmnumber ";
                        lcQ = lcQ + "and ISO_STOCKID=:p_lookupstockid ";
                        lcQ = lcQ + "and ISO_BOOKTYPE='" + lcZerStockstatus + "' ";
                        lcQ = lcQ + "and ISO_INVENTITEM=" + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString() + " ";

                        OracleDataAdapter loTransdateadapter = new OracleDataAdapter(lcQ, loVelmera.gcConn);
                        loTransdateadapter.SelectCommand.BindByName = true;
                        loTransdateadapter.SelectCommand.Parameters.Add("p_firmnumber", OracleDbType.Varchar2).Value = loVelmera.gcFirmnumber;
                        loTransdateadapter.SelectCommand.Parameters.Add("p_lookupstockid", OracleDbType.Varchar2).Value = Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]);
                        loVelmera.moDataadapter = loTransdateadapter;
                        loVelmera.moDataadapter.Fill(loTransdatetable);
                        loTransdateadapter.Dispose();

                        if (loTransdatetable.Rows.Count > 0)
                        {
                            ldtTransdate = Convert.ToDateTime(loTransdatetable.Rows[0]["STOCKTRANSDATE"]);
                        }
                        else
                        {
                            ldtTransdate = tdReversalDate;
                        }
                    }

                    // Same exchange choice as in the first pass.
                    if (tnRevStockexchange == 1)
                    {
                        lcStockexchange = loVelmera.getStockexchangecode(Convert.ToString(loDatatable.Rows[i]["STOCKEXCHANGE"]).Trim());
                    }
                    else
                    {
                        lcStockexchange = "FIN";
                    }
                    lcExchange.Add(lcStockexchange);

                    //Get the official entry and trackid numbers
                    ldt = new DataTable();
                    // Each second-pass row gets its own ids from this query rather than reusing
                    // the first-pass ids.
                    lcQ = "select logicnext_official_entryno() as ENTRYID,logicnext_official_trackno() as TRACKID FROM DUAL";
                    using (OracleDataAdapter loEntryadapter = new OracleDataAdapter(lcQ, loVelmera.gcConn))
                    {
                        loVelmera.moDataadapter = loEntryadapter;
                        int lni2 = loVelmera.moDataadapter.Fill(ldt);
                    }
                    lnEntryid.Add(Convert.ToInt64(ldt.Rows[0]["ENTRYID"]));
                    lnTrackid.Add(Convert.ToInt64(ldt.Rows[0]["TRACKID"]));

                    //Log header
                    lcStockid.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                    // The booktype now comes from INDICATOR, and lcU2 carries the same value for
                    // the guards.
                    lcBooktype.Add(lcZerStockstatus);
                    lcDocrev.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                    lcSetupby.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    lcDocnumber.Add(lcVirtwhstatus);

                    lnTransqty.Add(Convert.ToDouble(loDatatable.Rows[i]["MERCHQUANTITY"]));
                    lnDefectiveqty.Add(Convert.ToDouble(loDatatable.Rows[i]["DEFECTIVEQUANTITY"]));
                    lnDocitem.Add(Convert.ToInt32(loDatatable.Rows[i]["TRACKINGNO"]));
                    lnItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));

                    lcTrackingno.Add(Convert.ToString(loDatatable.Rows[i]["INVENTITEM"]).Trim() + Convert.ToString(i).PadRight(15, ' ').Trim());
                    lcUniqueno.Add(Convert.ToString(loDatatable.Rows[i]["INVENTITEM"]).Trim() + Convert.ToString(i).PadRight(15, ' ').Trim());

                    //trkstatbal defaults
                    lcTStkB1.Add("1");
                    // Stored as yyyyMMdd text so it pairs with to_date(...,'yyyymmdd') in the SQL.
                    lcTransdate.Add(ldtTransdate.ToString("yyyyMMdd"));
                    // Updated after the lookup check, so the next row compares against this row's
                    // item.
                    lncurrbookcode = Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]);

                    lcU.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                    lcU2.Add(lcZerStockstatus);
                    lnU.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));

                    // lcZerStockstatus here is "1", "2" or empty, so this test sets N for every
                    // second-pass row, and the lcZet1 and lcZet2 keys of this pass end in ",N".
                    if (lcZerStockstatus == "0REV" || lcZerStockstatus == "1REV" || lcZerStockstatus == "2REV")
                    {
                        lcTstkStockstatus = "Y";
                    }
                    else
                    {
                        lcTstkStockstatus = "N";
                    }

                    // Keys use the INDICATOR-based booktype. Since lcDrZerKey still holds the
                    // first-pass keys, a row matches an earlier key only if tcReversalbooktype had
                    // the same text.
                    if (lcDrZerKey.IndexOf(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + lcZerStockstatus + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString()) < 0)
                    {
                        lcDrZerKey.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + lcZerStockstatus + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString());
                        lcDrZer1.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                        lcDrZer2.Add(lcZerStockstatus);
                        lcDrZer3.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                        lnDrZerItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));
                    }

                    // With the status always N here, a merchant whose first-pass status was also N
                    // is already in lcZet1 and is skipped.
                    if (lcZet1.IndexOf(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + lcTstkStockstatus) < 0)
                    {
                        lcZet1.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + lcTstkStockstatus);
                        lcTStkB.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                        lcTStkBStatus.Add(lcTstkStockstatus);
                    }

                    if (lcZet2.IndexOf(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + lcTstkStockstatus) < 0)
                    {
                        lcZet2.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]) + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]) + "," + lcTstkStockstatus);
                        lcTStkLoc.Add(Convert.ToString(loDatatable.Rows[i]["MERCHNUMBER"]));
                        lcTStkLocStatus.Add(lcTstkStockstatus);
                        lcTStkLocCode.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    }

                    if (lcZerKey.IndexOf(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString() + "," + lcZerStockstatus + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"])) < 0)
                    {
                        lcZerKey.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]) + "," + Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]).ToString() + "," + lcZerStockstatus + "," + Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                        lcZerStock.Add(Convert.ToString(loDatatable.Rows[i]["UNIQUENO"]));
                        lnZetItem.Add(Convert.ToInt32(loDatatable.Rows[i]["INVENTITEM"]));
                        lcZerBooktype.Add(lcZerStockstatus);
                        lcZerSetupby.Add(Convert.ToString(loDatatable.Rows[i]["LOCATIONCODE"]));
                    }
                }

                // Runs the same sequence as the first write block, with these differences:
                // stkbalhistory uses the per-row document date, and DNCONTENTHISTORY is written
                // instead of DNCONTENT.
                if (lcStockid.Count > 0)
                {
                    string lcStockexchangeInsert = string.Empty;
                    if (tnRevStockexchange == 1)
                    {
                        lcStockexchangeInsert = "STO_STOCKEXCHANGE) ";
                    }
                    else
                    {
                        lcStockexchangeInsert = "'FIN') ";
                    }

                    // The date column is the looked-up document date of each element. Rows need a
                    // non-null STO_VIRTWHSTAT instead of the STO_ENTRYDATE bound. The not exists
                    // check compares with the new entry ids, so it does not match the rows
                    // inserted in the first pass.
                    lcQ = "insert into stkbalhistory select :p_trackid,upper(" + lcStockexchangeInsert;
                    lcQ = lcQ + ",:p_entryid ";
                    lcQ = lcQ + ",STO_ENTRYID ";
                    lcQ = lcQ + ",to_date(:p_docdate,'yyyymmdd'),:p_booktype,:p_setupby,:p_transqty,:p_defectiveqty,:p_docnumber,:p_docitem,:p_item,STO_VIRTWHSTAT ";
                    lcQ = lcQ + "from stockmaster ";
                    lcQ = lcQ + "where STO_FIRMNUMBER=:p_firmnumber and STO_STOCKID=:p_stockid ";
                    lcQ = lcQ + "and STO_STOCKEXCHANGE in ('FIN',:p_stockexchange) and STO_VIRTWHSTAT is not null ";
                    lcQ = lcQ + "and not exists (select 1 from stkbalhistory where STH_STOCKEXCHANGE=:p_stockexchange and STH_VIRTWHSTAT=:p_virtwhstatus and STH_ENTRYID=:p_entryid) ";
                    lcQ = lcQ + "and coalesce(:p_u,:p_u2,to_char(:p_u1)) is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    // lcTransdate was filled in step with lcStockid, so the :p_docdate array has
                    // this length too.
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    oMlentryid.Value = lnEntryid.ToArray();
                    oMltrackid.Value = lnTrackid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlsetupby.Value = lcSetupby.ToArray();
                    oMltransqty.Value = lnTransqty.ToArray();
                    oMldefectiveqty.Value = lnDefectiveqty.ToArray();
                    oMldocnumber.Value = lcDocnumber.ToArray();
                    oMldocitem.Value = lnDocitem.ToArray();
                    oMldocdate.Value = lcTransdate.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMltrackid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMldocdate);
                    cmd.Parameters.Add(oMlsetupby);
                    cmd.Parameters.Add(oMltransqty);
                    cmd.Parameters.Add(oMldefectiveqty);
                    cmd.Parameters.Add(oMldocnumber);
                    cmd.Parameters.Add(oMldocitem);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    oMlstockexchange.Value = lcExchange.ToArray();
                    cmd.Parameters.Add(oMlstockexchange);
                    AddRepeated(cmd, oMlvirtwhstatus, lcVirtwhstatus);
                    int rowaffected = cmd.ExecuteNonQuery();

                    // This branch runs only when tnRevStockexchange is not 1, so lcStockexchange
                    // is FIN. Unlike its first-pass counterpart, the following merge is not gated
                    // on lcTStkB having elements; it runs whenever this branch is entered.
                    if (lcStockexchangeInsert == "'FIN') ")
                    {
                        // lcZerStockstatus holds the last row's value, which is never an REV
                        // booktype, so lcTstkStockstatus is N here.
                        if (lcZerStockstatus == "0REV" || lcZerStockstatus == "1REV" || lcZerStockstatus == "2REV")
                        {
                            lcTstkStockstatus = "Y";
                        }
                        else
                        {
                            lcTstkStockstatus = "N";
                        }
                        // Same firm-wide touch of hierarchy merchants as in the first pass, now
                        // excluding merchants whose status is N, with null counted as N.
                        lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and MERCH_STOCKEXCHANGE=:p_stockexchange and nvl(MERCH_STATUS,'N')<>'" + lcTstkStockstatus + "' ";
                        lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.INTERNALTRANSDATE=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBFIRMNUMBER,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = 1;
                        cmd.Parameters.Clear();
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        AddRepeated(cmd, oMlstockexchange, lcStockexchange);
                        rowaffected = cmd.ExecuteNonQuery();

                        if (lcTStkLocCode.Count > 0)
                        {
                            // Unlike the first-pass location merge, the source is limited to the
                            // listed merchant numbers through :p_docrev. Those merchants must also
                            // be on the FIN exchange and have a MERCH_STATUS other than N; a null
                            // status is excluded.
                            lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER,:p_setupby as TSBLOCATIONCODE,:p_stockstatus as TSBSTATUS ";
                            lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER = :p_firmnumber and MERCH_NUMBER=:p_docrev and MERCH_STOCKEXCHANGE=:p_stockexchange and MERCH_STATUS<>'" + lcTstkStockstatus + "' ";
                            lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBLOCATIONCODE=src.TSBLOCATIONCODE and t.TSBSTATUS=src.TSBSTATUS and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                            lcQ = lcQ + "when matched then ";
                            lcQ = lcQ + "update set ";
                            lcQ = lcQ + "t.TSBVARQTY=t.TSBVARQTY,t.INTERNALTRANSDATE=sysdate ";
                            lcQ = lcQ + "when not matched then ";
                            lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBLOCATIONCODE,TSBSTATUS,TSBFIRMNUMBER,TSBVARQTY,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBLOCATIONCODE,src.TSBSTATUS,src.TSBFIRMNUMBER,0,sysdate)";
                            cmd.CommandText = lcQ;
                            cmd.ArrayBindCount = lcTStkLocCode.Count();
                            cmd.Parameters.Clear();
                            oMldocrev.Value = lcTStkLoc.ToArray();
                            oMlsetupby.Value = lcTStkLocCode.ToArray();
                            oMlstockstatus.Value = lcTStkLocStatus.ToArray();
                            cmd.Parameters.Add(oMldocrev);
                            cmd.Parameters.Add(oMlsetupby);
                            cmd.Parameters.Add(oMlstockstatus);
                            AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                            AddRepeated(cmd, oMlstockexchange, lcStockexchange);
                            rowaffected = cmd.ExecuteNonQuery();
                        }
                    }

                    // This second-pass sohistory insert keeps the time of day, requires the
                    // document date to be no later than now, and requires each of :p_u, :p_u2 and
                    // :p_u1 to be non-null instead of just one of them. Oracle treats an empty
                    // string as null, so a row whose INDICATOR was not 0, 1 or 2 inserts nothing
                    // here.
                    lcQ = "insert into sohistory select :p_docrev ";
                    lcQ = lcQ + ",:p_entryid ";
                    lcQ = lcQ + ",STO_ENTRYID ";
                    lcQ = lcQ + ",sysdate ";
                    lcQ = lcQ + ",:p_booktype,:p_setupby,:p_transqty,:p_defectiveqty,:p_docnumber,:p_docitem,:p_item,STO_VIRTWHSTAT ";
                    lcQ = lcQ + "from stockmaster ";
                    lcQ = lcQ + "where STO_FIRMNUMBER=:p_firmnumber and STO_STOCKID = :p_stockid ";
                    lcQ = lcQ + "and to_date(:p_docdate,'yyyymmdd')<=sysdate ";
                    lcQ = lcQ + "and not exists (select 1 from sohistory where SOHIST_ENTRYID=:p_entryid) ";
                    lcQ = lcQ + "and :p_u is not null and :p_u2 is not null and :p_u1 is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    oMlentryid.Value = lnEntryid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlsetupby.Value = lcSetupby.ToArray();
                    oMldocrev.Value = lcDocrev.ToArray();
                    oMltransqty.Value = lnTransqty.ToArray();
                    oMldefectiveqty.Value = lnDefectiveqty.ToArray();
                    oMldocnumber.Value = lcDocnumber.ToArray();
                    oMldocitem.Value = lnDocitem.ToArray();
                    oMldocdate.Value = lcTransdate.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMldocdate);
                    cmd.Parameters.Add(oMlsetupby);
                    cmd.Parameters.Add(oMldocrev);
                    cmd.Parameters.Add(oMltransqty);
                    cmd.Parameters.Add(oMldefectiveqty);
                    cmd.Parameters.Add(oMldocnumber);
                    cmd.Parameters.Add(oMldocitem);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    rowaffected = cmd.ExecuteNonQuery();

                    // Uses the same columns as the DNCONTENT insert. DNC_MAIN falls back to '1'
                    // through nvl, and the same three-way not-null guard applies, so empty
                    // booktypes insert nothing.
                    lcQ = "insert into DNCONTENTHISTORY (DNC_ENTRYID,DNC_STOCKID,DNC_BOOKTYPE,DNC_INVENTITEM,DNC_TRACKINGNO,DNC_UNIQUENO,DNC_MAIN,DNC_STOCKEXCHANGE,DNC_FIRMNUMBER,DNC_CANCELED) ";
                    lcQ = lcQ + "select :p_entryid,:p_stockid,:p_booktype,:p_item ";
                    lcQ = lcQ + ",:p_trackingno,:p_uniqueno,nvl(:p_tstkb1,'1'),STO_STOCKEXCHANGE,STO_FIRMNUMBER,'N' ";
                    lcQ = lcQ + "from stockmaster ";
                    lcQ = lcQ + "where STO_STOCKID=:p_stockid and STO_FIRMNUMBER=:p_firmnumber and STO_ENTRYID is not null ";
                    lcQ = lcQ + "and STO_STOCKEXCHANGE in ('FIN',:p_stockexchange) and rownum>0 ";
                    lcQ = lcQ + "and :p_u is not null and :p_u2 is not null and :p_u1 is not null ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = lcQ;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = lcStockid.Count();
                    cmd.Parameters.Clear();

                    oMlentryid.Value = lnEntryid.ToArray();
                    oMlstockid.Value = lcStockid.ToArray();
                    oMlbooktype.Value = lcBooktype.ToArray();
                    oMlitem.Value = lnItem.ToArray();
                    oMltrackingno.Value = lcTrackingno.ToArray();
                    oMluniqueno.Value = lcUniqueno.ToArray();
                    oMltstkb1.Value = lcTStkB1.ToArray();
                    oMlu.Value = lcU.ToArray();
                    oMlu2.Value = lcU2.ToArray();
                    oMlu1.Value = lnU.ToArray();

                    cmd.Parameters.Add(oMlentryid);
                    cmd.Parameters.Add(oMlstockid);
                    cmd.Parameters.Add(oMlbooktype);
                    cmd.Parameters.Add(oMlitem);
                    cmd.Parameters.Add(oMltrackingno);
                    cmd.Parameters.Add(oMluniqueno);
                    cmd.Parameters.Add(oMltstkb1);
                    cmd.Parameters.Add(oMlu);
                    cmd.Parameters.Add(oMlu2);
                    cmd.Parameters.Add(oMlu1);
                    AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                    oMlstockexchange.Value = lcExchange.ToArray();
                    cmd.Parameters.Add(oMlstockexchange);
                    rowaffected = cmd.ExecuteNonQuery();

                    // Same merge as in the first pass, fed only with merchant and status pairs not
                    // already recorded during that pass.
                    if (lcTStkB.Count > 0)
                    {
                        lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and MERCH_NUMBER=:p_docrev and :p_stockstatus is not null ";
                        lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.INTERNALTRANSDATE=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBFIRMNUMBER,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcTStkB.Count();
                        cmd.Parameters.Clear();
                        oMldocrev.Value = lcTStkB.ToArray();
                        oMlstockstatus.Value = lcTStkBStatus.ToArray();
                        cmd.Parameters.Add(oMldocrev);
                        cmd.Parameters.Add(oMlstockstatus);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        rowaffected = cmd.ExecuteNonQuery();
                    }

                    // Same location merge as in the first pass, fed only with merchant, location
                    // and status keys new to this pass.
                    if (lcTStkLoc.Count > 0)
                    {
                        lcQ = "merge into TRKSTKBAL t using (select MERCH_NUMBER as TSBMERCHNUMBER,MERCH_FIRMNUMBER as TSBFIRMNUMBER,:p_setupby as TSBLOCATIONCODE,:p_stockstatus as TSBSTATUS ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER = :p_firmnumber and MERCH_NUMBER=:p_docrev ";
                        lcQ = lcQ + ") src on (t.TSBMERCHNUMBER=src.TSBMERCHNUMBER and t.TSBLOCATIONCODE=src.TSBLOCATIONCODE and t.TSBSTATUS=src.TSBSTATUS and t.TSBFIRMNUMBER=src.TSBFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.TSBVARQTY=t.TSBVARQTY,t.INTERNALTRANSDATE=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (TSBMERCHNUMBER,TSBLOCATIONCODE,TSBSTATUS,TSBFIRMNUMBER,TSBVARQTY,INTERNALTRANSDATE) values (src.TSBMERCHNUMBER,src.TSBLOCATIONCODE,src.TSBSTATUS,src.TSBFIRMNUMBER,0,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcTStkLoc.Count();
                        cmd.Parameters.Clear();
                        oMldocrev.Value = lcTStkLoc.ToArray();
                        oMlsetupby.Value = lcTStkLocCode.ToArray();
                        oMlstockstatus.Value = lcTStkLocStatus.ToArray();
                        cmd.Parameters.Add(oMldocrev);
                        cmd.Parameters.Add(oMlsetupby);
                        cmd.Parameters.Add(oMlstockstatus);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        cmd.ExecuteNonQuery();
                    }

                    // Same first ICSTKBAL merge, fed only with stock, booktype, location and item
                    // keys new to this pass.
                    if (lcDrZer1.Count() > 0)
                    {
                        lcQ = "merge into ICSTKBAL t using (select :p_stockid as ICSTOCKID,:p_booktype as ICBOOKTYPE,:p_setupby as ICSETUPBY,:p_item as ICITEM,MERCH_FIRMNUMBER as ICFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and rownum=1 ";
                        lcQ = lcQ + "and MERCH_NUMBER is not null ";
                        lcQ = lcQ + ") src on (t.ICSTOCKID=src.ICSTOCKID and t.ICBOOKTYPE=src.ICBOOKTYPE and t.ICSETUPBY=src.ICSETUPBY and t.ICFIRMNUMBER=src.ICFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.gircode=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (ICSTOCKID,ICBOOKTYPE,ICSETUPBY,ICITEM,ICFIRMNUMBER,GIRCODE) values (src.ICSTOCKID,src.ICBOOKTYPE,src.ICSETUPBY,src.ICITEM,src.ICFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcDrZer1.Count();
                        cmd.Parameters.Clear();
                        oMlstockid.Value = lcDrZer1.ToArray();
                        oMlitem.Value = lnDrZerItem.ToArray();
                        oMlbooktype.Value = lcDrZer2.ToArray();
                        oMlsetupby.Value = lcDrZer3.ToArray();
                        cmd.Parameters.Add(oMlstockid);
                        cmd.Parameters.Add(oMlbooktype);
                        cmd.Parameters.Add(oMlitem);
                        cmd.Parameters.Add(oMlsetupby);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        rowaffected = cmd.ExecuteNonQuery();
                    }

                    // Same second ICSTKBAL merge, fed only with keys not already seen in lcZerKey.
                    if (lcZerStock.Count > 0)
                    {
                        lcQ = "merge into ICSTKBAL t using (select :p_stockid as ICSTOCKID,:p_item as ICITEM,:p_booktype as ICBOOKTYPE,:p_setupby as ICLOCATIONCODE,MERCH_FIRMNUMBER as ICFIRMNUMBER ";
                        lcQ = lcQ + "from MERCHANTHIERARCHY where MERCH_FIRMNUMBER=:p_firmnumber and rownum=1 ";
                        lcQ = lcQ + "and MERCH_NUMBER=:p_stockid ";
                        lcQ = lcQ + ") src on (t.ICSTOCKID=src.ICSTOCKID and t.ICITEM=src.ICITEM and t.ICLOCATIONCODE=src.ICLOCATIONCODE and t.ICFIRMNUMBER=src.ICFIRMNUMBER) ";
                        lcQ = lcQ + "when matched then ";
                        lcQ = lcQ + "update set ";
                        lcQ = lcQ + "t.giicgoodsqty=t.giicgoodsqty,t.gircode=sysdate ";
                        lcQ = lcQ + "when not matched then ";
                        lcQ = lcQ + "insert (ICSTOCKID,ICITEM,ICBOOKTYPE,ICLOCATIONCODE,ICFIRMNUMBER,GIRCODE) values (src.ICSTOCKID,src.ICITEM,src.ICBOOKTYPE,src.ICLOCATIONCODE,src.ICFIRMNUMBER,sysdate)";
                        cmd.CommandText = lcQ;
                        cmd.ArrayBindCount = lcZerSetupby.Count();
                        cmd.Parameters.Clear();
                        oMlstockid.Value = lcZerStock.ToArray();
                        oMlitem.Value = lnZetItem.ToArray();
                        oMlbooktype.Value = lcZerBooktype.ToArray();
                        oMlsetupby.Value = lcZerSetupby.ToArray();
                        cmd.Parameters.Add(oMlstockid);
                        cmd.Parameters.Add(oMlbooktype);
                        cmd.Parameters.Add(oMlitem);
                        cmd.Parameters.Add(oMlsetupby);
                        AddRepeated(cmd, oMlfirmnumber, loVelmera.gcFirmnumber);
                        rowaffected = cmd.ExecuteNonQuery();
                    }
                }

                // Commits both passes together, then closes the connection. The caller must reopen
                // it before another call, since the first check requires an open connection.
                loTran.Commit();
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return "Done";
            }

            catch (Exception ex)
            {
                int lnrow = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line\s\b\d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"line\s\b\d+").Index > 0)
                    {
                        lnrow = Convert.ToInt32(Regex.Match(ex.StackTrace, @"line\s\b\d+").Value.Substring(5));
                    }
                }

                // The message combines the exception text, the name of this method from MethodBase
                // and the extracted line number.
                loVelmera.gcErrormessage = "ERROR - Stock OnCrud save failed.   " + ex.Message + Environment.NewLine
                + "Catched in procedure - " + MethodBase.GetCurrentMethod().Name + "() Line: " + lnrow.ToString();
                // Rolls back only if the transaction had begun. Exceptions from the XML load, the
                // status query or the first loop leave loTran null.
                if (loTran != null)
                {
                    loTran.Rollback();
                }

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // Logs the method name, stack trace, message and firm number, with the user id and
                // login IP address joined directly into one argument.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, "");

                return null;
            }
            finally
            {
                // Runs after every return in the try block as well as after the catch.
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Binds one value to every array element: the parameter gets ArrayBindCount copies of
        /// tcValue and is added to the command. Call it only after ArrayBindCount is set for the
        /// current statement. For example, with a count of 3 and a firm number F1, the value
        /// becomes F1, F1, F1.
        /// </summary>
        private static void AddRepeated(OracleCommand toCmd, OracleParameter toParam, string tcValue)
        {
            toParam.Value = Enumerable.Repeat(tcValue, toCmd.ArrayBindCount).ToArray();
            toCmd.Parameters.Add(toParam);
        }
    }
}
