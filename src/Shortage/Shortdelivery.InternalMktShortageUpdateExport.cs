/*
 * Loads internal market shortage rows from an XML file. It either writes them into the Oracle
 * table mktshortage_fir or splits them into comma-separated text files, one per run of consecutive
 * rows sharing a customer code. Both methods read the whole file into a DataTable through an
 * XmlReader with DTD processing prohibited and no resolver, and report problems through
 * loVelmera.gcErrormessage and WriteToErrorLog. updateInternalMktShortage returns true or false;
 * inside one transaction it uses array binding to delete, then re-insert, rows keyed by firm,
 * customer code, customer name and voucher number. ExportInternalMktShortage returns a table of
 * written file names, or null on failure. Both need an open connection, and a successful run
 * leaves it open while most failure exits close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Velmera;
using System.Security.Cryptography;
using System.Reflection;
using System.Xml;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic.Logging;

namespace Shortage
{
    public partial class Shortdelivery
    {

        public Boolean updateInternalMktShortage(ldclasslibrary loVelmera, string tcXmlfilename,
                                                   string tcInternalcode, LdAddon.ldclasslibrary loLdAddon, string tcBackend, DateTime tdPayoutdate)
        {
            string lcSql = string.Empty;
            // The command is created from gcConn before the open-state check and is disposed in
            // finally on every exit, including the early returns.
            OracleCommand oraCmd = loVelmera.gcConn.CreateCommand();
            // oraTran stays null until the XML has rows, which lets the catch and finally blocks
            // tell whether there is a transaction to roll back and dispose.
            OracleTransaction oraTran = null;

            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connect the database first";
                    return false;
                }

                // Only a 32-bit process on a 64-bit operating system is refused; the connection is
                // closed before returning false.
                if (System.Environment.Is64BitOperatingSystem == true && System.Environment.Is64BitProcess == false)
                {
                    loVelmera.gcErrormessage = "Process is running on a platform that requires 64-bit extension and this user process is using 32- bit" + Environment.NewLine + "Please set Build Platform target =>Current User=>Properties=>Build Platform Target=x64 and run";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }
                    return false;
                }



                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loVelmera.gcErrormessage = "Xml file name is not provide";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }
                    return false;
                }

                if (File.Exists(tcXmlfilename) == false)
                {
                    loVelmera.gcErrormessage = "Xml file  " + tcXmlfilename.Trim() + " does not exists!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }
                    return false;
                }

                DataTable tbls = new DataTable();

                // DataTable.ReadXml infers the columns from the file. With DtdProcessing.Prohibit,
                // a document that contains a DTD raises an exception and reaches the catch block.
                using (XmlReader loXmlreader = XmlReader.Create(tcXmlfilename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    tbls.ReadXml(loXmlreader);
                }

                List<string> _billmonth = new List<string>();
                List<string> _item = new List<string>();
                List<Int64> _qty = new List<Int64>();
                List<Int64> _unitprice = new List<Int64>();
                List<Int64> _extprice = new List<Int64>();
                List<Int64> _line = new List<Int64>();
                List<Int64> _commrate = new List<Int64>();
                List<string> _cstcode = new List<string>();
                List<string> _cstname = new List<string>();
                List<Int64> _vrno = new List<Int64>();
                List<string> _vrtype = new List<string>();

                // Each XML row is split across parallel lists, one per column, so element i of
                // every list belongs to row i. Array binding later relies on all lists having the
                // same length. A missing column, or a value the Convert calls cannot parse, throws
                // before any transaction starts.
                for (int i = 0; i <= tbls.Rows.Count - 1; i++)
                {

                    _billmonth.Add(Convert.ToString(tbls.Rows[i]["BILLMONTH"]));
                    _item.Add(Convert.ToString(tbls.Rows[i]["ITEM"]));
                    _qty.Add(Convert.ToInt64(tbls.Rows[i]["QTY"]));
                    _extprice.Add(Convert.ToInt64(tbls.Rows[i]["EXTPRICE"]));
                    _unitprice.Add(Convert.ToInt64(tbls.Rows[i]["UNITPRICE"]));
                    _line.Add(Convert.ToInt64(tbls.Rows[i]["LINE"]));
                    _cstcode.Add(Convert.ToString(tbls.Rows[i]["CSTCODE"]));
                    _cstname.Add(Convert.ToString(tbls.Rows[i]["CSTNAME"]));
                    _vrno.Add(Convert.ToInt64(tbls.Rows[i]["VRNO"]));
                    _vrtype.Add(Convert.ToString(tbls.Rows[i]["VRTYPE"]));
                    // COMMRATE goes through Convert.ToInt32 before it is stored as Int64, so a
                    // value outside the Int32 range throws even though the list holds longs.
                    _commrate.Add(Convert.ToInt32(tbls.Rows[i]["COMMRATE"]));

                }
                // With no XML rows nothing is deleted or inserted and no transaction starts, yet
                // the method still returns true.
                if (_billmonth.Count > 0)
                {
                    // These parameter objects are created once and reused by both statements; only
                    // their Value arrays change between them.
                    var lcCstcode = new OracleParameter("LCCSTCODE", OracleDbType.Char, 4, System.Data.ParameterDirection.Input);
                    var lcCstname = new OracleParameter("LCCSTNAME", OracleDbType.Char, 2, System.Data.ParameterDirection.Input);
                    var lcVrnol = new OracleParameter("LNVRNO", OracleDbType.NChar, 10, System.Data.ParameterDirection.Input);
                    var lcItem = new OracleParameter("LCITEM", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    var lcVrdatel = new OracleParameter("LDVRDATE", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    var lcCommrate = new OracleParameter("LNCOMMRATE", OracleDbType.NChar, 2, System.Data.ParameterDirection.Input);
                    var lcExtprice = new OracleParameter("LNEXTPRICE", OracleDbType.Int64, 9, System.Data.ParameterDirection.Input);
                    var lcLine = new OracleParameter("LNLINE", OracleDbType.Int64, 9, System.Data.ParameterDirection.Input);
                    var lcQty = new OracleParameter("LNQTY", OracleDbType.Int64, 9, System.Data.ParameterDirection.Input);
                    var lcUnitprice = new OracleParameter("LNUNITPRICE", OracleDbType.Int64, 9, System.Data.ParameterDirection.Input);
                    var lcCoid = new OracleParameter("LCCOID", OracleDbType.Varchar2, System.Data.ParameterDirection.Input);

                    //PL SQL Transaction *****************
                    oraTran = loVelmera.gcConn.BeginTransaction();

                    // The command joins the transaction before executing, so the delete and the
                    // insert commit or roll back together.
                    oraCmd.Transaction = oraTran;
                    oraCmd.BindByName = true;
                    oraCmd.CommandType = CommandType.Text;

                    //Delete Existing table
                    lcSql = "Delete from mktshortage_fir ";
                    // Rows matching an incoming key are deleted first, so importing the same file
                    // again replaces those rows instead of adding a second copy.
                    lcSql = lcSql + "WHERE coid=:lccoid AND cstcode=:lccstcode AND cstname=:lccstname ";
                    lcSql = lcSql + "AND vrno=:lnvrno ";
                    oraCmd.CommandText = lcSql;
                    // ArrayBindCount makes one ExecuteNonQuery run the DELETE once per array
                    // element, and every bound Value must be an array of that length. Repeating
                    // gcFirmnumber builds the matching coid array. For 3 XML rows, all four arrays
                    // hold 3 values and the statement runs 3 times.
                    oraCmd.ArrayBindCount = _cstcode.Count();
                    // Clearing is needed because the same command object carries both statements;
                    // without it, parameters from the previous statement would stay attached.
                    oraCmd.Parameters.Clear();
                    oraCmd.Parameters.Add(lcCstcode).Value = _cstcode.ToArray();
                    oraCmd.Parameters.Add(lcCstname).Value = _cstname.ToArray();
                    oraCmd.Parameters.Add(lcVrnol).Value = _vrno.ToArray();
                    oraCmd.Parameters.Add(lcCoid).Value = Enumerable.Repeat(loVelmera.gcFirmnumber, _cstcode.Count()).ToArray();
                    int result = oraCmd.ExecuteNonQuery();

                    #region Data Save 

                    // vrname is fixed to "Debit Note" for every inserted row, and the BILLMONTH
                    // text is bound to the vrdate column through LDVRDATE.
                    lcSql = "INSERT INTO mktshortage_fir ";
                    lcSql = lcSql + "(coid,cstcode,cstname,vrname,vrno,vrdate,item,commrate,extprice,lineno,qty,unitprice) ";
                    lcSql = lcSql + "VALUES(";
                    lcSql = lcSql + ":lccoid, ";
                    lcSql = lcSql + ":lccstcode, ";
                    lcSql = lcSql + ":lccstname, ";
                    lcSql = lcSql + "'Debit Note', ";
                    lcSql = lcSql + ":lnvrno, ";
                    lcSql = lcSql + ":ldvrdate, ";
                    lcSql = lcSql + ":lcitem, ";
                    lcSql = lcSql + ":lncommrate, ";
                    lcSql = lcSql + ":lnextprice, ";
                    lcSql = lcSql + ":lnline, ";
                    lcSql = lcSql + ":lnqty, ";
                    lcSql = lcSql + ":lnunitprice";
                    lcSql = lcSql + ") ";

                    oraCmd.CommandType = CommandType.Text;
                    oraCmd.CommandText = lcSql;
                    // The insert uses the same per-row arrays, so ArrayBindCount again equals the
                    // XML row count.
                    oraCmd.ArrayBindCount = _billmonth.Count();
                    oraCmd.Parameters.Clear();
                    oraCmd.Parameters.Add(lcCstcode).Value = _cstcode.ToArray();
                    oraCmd.Parameters.Add(lcCstname).Value = _cstname.ToArray();
                    oraCmd.Parameters.Add(lcVrnol).Value = _vrno.ToArray();
                    oraCmd.Parameters.Add(lcItem).Value = _item.ToArray();
                    oraCmd.Parameters.Add(lcVrdatel).Value = _billmonth.ToArray();
                    oraCmd.Parameters.Add(lcCommrate).Value = _commrate.ToArray();
                    oraCmd.Parameters.Add(lcExtprice).Value = _extprice.ToArray();
                    oraCmd.Parameters.Add(lcLine).Value = _line.ToArray();
                    oraCmd.Parameters.Add(lcQty).Value = _qty.ToArray();
                    oraCmd.Parameters.Add(lcUnitprice).Value = _unitprice.ToArray();
                    oraCmd.Parameters.Add(lcCoid).Value = Enumerable.Repeat(loVelmera.gcFirmnumber, _billmonth.Count()).ToArray();

                    // Commit runs only after both statements succeed. An exception in either one
                    // leaves the transaction for the catch block to roll back.
                    int values = oraCmd.ExecuteNonQuery();

                    //PL SQL Transaction *****************
                    oraTran.Commit();

                    #endregion
                }
                return true;

            }



            catch (Exception ex)
            {

                //Get Error line

                int intLine = 0;

                // The reported line number comes from the first ":line " marker in the stack
                // trace, and intLine stays 0 when the trace has none.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(ex.StackTrace, @":line \d+").Index) > 0)
                    {
                        intLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }

                //Error Message
                loVelmera.gcErrormessage = "Class File : shortdelivery\r\n" + ex.Message
                                    + Environment.NewLine + "Error in Function : " + MethodBase.GetCurrentMethod().Name + @" at line no " + intLine.ToString();
                // Rollback runs only when a transaction was started, which happens only when the
                // XML had rows.
                if (oraTran != null) { oraTran.Rollback(); }
                //Close the Connection
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }
                //Write to error log table

                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                                            loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
                return false;
            }
            finally
            {
                // Disposal runs on every exit, including success, after Commit or Rollback has
                // already ended the transaction.
                if (oraTran != null) { oraTran.Dispose(); }
                oraCmd.Dispose();
            }
        }


        public DataTable ExportInternalMktShortage(ldclasslibrary loVelmera, string tcXmlfilename, string tcFilepath,
                                                  string tcInternalcode, LdAddon.ldclasslibrary loLdAddon, string tcBackend, DateTime tdPayoutdate)
        {
            // lcSql holds the schema query once it is set, so the catch block can log it.
            string lcSql = string.Empty;

            // sw is declared outside the try so both the loop and the catch block can close
            // whichever writer is open.
            System.IO.StreamWriter sw = null;
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connect the database first";
                    return null;
                }



                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Process is running on a platform that requires 64-bit extension and this user process is using 32- bit" + Environment.NewLine + "Please set Build Platform target =>Current User=>Properties=>Build Platform Target=x64 and run";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                string lcfilepath;
                // A blank path falls back to the user's temp folder, which ends with a directory
                // separator. A supplied path is used as given and file names are appended
                // directly, so it needs its own trailing separator. A null tcFilepath throws in
                // Trim and reaches the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcfilepath = Path.GetTempPath();
                }
                else
                { lcfilepath = tcFilepath.Trim(); }

                // A missing folder is created. If creation fails, the error is logged with "Admin"
                // as the user, the connection is closed and null is returned.
                if (System.IO.Directory.Exists(lcfilepath) == false)
                {

                    try
                    { DirectoryInfo dilcfilepath = Directory.CreateDirectory(lcfilepath); }
                    catch (Exception ex)
                    {
                        loVelmera.gcErrormessage = "Error in Creating Current Module xml processed folder create Folder' " + lcfilepath + "' ";
                        loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                                                     loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "Admin", lcSql);
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }


                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loVelmera.gcErrormessage = "Xml file name is not provide";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                if (File.Exists(tcXmlfilename) == false)
                {
                    loVelmera.gcErrormessage = "Xml file  " + tcXmlfilename.Trim() + " does not exists!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                DataTable tbls = new DataTable();

                using (XmlReader loXmlreader = XmlReader.Create(tcXmlfilename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    tbls.ReadXml(loXmlreader);
                }

                string lcPrevcstcode = string.Empty;
                string lcFilename = string.Empty;

                DataTable mTabl = new DataTable();

                // The condition 1=2 returns no rows, so Fill only copies the mktshortage_fir
                // column layout, plus recno and cfilename, into mTabl. Rows added later carry only
                // a file name.
                lcSql = @"Select t.*,0 as recno,'' as cfilename from mktshortage_fir t where 1=2";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(mTabl);

                // intReckon numbers the detail lines and is not reset when a new file starts, so
                // numbering continues across customers within one call.
                int intReckon = 1;
                for (int i = 0; i <= tbls.Rows.Count - 1; i++)
                {
                    // A new file starts whenever CSTCODE differs from the previous row, so one
                    // customer's rows must be contiguous to end up in a single file. On every
                    // change after the first row, the previous file's name is recorded in mTabl
                    // and its writer is closed before the next one opens.
                    if (lcPrevcstcode != Convert.ToString(tbls.Rows[i]["CSTCODE"]))
                    {

                        if (i > 0)
                        {
                            DataRow newRoww = mTabl.NewRow();
                            newRoww["cfilename"] = lcFilename;
                            mTabl.Rows.Add(newRoww);
                            sw.Close();
                        }

                        // For example, path "C:\out\", CSTCODE "AB", CSTNAME "X", VRNO 12 and user
                        // "u1" give "C:\out\Shortage_ABX12u1.txt". The name uses the first row of
                        // each run, and an existing file with that name is overwritten.
                        lcFilename = lcfilepath + "Shortage_" + Convert.ToString(tbls.Rows[i]["CSTCODE"]).Trim() + Convert.ToString(tbls.Rows[i]["CSTNAME"]).Trim() +
                                    Convert.ToInt64(tbls.Rows[i]["VRNO"]).ToString().Trim() + loVelmera.gcUserid.Trim() + ".txt";
                        sw = new System.IO.StreamWriter(lcFilename);
                        lcPrevcstcode = Convert.ToString(tbls.Rows[i]["CSTCODE"]);
                    }
                    // Rows with EXTPRICE of zero or less write nothing, and rows whose VRTYPE is
                    // neither "H" nor "D" are skipped as well.
                    if (Convert.ToInt64(tbls.Rows[i]["EXTPRICE"]) > 0)
                    {
                        if (Convert.ToString(tbls.Rows[i]["VRTYPE"]).Equals("H"))
                        {

                            // Header line: the type, EXTPRICE twice, the trimmed DEBITCODE, the
                            // internal code and OUTWARD. A non-blank tcInternalcode overrides the
                            // row's INTERNALCODE column.
                            sw.WriteLine(Convert.ToString(tbls.Rows[i]["VRTYPE"]) + "," + Convert.ToString(tbls.Rows[i]["EXTPRICE"]) + "," + Convert.ToString(tbls.Rows[i]["EXTPRICE"]) + "," +
                                                  Convert.ToString(tbls.Rows[i]["DEBITCODE"]).Trim() + "," +
                                                  (string.IsNullOrWhiteSpace(tcInternalcode) ? Convert.ToString(tbls.Rows[i]["INTERNALCODE"]) : tcInternalcode).Trim() + ",OUTWARD");
                        }
                        else if (Convert.ToString(tbls.Rows[i]["VRTYPE"]).Equals("D"))
                        {
                            // Detail line with quoted fields: the running counter padded to 7
                            // characters, a fixed 000, ITEMNO, DOCNO, EXTPRICE, the internal code
                            // and 'OUTWARD'. For the first detail row, the counter field reads '1'
                            // followed by six spaces.
                            sw.WriteLine(Convert.ToString(tbls.Rows[i]["VRTYPE"]) + ",'" + (intReckon++).ToString().PadRight(7, ' ') + "',000,'" +
                                         Convert.ToString(tbls.Rows[i]["ITEMNO"]) + "'," + Convert.ToString(tbls.Rows[i]["DOCNO"]) + ",'" +
                                         Convert.ToString(tbls.Rows[i]["EXTPRICE"]) + "'," +
                                         (string.IsNullOrWhiteSpace(tcInternalcode) ? Convert.ToString(tbls.Rows[i]["INTERNALCODE"]) : tcInternalcode) + ",'OUTWARD'");
                        }
                    }
                }

                // The last file's name is recorded after the loop. With an empty XML the loop
                // never runs, so mTabl gets one row with an empty file name.
                DataRow newRow = mTabl.NewRow();
                newRow["cfilename"] = lcFilename;
                mTabl.Rows.Add(newRow);

                //Close Writer
                if (sw != null)

                { sw.Close(); }
                // The row count follows the text directly, so three files give "Document saved3",
                // and an empty XML gives "Document saved1".
                loVelmera.gcErrormessage = "Document saved" + mTabl.Rows.Count.ToString();
                return mTabl;
            }
            catch (Exception ex)
            {
                //Get Error line
                int intLine = 0;
                // The catch block takes the number after the first ":line " marker in the stack
                // trace, closes any open writer and the connection, logs the error with the last
                // SQL text, and returns null.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(ex.StackTrace, @":line \d+").Index) > 0)
                    {
                        intLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }

                loVelmera.gcErrormessage = "Class File : shortdelivery\r\n" + ex.Message
                            + Environment.NewLine + "Error in Function : " + MethodBase.GetCurrentMethod().Name + @" at line no " + intLine.ToString();

                //Close Writer
                if (sw != null)
                { sw.Close(); }

                //Close the Connection
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }
                //Write to error log table

                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                                             loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}
