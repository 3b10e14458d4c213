/*
 * Reads the active setup-parameter row for the current firm and financial year from LDMASTER. It
 * also records an imported file's approval counts and then looks up the next document number for
 * that file. Both methods run on the shared Oracle connection gcConn and the shared adapter field
 * moDataadapter. They report status or failure text through gcErrormessage and pass any exception
 * to WriteToErrorLog along with the SQL being run. The first method needs gcConn already open and
 * closes it before returning once that check passes. The second closes it only when an exception
 * is caught.
 */
namespace Velmera {
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.Reflection;
    using System.Text.RegularExpressions;
    public partial class ldclasslibrary {


        /// <summary>
        /// Returns the setup columns as a DataTable. It returns null when the connection is not
        /// open, when a 32-bit process runs on a 64-bit OS, or on any exception, and gcErrormessage
        /// then holds the reason. gcFirmnumber and gcFinancialyear must be set first, because they
        /// filter the row.
        /// </summary>
        public DataTable getsetupparameterschkrmkr(int tnDatasessionid, int tnAngleselection) {
            var lcSql = string.Empty;
            try {
                // This check comes before the try body does any work, so a closed connection
                // returns null without reaching the catch block and without writing to the error
                // log.
                if (this.gcConn.State != ConnectionState.Open) {
                    gcErrormessage = "Connection failed while retriving User Master table details";
                    return null;
                }
                // On a 64-bit OS a 32-bit process is refused and the connection is closed. On a
                // 32-bit OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem == true) {
                    if (Environment.Is64BitProcess != true) {
                        this.gcErrormessage = "You are trying to login via 32 bit application. Please logon using 64 bit TradeM application. Please contact support@helpdesk.example for details";
                        if (this.gcConn.State == ConnectionState.Open) {
                            this.gcConn.Close();
                        }
                        return null;
                    }
                }
                var loDatatable = new DataTable();
                // TRIM strips leading and trailing spaces from the text code columns, and each
                // alias keeps the result under the source column name, so callers read values by
                // the original names.
                lcSql += "SELECT TRIM(A.LD_INPUT_UPPER_CASE) LD_INPUT_UPPER_CASE,";
                lcSql += "  A.LD_IMPORT_EXPORT_FILES,";
                lcSql += "  TRIM(A.LD_CLIENT_ORDER_ID_FORMAT) LD_CLIENT_ORDER_ID_FORMAT,";
                lcSql += "  TRIM(A.LD_USE_REMARK_ID) LD_USE_REMARK_ID,";
                lcSql += "  TRIM(A.LD_REMARK_ID_FORMAT) LD_REMARK_ID_FORMAT,";
                lcSql += "  TRIM(A.LD_USE_AUTO_REMARK) LD_USE_AUTO_REMARK,";
                lcSql += "  TRIM(A.LD_SURVEILLANCE_MANDATORY) LD_SURVEILLANCE_MANDATORY,";
                lcSql += "  TRIM(A.LD_GIVEUP_CODE) LD_GIVEUP_CODE,";
                lcSql += "  TRIM(A.LD_UCC_EXCH_CODE) LD_UCC_EXCH_CODE,";
                lcSql += "  TRIM(A.LD_NSE_FIM_FIELD) LD_NSE_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_BSE_FIM_FIELD) LD_BSE_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_MCX_FIM_FIELD) LD_MCX_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_NCDEX_FIM_FIELD) LD_NCDEX_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_BSEMF_FIM_FIELD) LD_BSEMF_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_NSECUR_FIM_FIELD) LD_NSECUR_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_BSECUR_FIM_FIELD) LD_BSECUR_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_NSEMF_FIM_FIELD) LD_NSEMF_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_NSEFO_FIM_FIELD) LD_NSEFO_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_BSEFO_FIM_FIELD) LD_BSEFO_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_BSX_FIM_FIELD) LD_BSX_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_CDS_FIM_FIELD) LD_CDS_FIM_FIELD,";
                lcSql += "  TRIM(A.LD_NSLB_FIM_FIELD) LD_NSLB_FIM_FIELD,";
                lcSql += "  A.LD_SHOW_BASIS,";
                lcSql += "  A.LD_DEFAULT_MARGIN,";
                lcSql += "  A.LD_SHOW_FEED,";
                lcSql += "  A.LD_BACKUP_RETAIN_DAYS,";
                lcSql += "  A.LD_SHOW_FULL_ACCCODE,";
                lcSql += "  A.LD_SHOW_SETTRATE,";
                lcSql += "  A.LD_AUTHORIZE_PASSWORD,";
                lcSql += "  A.LD_SETT_TYPE_LIST,";
                lcSql += "  A.LD_USE_CLOSE_OUT,";
                lcSql += "  A.LD_UPDATE_BUY_SELL,";
                lcSql += "  A.LD_UPDATE_QUANTITY,";
                lcSql += "  A.LD_USE_TRANSDATE,";
                lcSql += "  A.LD_USE_TRADE_CONFIRMATION,";
                lcSql += "  A.LD_USE_TRADE_PREFIX,";
                lcSql += "  A.LD_USE_REFCODE,";
                lcSql += "  A.LD_USE_BENIFICIARY_CODE,";
                lcSql += "  A.LD_USE_AUTHORIZEDPARTY,";
                lcSql += "  A.LD_USE_SCRIPTCHK,";
                lcSql += "  A.LD_USE_UNMATCHED_SCRIPT,";
                lcSql += "  A.LD_USE_UNMATCHED_CP,";
                lcSql += "  A.LD_USE_UNMATCHED_TRADE_TYPE,";
                lcSql += "  A.LD_DEFAULT_FIRM_PARAMETERS,";
                lcSql += "  A.LD_CAPTION,";
                lcSql += "  A.LD_APP_SOCKET_PORT,";
                lcSql += "  A.LD_USE_TEMPLATE,";
                lcSql += "  A.LD_USE_REMARK_ID_ABY,";
                lcSql += "  A.LD_USE_CTCL_ABY,";
                lcSql += "  A.LD_USE_TRDFLW_ABY,";
                lcSql += "  A.LD_USE_GENERATETRANSFERPLAN_ABY,";
                lcSql += "  A.LD_CLOSING_SPTEXRATE,";
                lcSql += "  A.LD_UPLDCP_EXCHAGE_CLOSING,";
                lcSql += "  A.LD_DERIVATIVES_COST,";
                lcSql += "  A.LD_STOCK_COST,";
                lcSql += "  A.LD_COMMODITIES_COST,";
                lcSql += "  A.LD_CURRENCY_COST,";
                lcSql += "  A.LD_MARGIN_CALL_CALC,";
                lcSql += "  A.LD_INTEREST_NXT_DAY_CALC,";
                lcSql += "  A.LD_TRANSFER_MTM_POSITION";
                lcSql += " FROM LDMASTER A";
                // Only active rows for this firm and financial year are returned. A null filter
                // value is sent as DBNull, which matches no row.
                lcSql += " WHERE IS_ACTIVE    = 1";
                lcSql += " AND LD_CLIENT_CODE = :firmnumber";
                lcSql += " AND LD_FIN_YEAR    = :finyear";
                this.moDataadapter = new OracleDataAdapter(lcSql, this.gcConn);
                // The adapter's command binds parameters by position unless BindByName is set, so
                // these Add calls must stay in the same order as :firmnumber and :finyear in the
                // SQL.
                this.moDataadapter.SelectCommand.Parameters.Add("firmnumber", (object)gcFirmnumber ?? DBNull.Value);
                this.moDataadapter.SelectCommand.Parameters.Add("finyear", (object)gcFinancialyear ?? DBNull.Value);
                var intI = this.moDataadapter.Fill(loDatatable);

                // An empty result still returns the empty table rather than null. In both cases
                // gcErrormessage carries a status line, for example "Total Records := 1" for a
                // single row.
                if (loDatatable.Rows.Count == 0) {
                    this.gcErrormessage = "No records found while getting Setup Parameters";
                }
                else {
                    this.gcErrormessage = "Total Records := " + loDatatable.Rows.Count;
                }
                // The connection is closed after the fill, so any later call that uses gcConn must
                // reopen it first.
                if (this.gcConn.State == ConnectionState.Open) {
                    gcConn.Close();
                }
                return loDatatable;
            }
            catch (Exception ex) {
                var tnline = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line\s\d+$")) {
                    if (Regex.Match(ex.StackTrace, @":line\s\d+$").Index > 0) {
                        tnline = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line\s(\d+)$").Groups[1].Value);
                    }
                }
                this.gcErrormessage = "error := " + ex.Message + Environment.NewLine + "Function := " + MethodBase.GetCurrentMethod().Name + " @ Line No := " + tnline;
                // The SQL text built so far is logged with the trace, so the statement that was
                // running can be read from the log.
                WriteToErrorLog("getsetupparameterschkrmkr", ex.StackTrace, gcErrormessage, gcFirmnumber, ".txt", lcSql);
                if (this.gcConn.State == ConnectionState.Open) {
                    gcConn.Close();
                }
                return null;
            }
        }




        /// <summary>
        /// Inserts one LDTEMPAPPROVEDTRADES row for an imported file. It then returns "Total
        /// Records := " followed by the NEXT_DOCUMENT_NO found in TRANSETTINGS for the same keys,
        /// or null on any exception.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdTransactiondate, string tcFiletype, string tcMainFilename, string tcExchange, string tcBooktypecode, int tnSettlement, long tnTotapprovedrecords, long tnTotapprovedsucess, long tnlengthoffile, DateTime tdFiledate) {
            var lcSql = string.Empty;
            var lcUserid = string.Empty;
            var lcIpaddress = string.Empty;
            var lcLocationname = string.Empty;
            var loDatatable = new DataTable();
            var moUser = new DataTable();

            // Nothing checks the connection state here; the insert needs gcConn open at the time
            // of the call.
            OracleCommand loCommand = this.gcConn.CreateCommand();
            OracleTransaction loTransaction = null;

            try {

                // Only the first active user row is used. With no rows, the user, IP address and
                // location stay as empty strings.
                lcSql = "SELECT TRIM(USER_NAME) USER_NAME,";
                lcSql += " LOCATION_NAME,";
                lcSql += " IP_ADDRESS";
                lcSql += " FROM USERMASTER";
                lcSql += " WHERE IS_ACTIVE  =1";
                this.moDataadapter = new OracleDataAdapter(lcSql, this.gcConn);
                var intI = this.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count > 0) {
                    lcUserid = System.Convert.ToString(loDatatable.Rows[0]["USER_NAME"]);
                    lcIpaddress = System.Convert.ToString(loDatatable.Rows[0]["IP_ADDRESS"]);
                    lcLocationname = System.Convert.ToString(loDatatable.Rows[0]["LOCATION_NAME"]);
                }

                // When a MAIN or FIM alias row exists, its custodian code replaces the user name
                // as the stored userid. There is no ORDER BY, so which of the two rows comes first
                // is not fixed.
                lcSql = "SELECT TRIM(EXO_CUSTODIAN_CODE) EXO_CUSTODIAN_CODE";
                lcSql += " FROM EXORBITUSERS";
                lcSql += " WHERE EXO_USER_ALIAS IN ('MAIN', 'FIM')";
                this.moDataadapter = new OracleDataAdapter(lcSql, this.gcConn);
                var intk = this.moDataadapter.Fill(moUser);

                if (moUser.Rows.Count > 0) {
                    lcUserid = System.Convert.ToString(moUser.Rows[0]["EXO_CUSTODIAN_CODE"]);
                }


                // The failed count is approved minus successful; for example, 120 approved and 115
                // successful give 5 failed.
                long tnFailedrec = tnTotapprovedrecords - tnTotapprovedsucess;
                // Quotes are stripped before the name is bound, and the same stripped name is
                // reused in the lookup below, so the inserted name and the queried name match.
                tcMainFilename = tcMainFilename.Replace("'", "");
                lcSql = "INSERT";
                lcSql += " INTO LDTEMPAPPROVEDTRADES";
                // With no column list, the fourteen values must stay in the table's own column
                // order.
                lcSql += " VALUES";
                lcSql += "  (";
                // The invariant culture gives English month abbreviations that match the 'MON'
                // mask whatever the machine's locale.
                lcSql += "  TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY'),";
                lcSql += "  :filetype,";
                lcSql += "  :mainfilename,";
                lcSql += "  :exchange,";
                lcSql += "  :booktypecode,";
                lcSql += "  " + tnSettlement.ToString() + ",";
                lcSql += "  " + tnTotapprovedrecords.ToString() + ",";
                lcSql += "  " + tnTotapprovedsucess.ToString() + ",";
                lcSql += "  " + tnFailedrec.ToString() + ",";
                // The file date keeps its time of day as 12-hour time with an AM/PM designator,
                // paired with the HH:MI:SS AM mask. The transaction date keeps only the day.
                lcSql += "  TO_DATE('" + tdFiledate.ToString("dd/MMM/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY HH:MI:SS AM'),";
                lcSql += "  :locationname,";
                lcSql += "  :userid,";
                lcSql += "  " + tnlengthoffile.ToString() + ",";
                lcSql += "  :ipaddress)";
                loCommand.CommandText = lcSql;
                loCommand.CommandType = CommandType.Text;
                // With positional binding, the Add calls below must follow the placeholder order:
                // filetype, mainfilename, exchange, booktypecode, locationname, userid, ipaddress.
                // An ArrayBindCount of 0 means a single-row execution.
                loCommand.BindByName = false;
                loCommand.ArrayBindCount = 0;
                loCommand.Parameters.Clear();
                loCommand.Parameters.Add("filetype", (object)tcFiletype ?? DBNull.Value);
                loCommand.Parameters.Add("mainfilename", (object)tcMainFilename ?? DBNull.Value);
                loCommand.Parameters.Add("exchange", (object)tcExchange ?? DBNull.Value);
                loCommand.Parameters.Add("booktypecode", (object)tcBooktypecode ?? DBNull.Value);
                loCommand.Parameters.Add("locationname", (object)lcLocationname ?? DBNull.Value);
                loCommand.Parameters.Add("userid", (object)lcUserid ?? DBNull.Value);
                loCommand.Parameters.Add("ipaddress", (object)lcIpaddress ?? DBNull.Value);
                int result = loCommand.ExecuteNonQuery();
                if (loTransaction != null) {
                    loTransaction.Commit();
                }
                // Clear removes only the rows, so the reused table keeps the user-query columns,
                // and Fill adds NEXT_DOCUMENT_NO beside them.
                loDatatable.Clear();

                // The lookup repeats the insert's transaction date, file type, file name,
                // exchange, book type and settlement under TRAN_CODE 'PA'. Its four Add calls must
                // keep the same order as the placeholders.
                lcSql = "SELECT NEXT_DOCUMENT_NO";
                lcSql += " FROM TRANSETTINGS";
                lcSql += " WHERE TRAN_CODE  = 'PA'";
                lcSql += " and transaction_date = TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY')";
                lcSql += " and file_type     = :filetype";
                lcSql += " and file_name     = :mainfilename";
                lcSql += " and exchange_code = :exchange";
                lcSql += " and booktype_code = :booktypecode";
                lcSql += " and sett_no       = " + tnSettlement.ToString() + "";
                this.moDataadapter = new OracleDataAdapter(lcSql, this.gcConn);
                this.moDataadapter.SelectCommand.Parameters.Add("filetype", (object)tcFiletype ?? DBNull.Value);
                this.moDataadapter.SelectCommand.Parameters.Add("mainfilename", (object)tcMainFilename ?? DBNull.Value);
                this.moDataadapter.SelectCommand.Parameters.Add("exchange", (object)tcExchange ?? DBNull.Value);
                this.moDataadapter.SelectCommand.Parameters.Add("booktypecode", (object)tcBooktypecode ?? DBNull.Value);
                var intJ = this.moDataadapter.Fill(loDatatable);
                string tcApprovalno = string.Empty;
                // When no row matches, the method returns "Total Records := " with nothing after
                // it, not null.
                if (loDatatable.Rows.Count > 0) {
                    tcApprovalno = System.Convert.ToString(loDatatable.Rows[0]["NEXT_DOCUMENT_NO"]);
                }

                return "Total Records := " + tcApprovalno;
                

            }
            catch (Exception ex) {
                var tnline = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @":line\s\d+$")) {
                    if (Regex.Match(ex.StackTrace, @":line\s\d+$").Index > 0) {
                        tnline = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }
                gcErrormessage = "error := " + ex.Message + Environment.NewLine + "Function := " + MethodBase.GetCurrentMethod().Name + " @ Line No := " + tnline;
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, ".txt", lcSql);
                // The connection is closed only on this failure path; the success path leaves its
                // state as it was.
                if (this.gcConn.State == ConnectionState.Open) {
                    gcConn.Close();
                }
                return null;
            }
        }
    }
}
