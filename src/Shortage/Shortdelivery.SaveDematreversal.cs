/*
 * Reverses balance postings read from an XML file by writing debit and credit rows to the database
 * in one array-bound command inside a transaction. The method first checks the connection, the
 * process bitness, the client record for the internal code, the file, and a count query on the
 * chosen exchange, book type and settlement values. Any failed check stops the run and leaves its
 * message in loVelmera.gcErrormessage. Each XML row with a positive val1 and a listed market flag
 * becomes two entries, or four when its clearing mode is PBIN. The entries are held in twenty
 * parallel lists that are bound as column arrays. SQL text and parameter names come from
 * gfCheckError lookups.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using Velmera;
using System.Diagnostics;
using System.Data;
using LdAddon;
using Globalcc;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
namespace Shortage
{
    public partial class Shortdelivery
    {
        /// <summary>
        /// Returns the gfCheckError(273626) text on success, even when no XML row qualifies and
        /// nothing is written. Returns null on failure, with the reason in
        /// loVelmera.gcErrormessage. tcRevExchange, tcReverseBooktype and tnRevSettlement are comma
        /// lists read by position, so entry i of each list belongs with entry i of the others.
        /// </summary>
        public string SaveDematreversal(Velmera.ldclasslibrary loVelmera, string tcXmlFilename, DateTime tdTransactiondate, string tcInternalcode, LdAddon.ldclasslibrary loldAddon, string tcRevExchange, string tcReverseBooktype, string tnRevSettlement)
        {
            // Declared before the try so the catch can roll back, and the finally can dispose,
            // only when a transaction was actually started.
            OracleTransaction txnMrktBalInsert = null;
            // Created before any check runs. The finally disposes it on every exit, including the
            // early returns inside the try.
            OracleCommand cmdMrktBalInsert = loVelmera.gcConn.CreateCommand();
            string lcSql;
            DataTable lDtXml = new DataTable();
            // List Array
            List<string> Mktflag = new List<string>();
            // Each list holds one value per output entry. Every entry adds to all twenty lists in
            // the same step, so their counts stay equal. The insert binds each list as an array of
            // Mktflag.Count elements, so all of them must keep that length.
            List<string> Mktseries = new List<string>();
            List<long> Deductiondays = new List<long>();
            List<long> ldclamt = new List<long>();
            List<long> lddcamt = new List<long>();
            List<long> settno = new List<long>();
            List<string> Credittype = new List<string>();
            List<string> clientcode = new List<string>();
            List<string> Narration = new List<string>();
            List<double> Creditvalue = new List<double>();
            List<double> Debitvalue = new List<double>();
            List<string> scheckprevdate = new List<string>();
            List<string> scheckTodate = new List<string>();
            List<string> drcr = new List<string>();
            List<string> laargu1 = new List<string>();
            List<string> argu2 = new List<string>();
            List<string> transferFlag = new List<string>();
            List<string> Conclient_code = new List<string>();
            List<int> argu3 = new List<int>();
            List<int> argu4 = new List<int>();

            // This text is spliced into the final clause of the market balance SQL built below,
            // next to the transaction date.
            string insMbal = gfCheckError(271263);
            //oracle parameters
            OracleParameter oraLdclamt = new OracleParameter(gfCheckError(248708), OracleDbType.NChar);
            OracleParameter oraSettno = new OracleParameter(gfCheckError(271284), OracleDbType.NChar);
            OracleParameter oraLddcamt = new OracleParameter(gfCheckError(248737), OracleDbType.NChar);
            OracleParameter oraMktflag = new OracleParameter(gfCheckError(271311), OracleDbType.NChar);
            OracleParameter oraSeriesp = new OracleParameter(gfCheckError(223026), OracleDbType.Char);
            OracleParameter oraDays = new OracleParameter(gfCheckError(271334), OracleDbType.NChar);
            OracleParameter oraCrtype = new OracleParameter(gfCheckError(223076), OracleDbType.Char);
            OracleParameter oraClicode = new OracleParameter(gfCheckError(223101), OracleDbType.Char);
            OracleParameter oraNarration = new OracleParameter(gfCheckError(271361), OracleDbType.Char);
            OracleParameter oraCrval = new OracleParameter(gfCheckError(271384), OracleDbType.NChar);
            OracleParameter oraDrVal = new OracleParameter(gfCheckError(271405), OracleDbType.NChar);
            OracleParameter oraPrevdate = new OracleParameter(gfCheckError(271426), OracleDbType.Char);
            OracleParameter oraTodate = new OracleParameter(gfCheckError(271451), OracleDbType.Char);
            OracleParameter oraArgu1 = new OracleParameter(gfCheckError(271472), OracleDbType.Char);
            OracleParameter oraArgu2 = new OracleParameter(gfCheckError(271472), OracleDbType.Char);
            OracleParameter oraArgu4 = new OracleParameter(gfCheckError(271505), OracleDbType.NChar);
            OracleParameter oraArgu3 = new OracleParameter(gfCheckError(249062), OracleDbType.NChar);
            OracleParameter oraConClicode = new OracleParameter(gfCheckError(271540), OracleDbType.Char);
            OracleParameter oraTrfflag = new OracleParameter(gfCheckError(271559), OracleDbType.Char);
            OracleParameter oraDrCR = new OracleParameter(gfCheckError(271584), OracleDbType.Char);

            try
            {
                lcSql = String.Empty;


                #region Input validation and connection check
                // The caller must pass an open connection. This branch returns without closing
                // anything, since nothing is open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = gfCheckError(1);
                    return null;
                }
                // Refuses a 32-bit process on a 64-bit system before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess) //64 bit os init32 errod
                    {
                        loVelmera.gcErrormessage = gfCheckError(205);
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A null or empty internal code stops the run. The code serves both as the user id
                // in the client lookup and as the client code of the debit entries.
                if (string.IsNullOrEmpty(tcInternalcode))
                {
                    loVelmera.gcErrormessage = gfCheckError(270461);
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                DataTable lddclientcheckTable = new DataTable();
                // Quotes in the internal code are doubled before it goes into the filter. Only the
                // first returned row is used later, for its CLIENT_CODE on the debit entries.
                lddclientcheckTable = loldAddon.getClientlisttable(1, 0, "", "", " a.user_id = '" + tcInternalcode.Replace("'", "''") + "'", "", "login_no", loVelmera);
                // getClientlisttable reports through gcErrormessage. The method continues only
                // when that message begins with "10"; otherwise it keeps whatever message the call
                // left. A message shorter than two characters throws here and is handled by the
                // catch.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "10")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // No row for this user id stops the run, with the internal code placed inside the
                // message.
                if (lddclientcheckTable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = gfCheckError(270596) + tcInternalcode + gfCheckError(270627);
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // Checked before File.Exists, so an empty name gets its own message instead of a
                // missing-file one.
                if (string.IsNullOrEmpty(tcXmlFilename))
                {
                    loVelmera.gcErrormessage = gfCheckError(270702);
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (!File.Exists(tcXmlFilename))
                {
                    // The trimmed file name is placed in the message; an existing comment already
                    // notes the meaning.
                    loVelmera.gcErrormessage = gfCheckError(270801) + tcXmlFilename.Trim() + gfCheckError(222787); //File does not exits
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                DataTable lddclientloginCheck = new DataTable();
                // Builds a count query from the firm number and the three reversal lists, all
                // taken from gfCheckError pieces and the arguments.
                lcSql = gfCheckError(270848) + loVelmera.gcFirmnumber + gfCheckError(1179);
                // Each settlement value is parsed as an integer and written back. For example, "
                // 07,9" becomes "7,9". A non-numeric value throws FormatException and ends in the
                // catch. The exchange and book type lists only have their quotes doubled.
                string lcSettlementList = string.Join(",", tnRevSettlement.Split(',').Select(s => Convert.ToInt32(s).ToString()));
                lcSql += gfCheckError(270998) + tcRevExchange.Replace("'", "''") + gfCheckError(271041) + tcReverseBooktype.Replace("'", "''") + gfCheckError(271082) + lcSettlementList;
                lcSql += gfCheckError(271121);
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(lddclientloginCheck);
                // Any nonzero numcount aborts the run before the file is read. The query must
                // return at least one row, since Rows[0] is read without a count check.
                if (Convert.ToInt32(lddclientloginCheck.Rows[0]["numcount"]) != 0)
                {
                    loVelmera.gcErrormessage = gfCheckError(271182);
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                #endregion
                lcSql = string.Empty;
                XmlReadMode lnDsRead;
                // While the file loads into lDtXml, DTDs are rejected and no external resources
                // are resolved. Columns read later by name, such as val1, MKTFLAG, BPTYPE, tran_no
                // and CLEARING_MODE, must exist. Otherwise the lookup throws and lands in the
                // catch.
                using (XmlReader lrXml = XmlReader.Create(tcXmlFilename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    lnDsRead = lDtXml.ReadXml(lrXml);
                }
                // The lists are split without trimming, and the comparison with MKTFLAG is exact.
                // A list "A, B" therefore holds " B", which never equals "B". Settlement values
                // keep their raw text; Convert.ToInt32 accepts surrounding spaces.
                string[] laRevExchange = tcRevExchange.Split(',');
                string[] laReverseBooktype = tcReverseBooktype.Split(',');
                string[] laRevSettlement = tnRevSettlement.Split(',');
                int index = 0;
                #region XML Read
                // Rows are handled in file order, and their entries are appended in that order to
                // every list.
                for (var row1 = 0; row1 < lDtXml.Rows.Count; row1++)
                {
                    // Only positive val1 amounts are posted. Rows with zero or negative amounts
                    // add nothing.
                    if (Convert.ToInt64(lDtXml.Rows[row1]["val1"]) > 0)
                    {
                        index = -1;
                        // Finds the first position of the row's MKTFLAG in the exchange list, and
                        // that position also picks the book type and settlement value. For
                        // example, with exchanges "A,B", book types "X,Y" and settlements "3,5", a
                        // row flagged "B" gives index 1, series "Y" and days 5.
                        for (int i = 0; i < laRevExchange.Length; i++)
                        {
                            if (laRevExchange[i] == Convert.ToString(lDtXml.Rows[row1]["MKTFLAG"]))
                            {
                                index = i;
                                break;
                            }
                        }
                        // A row whose market flag is not in the list is skipped without any
                        // message.
                        if (index < 0)
                        {
                            continue;
                        }
                        //debit
                        Mktflag.Add(laRevExchange[index]);
                        // First entry of the pair: the internal code is the client, and the client
                        // table's CLIENT_CODE is the counter code. val1 goes on the credit side
                        // with DR, argu4 is 12, and the internal code is the transfer flag.
                        Mktseries.Add(laReverseBooktype[index]);
                        Deductiondays.Add(Convert.ToInt32(laRevSettlement[index]));
                        Credittype.Add(lDtXml.Rows[row1]["BPTYPE"].ToString());
                        Narration.Add(lDtXml.Rows[row1]["NARRATION"].ToString());
                        clientcode.Add(tcInternalcode);
                        Conclient_code.Add(lddclientcheckTable.Rows[0]["CLIENT_CODE"].ToString());
                        scheckprevdate.Add(lDtXml.Rows[row1]["FF_DT"].ToString());
                        scheckTodate.Add(lDtXml.Rows[row1]["TF_DT"].ToString());
                        Creditvalue.Add(Convert.ToDouble(lDtXml.Rows[row1]["val1"]));
                        Debitvalue.Add(0.00);
                        drcr.Add("DR");
                        argu4.Add(12);
                        transferFlag.Add(tcInternalcode);
                        // Gives BROKERAGE when TF_DT starts with "BR" under an ordinal,
                        // case-sensitive test, so "BR01" gives BROKERAGE and "br01" gives PAYMENT.
                        // laargu1 and argu2 always get the same value.
                        laargu1.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                        argu2.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                        argu3.Add(Convert.ToInt32(lDtXml.Rows[row1]["tran_no"]));
                        DataTable ldtincr1 = new DataTable();
                        // Runs one lookup query per entry. Its NUM1 feeds ldclamt and settno, and
                        // the column named by gfCheckError(271929) feeds lddcamt. Only the first
                        // result row is read.
                        lcSql = gfCheckError(271714);
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        var fillcount1 = loVelmera.moDataadapter.Fill(ldtincr1);
                        ldclamt.Add(Convert.ToInt64(ldtincr1.Rows[0]["NUM1"]));
                        settno.Add(Convert.ToInt64(ldtincr1.Rows[0]["NUM1"]));
                        lddcamt.Add(Convert.ToInt64(ldtincr1.Rows[0][gfCheckError(271929)]));
                        //Credit

                        Mktflag.Add(laRevExchange[index]);
                        // Second entry: the client and counter codes come from the row's
                        // CONCLIENT_CD and SYSTEM_ACCCODE, and val1 moves to the debit side.
                        Mktseries.Add(laReverseBooktype[index]);
                        Deductiondays.Add(Convert.ToInt32(laRevSettlement[index]));
                        Credittype.Add(lDtXml.Rows[row1]["BPTYPE"].ToString());
                        Narration.Add(lDtXml.Rows[row1]["NARRATION"].ToString());
                        clientcode.Add(Convert.ToString(lDtXml.Rows[row1]["CONCLIENT_CD"]));
                        Conclient_code.Add(Convert.ToString(lDtXml.Rows[row1]["SYSTEM_ACCCODE"]));
                        scheckprevdate.Add(Convert.ToString(lDtXml.Rows[row1]["FF_DT"]));
                        scheckTodate.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]));
                        Creditvalue.Add(0.00);
                        Debitvalue.Add(Convert.ToDouble(lDtXml.Rows[row1]["val1"]));
                        // When FF_DT and TF_DT are both blank, the flag comes from
                        // gfCheckError(226674); otherwise it is DR, like the other entries.
                        drcr.Add(string.IsNullOrWhiteSpace(Convert.ToString(lDtXml.Rows[row1]["FF_DT"])) && string.IsNullOrWhiteSpace(Convert.ToString(lDtXml.Rows[row1]["TF_DT"])) ? gfCheckError(226674) : "DR");
                        argu4.Add(12);
                        transferFlag.Add(tcInternalcode);
                        laargu1.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                        argu2.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                        argu3.Add(Convert.ToInt32(lDtXml.Rows[row1]["tran_no"]));
                        DataTable ldtincr2 = new DataTable();
                        // Runs a different query text from the first entry, and lddcamt takes its
                        // column from this result. ldclamt and settno below read NUM1 from
                        // ldtincr1, so both entries of the pair carry the same value there.
                        lcSql = gfCheckError(271982);
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        fillcount1 = loVelmera.moDataadapter.Fill(ldtincr2);
                        ldclamt.Add(Convert.ToInt64(ldtincr1.Rows[0]["NUM1"]));
                        settno.Add(Convert.ToInt64(ldtincr1.Rows[0]["NUM1"]));
                        lddcamt.Add(Convert.ToInt64(ldtincr2.Rows[0][gfCheckError(271929)]));

                        // The trimmed, case-sensitive PBIN test adds two more entries. For
                        // example, three qualifying rows, one of them PBIN, give 2 + 2 + 4 = 8
                        // array elements.
                        if (Convert.ToString(lDtXml.Rows[row1]["CLEARING_MODE"]).Trim() == "PBIN")
                        {
                            // Third entry: the internal code is the client and SYSTEM_ACCCODE the
                            // counter code. argu4 is 7, the transfer flag is empty, and val1 goes
                            // on the credit side.
                            Mktflag.Add(laRevExchange[index]);
                            Mktseries.Add(laReverseBooktype[index]);
                            Deductiondays.Add(Convert.ToInt32(laRevSettlement[index]));
                            Credittype.Add(lDtXml.Rows[row1]["BPTYPE"].ToString());
                            Narration.Add(Convert.ToString(lDtXml.Rows[row1]["NARRATION"]));
                            clientcode.Add(tcInternalcode);
                            Conclient_code.Add(Convert.ToString(lDtXml.Rows[row1]["SYSTEM_ACCCODE"]));
                            scheckprevdate.Add(Convert.ToString(lDtXml.Rows[row1]["FF_DT"]));
                            scheckTodate.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]));
                            drcr.Add("DR");
                            argu4.Add(7);
                            transferFlag.Add("");
                            Creditvalue.Add(Convert.ToDouble(lDtXml.Rows[row1]["val1"]));
                            Debitvalue.Add(0.00);
                            laargu1.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                            argu2.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                            argu3.Add(Convert.ToInt32(lDtXml.Rows[row1]["tran_no"]));
                            DataTable ldtincr3 = new DataTable();
                            lcSql = gfCheckError(271714);
                            loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                            fillcount1 = loVelmera.moDataadapter.Fill(ldtincr3);
                            ldclamt.Add(Convert.ToInt64(ldtincr3.Rows[0]["NUM1"]));
                            // Both PBIN entries get settno 0, unlike the first pair, which carries
                            // NUM1.
                            settno.Add(0);
                            lddcamt.Add(Convert.ToInt64(ldtincr3.Rows[0][gfCheckError(271929)]));

                            // Fourth entry: CONCLIENT_CD is both the client and the transfer flag,
                            // and argu4 is 8. val1 goes on the debit side, and ldclamt repeats
                            // ldtincr3's NUM1.
                            Mktflag.Add(laRevExchange[index]);
                            Mktseries.Add(laReverseBooktype[index]);
                            Deductiondays.Add(Convert.ToInt32(laRevSettlement[index]));
                            Credittype.Add(lDtXml.Rows[row1]["BPTYPE"].ToString());
                            Narration.Add(Convert.ToString(lDtXml.Rows[row1]["NARRATION"]));
                            clientcode.Add(Convert.ToString(lDtXml.Rows[row1]["CONCLIENT_CD"]));
                            Conclient_code.Add(Convert.ToString(lDtXml.Rows[row1]["SYSTEM_ACCCODE"]));
                            scheckprevdate.Add(Convert.ToString(lDtXml.Rows[row1]["FF_DT"]));
                            scheckTodate.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]));
                            drcr.Add("DR");
                            argu4.Add(8);
                            transferFlag.Add(Convert.ToString(lDtXml.Rows[row1]["CONCLIENT_CD"]));
                            Creditvalue.Add(0.00);
                            Debitvalue.Add(Convert.ToDouble(lDtXml.Rows[row1]["val1"]));
                            laargu1.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                            argu2.Add(Convert.ToString(lDtXml.Rows[row1]["TF_DT"]).StartsWith("BR", StringComparison.Ordinal) ? "BROKERAGE" : "PAYMENT");
                            argu3.Add(Convert.ToInt32(lDtXml.Rows[row1]["tran_no"]));
                            DataTable ldtincr4 = new DataTable();
                            lcSql = gfCheckError(271982);
                            loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                            fillcount1 = loVelmera.moDataadapter.Fill(ldtincr4);
                            ldclamt.Add(Convert.ToInt64(ldtincr3.Rows[0]["NUM1"]));
                            settno.Add(0);
                            lddcamt.Add(Convert.ToInt64(ldtincr4.Rows[0][gfCheckError(271929)]));
                        }
                    }
                }
                #endregion
                // With no entries, no command runs and no transaction begins, yet the method still
                // returns the success text.
                if (Mktflag.Count() > 0)
                {
                    #region Query for market balance
                    // Assembles the insert text from gfCheckError pieces plus the firm number, the
                    // transaction date and insMbal.
                    lcSql = gfCheckError(272139);
                    lcSql += gfCheckError(272180);
                    lcSql += gfCheckError(272360);
                    lcSql += gfCheckError(272475);
                    lcSql += gfCheckError(272641);
                    lcSql += gfCheckError(272787);
                    lcSql += gfCheckError(272814) + loVelmera.gcFirmnumber + gfCheckError(272839);
                    // The "dd/MMM/yyyy" format takes its month abbreviation from the current
                    // culture, so this text depends on the thread's culture.
                    lcSql += gfCheckError(272987) + tdTransactiondate.ToString("dd/MMM/yyyy") + gfCheckError(273028);
                    lcSql += gfCheckError(273218);
                    lcSql += gfCheckError(273424) + insMbal + gfCheckError(273449) + tdTransactiondate.ToString("dd/MMM/yyyy") + gfCheckError(273589);

                    cmdMrktBalInsert.CommandType = CommandType.Text;
                    cmdMrktBalInsert.CommandText = lcSql;
                    // The transaction begins only after all lookup queries have run, so those
                    // reads fall outside it. Only the array insert is undone by a rollback.
                    txnMrktBalInsert = loVelmera.gcConn.BeginTransaction();
                    cmdMrktBalInsert.Transaction = txnMrktBalInsert;

                    // Binding by name means the Add order below need not follow the SQL.
                    // ArrayBindCount makes a single execution carry Mktflag.Count rows, one for
                    // each array position.
                    cmdMrktBalInsert.BindByName = true;
                    cmdMrktBalInsert.ArrayBindCount = Mktflag.Count();

                    // Clears the parameter collection before the prepared parameters are added.
                    cmdMrktBalInsert.Parameters.Clear();
                    // Each list becomes the array for its parameter. Element k of every array
                    // describes the same entry.
                    oraLdclamt.Value = ldclamt.ToArray();
                    oraLddcamt.Value = lddcamt.ToArray();
                    oraMktflag.Value = Mktflag.ToArray();
                    oraSeriesp.Value = Mktseries.ToArray();
                    oraDays.Value = Deductiondays.ToArray();
                    oraCrtype.Value = Credittype.ToArray();
                    oraNarration.Value = Narration.ToArray();
                    oraClicode.Value = clientcode.ToArray();
                    oraConClicode.Value = Conclient_code.ToArray();
                    oraPrevdate.Value = scheckprevdate.ToArray();
                    oraTodate.Value = scheckTodate.ToArray();
                    oraDrCR.Value = drcr.ToArray();
                    oraCrval.Value = Creditvalue.ToArray();
                    oraDrVal.Value = Debitvalue.ToArray();
                    oraArgu1.Value = laargu1.ToArray();
                    oraArgu2.Value = argu2.ToArray();
                    oraArgu4.Value = argu4.ToArray();
                    oraArgu3.Value = argu3.ToArray();
                    oraSettno.Value = settno.ToArray();
                    oraTrfflag.Value = transferFlag.ToArray();

                    cmdMrktBalInsert.Parameters.Add(oraMktflag);
                    cmdMrktBalInsert.Parameters.Add(oraSeriesp);
                    cmdMrktBalInsert.Parameters.Add(oraDays);
                    cmdMrktBalInsert.Parameters.Add(oraLdclamt);
                    cmdMrktBalInsert.Parameters.Add(oraLddcamt);
                    cmdMrktBalInsert.Parameters.Add(oraCrtype);
                    cmdMrktBalInsert.Parameters.Add(oraClicode);
                    cmdMrktBalInsert.Parameters.Add(oraNarration);
                    cmdMrktBalInsert.Parameters.Add(oraCrval);
                    cmdMrktBalInsert.Parameters.Add(oraDrVal);
                    cmdMrktBalInsert.Parameters.Add(oraPrevdate);
                    cmdMrktBalInsert.Parameters.Add(oraTodate);
                    cmdMrktBalInsert.Parameters.Add(oraDrCR);
                    cmdMrktBalInsert.Parameters.Add(oraArgu1);
                    cmdMrktBalInsert.Parameters.Add(oraArgu2);
                    cmdMrktBalInsert.Parameters.Add(oraTrfflag);
                    cmdMrktBalInsert.Parameters.Add(oraArgu4);
                    cmdMrktBalInsert.Parameters.Add(oraArgu3);
                    cmdMrktBalInsert.Parameters.Add(oraConClicode);
                    cmdMrktBalInsert.Parameters.Add(oraSettno);
                    // If this throws, Commit is skipped and the catch rolls the transaction back.
                    int rowsAffected = cmdMrktBalInsert.ExecuteNonQuery();
                    txnMrktBalInsert.Commit();

                    #endregion
                }
                // Closes the shared connection on success, as each failure branch above does.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return gfCheckError(273626);
            }
            catch (Exception loError)
            {
                int tnline = 0;
                if (Regex.IsMatch(loError.StackTrace, @"line\s+\d+"))
                {
                    if (Regex.Match(loError.StackTrace, @"line\s+\d+").Index > 0)
                    {
                        tnline = Convert.ToInt32(Regex.Match(Regex.Match(loError.StackTrace, @"line\s+\d+").Value, @"\d+").Value);
                    }
                }
                // The message begins with "10#" and adds the exception text, the method name and
                // the extracted line number.
                loVelmera.gcErrormessage = "10#Error in EODGeneration->" + loError.Message + Environment.NewLine + "Error when insert " + MethodBase.GetCurrentMethod().Name + "at line no: " + tnline.ToString();
                // Rolls back only when the transaction was started. Any rollback exception is
                // dropped, so the original error is the one that gets logged.
                if (txnMrktBalInsert != null)
                {
                    try
                    {
                        txnMrktBalInsert.Rollback();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Closes the connection before logging, on this path as on the others.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Logs the method name, stack trace, message and firm, with the user id and login
                // IP address joined into one argument.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress,"");
                return null;
            }
            finally
            {
                // Runs after every exit from the try, including success and the early returns, so
                // the transaction and command are always disposed.
                if (txnMrktBalInsert != null)
                {
                    txnMrktBalInsert.Dispose();
                }
                cmdMrktBalInsert.Dispose();
            }
        }
    }
}
