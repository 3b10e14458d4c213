/*
 * Writes one delivery text file from two sources: quantities still owed, read from the
 * deliveryupdate and deliveryupdatearch tables for the firm and tdPreviousdate, and rows read from
 * the XML file named by tcXmlFileName. A parameter row fetched through loLdAddon supplies the
 * DPIDNO used in the file name, and tcExchangeoperation chooses between the "DST" underscore
 * layout and a compact layout. After writing, the file's record count, size and write time go to
 * setUserImportFilesstat. Status travels through loVelmera.gcErrormessage, and every exit returns
 * null except the success path, which returns a table carrying the generated path.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic.CompilerServices;
using System.Data.Common;
using System.Reflection;
namespace Shortage
{
    public partial class Shortdelivery
    {

        #region Load Notional Iss / Rec / Early Pay / PayIn NSE Import

        /// <summary>
        /// Expects loVelmera.gcConn to be open already and reads gcFirmnumber and gcFinancialyear
        /// from the same object. Most failure paths close the connection, but the success path
        /// leaves it open, so the caller must close it then.
        /// </summary>
        public DataTable NotionalEarlyPayinexport(string tcXmlFileName, Velmera.ldclasslibrary loVelmera, string tcFilePath, DateTime tdPreviousdate, string tcExchangecode, string tcExchangeoperation , string tcBackend, LdAddon.ldclasslibrary loLdAddon, int tnAngleselection,DateTime tdTransactiondate)
        {
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "E:Connection";
                return null;
            }

            // A 32-bit process on a 64-bit OS is rejected before any file or query work, after the
            // connection is closed.
            if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
            {
                loVelmera.gcErrormessage = "E:64 bit program NotionalEarlyPayinexport() 20";
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
            StreamWriter loStreamwriter = null;
            string sqlsc = string.Empty;
            try
            {
                string lcExportFileName;

                // A blank tcFilePath falls back to the temp folder; either way this is a
                // directory, and the file name is appended later with a backslash.
                if ((tcFilePath.Trim() == ""))
                {
                    lcExportFileName = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcExportFileName = tcFilePath.Trim();
                }

                try
                {
                    // CreateDirectory makes no change when the folder already exists, so only an
                    // invalid or unreachable path reaches the catch. There the failure is logged
                    // with the query text, which is still empty at this point.
                    DirectoryInfo loDirectoryInfo = System.IO.Directory.CreateDirectory(lcExportFileName);
                }
                catch (Exception loException)
                {
                    string lcLinenumber = string.Empty;
                    if (Regex.IsMatch(loException.StackTrace, "line (\\d+)"))
                        if (Regex.Match(loException.StackTrace, "line (\\d+)").Index > 0)
                            lcLinenumber = Convert.ToString(loException.StackTrace.Substring(loException.StackTrace.IndexOf("line", 0) + 5));
                    loVelmera.gcErrormessage = "E:NSE importpath " + lcExportFileName + " Message ";
                    loVelmera.WriteToErrorLog("Export/Import Path", loException.StackTrace, loVelmera.gcErrormessage, "", "", sqlsc);
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // A missing XML file stops the method before the database is queried.
                if (!File.Exists(tcXmlFileName))
                {
                    loVelmera.gcErrormessage = "E:File Processing " + tcXmlFileName + " not found ";
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                DataTable loDatatableparam = new DataTable();
                // Apostrophes in the exchange code and financial year are doubled so each value
                // stays inside its quoted literal, and a null becomes an empty string.
                string lcWhere = " And upper(rtrim(ltrim(bank_code))) = '" + (tcExchangecode ?? "").Replace("'", "''") + "' and finyear = '" + (loVelmera.gcFinancialyear ?? "").Replace("'", "''") + "'";
                loDatatableparam = loLdAddon.getExchangeparameter(1, 1, lcWhere, "", tcBackend, "BOMF001", tcExchangecode, tcExchangeoperation ,loVelmera);

                // Only a status beginning with "T:" counts as success here. The parameter table is
                // needed later because its first row's DPIDNO forms part of the file name.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "T:")
                {
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                DataTable _DataTable_move;
                _DataTable_move = new DataTable();

                // Both halves select rows for this firm and tdPreviousdate whose delivered
                // quantity, treated as 0 when null, is below a positive required quantity. delqty1
                // is what is still owed: reqqty 100 and delqty 40 give 60. UNION ALL keeps
                // duplicates across the live and archive tables.
                sqlsc = sqlsc + " SELECT clierecno custrecno,isin_code,isin_name,egquareshortcut,accno,";
                sqlsc = sqlsc + " settype, POSITION, settno, CONTINL,reqqty,(reqqty - delqty) as delqty1,";
                sqlsc = sqlsc + "segment,betaqty,firmnumber,EVENTDATE, selfqty, transqty,edittime,reference1";
                sqlsc = sqlsc + " FROM deliveryupdate";
                sqlsc = sqlsc + " WHERE NVL(delqty,0) < reqqty and  NVL(reqqty,0) > '0'";
                sqlsc += " AND firmnumber=:firmnumber";
                sqlsc = sqlsc + " AND eventdate = to_date('" + tdPreviousdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                sqlsc = sqlsc + " and custtype = 'CU'";
                sqlsc = sqlsc + " UNION ALL";
                sqlsc = sqlsc + " SELECT clierecno custrecno,isin_code,isin_name,egquareshortcut,accno,";
                sqlsc = sqlsc + " settype, POSITION, settno, CONTINL,reqqty,(reqqty-delqty) as delqty1,";
                sqlsc = sqlsc + " segment,betaqty,firmnumber,EVENTDATE, selfqty, transqty,edittime,reference1";
                sqlsc = sqlsc + " FROM deliveryupdatearch";
                sqlsc = sqlsc + " WHERE NVL(delqty,0) < reqqty and  NVL(reqqty,0) > '0'";
                sqlsc += " AND firmnumber=:firmnumber and eventdate = to_date('" + tdPreviousdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                sqlsc = sqlsc + " and custtype = 'CU'";
                OracleDataAdapter loOracleDataadapter = new OracleDataAdapter(sqlsc, loVelmera.gcConn);
                // The :firmnumber placeholder appears once in each half. Binding by name lets the
                // single parameter supply both; positional binding would need one parameter per
                // occurrence.
                loOracleDataadapter.SelectCommand.BindByName = true;
                loOracleDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                // The adapter is kept on the shared loVelmera object and is replaced again at the
                // next query.
                loVelmera.moDataadapter = loOracleDataadapter;
                loVelmera.moDataadapter.Fill(_DataTable_move);

                DataTable _DataTable_Export = new DataTable();
                sqlsc = "";

                // This query only produces a PATH column plus one row with an empty value, so the
                // returned table has that empty row first and the file path after it. The
                // lowercase "path" used below still finds PATH because DataRow column lookup
                // ignores case.
                sqlsc = "SELECT '' PATH from DUAL";
                loVelmera.moDataadapter = new OracleDataAdapter(sqlsc, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(_DataTable_Export);

                DataTable _DataTable_new = new DataTable();
                XmlReaderSettings loXmlReaderSettings = new XmlReaderSettings();
                // DTDs in the input are skipped and no external resources are fetched while the
                // XML is read.
                loXmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                loXmlReaderSettings.XmlResolver = null;
                using (XmlReader loXmlReader = XmlReader.Create(tcXmlFileName, loXmlReaderSettings))
                {
                    // The table starts without columns, so transqty, selfqty, bodbalanceqty,
                    // BODBSERIESQTY, customeracctno and the other names used below must come from
                    // the XML itself. A missing column throws and ends in the outer catch.
                    _DataTable_new.ReadXml(loXmlReader);
                }
                string lcFilename = string.Empty;
                int lnRecords = 0;
                int lnRows = 0;
                // "DST" writes a count header and underscore-separated RECORD_DATA_ lines. Any
                // other operation writes a blank first line and compact coded lines.
                if ((tcExchangeoperation.Trim() == ("DST")))
                {
                    // The name is the folder, then "\DDPI", the operation, DPIDNO left-padded with
                    // zeros to four characters, the transaction date as ddMMyyyy, and ".TXT". A
                    // DPIDNO of "12" becomes "0012". An empty parameter table throws at Rows[0]
                    // and is handled by the outer catch.
                    lcFilename = lcExportFileName + @"\DDPI" + tcExchangeoperation.Trim() + System.Convert.ToString(loDatatableparam.Rows[0]["DPIDNO"]).Trim().PadLeft(4, '0') + tdTransactiondate.ToString("ddMMyyyy") + ".TXT";
                    DataRow insertRow = _DataTable_Export.NewRow();
                    insertRow["path"] = lcFilename;
                    _DataTable_Export.Rows.Add(insertRow);
                    // Each row of either table writes exactly one line, so this total equals the
                    // number of data lines announced in the header. The StreamWriter constructor
                    // overwrites any existing file of the same name.
                    lnRows = _DataTable_move.Rows.Count + _DataTable_new.Rows.Count;
                    loStreamwriter = new StreamWriter(lcFilename);
                    loStreamwriter.WriteLine("RECORD_COUNT_START_" + tdTransactiondate.ToString("MM/dd/yyyy") + "_" + Convert.ToString(lnRows));
                    for (int x = 0; x <= ((_DataTable_move.Rows.Count) - (1)); x++)
                    {
                        // Fields are account number, ISIN (or egquareshortcut when the ISIN is
                        // blank), ISIN name, settlement number, then the owed quantity written
                        // twice.
                        loStreamwriter.WriteLine("RECORD_DATA_" + Convert.ToString(_DataTable_move.Rows[x]["accno"]) + "_" + (!string.IsNullOrEmpty(Convert.ToString(_DataTable_move.Rows[x]["isin_code"]).Trim()) ? (_DataTable_move.Rows[x]["isin_code"]).ToString().Trim() : (_DataTable_move.Rows[x]["egquareshortcut"]).ToString().Trim()) + "_" + _DataTable_move.Rows[x]["isin_name"].ToString() + "_" + _DataTable_move.Rows[x]["settno"].ToString().Trim() + "_" + Convert.ToString(_DataTable_move.Rows[x]["delqty1"].ToString()).Trim() + "_" + Convert.ToString(_DataTable_move.Rows[x]["delqty1"].ToString()).Trim());
                        lnRecords = lnRecords + 1;
                    }

                    for (int x = 0; x <= ((_DataTable_new.Rows.Count) - (1)); x++)
                    {
                        // An XML row's quantity is the sum of four columns: transqty 10, selfqty
                        // 5, bodbalanceqty 0 and BODBSERIESQTY 2 give 17.
                        double pqty = Convert.ToDouble(_DataTable_new.Rows[x]["transqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["selfqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["bodbalanceqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["BODBSERIESQTY"]);
                        loStreamwriter.WriteLine("RECORD_DATA_" + Convert.ToString(_DataTable_new.Rows[x]["customeracctno"]) + "_" + (!string.IsNullOrEmpty(Convert.ToString(_DataTable_new.Rows[x]["isin_code"]).Trim()) ? (_DataTable_new.Rows[x]["isin_code"]).ToString().Trim() : (_DataTable_new.Rows[x]["egquareshortcut"]).ToString().Trim()) + "_" + _DataTable_new.Rows[x]["isin_name"].ToString() + "_" + _DataTable_new.Rows[x]["settno"].ToString().Trim() + "_" + Convert.ToString(pqty).Trim() + "_" + Convert.ToString(pqty).Trim());
                        lnRecords = lnRecords + 1;
                    }
                }
                else
                {
                    lcFilename = lcExportFileName + @"\DDPI" + tcExchangeoperation.Trim() + System.Convert.ToString(loDatatableparam.Rows[0]["DPIDNO"]).Trim().PadLeft(4, '0') + tdTransactiondate.ToString("ddMMyyyy") + ".TXT";
                    DataRow insertRow = _DataTable_Export.NewRow();
                    insertRow["path"] = lcFilename;
                    _DataTable_Export.Rows.Add(insertRow);
                    lnRows = _DataTable_move.Rows.Count + _DataTable_new.Rows.Count;
                    loStreamwriter = new StreamWriter(lcFilename);
                    // The non-DST layout has no count header, only an empty first line.
                    loStreamwriter.WriteLine("");
                    for (int x = 0; x <= ((_DataTable_move.Rows.Count) - (1)); x++)
                    {
                        string lcAccountcode = string.Empty;
                        // Only the last three digits of the account number are kept, zero-padded
                        // on the left: 12345 gives "345" and 7 gives "007". A non-numeric or
                        // out-of-range accno throws.
                        int lnAccountno = Convert.ToInt32(_DataTable_move.Rows[x]["accno"]);
                        if (lnAccountno.ToString().Length <= 3)
                        {
                            lcAccountcode = lnAccountno.ToString();
                        }
                        else
                        {
                            lcAccountcode = lnAccountno.ToString().Substring(lnAccountno.ToString().Length - 3, 3);
                        }
                        lcAccountcode = lcAccountcode.PadLeft(3, '0');
                        // The prefix is two characters of gcFinancialyear from index 2 plus its
                        // last two characters; for a value shaped like "20232024" that is "2324".
                        // Next come the account code, "_", the first six characters of
                        // egquareshortcut after space-padding to ten, the owed quantity
                        // zero-padded to seven digits, "_" and that quantity again, then "_" and
                        // the settlement number.
                        loStreamwriter.WriteLine(loVelmera.gcFinancialyear.Substring(2, 2) + loVelmera.gcFinancialyear.Substring(loVelmera.gcFinancialyear.Length - 2, 2) + lcAccountcode + "_" + _DataTable_move.Rows[x]["egquareshortcut"].ToString().PadRight(10, ' ').Substring(0, 6).PadLeft(4, '0') + "" + Convert.ToString(_DataTable_move.Rows[x]["delqty1"].ToString()).Trim().PadLeft(7, '0') + "_" + Convert.ToString(_DataTable_move.Rows[x]["delqty1"].ToString()).Trim().PadLeft(7, '0') + "_" + _DataTable_move.Rows[x]["settno"].ToString().Trim() + "");
                        lnRecords = lnRecords + 1;
                    }

                    for (int x = 0; x <= ((_DataTable_new.Rows.Count) - (1)); x++)
                    {
                        // XML rows use the same four-column quantity sum as the DST branch, but
                        // take their account from customeracctno.
                        double pqty = Convert.ToDouble(_DataTable_new.Rows[x]["transqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["selfqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["bodbalanceqty"]) + Convert.ToDouble(_DataTable_new.Rows[x]["BODBSERIESQTY"]);
                        string lcAccountcode = string.Empty;
                        int lnAccountno = Convert.ToInt32(_DataTable_new.Rows[x]["customeracctno"]);
                        if (lnAccountno.ToString().Length <= 3)
                        {
                            lcAccountcode = lnAccountno.ToString();
                        }
                        else
                        {
                            lcAccountcode = lnAccountno.ToString().Substring(lnAccountno.ToString().Length - 3, 3);
                        }
                        lcAccountcode = lcAccountcode.PadLeft(3, '0');
                        loStreamwriter.WriteLine(loVelmera.gcFinancialyear.Substring(2, 2) + loVelmera.gcFinancialyear.Substring(loVelmera.gcFinancialyear.Length - 2, 2) + lcAccountcode + "_" + _DataTable_new.Rows[x]["egquareshortcut"].ToString().PadRight(10, ' ').Substring(0, 6).PadLeft(4, '0') + "" + Convert.ToString(pqty).Trim().PadLeft(7, '0') + "_" + Convert.ToString(pqty).Trim().PadLeft(7, '0') + "_" + _DataTable_new.Rows[x]["settno"].ToString() + "");
                        lnRecords = lnRecords + 1;
                    }
                }

                // The writer is closed before FileInfo and GetLastWriteTime are read, so the size
                // and time recorded include all buffered lines.
                if ((loStreamwriter != null))
                {
                    loStreamwriter.Close();
                    if (loVelmera.setUserImportFilesstat(tdPreviousdate, "DDPI", lcFilename, tcExchangecode, "BOMF001", 0, lnRecords, lnRecords, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename)) == null)
                        return null;
                }
                // The "T:" prefix marks success for callers that test the first two characters, as
                // this method does above.
                loVelmera.gcErrormessage = "T:File Generated Successfully ";
                return _DataTable_Export;
            }
            catch (Exception loException)
            {
                int lcLine = 0;
                // Pulls the first "line N" number from the stack trace, or keeps 0 when there is
                // none, so the message can name a line.
                if (Regex.IsMatch(loException.StackTrace, "line (\\d+)"))
                    if (Regex.Match(loException.StackTrace, "line (\\d+)").Index > 0)
                        lcLine = Convert.ToInt32(Regex.Match(loException.StackTrace, "line (\\d+)").Groups[1].Value);
                loVelmera.gcErrormessage = "E:093" + loException.Message + Environment.NewLine + "Error In Module :" + MethodBase.GetCurrentMethod().Name + "at line " + lcLine.ToString();
                loVelmera.WriteToErrorLog("Notional ISS REC EPI PayIN DETAILS", loException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid, sqlsc);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                // The writer is closed so the file is not left open, although a partly written
                // file stays on disk.
                if ((loStreamwriter != null))
                {
                    loStreamwriter.Close();
                }
                return null;
            }
        }
        #endregion
    }
}
