/*
 * Reads a bulk close-out XML file into a DataTable and, inside one Oracle transaction, writes
 * closing movements for each listed position, adds the matching inverse entries, and updates the
 * trade-id and position records those rows touch. Positioncloseoutadd first checks the connection,
 * the process bitness, the file and the firm's close-out setting. It then walks every XML row,
 * checks the row's settlement window through loLdAddon.getSettlementmaster, and appends one value
 * per row to a set of parallel lists, while a second set of lists collects only distinct keys for
 * the later updates. All SQL text is assembled from loVelmera.Getmessage fragments and runs
 * through one reused OracleCommand with array binding, so each statement executes once for a whole
 * list of rows. Each false return leaves its reason in loVelmera.gcErrormessage and closes
 * loVelmera.gcConn, while a true return leaves the connection open.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Resources;
using Velmera;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
#endregion
namespace Shortage
{
   public partial class Shortdelivery
   {
      /// <summary>
      /// Returns true after every statement has run and the transaction is committed, and false on
      /// any validation failure or exception. The caller must pass loVelmera with an already open
      /// gcConn and a set gcFirmnumber. tcCloseoutbooktypecode selects both the close-out setting
      /// row and the inverse indicator code, and tdTransactiondate must fall inside each position's
      /// settlement window.
      /// </summary>
      public bool Positioncloseoutadd(string tcCloseoutxmlfile,
                                       Velmera.ldclasslibrary loVelmera,
                                       LdAddon.ldclasslibrary loLdAddon,
                                       DateTime tdTransactiondate,
                                       string tcCloseoutbooktypecode)
      {
         //Purpose : Process the bulk closing out xml file. This 'll update the positions with the 
         //          closing price and also generate the inverse entries (if any).
         string lcQuery = null;
         // The command is created before the try block, so an exception raised here is not handled
         // by the catch below. The same command object is reused for every statement in the
         // method, with its text, bind count and parameters replaced each time.
         OracleCommand oCommandtemp = loVelmera.gcConn.CreateCommand();
         // Stays null until the first write begins, so the rollback in the catch block only runs
         // once the inserts have started; failures before that point have nothing to undo.
         OracleTransaction oMastertrans = null;
         DataTable loclosedata;

         try
         {
            // This is the only failure path that does not try to close the connection, because the
            // connection is not open at this point.
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
               loVelmera.gcErrormessage = loVelmera.Getmessage(1);
               return false;
            }
            // Rejects a 32-bit process running on a 64-bit operating system. On a 32-bit operating
            // system the check is skipped entirely.
            if (Environment.Is64BitOperatingSystem == true)
            {
               if (Environment.Is64BitProcess == false)
               {
                  loVelmera.gcErrormessage = loVelmera.Getmessage(205);
                  if (loVelmera.gcConn.State == ConnectionState.Open)
                  {
                     loVelmera.gcConn.Close();
                  }
                  return false;
               }
            }

            // A null or empty path is rejected before File.Exists is called, so the Trim on the
            // next check never sees a null path.
            if (string.IsNullOrEmpty(tcCloseoutxmlfile))
            {
               loVelmera.gcErrormessage = loVelmera.Getmessage(247214);
               if (loVelmera.gcConn.State == ConnectionState.Open)
               {
                  loVelmera.gcConn.Close();
               }
               return false;
            }

            if (System.IO.File.Exists(tcCloseoutxmlfile) == false)
            {
               // The error text wraps the trimmed path between two message fragments, so the
               // caller can see exactly which file was looked for.
               loVelmera.gcErrormessage = loVelmera.Getmessage(247315) + tcCloseoutxmlfile.Trim() + loVelmera.Getmessage(222787);
               if (loVelmera.gcConn.State == ConnectionState.Open)
               {
                  loVelmera.gcConn.Close();
               }
               return false;
            }

            // The table starts with no columns, so DataTable.ReadXml takes its structure from the
            // file. DataTable does not infer a schema from plain XML, so a file without an inline
            // schema throws here and ends up in the catch block.
            DataTable loCloseoutxml = new DataTable();
            XmlReadMode loXmlreadmode = loCloseoutxml.ReadXml(tcCloseoutxmlfile);

            // A file that loads but holds no rows is treated as an error rather than a successful
            // no-op, so no transaction is ever opened for an empty batch.
            if (loCloseoutxml.Rows.Count == 0)
            {
               loVelmera.gcErrormessage = loVelmera.Getmessage(247360);
               if (loVelmera.gcConn.State == ConnectionState.Open)
               {
                  loVelmera.gcConn.Close();
               }
               return false;
            }

            loclosedata = new DataTable();
            //Check if close out setting exists or not
            lcQuery = string.Empty;
            // The setting query is assembled from message fragments. The firm number and book type
            // are spliced in as literals with each single quote doubled, so a value such as O'B
            // becomes O''B and stays inside its quotes.
            lcQuery = loVelmera.Getmessage(247413);
            lcQuery = lcQuery + loVelmera.Getmessage(247522) + (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(1179);
            lcQuery = lcQuery + loVelmera.Getmessage(247577) + (tcCloseoutbooktypecode ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(1179);
            loVelmera.moDataadapter = new OracleDataAdapter(lcQuery, loVelmera.gcConn);
            loVelmera.moDataadapter.Fill(loclosedata);
            // Only the first returned row is consulted. If the query returns no rows, Rows[0]
            // throws and the catch block reports the failure; a DRGR_ALLOW_CLOSEOUT of 0 stops the
            // run with its own message.
            if (Convert.ToInt32(loclosedata.Rows[0]["DRGR_ALLOW_CLOSEOUT"]) == 0)
            {
               loVelmera.gcErrormessage = loVelmera.Getmessage(247630);
               if (loVelmera.gcConn.State == ConnectionState.Open)
               {
                  loVelmera.gcConn.Close();
               }
               return false;
            }

            //Create List Array to handle the batch update
            List<string> loListofFirmNumber = new List<string>();
            // Each of these lists gains exactly one element per XML row in the loop below, so they
            // all end up the same length. Array binding depends on that, because every bound array
            // must hold ArrayBindCount elements.
            List<string> loListofPositionNumber = new List<string>();
            List<double> loListoftransactionnumber = new List<double>();
            List<double> loListofmovementnumber = new List<double>();
            List<double> loListofmvmtdseq = new List<double>();
            List<string> loListofcloseouttypecode = new List<string>();
            List<int> loListofDrgr_ref_number = new List<int>();
            List<DateTime> loListoftransactiondate = new List<DateTime>();
            List<string> loListoftransactiontime = new List<string>();
            List<string> loListofreference = new List<string>();
            List<string> loListofpschtype = new List<string>();
            List<double> loListofunitprice = new List<double>();
            List<string> loListofpricecode = new List<string>();
            List<string> loListofinvpricecode = new List<string>();
            List<double> loListoftotamt = new List<double>();
            List<double> loListoftotgrossamt = new List<double>();
            List<double> loListofinvtotgrossamt = new List<double>();
            List<string> loListofquotecode = new List<string>();
            List<string> loListofstatuscode = new List<string>();
            List<double> loListofmargeance = new List<double>();
            List<string> loListofcolateraltype = new List<string>();
            List<double> loListoftottaxamt = new List<double>();
            List<string> loListoftotamttype = new List<string>();
            List<string> loListofoperationtypecode = new List<string>();
            List<string> loListofinvoperationtypecode = new List<string>();
            List<int> loListofosirefseqnumber = new List<int>();
            List<int> loListofinvosirefseqnumber = new List<int>();
            List<string> loListofcontract = new List<string>();
            List<string> loListofclosebooktype = new List<string>();
            List<int> loListoforirefnumber = new List<int>();
            List<string> loListofdrgrreference = new List<string>();
            List<string> loListofdrgrreferencetype = new List<string>();
            List<string> loListofmargeancereference = new List<string>();
            List<string> loListofmargeancereferencetype = new List<string>();
            List<string> loListofInvCont = new List<string>();
            List<string> loListofInvBook = new List<string>();
            List<string> loListofInvBSCD = new List<string>();
            // The CheckDuplicate lists hold composite keys joined with underscores. Each key is
            // looked up before its data is appended to the paired Inv lists, so those lists hold
            // one entry per distinct key rather than one per row.
            List<string> loListofCheckDuplicateCont = new List<string>();
            List<int> loListofInvOri = new List<int>();
            List<string> loListofInvdTradeid = new List<string>();
            List<string> loListofInvdIf = new List<string>();
            List<string> loListofCheckDuplicateTid = new List<string>();
            List<string> loListofInvdBscdTradeid = new List<string>();
            List<string> loListofInvdBscdIf = new List<string>();
            List<string> loListofInvdBSCD = new List<string>();
            List<string> loListofCheckDuplicateBscdTid = new List<string>();
            List<string> loListofInvPtidContNumber = new List<string>();
            List<int> loListofInvPtidNumber = new List<int>();
            List<string> loListofInvPtidbookTypeCode = new List<string>();
            List<string> loListofInvPtidtype = new List<string>();
            List<string> loListofCheckDuplicatePtid = new List<string>();

            // Set on every row from the book type code, then used as part of the trade-id keys and
            // as the bound inverse indicator value.
            string lcInverseinddcode;

            // Both counters start at 50000 and rise by one per row in step, so on any row they
            // hold the same value and the two references built from them are identical strings.
            double ldDrgrreferencenumber = 50000;
            double ldMargencerefnumber = 50000;

            OracleParameter loFirmnumberparam, loTransactionnumberparam, loMovementnumberparam, loPositioncontractparam,
                            loPositionnumberparam, loBooktypeparam, loTransactiondateparam, loBscdparam, loTradeidparam,
                            loUnitpriceparam, loPricecodeparam, loTotamtparam, loGrossamtparam, loQuotecodeparam,
                            loStatuscodeparam, loMargeanceparam, loColateraltypeparam, loTottaxamtparam, loTotamttypeparam,
                            loOperationtypeparam, loOsirefseqparam, loInverseindicatorparam, loContractparam,
                            loOrirefnumberparam, loClosebooktypeparam, loDrgrreferenceparam, loMargeancereferenceparam,
                            loDrgrreferencetypeparam, loMargeancereferencetypeparam;

            // Every row is validated and collected before any database write happens. A row that
            // fails a check returns false with nothing written, so the batch is applied either for
            // all rows or not at all.
            for (int i = 0; i <= loCloseoutxml.Rows.Count - 1; i++)
            {
               DataTable loTransactiondata = new DataTable();
               //Getting transaction details i.e. close program details and TID numbers
               lcQuery = loVelmera.Getmessage(247705);
               lcQuery = lcQuery + loVelmera.Getmessage(247837);
               lcQuery = lcQuery + loVelmera.Getmessage(247962);
               loVelmera.moDataadapter = new OracleDataAdapter(lcQuery, loVelmera.gcConn);
               // A fresh DataTable is filled each time, so values from a previous iteration never
               // carry over into this row.
               int iFillrecords = loVelmera.moDataadapter.Fill(loTransactiondata);

               DataTable SettelmentMasterData = new DataTable();
               // The settlement lookup is keyed by this row's POSI_CONTRACT and POSI_NUMBER
               // together with the book type code. System.DateTime.Now is passed in, while
               // tdTransactiondate is only used in the range check that follows.
               SettelmentMasterData = loLdAddon.getSettlementmaster(1,//lCallType 
                                                                      5,//Current Settelment
                                                                      Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]),//Cont number 
                                                                      tcCloseoutbooktypecode,//close out book type code
                                                                      Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]),//Position number 
                                                                      System.DateTime.Now,
                                                                      loVelmera);

               // After the call, the first two characters of gcErrormessage must equal
               // Getmessage(826), or the run stops. The message set by getSettlementmaster is left
               // in place as the reason the caller sees.
               if (loVelmera.gcErrormessage.Substring(0, 2) != loVelmera.Getmessage(826))
               {
                  if (loVelmera.gcConn.State == ConnectionState.Open)
                  {
                     loVelmera.gcConn.Close();
                  }
                  return false;
               }
               // The row passes only when SESE_NEXT_SETTLEMENT_DATE <= tdTransactiondate <=
               // SESE_CUR_SETTLEMENT_DATE. A date equal to either bound is accepted, and only
               // Rows[0] of the settlement data is read.
               if ((Convert.ToDateTime(SettelmentMasterData.Rows[0]["SESE_NEXT_SETTLEMENT_DATE"]) > tdTransactiondate) ||
                        (Convert.ToDateTime(SettelmentMasterData.Rows[0]["SESE_CUR_SETTLEMENT_DATE"]) < tdTransactiondate))
               {
                  // The error text names the contract, position number, book type and next
                  // settlement date, so the failing row can be found in the file.
                  loVelmera.gcErrormessage = loVelmera.Getmessage(248013) +
                                                   System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]) +
                                                   loVelmera.Getmessage(248195) +
                                                   System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]).ToString() +
                                                   loVelmera.Getmessage(248228) +
                                                   System.Convert.ToString(tcCloseoutbooktypecode) +
                                                   loVelmera.Getmessage(248267) +
                                                   System.Convert.ToString(SettelmentMasterData.Rows[0]["SESE_NEXT_SETTLEMENT_DATE"]);
                  if (loVelmera.gcConn.State == ConnectionState.Open)
                  {
                     loVelmera.gcConn.Close();
                  }
                  return false;
               }

               //Assigned the array values
               loListofFirmNumber.Add(loVelmera.gcFirmnumber);
               // Despite its name, this list holds POSI_CONTRACT, and it is bound to
               // loPositioncontractparam. POSI_NUMBER goes into loListofDrgr_ref_number, which is
               // bound to loPositionnumberparam.
               loListofPositionNumber.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]));
               // Every row takes its TIDN_NUMBER and movement number from the same first row of
               // loTransactiondata.
               loListoftransactionnumber.Add(System.Convert.ToDouble(loTransactiondata.Rows[0]["TIDN_NUMBER"]));
               loListofmovementnumber.Add(System.Convert.ToDouble(loTransactiondata.Rows[0][loVelmera.Getmessage(248349)]));
               // The second insert uses this list in place of loListofmovementnumber, so its
               // movement number is always one higher. For example, a movement number of 12 gives
               // 12 for the first insert and 13 for the second.
               loListofmvmtdseq.Add(System.Convert.ToDouble(loTransactiondata.Rows[0][loVelmera.Getmessage(248349)]) + 1);
               loListofcloseouttypecode.Add(tcCloseoutbooktypecode);
               loListofDrgr_ref_number.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]));
               loListoftransactiondate.Add(tdTransactiondate);
               // TIME is bound as the trade id in the first insert, while REFERENCE (the next
               // list) fills that role in the second insert and in the reversal statement.
               loListoftransactiontime.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]));
               loListofreference.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]));
               loListofpschtype.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
               // CLOSE_AT becomes the unit price for both inserts. VOLUME fills both the amount
               // and the gross amount of the first insert, while the second insert takes its gross
               // amount from the column named by Getmessage(248503).
               loListofunitprice.Add(System.Convert.ToDouble(loCloseoutxml.Rows[i]["CLOSE_AT"]));
               loListofpricecode.Add(loVelmera.Getmessage(248467));
               loListofinvpricecode.Add(loVelmera.Getmessage(226579));
               loListoftotamt.Add(System.Convert.ToDouble(loCloseoutxml.Rows[i]["VOLUME"]));
               loListoftotgrossamt.Add(System.Convert.ToDouble(loCloseoutxml.Rows[i]["VOLUME"]));
               loListofinvtotgrossamt.Add(System.Convert.ToDouble(loCloseoutxml.Rows[i][loVelmera.Getmessage(248503)]));
               loListofquotecode.Add(loVelmera.Getmessage(226674));
               loListofstatuscode.Add(loVelmera.Getmessage(52641));
               // Margin and tax amounts are always zero, and the status, collateral type and
               // amount type all share one message value.
               loListofmargeance.Add(0);
               loListofcolateraltype.Add(loVelmera.Getmessage(52641));
               loListoftottaxamt.Add(0);
               loListoftotamttype.Add(loVelmera.Getmessage(52641));
               // The operation type and osi reference sequence come from two different pairs of
               // XML columns, one pair for each insert. A missing column throws an
               // ArgumentException, which lands in the catch block.
               loListofoperationtypecode.Add(System.Convert.ToString(loCloseoutxml.Rows[i][loVelmera.Getmessage(248532)]));
               loListofinvoperationtypecode.Add(System.Convert.ToString(loCloseoutxml.Rows[i][loVelmera.Getmessage(248557)]));
               loListofosirefseqnumber.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i][loVelmera.Getmessage(248582)]));
               loListofinvosirefseqnumber.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i][loVelmera.Getmessage(248611)]));
               // The reference is POSI_NUMBER as text followed by (counter + POSI_NUMBER). With
               // POSI_NUMBER 7 on the first row this gives "7" + "50007" = "750007", and a second
               // row with POSI_NUMBER 7 gives "750008", so repeated positions still get distinct
               // references.
               loListofdrgrreference.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_NUMBER"]) +
                                         (ldDrgrreferencenumber + System.Convert.ToDouble(loCloseoutxml.Rows[i]["POSI_NUMBER"])).ToString());
               loListofmargeancereference.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_NUMBER"]) +
                                              (ldMargencerefnumber + System.Convert.ToDouble(loCloseoutxml.Rows[i]["POSI_NUMBER"])).ToString());
               loListofdrgrreferencetype.Add(loVelmera.Getmessage(248640));
               loListofmargeancereferencetype.Add(loVelmera.Getmessage(248640));
               loListofcontract.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]));
               loListofclosebooktype.Add(tcCloseoutbooktypecode);
               loListoforirefnumber.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]));

               // These increments must come after the references are built, so the first row uses
               // the starting value of 50000.
               ldDrgrreferencenumber++;
               ldMargencerefnumber++;

               // The comparison is case-sensitive, so a lowercase book type code such as "dfmk"
               // falls through to "BU".
               if ((tcCloseoutbooktypecode == "DFMK") || (tcCloseoutbooktypecode == "CFMK") ||
                    (tcCloseoutbooktypecode == "CFTY"))
               {
                  lcInverseinddcode = "CI";
               }
               else
               {
                  lcInverseinddcode = "BU";
               }
               //Generate inverse entries
               if (loListofCheckDuplicateCont.IndexOf((System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]) +
                                                      "_" + tcCloseoutbooktypecode + "_" +
                                                      System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) + "_" +
                                                      System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]).ToString())) < 0)
               {
                  // The key is contract_book_bscd_position, so repeated rows for the same position
                  // and side add only one entry to the four Inv lists below, and those lists stay
                  // in step with each other.
                  loListofCheckDuplicateCont.Add((System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]) +
                                                      "_" + tcCloseoutbooktypecode + "_" +
                                                      System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) + "_" +
                                                      System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]).ToString()));
                  loListofInvCont.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]));
                  loListofInvBook.Add(tcCloseoutbooktypecode);
                  loListofInvBSCD.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
                  loListofInvOri.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]));
               }

               // REFERENCE keys and TIME keys go into the same check list. A TIME value equal to
               // an earlier REFERENCE value with the same indicator is therefore treated as
               // already present, and it is not added a second time.
               if (loListofCheckDuplicateTid.IndexOf(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]) +
                                                      "_" + lcInverseinddcode) < 0)
               {
                  loListofCheckDuplicateTid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]) +
                                                      "_" + lcInverseinddcode);
                  loListofInvdTradeid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]));
                  loListofInvdIf.Add(lcInverseinddcode);
               }

               // The TIME value is also collected as a trade id, so each row can contribute up to
               // two entries to loListofInvdTradeid.
               if (loListofCheckDuplicateTid.IndexOf(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]) +
                                                      "_" + lcInverseinddcode) < 0)
               {
                  loListofCheckDuplicateTid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]) +
                                                      "_" + lcInverseinddcode);
                  loListofInvdTradeid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]));
                  loListofInvdIf.Add(lcInverseinddcode);
               }

               // This works like the trade-id keys above, with BSCD added to the key. The same
               // reference on a different side counts as a separate entry, and the three
               // BSCD-aware lists stay aligned.
               if (loListofCheckDuplicateBscdTid.IndexOf(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]) +
                                                      "_" + System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) +
                                                      "_" + lcInverseinddcode) < 0)
               {
                  loListofCheckDuplicateBscdTid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]) +
                                                      "_" + System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) +
                                                      "_" + lcInverseinddcode);
                  loListofInvdBscdTradeid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["REFERENCE"]));
                  loListofInvdBscdIf.Add(lcInverseinddcode);
                  loListofInvdBSCD.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
               }

               if (loListofCheckDuplicateBscdTid.IndexOf(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]) +
                                                      "_" + System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) +
                                                      "_" + lcInverseinddcode) < 0)
               {
                  loListofCheckDuplicateBscdTid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]) +
                                                      "_" + System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]) +
                                                      "_" + lcInverseinddcode);
                  loListofInvdBscdTradeid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["TIME"]));
                  loListofInvdBscdIf.Add(lcInverseinddcode);
                  loListofInvdBSCD.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
               }

               // The key uses the same four fields as loListofCheckDuplicateCont in a different
               // order. Both lists therefore normally gain entries on the same rows, and they feed
               // two separate updates further down.
               if (loListofCheckDuplicatePtid.IndexOf(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]) +  
                                                      "_" + System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]).ToString() +
                                                      "_" + tcCloseoutbooktypecode + "_" +
                                                      System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"])) < 0)
               {
                  loListofCheckDuplicatePtid.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]) +
                                                   "_" + System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]).ToString() +
                                                   "_" + tcCloseoutbooktypecode + "_" +
                                                   System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
                  loListofInvPtidContNumber.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["POSI_CONTRACT"]));
                  loListofInvPtidNumber.Add(System.Convert.ToInt32(loCloseoutxml.Rows[i]["POSI_NUMBER"]));
                  loListofInvPtidbookTypeCode.Add(tcCloseoutbooktypecode);
                  loListofInvPtidtype.Add(System.Convert.ToString(loCloseoutxml.Rows[i]["BSCD"]));
               }

            }//end for loop

            // Parameter names come from message text. With BindByName set, they must match the
            // placeholder names in the assembled SQL, and the order in which parameters are added
            // does not matter.
            loFirmnumberparam = new OracleParameter(loVelmera.Getmessage(248681), OracleDbType.Char, 10, ParameterDirection.Input);
            loTransactionnumberparam = new OracleParameter(loVelmera.Getmessage(248708), OracleDbType.Double, 1, ParameterDirection.Input);
            loMovementnumberparam = new OracleParameter(loVelmera.Getmessage(248737), OracleDbType.Double, 1, ParameterDirection.Input);
            loPositioncontractparam = new OracleParameter(loVelmera.Getmessage(223003), OracleDbType.Char, 4, ParameterDirection.Input);
            loPositionnumberparam = new OracleParameter(loVelmera.Getmessage(223057), OracleDbType.Int32, 1, ParameterDirection.Input);
            loBooktypeparam = new OracleParameter(loVelmera.Getmessage(223026), OracleDbType.Char, 2, ParameterDirection.Input);
            // Parameters built without an explicit direction default to Input.
            loTransactiondateparam = new OracleParameter(loVelmera.Getmessage(248760), OracleDbType.Date);
            loBscdparam = new OracleParameter(loVelmera.Getmessage(223076), OracleDbType.Char, 10, ParameterDirection.Input);
            loTradeidparam = new OracleParameter(loVelmera.Getmessage(223101), OracleDbType.Char, 10, ParameterDirection.Input);
            loUnitpriceparam = new OracleParameter(loVelmera.Getmessage(248783), OracleDbType.Double);
            loPricecodeparam = new OracleParameter(loVelmera.Getmessage(248806), OracleDbType.Char, 1, ParameterDirection.Input);
            loTotamtparam = new OracleParameter(loVelmera.Getmessage(248827), OracleDbType.Double, 1, ParameterDirection.Input);
            loGrossamtparam = new OracleParameter(loVelmera.Getmessage(248854), OracleDbType.Double, 1, ParameterDirection.Input);
            loQuotecodeparam = new OracleParameter(loVelmera.Getmessage(248879), OracleDbType.Char, 2, ParameterDirection.Input);
            loStatuscodeparam = new OracleParameter(loVelmera.Getmessage(248904), OracleDbType.Char, 5, ParameterDirection.Input);
            loMargeanceparam = new OracleParameter(loVelmera.Getmessage(248927), OracleDbType.Double, 1, ParameterDirection.Input);
            loColateraltypeparam = new OracleParameter(loVelmera.Getmessage(248952), OracleDbType.Char, 2, ParameterDirection.Input);
            loTottaxamtparam = new OracleParameter(loVelmera.Getmessage(248979), OracleDbType.Double, 1, ParameterDirection.Input);
            loTotamttypeparam = new OracleParameter(loVelmera.Getmessage(249008), OracleDbType.Char, 2, ParameterDirection.Input);
            loOperationtypeparam = new OracleParameter(loVelmera.Getmessage(249035), OracleDbType.Char, 10, ParameterDirection.Input);
            loOsirefseqparam = new OracleParameter(loVelmera.Getmessage(249062), OracleDbType.Int32, 1, ParameterDirection.Input);
            // Created without a size; it is only bound in the first of the two trade-id updates
            // below.
            loInverseindicatorparam = new OracleParameter(loVelmera.Getmessage(249091), OracleDbType.Char);
            loContractparam = new OracleParameter(loVelmera.Getmessage(249112), OracleDbType.Char, 4, ParameterDirection.Input);
            loOrirefnumberparam = new OracleParameter(loVelmera.Getmessage(249145), OracleDbType.Int32, 1, ParameterDirection.Input);
            loClosebooktypeparam = new OracleParameter(loVelmera.Getmessage(249174), OracleDbType.Char, 2, ParameterDirection.Input);

            lcQuery = string.Empty;
            // The first insert statement is built from eight message fragments. Six of them are
            // shared with the second insert, which swaps in different middle and closing
            // fragments.
            lcQuery = loVelmera.Getmessage(249215);
            lcQuery = lcQuery + loVelmera.Getmessage(249355);
            lcQuery = lcQuery + loVelmera.Getmessage(249482);
            lcQuery = lcQuery + loVelmera.Getmessage(249622);
            lcQuery = lcQuery + loVelmera.Getmessage(249790);
            lcQuery = lcQuery + loVelmera.Getmessage(249936);
            lcQuery = lcQuery + loVelmera.Getmessage(250130);
            lcQuery = lcQuery + loVelmera.Getmessage(250300);
            oCommandtemp.CommandText = lcQuery;
            oCommandtemp.CommandType = CommandType.Text;
            oCommandtemp.BindByName = true;
            // Every bound array must have this many elements. Convert.ToInt16 throws an
            // OverflowException above 32767 rows, which sends a very large file to the catch block
            // before any write.
            oCommandtemp.ArrayBindCount = Convert.ToInt16(loListofFirmNumber.Count());
            loFirmnumberparam.Value = loListofFirmNumber.ToArray();
            loTransactionnumberparam.Value = loListoftransactionnumber.ToArray();
            loMovementnumberparam.Value = loListofmovementnumber.ToArray();
            loPositioncontractparam.Value = loListofPositionNumber.ToArray();
            loPositionnumberparam.Value = loListofDrgr_ref_number.ToArray();
            loBooktypeparam.Value = loListofcloseouttypecode.ToArray();
            loTransactiondateparam.Value = loListoftransactiondate.ToArray();
            loBscdparam.Value = loListofpschtype.ToArray();
            loTradeidparam.Value = loListoftransactiontime.ToArray();
            loUnitpriceparam.Value = loListofunitprice.ToArray();
            loPricecodeparam.Value = loListofpricecode.ToArray();
            loTotamtparam.Value = loListoftotamt.ToArray();
            loGrossamtparam.Value = loListoftotgrossamt.ToArray();
            loQuotecodeparam.Value = loListofquotecode.ToArray();
            loStatuscodeparam.Value = loListofstatuscode.ToArray();
            loMargeanceparam.Value = loListofmargeance.ToArray();
            loColateraltypeparam.Value = loListofcolateraltype.ToArray();
            loTottaxamtparam.Value = loListoftottaxamt.ToArray();
            loTotamttypeparam.Value = loListoftotamttype.ToArray();
            loOperationtypeparam.Value = loListofoperationtypecode.ToArray();
            loOsirefseqparam.Value = loListofosirefseqnumber.ToArray();
            loContractparam.Value = loListofcontract.ToArray();
            loOrirefnumberparam.Value = loListoforirefnumber.ToArray();
            loClosebooktypeparam.Value = loListofclosebooktype.ToArray();
            // Clearing the collection before re-adding lets the same parameter objects be reused
            // with new arrays for each statement.
            oCommandtemp.Parameters.Clear();
            oCommandtemp.Parameters.Add(loFirmnumberparam);
            oCommandtemp.Parameters.Add(loTransactionnumberparam);
            oCommandtemp.Parameters.Add(loMovementnumberparam);
            oCommandtemp.Parameters.Add(loPositioncontractparam);
            oCommandtemp.Parameters.Add(loPositionnumberparam);
            oCommandtemp.Parameters.Add(loBooktypeparam);
            oCommandtemp.Parameters.Add(loTransactiondateparam);
            oCommandtemp.Parameters.Add(loBscdparam);
            oCommandtemp.Parameters.Add(loTradeidparam);
            oCommandtemp.Parameters.Add(loUnitpriceparam);
            oCommandtemp.Parameters.Add(loPricecodeparam);
            oCommandtemp.Parameters.Add(loTotamtparam);
            oCommandtemp.Parameters.Add(loGrossamtparam);
            oCommandtemp.Parameters.Add(loQuotecodeparam);
            oCommandtemp.Parameters.Add(loStatuscodeparam);
            oCommandtemp.Parameters.Add(loMargeanceparam);
            oCommandtemp.Parameters.Add(loColateraltypeparam);
            oCommandtemp.Parameters.Add(loTottaxamtparam);
            oCommandtemp.Parameters.Add(loTotamttypeparam);
            oCommandtemp.Parameters.Add(loOperationtypeparam);
            oCommandtemp.Parameters.Add(loOsirefseqparam);
            oCommandtemp.Parameters.Add(loContractparam);
            oCommandtemp.Parameters.Add(loClosebooktypeparam);
            oCommandtemp.Parameters.Add(loOrirefnumberparam);
            // Everything executed on gcConn from here on is committed together at the end, or
            // rolled back in the catch block.
            oMastertrans = loVelmera.gcConn.BeginTransaction();
            // A single round trip inserts one row per XML entry.
            int iExcfetcount = oCommandtemp.ExecuteNonQuery();

            //Now handling the Double Spot and Double Forward
            lcQuery = string.Empty;
            // The second insert reuses the same parameter objects. It rebinds only the values that
            // differ from the first insert: the movement number plus one, REFERENCE as the trade
            // id, the inverse price code, the alternate gross amount, and the inverse operation
            // type and osi sequence.
            lcQuery = loVelmera.Getmessage(249215);
            lcQuery = lcQuery + loVelmera.Getmessage(249355);
            lcQuery = lcQuery + loVelmera.Getmessage(250502);
            lcQuery = lcQuery + loVelmera.Getmessage(250664);
            lcQuery = lcQuery + loVelmera.Getmessage(249790);
            lcQuery = lcQuery + loVelmera.Getmessage(249936);
            lcQuery = lcQuery + loVelmera.Getmessage(250130);
            lcQuery = lcQuery + loVelmera.Getmessage(250810);
            oCommandtemp.CommandText = lcQuery;
            oCommandtemp.CommandType = CommandType.Text;
            oCommandtemp.BindByName = true;
            oCommandtemp.ArrayBindCount = Convert.ToInt16(loListofFirmNumber.Count());
            loFirmnumberparam.Value = loListofFirmNumber.ToArray();
            loTransactionnumberparam.Value = loListoftransactionnumber.ToArray();
            loMovementnumberparam.Value = loListofmvmtdseq.ToArray();
            loPositioncontractparam.Value = loListofPositionNumber.ToArray();
            loPositionnumberparam.Value = loListofDrgr_ref_number.ToArray();
            loBooktypeparam.Value = loListofcloseouttypecode.ToArray();
            loTransactiondateparam.Value = loListoftransactiondate.ToArray();
            loBscdparam.Value = loListofpschtype.ToArray();
            // loTradeidparam keeps this REFERENCE array after the insert, and the reversal
            // statement below relies on that leftover value instead of setting it again.
            loTradeidparam.Value = loListofreference.ToArray();
            loUnitpriceparam.Value = loListofunitprice.ToArray();
            loPricecodeparam.Value = loListofinvpricecode.ToArray();
            loTotamtparam.Value = loListoftotamt.ToArray();
            loGrossamtparam.Value = loListofinvtotgrossamt.ToArray();
            loQuotecodeparam.Value = loListofquotecode.ToArray();
            loStatuscodeparam.Value = loListofstatuscode.ToArray();
            loMargeanceparam.Value = loListofmargeance.ToArray();
            loColateraltypeparam.Value = loListofcolateraltype.ToArray();
            loTottaxamtparam.Value = loListoftottaxamt.ToArray();
            loTotamttypeparam.Value = loListoftotamttype.ToArray();
            loOperationtypeparam.Value = loListofinvoperationtypecode.ToArray();
            loOsirefseqparam.Value = loListofinvosirefseqnumber.ToArray();
            loContractparam.Value = loListofcontract.ToArray();
            loOrirefnumberparam.Value = loListoforirefnumber.ToArray();
            loClosebooktypeparam.Value = loListofclosebooktype.ToArray();
            oCommandtemp.Parameters.Clear();
            oCommandtemp.Parameters.Add(loFirmnumberparam);
            oCommandtemp.Parameters.Add(loTransactionnumberparam);
            oCommandtemp.Parameters.Add(loMovementnumberparam);
            oCommandtemp.Parameters.Add(loPositioncontractparam);
            oCommandtemp.Parameters.Add(loPositionnumberparam);
            oCommandtemp.Parameters.Add(loBooktypeparam);
            oCommandtemp.Parameters.Add(loTransactiondateparam);
            oCommandtemp.Parameters.Add(loBscdparam);
            oCommandtemp.Parameters.Add(loTradeidparam);
            oCommandtemp.Parameters.Add(loUnitpriceparam);
            oCommandtemp.Parameters.Add(loPricecodeparam);
            oCommandtemp.Parameters.Add(loTotamtparam);
            oCommandtemp.Parameters.Add(loGrossamtparam);
            oCommandtemp.Parameters.Add(loQuotecodeparam);
            oCommandtemp.Parameters.Add(loStatuscodeparam);
            oCommandtemp.Parameters.Add(loMargeanceparam);
            oCommandtemp.Parameters.Add(loColateraltypeparam);
            oCommandtemp.Parameters.Add(loTottaxamtparam);
            oCommandtemp.Parameters.Add(loTotamttypeparam);
            oCommandtemp.Parameters.Add(loOperationtypeparam);
            oCommandtemp.Parameters.Add(loOsirefseqparam);
            oCommandtemp.Parameters.Add(loContractparam);
            oCommandtemp.Parameters.Add(loClosebooktypeparam);
            oCommandtemp.Parameters.Add(loOrirefnumberparam);
            // The bind count and the per-row lists are unchanged from the first insert, so both
            // inserts cover exactly the same XML rows in the same order.
            iExcfetcount = oCommandtemp.ExecuteNonQuery();

            //********* Handling Double Spot and Double Forward Reversal ***********
            lcQuery = string.Empty;
            // The reversal is bound per XML row like the inserts. Apart from the four new
            // reference parameters, every value comes from what the parameter objects still hold
            // after the second insert, such as the transaction numbers and the REFERENCE trade
            // ids.
            lcQuery = loVelmera.Getmessage(251014);
            lcQuery = lcQuery + loVelmera.Getmessage(251188);
            lcQuery = lcQuery + loVelmera.Getmessage(251480);
            lcQuery = lcQuery + loVelmera.Getmessage(251636);
            oCommandtemp.CommandText = lcQuery;
            oCommandtemp.CommandType = CommandType.Text;
            oCommandtemp.BindByName = true;
            oCommandtemp.ArrayBindCount = Convert.ToInt16(loListofFirmNumber.Count());

            // These four are created only now because only the reversal statement uses them. Their
            // arrays were filled one per row in the loop, so they match the unchanged bind count.
            loDrgrreferenceparam = new OracleParameter(loVelmera.Getmessage(251904), OracleDbType.Char, 20, ParameterDirection.Input);
            loMargeancereferenceparam = new OracleParameter(loVelmera.Getmessage(251933), OracleDbType.Char, 16, ParameterDirection.Input);
            loDrgrreferencetypeparam = new OracleParameter(loVelmera.Getmessage(251962), OracleDbType.Char, 8, ParameterDirection.Input);
            loMargeancereferencetypeparam = new OracleParameter(loVelmera.Getmessage(251987), OracleDbType.Char, 8, ParameterDirection.Input);
            loDrgrreferenceparam.Value = loListofdrgrreference.ToArray();
            loDrgrreferencetypeparam.Value = loListofdrgrreferencetype.ToArray();
            loMargeancereferenceparam.Value = loListofmargeancereference.ToArray();
            loMargeancereferencetypeparam.Value = loListofmargeancereferencetype.ToArray();
            oCommandtemp.Parameters.Clear();
            oCommandtemp.Parameters.Add(loFirmnumberparam);
            oCommandtemp.Parameters.Add(loTransactionnumberparam);
            oCommandtemp.Parameters.Add(loPositioncontractparam);
            oCommandtemp.Parameters.Add(loBooktypeparam);
            oCommandtemp.Parameters.Add(loPositionnumberparam);
            oCommandtemp.Parameters.Add(loDrgrreferenceparam);
            oCommandtemp.Parameters.Add(loMargeancereferenceparam);
            oCommandtemp.Parameters.Add(loDrgrreferencetypeparam);
            oCommandtemp.Parameters.Add(loMargeancereferencetypeparam);
            oCommandtemp.Parameters.Add(loTradeidparam);
            oCommandtemp.Parameters.Add(loContractparam);
            oCommandtemp.Parameters.Add(loClosebooktypeparam);
            oCommandtemp.Parameters.Add(loOrirefnumberparam);
            oCommandtemp.ExecuteNonQuery();

            // The bind count switches to the number of distinct trade-id and indicator pairs, so
            // each entry runs once no matter how many XML rows produced it. The firm number is
            // inlined as a literal with its quotes doubled, rather than bound.
            if (loListofInvdTradeid.Count > 0)
            {
                lcQuery = loVelmera.Getmessage(252012);
                lcQuery = lcQuery + loVelmera.Getmessage(252071) + (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(252104);
                lcQuery = lcQuery + loVelmera.Getmessage(252276);
                lcQuery = lcQuery + loVelmera.Getmessage(252474);
                lcQuery = lcQuery + loVelmera.Getmessage(252523);
                lcQuery = lcQuery + loVelmera.Getmessage(252546);
                lcQuery = lcQuery + loVelmera.Getmessage(252659);
                lcQuery = lcQuery + loVelmera.Getmessage(252682);
                oCommandtemp.CommandText = lcQuery;
                // BindByName remains true from the earlier statements, because only the text,
                // count and parameters are reset here.
                oCommandtemp.ArrayBindCount = loListofInvdTradeid.Count();
                oCommandtemp.Parameters.Clear();
                loTradeidparam.Value = loListofInvdTradeid.ToArray();
                loInverseindicatorparam.Value = loListofInvdIf.ToArray();
                oCommandtemp.Parameters.Add(loTradeidparam);
                oCommandtemp.Parameters.Add(loInverseindicatorparam);
                iExcfetcount = oCommandtemp.ExecuteNonQuery();
            }

            // This does the same per-trade-id update with BSCD added. It runs once per distinct
            // reference or time, side and indicator combination collected in the loop.
            if (loListofInvdBscdTradeid.Count > 0)
            {
                lcQuery = loVelmera.Getmessage(252797);
                lcQuery = lcQuery + loVelmera.Getmessage(252866) + (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(252901);
                lcQuery = lcQuery + loVelmera.Getmessage(253125);
                lcQuery = lcQuery + loVelmera.Getmessage(252474);
                lcQuery = lcQuery + loVelmera.Getmessage(252523);
                lcQuery = lcQuery + loVelmera.Getmessage(253387);
                lcQuery = lcQuery + loVelmera.Getmessage(252659);
                lcQuery = lcQuery + loVelmera.Getmessage(253496);
                oCommandtemp.CommandText = lcQuery;
                oCommandtemp.ArrayBindCount = loListofInvdBscdTradeid.Count();
                oCommandtemp.Parameters.Clear();
                loTradeidparam.Value = loListofInvdBscdTradeid.ToArray();
                // loBscdparam is overwritten with the de-duplicated side list. The blocks that
                // follow overwrite it again, so its earlier per-row values are gone from this
                // point on.
                loBscdparam.Value = loListofInvdBSCD.ToArray();
                loInverseindicatorparam.Value = loListofInvdBscdIf.ToArray();
                oCommandtemp.Parameters.Add(loTradeidparam);
                oCommandtemp.Parameters.Add(loBscdparam);
                oCommandtemp.Parameters.Add(loInverseindicatorparam);
                iExcfetcount = oCommandtemp.ExecuteNonQuery();
            }

            //********* Handling of IA and IB from CLOSE OUT TOOL
            if (loListofInvCont.Count() > 0)
            {
                // Runs once per distinct contract, book type, side and position combination, using
                // the parallel loListofInv lists filled in the loop.
                lcQuery = loVelmera.Getmessage(253628);
                lcQuery = lcQuery + loVelmera.Getmessage(252071) + (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(253673);
                lcQuery = lcQuery + loVelmera.Getmessage(253760);
                lcQuery = lcQuery + loVelmera.Getmessage(253960);
                lcQuery = lcQuery + loVelmera.Getmessage(252474);
                lcQuery = lcQuery + loVelmera.Getmessage(252523);
                lcQuery = lcQuery + loVelmera.Getmessage(254256);
                lcQuery = lcQuery + loVelmera.Getmessage(252659);
                lcQuery = lcQuery + loVelmera.Getmessage(254390);
                oCommandtemp.CommandText = lcQuery;
                // The four arrays bound below come from lists that were appended together, so they
                // all match this count.
                oCommandtemp.ArrayBindCount = loListofInvCont.Count();
                oCommandtemp.Parameters.Clear();
                loPositioncontractparam.Value = loListofInvCont.ToArray();
                loPositionnumberparam.Value = loListofInvOri.ToArray();
                loBooktypeparam.Value = loListofInvBook.ToArray();
                loBscdparam.Value = loListofInvBSCD.ToArray();
                oCommandtemp.Parameters.Add(loPositioncontractparam);
                oCommandtemp.Parameters.Add(loBooktypeparam);
                oCommandtemp.Parameters.Add(loPositionnumberparam);
                oCommandtemp.Parameters.Add(loBscdparam);
                iExcfetcount = oCommandtemp.ExecuteNonQuery();
            }

            // This is a second position-level update over the same distinct keys. It uses its own
            // statement fragments but the same four parameter objects.
            if (loListofInvPtidContNumber.Count > 0)
            {
                lcQuery = loVelmera.Getmessage(254546);
                lcQuery = lcQuery + loVelmera.Getmessage(252071) + (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''") + loVelmera.Getmessage(253673);
                lcQuery = lcQuery + loVelmera.Getmessage(254593);
                lcQuery = lcQuery + loVelmera.Getmessage(254795);
                lcQuery = lcQuery + loVelmera.Getmessage(252474);
                lcQuery = lcQuery + loVelmera.Getmessage(252523);
                lcQuery = lcQuery + loVelmera.Getmessage(255093);
                lcQuery = lcQuery + loVelmera.Getmessage(252659);
                lcQuery = lcQuery + loVelmera.Getmessage(255204);
                oCommandtemp.CommandText = lcQuery;
                // Counting loListofInvPtidtype is equivalent to counting
                // loListofInvPtidContNumber, because the loop always appends to both together.
                oCommandtemp.ArrayBindCount = loListofInvPtidtype.Count();
                oCommandtemp.Parameters.Clear();
                loPositioncontractparam.Value = loListofInvPtidContNumber.ToArray();
                loPositionnumberparam.Value = loListofInvPtidNumber.ToArray();
                loBooktypeparam.Value = loListofInvPtidbookTypeCode.ToArray();
                loBscdparam.Value = loListofInvPtidtype.ToArray();
                oCommandtemp.Parameters.Add(loPositioncontractparam);
                oCommandtemp.Parameters.Add(loBooktypeparam);
                oCommandtemp.Parameters.Add(loPositionnumberparam);
                oCommandtemp.Parameters.Add(loBscdparam);
                iExcfetcount = oCommandtemp.ExecuteNonQuery();
            }

            // At this point oMastertrans has been assigned by BeginTransaction, so the commit
            // always runs. The null check only guards the call.
            if (oMastertrans != null)
            {
               oMastertrans.Commit();
            }
            // The connection is deliberately left open on success, unlike every false return.
            loVelmera.gcErrormessage = loVelmera.Getmessage(255358); //Processed Sucessfully
            return true;
         }
         catch (Exception e)
         {
            // Pulls the text that follows the first "line " in the stack trace, so the stored
            // message can show where the exception was raised.
            string stackLineColumn = string.Empty;
            if (Regex.IsMatch(e.StackTrace,@"(line [0-9]+)"))
            {
               if (Regex.Match(e.StackTrace, @"(line [0-9]+)").Index > 0)
               {
                  stackLineColumn = Convert.ToString(e.StackTrace.Substring(e.StackTrace.IndexOf(("line"), 0) + 5));
               }
            }

            // The message written here replaces any earlier status text, so the caller sees the
            // exception message, the method name and the extracted location.
            loVelmera.gcErrormessage = "Error : " + e.Message + System.Environment.NewLine + "Function Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line : " + stackLineColumn;
            // The failing lcQuery is logged as well. Because lcQuery is reassigned before each
            // statement, it holds the text of whichever statement was current when the exception
            // occurred.
            loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loVelmera.gcErrormessage, "", loVelmera.Getmessage(52641), lcQuery);
            // Rollback only happens when the failure occurred after the inserts began; earlier
            // failures leave oMastertrans null.
            if (oMastertrans != null)
            {
               oMastertrans.Rollback();
            }
            // Closing here matches the validation failure paths, so every false return leaves
            // gcConn closed when it was open.
            if (loVelmera.gcConn.State == ConnectionState.Open)
            {
               loVelmera.gcConn.Close();
            }
            return false;
         }
      }
   }
}
