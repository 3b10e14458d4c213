/*
 * Builds and runs one Oracle query that lists picklist rows for a single settlement value and
 * returns them as a DataTable, or null. Each row is joined with account, PAN, contact, state,
 * courier, bank, dispatch and payment details. The shared loVelmera object carries state between
 * the steps: the already open gcConn, the firm and branch settings used to build the SQL, the
 * adapter in moDataadapter, and gcErrormessage, which holds the outcome text for the caller.
 * Control runs through input and connection checks, getSettlementmaster on loLdAddon and a
 * maximum-rate lookup, then branch restriction fragments, and finally a long statement of SELECT
 * branches joined by UNION ALL in which only the settlement value is bound as a parameter. Every
 * exit after the opening connection check closes gcConn if it is still open, success included, so
 * the caller must reopen the connection before its next database call.
 */
#pragma warning disable 108

using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using System.Data;


namespace Shortage
{
    public partial class Shortdelivery
    {

        /// <summary>
        /// Returns the combined picklist table, or null with the reason in
        /// loVelmera.gcErrormessage; on success gcErrormessage holds the row count instead.
        /// tnAngleselection chooses which leading SELECT branches are built. tnDatasessionid,
        /// tcExchangecode, tcBooktypecode and tnStartsettlement are only passed on to
        /// getSettlementmaster. tcSettlementfilter is bound as the single settlement value.
        /// tcNodelfilter, tcPhysicalfilter and tcDematfilter are raw SQL condition text appended to
        /// WHERE clauses with no separator of their own, so each has to carry its own leading space
        /// and connective such as AND. loVelmera must arrive with gcConn open and gcFirmnumber and
        /// gcBranchid set.
        /// </summary>
        public DataTable InternalmarketShortage(int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnOnlymismatch, String tcExchangecode, string tcBooktypecode, int tnStartsettlement, string tcNodelfilter, string tcPhysicalfilter, String tcDematfilter, Velmera.ldclasslibrary loVelmera, string tcSettlementfilter, LdAddon.ldclasslibrary loLdAddon)
        {
            // Declared before the try block so that the catch block can pass WriteToErrorLog
            // whatever SQL text had been built when the failure happened. It is still null when
            // the failure comes before the rate query is built, for example from the Substring
            // checks.
            String lcSelectCmd = null;
            // Any exception inside this block is caught below and turned into a null return with a
            // formatted message in gcErrormessage. This includes exceptions from Fill, from
            // Substring on a too-short string and from a null field.
            try
            {
                // The method never opens gcConn itself. If the connection is in any state other
                // than Open, such as Closed or Broken, it returns here with a message and leaves
                // the connection untouched. This is the only exit that does not try to close the
                // connection.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection is not open.";
                    return null;
                }

                // The bitness check applies only on a 64-bit operating system, where a 32-bit
                // process is refused; on a 32-bit operating system the method simply goes on. From
                // this exit onward, each early return closes the connection it found open before
                // returning null.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the application as a 64 bit process.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                            loVelmera.gcConn.Close();
                        return null;
                    }
                }

                // The four filter checks run in a fixed order: settlement, nodel, physical, demat.
                // When several filters are missing, the message names only the first. Only null
                // and empty strings are rejected, so a value made of spaces passes every one of
                // these checks.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {
                    loVelmera.gcErrormessage = "Settlement filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                // tcNodelfilter is appended to the WHERE clause of every picklist branch built
                // below. This check stops the method before any SQL text is assembled when the
                // filter is missing.
                if (string.IsNullOrEmpty(tcNodelfilter))
                {
                    loVelmera.gcErrormessage = "Nodel filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }


                // tcPhysicalfilter is appended to every picklist branch except the first one built
                // for tnAngleselection 1. The demat branch at the end does not use it either.
                if (string.IsNullOrEmpty(tcPhysicalfilter))
                {
                    loVelmera.gcErrormessage = "Physical filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }


                // tcDematfilter must be present to get past this point. Later its trimmed value
                // also decides whether the demat branch is added, so a value of only spaces passes
                // here yet still leaves that branch out.
                if (string.IsNullOrEmpty(tcDematfilter))
                {
                    loVelmera.gcErrormessage = "Demat filter is empty.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                DataTable loSettlement = new DataTable();

                // Calls getSettlementmaster with the data session id, the fixed value 5, the
                // exchange and book type codes, the starting settlement and the current local
                // time. The decision to go on is made from the text of gcErrormessage once the
                // call returns.
                DataTable loSetmaster = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcBooktypecode, tnStartsettlement, DateTime.Now, loVelmera);

                // Continues only if gcErrormessage begins with OK; any other text leads to a null
                // return and stays in gcErrormessage for the caller to read. A message shorter
                // than two characters makes Substring throw, and a null message throws
                // NullReferenceException. Both cases end in the catch block, whose message then
                // replaces the previous text.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                DataTable loMaxrate = new DataTable();


                lcSelectCmd = string.Empty;
                // Takes the largest LDDILIENT.RATE for the firm. The outer join to LDDILIENT_MST
                // on firm, EVTARIA_SHORT, DATATYPE, DIVTYPE and DETAILSERIAL keeps every LDDILIENT
                // row, and no LDDILIENT_MST column is tested. The join therefore cannot change
                // which rate is the maximum; several matches only repeat rows, which leaves a
                // maximum unchanged.
                lcSelectCmd = lcSelectCmd + "SELECT MAX(LDDILIENT.RATE) MAXRATE FROM LDDILIENT LEFT OUTER JOIN LDDILIENT_MST ON LDDILIENT.FIRMNUMBER = LDDILIENT_MST.FIRMNUMBER AND LDDILIENT.EVTARIA_SHORT = LDDILIENT_MST.EVTARIA_SHORT AND LDDILIENT.DATATYPE = LDDILIENT_MST.DATATYPE AND LDDILIENT.DIVTYPE = LDDILIENT_MST.DIVTYPE AND LDDILIENT.DETAILSERIAL = LDDILIENT_MST.DETAILSERIAL";
                // gcFirmnumber is written into the SQL as a quoted literal. The same value scopes
                // this lookup, every WHERE clause below and the correlated subqueries in each
                // select list, so all results belong to one firm.
                lcSelectCmd = lcSelectCmd + " WHERE LDDILIENT.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";

                // Each query gets a new adapter stored in the shared loVelmera.moDataadapter.
                // After the method returns, that field holds the adapter of the last query run:
                // the main query on success, the rate query if the method stopped at the rate
                // check.
                loVelmera.moDataadapter = (OracleDataAdapter)new OracleDataAdapter(lcSelectCmd, loVelmera.gcConn);
                // gcConn is already open, so DbDataAdapter.Fill runs on it and leaves it open
                // afterwards; Fill opens and closes a connection itself only when given a closed
                // one. That is why every exit path in this method closes gcConn explicitly.
                int lnCount2 = loVelmera.moDataadapter.Fill(loMaxrate);

                // This step is a gate: when Fill adds no row for the rate query, the method stops
                // with a rate error; otherwise it goes on to the branch filters. The message set
                // here replaces whatever getSettlementmaster left in gcErrormessage.
                if (loMaxrate.Rows.Count == 0)
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    loVelmera.gcErrormessage = "Error while getting the rate.";
                    return null;
                }

                // The restriction fragments start empty, and an empty fragment adds nothing to the
                // SQL. lcBranchfilter and lcSubbranchfilter are appended to the main query. When
                // gcBranchid does not start with X, or is exactly X101, they stay empty and the
                // main query has no BRANCHCODE condition.
                string lcExchandefilter = string.Empty;
                string lcBranchfilter = string.Empty;
                string lcSubbranchfilter = string.Empty;
                string lcFamilyfilter = string.Empty;
                // Branch restriction is considered only when the first character of gcBranchid is
                // an uppercase X; the comparison is ordinal, so an id starting with lowercase x is
                // not restricted. Substring(0, 1) throws on an empty gcBranchid, and a null one
                // throws as well; either case ends in the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "X")
                {
                    // Only the exact string X101 escapes restriction among X-prefixed ids. A value
                    // such as X101 followed by spaces compares as a different string and is
                    // restricted like any other.
                    if (loVelmera.gcBranchid != "X101")
                    {
                        // gnSubho equal to 1 selects the IN-list form built from the gaSubbranchho
                        // array. Any other value selects the single-branch equality on
                        // gcBranchcode in the else part below.
                        if (loVelmera.gnSubho == 1)
                        {
                            int lnloop = 1;

                            lcFamilyfilter = "AND LDEXGBILLBO.BRANCHCODE IN ( ";
                            // The branch fragments name LDEXGBILLBO.BRANCHCODE, and they are
                            // appended only to SELECT branches that join LDEXGBILLBO. Appending
                            // them to a branch that joins LDEXGBILL instead would make Oracle
                            // reject the statement, because LDEXGBILLBO would not be in that
                            // branch's FROM clause.
                            lcBranchfilter = "AND LDEXGBILLBO.BRANCHCODE IN ( ";
                            lcExchandefilter = "AND LDEXGBILLBO.BRANCHCODE IN ( ";

                            lnloop = 0;
                            // Walks gaSubbranchho in order, quoting each entry and looking one
                            // entry ahead to choose the separator. Example with {"A1", "B2", ""}:
                            // index 0 adds 'A1' and, because B2 is not blank, a comma. Index 1
                            // adds 'B2', sees the blank entry after it, adds ')' and breaks, so
                            // lcBranchfilter becomes AND LDEXGBILLBO.BRANCHCODE IN ( 'A1','B2').
                            // Entries after the first blank one are never read.
                            for (lnloop = 0; lnloop <= loVelmera.gaSubbranchho.Length - 1; lnloop++)
                            {
                                lcFamilyfilter = lcFamilyfilter + "'" + loVelmera.gaSubbranchho[lnloop] + "',";
                                lcBranchfilter = lcBranchfilter + "'" + loVelmera.gaSubbranchho[lnloop] + "'";
                                lcExchandefilter = lcExchandefilter + "'" + loVelmera.gaSubbranchho[lnloop] + "',";
                                // For the final element there is no look-ahead and nothing is
                                // appended after it, so the closing parenthesis comes only from
                                // the blank-entry case. gaSubbranchho therefore has to hold a
                                // blank entry after its last code for the list to be closed.
                                if (lnloop + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    // Trim makes an entry of only spaces count as blank, ending
                                    // the list the same way an empty string does. A null entry
                                    // makes Trim throw, which ends in the catch block.
                                    if (loVelmera.gaSubbranchho[lnloop + 1].Trim() != string.Empty)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + ",";
                                        lcBranchfilter = lcBranchfilter + ",";
                                        lcExchandefilter = lcExchandefilter + ",";
                                    }
                                    else
                                    {
                                        lcFamilyfilter = lcFamilyfilter + " ";
                                        // The blank look-ahead closes lcBranchfilter with ')' and
                                        // the break stops the loop, so the blank entry itself is
                                        // never quoted into the list.
                                        lcBranchfilter = lcBranchfilter + ")";
                                        lcExchandefilter = lcExchandefilter + " ";
                                        break;
                                    }
                                }
                            }

                            // The subbranch list is built only when at least one of eight user
                            // filter flags equals 1, and only on this path: an X-prefixed id other
                            // than X101 with gnSubho equal to 1. With no flag set,
                            // lcSubbranchfilter stays empty and the query is limited by
                            // lcBranchfilter alone.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 ||
                                loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnloop = 0;
                                // The second list is opened here and filled from gaSubbranchcode,
                                // an array separate from gaSubbranchho. Both lists test the same
                                // BRANCHCODE column, so they end up as two independent IN
                                // conditions in the query.
                                lcSubbranchfilter = lcSubbranchfilter + "AND LDEXGBILLBO.BRANCHCODE IN ( ";
                                // Uses the same look-ahead scheme as the loop above: a comma when
                                // the next entry is not blank, ')' and a stop when it is blank,
                                // and nothing after the final element. gaSubbranchcode likewise
                                // needs a trailing blank entry to close its list.
                                for (lnloop = 0; lnloop <= loVelmera.gaSubbranchcode.Length - 1; lnloop++)
                                {
                                    // The flags are tested in a fixed order: gnFamilyfilter,
                                    // gnSubFamilyfilter, gnDealerfilter, gnCurDealerfilter,
                                    // gnCrossdealerfilter, gnTeamleaderfilter, gnIntroducerfilter.
                                    // The first one equal to 1 decides the text appended, and
                                    // gnRelationshipfilter has no test of its own, so it reaches
                                    // the final else. The flags do not change inside the loop, so
                                    // the same case applies to every entry.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Only this case writes each code twice. It is reached
                                        // when gnCrossdealerfilter is 1 and none of the four flags
                                        // tested before it are. For {"S1", ""} it gives AND
                                        // LDEXGBILLBO.BRANCHCODE IN ( 'S1','S1'); a repeated value
                                        // in an IN list matches the same rows as a single one.
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "','" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    else
                                    {
                                        // Every case except the cross-dealer one appends the same
                                        // single quoted code, so for those flags the resulting
                                        // list does not depend on which one is set.
                                        lcSubbranchfilter = lcSubbranchfilter + "'" + loVelmera.gaSubbranchcode[lnloop] + "'";
                                    }
                                    if (lnloop + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnloop + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + ",";
                                        }
                                        else
                                        {
                                            // As in the first list, ')' is written only here, when
                                            // the next entry is blank, and the loop then stops.
                                            lcSubbranchfilter = lcSubbranchfilter + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, the restriction is one equality on
                            // gcBranchcode; for a branch code B01, lcBranchfilter becomes AND
                            // LDEXGBILLBO.BRANCHCODE = 'B01' with a trailing space.
                            // lcSubbranchfilter stays empty on this path because the flag loop is
                            // not reached.
                            lcFamilyfilter = "AND LDEXGBILLBO.BRANCHCODE = '" + loVelmera.gcBranchcode + "' ";
                            lcBranchfilter = "AND LDEXGBILLBO.BRANCHCODE = '" + loVelmera.gcBranchcode + "' ";
                            lcExchandefilter = "AND LDACREDITBO.BRANCHCODE = '" + loVelmera.gcBranchcode + "' ";
                        }
                    }
                }

                // loResult receives the rows of all UNION ALL branches. Oracle takes the result's
                // column names from the first SELECT and requires every later branch to return the
                // same number of columns, in the same order, with compatible types. A column added
                // to one select list has to be added at the same position in all of them.
                DataTable loResult = new DataTable();
                // tnAngleselection 1 builds four leading branches that compute QTY from
                // LDINV.SORDERQTY and the picklist quantities and join LDACCOUNT with INNER JOIN.
                // Any other value builds three leading branches that read LDINV.QTY directly and
                // join LDACCOUNT with LEFT OUTER JOIN. The three branches after this if/else, and
                // the optional demat branch, are appended in both cases.
                if (tnAngleselection == 1)
                {
                    // First angle-1 branch, with B standing for LDPICKLIST and B.* leading the
                    // select list. Several explicit columns, such as B.STATUS and B.DPID, repeat
                    // names already present in B.*. DbDataAdapter.Fill gives the later copies
                    // numbered names, such as STATUS1, in loResult.
                    lcSelectCmd = "SELECT ";
                    // QTY is NVL(SORDERQTY, 0) minus ((ORDERQTY - DELETEQTY + PARTFILLFLAG) +
                    // DELETEQTY), with each NULL read as 0. DELETEQTY therefore cancels out and
                    // the value equals SORDERQTY - ORDERQTY - PARTFILLFLAG. Example: SORDERQTY
                    // 100, ORDERQTY 60, DELETEQTY 10 and PARTFILLFLAG 5 give 100 - ((60 - 10 + 5)
                    // + 10) = 100 - 65 = 35.
                    lcSelectCmd = lcSelectCmd + "B.*,LDENTITYPAN.PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                    "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                    "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                     " LDCLIENTB.SEBICLIENTID, " +
                        "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                        "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                        "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                    "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                    "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    // QTYBILLDISPATCHED is LDINV.ORDERQTY minus LDINV.SORDERQTY with no NVL, so it
                    // is NULL when either side is NULL; ORDERQTY 100 and SORDERQTY 40 give 60.
                    // STATUSCODE and STATUSREMARKS are the picklist's STATUS and UPDATEDBY under
                    // new names. LDSTATUSMASTER.STATUS comes from the status row whose STATUSCODE
                    // equals B.STATUS, and is NULL when no such row exists.
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                    "B.DPTYPE, " +
                    "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT  SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                    " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                    " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                   "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    // The outer joins are keyed on firm, DPID, client id, order prefix, order
                    // suffix and series code. The LDEXGBILLBO STATUS '03' test and the LDBILLBO
                    // MIGRATFROMBILLED below 1 test sit inside ON, so they only decide whether a
                    // match is attached and never remove a picklist row. LDACCOUNT is the one
                    // INNER join in this branch, so a picklist row with no account row for its
                    // firm, DPID and client id is dropped.
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                    "INNER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    // The firm literal opens the WHERE clause. The caller's node filter and the
                    // two branch fragments follow it directly, in that order, with no separators
                    // added between them.
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                    // Both ends of BETWEEN take the same bound value, so only SETTNO equal to
                    // tcSettlementfilter passes. The test sits in WHERE on the outer-joined LDINV,
                    // so a picklist row without a matching LDINV row yields NULL here and is
                    // dropped.
                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    // NVL makes a missing flag count as N. An account passes when CLOSEDFLAG is
                    // NULL, N or T, ACCSETTFREEZE is NULL, N or O, and ACCSETTFREEZEPARTY is NULL,
                    // N or P; any other value in one of them excludes the row.
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    // Picklist rows must have PARENTPRO 'LD', CANCELEDFLAG and COMPLETED equal to
                    // N or NULL, and STATUS '30' or '05'. The LDINV row must have CANCELEDFLAG N
                    // or NULL and a TRANSNO not starting with MIG. This first branch adds neither
                    // the DPACCSTATUS test nor tcPhysicalfilter.
                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') ";

                    // Second angle-1 branch, with the same select list so its columns line up with
                    // the first by position. The alias PAN_ACCHOLDERNAME written here has no
                    // effect on the result's column names, which UNION ALL takes from the first
                    // SELECT.
                    lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                    "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                    "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                    " LDCLIENTB.SEBICLIENTID, " +
                        "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                        "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                        "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                    "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    // BR and RT are scalar subqueries. BR takes SERIAL_NO from LDQUANTITYIDTACC
                    // where ORDERYEAR and ORDERNO equal the picklist ORDERPREFIX and ORDERSUFFIX
                    // for the same DPID and client. RT takes SERIAL_NO from LDPAYMENTIDTACC by
                    // settlement period, book type and GOVVALSLIPNO. Each yields NULL when nothing
                    // matches, and Oracle raises an error when one returns more than one row,
                    // which ends in the catch block.
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                    "B.DPTYPE, " +
                    "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                    " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                    " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    // This branch joins LDEXGBILL and LDBILL instead of the BO tables, with the
                    // same key columns and ON tests. In this and every other branch, an
                    // outer-joined table with several matching rows repeats the picklist row once
                    // per match. For example, several LDDISPATCHHISTORY rows with SLIPTYPE 'PL'
                    // for one order give several copies of that picklist row.
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILL ON B.FIRMNUMBER = LDEXGBILL.FIRMNUMBER AND B.DPID = LDEXGBILL.DPID AND B.CLIENTID = LDEXGBILL.CLIENTID AND B.ORDERPREFIX = LDEXGBILL.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILL.STCKSERIESCODE AND LDEXGBILL.STATUS = '03' " +

                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILL ON B.FIRMNUMBER = LDBILL.FIRMNUMBER AND B.DPID = LDBILL.DPID AND B.CLIENTID = LDBILL.CLIENTID AND B.ORDERPREFIX = LDBILL.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILL.STCKSERIESCODE AND LDBILL.MIGRATFROMBILLED < 1 " +

                    "INNER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    // Only tcNodelfilter follows the firm literal here. The branch fragments name
                    // LDEXGBILLBO, which this branch does not join, so they are left out, and rows
                    // from this branch are not limited by BRANCHCODE even when lcBranchfilter is
                    // set.
                    lcSelectCmd = lcSelectCmd + tcNodelfilter;

                    // The settlement test is repeated in each branch because UNION ALL branches do
                    // not share a WHERE clause; each branch filters on the same bound settlement
                    // value independently.
                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    // This branch also requires LDACCOUNT.DPACCSTATUS to be N or A. There is no
                    // NVL on this test, so an account whose DPACCSTATUS is NULL is excluded, even
                    // though a NULL in the three flag columns above counts as N.
                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                    // tcPhysicalfilter closes this branch's WHERE clause, appended directly after
                    // the closing parenthesis of the DPACCSTATUS list.
                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                    // Third angle-1 branch, back on LDEXGBILLBO and LDBILLBO with both branch
                    // fragments. Its conditions are those of the first branch plus
                    // tcPhysicalfilter, and the fourth branch adds DPACCSTATUS to them. A row that
                    // passes the fourth branch also passes the first and third, and UNION ALL
                    // returns it once for each.
                    lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                    "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                    "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                    " LDCLIENTB.SEBICLIENTID, " +
                        "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                        "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                        "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                                "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                    "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    // LDPAYMENTIDTACC is used twice. The outer join that supplies S_PICKLISTNO
                    // matches on DPID, client id and GOVVALSLIPNO, while the RT subquery matches
                    // on settlement period, book type and GOVVALSLIPNO. The two can therefore
                    // point to different LDPAYMENTIDTACC rows for the same picklist row.
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                    "B.DPTYPE, " +
                    "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                    " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                    " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    // LDENTITYPAN is reached through the account's ENTITYNUMBER and LDCONTACTDTL
                    // through its REFCLTID. LDBROWSERSETTING and LDSTATEMAST then depend on the
                    // contact row, so when no contact matches, the PAN columns can still be filled
                    // while the contact, state and browser date columns are NULL.
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                    "INNER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    // Both branch fragments are ANDed here, so with gnSubho 1 and a subbranch flag
                    // set, a row needs a BRANCHCODE present in both lists. Example: gaSubbranchho
                    // {"A1","B2",""} and gaSubbranchcode {"B2",""} leave only rows with BRANCHCODE
                    // B2.
                    lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05')";

                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                    // Fourth angle-1 branch: the third branch's joins and conditions plus
                    // DPACCSTATUS N or A. Because LDACCOUNT is an INNER join here, this extra test
                    // only removes rows whose account status is NULL or some other code.
                    lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                    "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                    "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                    " LDCLIENTB.SEBICLIENTID, " +
                        "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                        "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                        "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                    "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                    "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                    "B.DPTYPE, " +
                    "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                    " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                    " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    // Courier columns come through LDCONTACTDTL. LDSTATEWISECOURIER matches the
                    // contact's firm, branch and STCODE, then LDCOURIERMASTER matches that courier
                    // id. A contact without a state code or without a state mapping leaves
                    // COURIERID, AWBNO and PINCODE NULL.
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                    "INNER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;
                }
                else
                {
                    lcSelectCmd = "SELECT ";
                    // First else-case branch, where QTY is the stored LDINV.QTY column instead of
                    // the computed expression. In loResult the QTY column therefore holds
                    // LDINV.QTY for rows from the three else-case branches and the computed value
                    // for rows from the three shared branches that follow.
                    lcSelectCmd = lcSelectCmd + "B.*,LDENTITYPAN.PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                                 "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                                 "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                                 " LDCLIENTB.SEBICLIENTID, " +
                                    "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                                 "LDINV.QTY, LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                                 "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                                 "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                                  "B.DPTYPE, " +
                                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                                 "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                                  "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    // From this branch on, LDACCOUNT is joined LEFT OUTER in every remaining
                    // branch built on LDPICKLIST. A picklist row without an account row is kept
                    // unless a WHERE test removes it, and its account, PAN, contact and bank
                    // columns are NULL.
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                    "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    // With the outer LDACCOUNT join, a picklist row that has no account sees NULL
                    // in all three flag columns; NVL turns each into N, and the row passes. Only
                    // the branches that also test DPACCSTATUS remove such rows.
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    // The LDINV tests here, like SETTNO above, drop picklist rows with no LDINV
                    // match, because TRANSNO NOT LIKE 'MIG%' and the CANCELEDFLAG test are not
                    // true for a missing LDINV row.
                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05')";

                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                    // Second else-case branch: LDEXGBILLBO with both branch fragments, plus
                    // DPACCSTATUS. Its rows are the first else-case branch's rows whose account
                    // exists with DPACCSTATUS N or A, returned a second time by UNION ALL.
                    lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                                 "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                                 "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                                 " LDCLIENTB.SEBICLIENTID, " +
                                    "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                                 "LDINV.QTY, LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                         "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                                 "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                                  "B.DPTYPE, " +
                                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                                 "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                                  "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                    "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    // DPACCSTATUS IN ('N','A') has no NVL. Here it removes the picklist rows
                    // lacking an account that the NVL tests let through, together with accounts
                    // whose status is NULL or any other code.
                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                    // Third else-case branch: it joins LDEXGBILL and LDBILL, takes only
                    // tcNodelfilter, and requires DPACCSTATUS N or A together with
                    // tcPhysicalfilter.
                    lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                                 "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                                 "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                                 " LDCLIENTB.SEBICLIENTID, " +
                                    "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                                 "LDINV.QTY, LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                         "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                                 "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                    lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                                  "B.DPTYPE, " +
                                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                                 "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                                  "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                    lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                    "LEFT OUTER JOIN LDEXGBILL ON B.FIRMNUMBER = LDEXGBILL.FIRMNUMBER AND B.DPID = LDEXGBILL.DPID AND B.CLIENTID = LDEXGBILL.CLIENTID AND B.ORDERPREFIX = LDEXGBILL.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDEXGBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILL.STCKSERIESCODE AND LDEXGBILL.STATUS = '03' " +

                    "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                    "LEFT OUTER JOIN LDBILL ON B.FIRMNUMBER = LDBILL.FIRMNUMBER AND B.DPID = LDBILL.DPID AND B.CLIENTID = LDBILL.CLIENTID AND B.ORDERPREFIX = LDBILL.ORDERPREFIX AND " +
                    "B.ORDERSUFFIX = LDBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILL.STCKSERIESCODE AND LDBILL.MIGRATFROMBILLED < 1 " +

                    "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                    "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                    "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                    "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                    "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                    "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                    "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                    "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                    "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                    "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                    "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                    "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                    "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                    lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                    // Like the angle-1 LDEXGBILL branch, this one gets only tcNodelfilter, because
                    // the branch fragments refer to LDEXGBILLBO, which is not joined here.
                    lcSelectCmd = lcSelectCmd + tcNodelfilter;

                    lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                    lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                    lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                    " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                    lcSelectCmd = lcSelectCmd + tcPhysicalfilter;
                }

                // From here the statement is the same for both tnAngleselection cases. This branch
                // computes QTY like the angle-1 branches but joins LDACCOUNT outer like the
                // else-case ones. Its joins and WHERE equal those of the first else-case branch,
                // so with tnAngleselection other than 1 the same rows come from both: once with
                // LDINV.QTY and once with the computed QTY.
                lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                                "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                                "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                                "LDCLIENTB.SEBICLIENTID, " +
                    "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                                "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                                "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                     "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                     "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                  "B.DPTYPE, " +
                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                // LDBANKACS is joined on the contact's firm, branch, subbroker and terminal codes
                // with DEFAULTACC 'Y', and LDBANKMASTER by BANKID. The bank columns therefore come
                // from the default account row for those codes, or are NULL when there is none.
                lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05')";

                lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                // Second shared branch: LDEXGBILL and LDBILL with only tcNodelfilter and
                // DPACCSTATUS. It matches the third else-case branch in joins and conditions and
                // differs only in computing QTY.
                lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                              "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                              "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                              " LDCLIENTB.SEBICLIENTID, " +
                        "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                              "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                              "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                          "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                              "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                  "B.DPTYPE, " +
                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                // LDSTATUSMASTER is matched on status code alone, without the firm column used by
                // the other lookups. Several rows with the same STATUSCODE would each repeat the
                // picklist row.
                lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                "LEFT OUTER JOIN LDEXGBILL ON B.FIRMNUMBER = LDEXGBILL.FIRMNUMBER AND B.DPID = LDEXGBILL.DPID AND B.CLIENTID = LDEXGBILL.CLIENTID AND B.ORDERPREFIX = LDEXGBILL.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDEXGBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILL.STCKSERIESCODE AND LDEXGBILL.STATUS = '03' " +

                "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                "LEFT OUTER JOIN LDBILL ON B.FIRMNUMBER = LDBILL.FIRMNUMBER AND B.DPID = LDBILL.DPID AND B.CLIENTID = LDBILL.CLIENTID AND B.ORDERPREFIX = LDBILL.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDBILL.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILL.STCKSERIESCODE AND LDBILL.MIGRATFROMBILLED < 1 " +

                "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                lcSelectCmd = lcSelectCmd + tcNodelfilter;

                lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                lcSelectCmd = lcSelectCmd + tcPhysicalfilter;

                // Third shared branch: LDEXGBILLBO with both branch fragments and DPACCSTATUS. It
                // matches the second else-case branch except for the computed QTY, and its rows
                // are also a subset of the first shared branch.
                lcSelectCmd = lcSelectCmd + " UNION ALL SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                              "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL," +
                              "LDCONTACTDTL.SUBBROKERCODE, LDCONTACTDTL.TERMINALCODE, LDACCOUNT.FAX, " +
                              " LDCLIENTB.SEBICLIENTID, " +
                       "LDSTATEMAST.STATECODE, LDSTATEMAST.STATENAME, LDBROWSERSETTING.EXCHBROWSERFRMDATE, LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                              "(nvl(LDINV.sorderqty,0)-((nvl(B.ORDERQTY,0) - nvl(B.DELETEQTY,0) +  nvl(B.PARTFILLFLAG,0)) + nvl(B.DELETEQTY,0))) QTY, " +
                              "LDINV.DURATION,LDINV.CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE," +
                          "B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                              "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, ";
                lcSelectCmd = lcSelectCmd + "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS," +
                  "B.DPTYPE, " +
                  "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                  " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT   SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                  " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                     "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO ";
                lcSelectCmd = lcSelectCmd + "FROM LDPICKLIST B " +
                "LEFT OUTER JOIN LDEXGBILLBO ON B.FIRMNUMBER = LDEXGBILLBO.FIRMNUMBER AND B.DPID = LDEXGBILLBO.DPID AND B.CLIENTID = LDEXGBILLBO.CLIENTID AND B.ORDERPREFIX = LDEXGBILLBO.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDEXGBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDEXGBILLBO.STCKSERIESCODE AND LDEXGBILLBO.STATUS = '03' " +
                "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND B.DPID = LDINV.DPID AND B.CLIENTID = LDINV.CLIENTID AND B.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDINV.ORDERSUFFIX AND B.STCKSERIESCODE = LDINV.STCKSERIESCODE " +

                "LEFT OUTER JOIN LDBILLBO ON B.FIRMNUMBER = LDBILLBO.FIRMNUMBER AND B.DPID = LDBILLBO.DPID AND B.CLIENTID = LDBILLBO.CLIENTID AND B.ORDERPREFIX = LDBILLBO.ORDERPREFIX AND " +
                "B.ORDERSUFFIX = LDBILLBO.ORDERSUFFIX AND B.STCKSERIESCODE = LDBILLBO.STCKSERIESCODE AND LDBILLBO.MIGRATFROMBILLED < 1 " +

                "LEFT OUTER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID " +
                "LEFT OUTER JOIN LDENTITYPAN ON LDACCOUNT.FIRMNUMBER  = LDENTITYPAN.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID " +
                "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                lcSelectCmd = lcSelectCmd + tcNodelfilter + lcBranchfilter + lcSubbranchfilter;

                lcSelectCmd = lcSelectCmd + " AND LDINV.SETTNO BETWEEN :SETTLEMENTFILTER AND :SETTLEMENTFILTER ";
                lcSelectCmd = lcSelectCmd + " AND NVL(LDACCOUNT.CLOSEDFLAG,'N') IN ('N','T') AND NVL(LDACCOUNT.ACCSETTFREEZE,'N') IN ('N','O') AND NVL(LDACCOUNT.ACCSETTFREEZEPARTY,'N') IN ('N','P')";

                lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'LD'" +
                " AND NVL(B.CANCELEDFLAG,'N') = 'N' AND NVL(B.COMPLETED,'N') = 'N' AND LDINV.TRANSNO NOT LIKE 'MIG%' AND NVL(LDINV.CANCELEDFLAG,'N') = 'N' AND B.STATUS IN ('30','05') AND LDACCOUNT.DPACCSTATUS IN ('N','A')";

                // tcPhysicalfilter ends the last branch that is always present. When the demat
                // branch is not added, this text is the end of the whole statement.
                lcSelectCmd = lcSelectCmd + tcPhysicalfilter;
                //-----Dummy quantitysheet
                if (tcDematfilter != null)
                {
                    // The demat branch is added only when tcDematfilter contains non-space text.
                    // Null and empty values were rejected at the start, so the case that skips it
                    // is a value of only spaces.
                    if (tcDematfilter.Trim() != string.Empty)
                    {
                        // UNION ALL attaches this branch to all picklist branches built so far. It
                        // has to produce the same column count and order as they do.
                        lcSelectCmd = lcSelectCmd + " UNION ALL ";

                        // Here B is VW_LDEXGBILLBO_GLOBAL, not LDPICKLIST, so its B.* has to yield
                        // columns matching LDPICKLIST's B.* by position and type. QTY, DURATION
                        // and CONDITIONS are the literal 0, and FAX comes from LDCONTACTDTL rather
                        // than LDACCOUNT. LDINV columns are reached only through the LDPICKLIST
                        // row matched on the order keys, so they are NULL when no picklist row
                        // matches.
                        lcSelectCmd = lcSelectCmd + "SELECT B.*,LDENTITYPAN.PAN_ACCHOLDERNAME PAN_ACCHOLDERNAME,LDENTITYPAN.PAN_FATHRERNAME, " +
                                    "LDCONTACTDTL.PRIMARYNO,LDCONTACTDTL.EMAILID,LDCONTACTDTL.BRANCHCODE BRANCHCODEDTL,LDCONTACTDTL.SUBBROKERCODE,LDCONTACTDTL.TERMINALCODE,LDCONTACTDTL.FAX," +
                                    " LDCLIENTB.SEBICLIENTID,LDSTATEMAST.STATECODE,LDSTATEMAST.STATENAME,LDBROWSERSETTING.EXCHBROWSERFRMDATE,LDBROWSERSETTING.EXCHBROWSERTODATE, " +
                                    "0 QTY,0 DURATION,0 CONDITIONS,LDINV.SETTNO,LDINV.SETTNOSOURCE,B.STCKSERIESCODE, B.STATUS,B.DPID,B.CLIENTID, B.LASTINSTNO," +
                                    "B.DEALTTYPE, B.SEGMENTCODE, B.SETTLMENTTYPE,B.EMAILID AS PICKLISTEMAILID, B.PICKLISTPRINTDATE, B.SERIALNUMBER, " +
                                    "LDINV.ORDERQTY-LDINV.SORDERQTY QTYBILLDISPATCHED,B.REMARKS,B.STATUS STATUSCODE,B.UPDATEDBY STATUSREMARKS,LDSTATUSMASTER.STATUS,B.DPTYPE, " +
                                    "LDINV.ORDERQTY,LDINV.SORDERQTY,(SELECT   SERIAL_NO FROM LDQUANTITYIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' AND DPID = B.DPID AND CLIENTID = B.CLIENTID" +
                                    " AND ORDERYEAR = B.ORDERPREFIX AND ORDERNO = B.ORDERSUFFIX) BR,(SELECT SERIAL_NO FROM LDPAYMENTIDTACC WHERE FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'" +
                                    " AND SETTLMENTPERIOD = LDINV.SETTNO AND BOOKTYPE = LDINV.BOOKTYPE AND GOVVALSLIPNO = B.GOVVALSLIPNO) RT, " +
                                    "LDCOURIERMASTER.COURIERID,LDCOURIERMASTER.AWBNO,LDSTATEWISECOURIER.PINCODE,LDSTATUSMASTER.BILLSAGESTATUS,LDDISPATCHHISTORY.MHQSTNO,LDDISPATCHHISTORY.MHQEDNO,LDDISPATCHHISTORY.UPDATEDBY, " +
                                    "LDBANKMASTER.BANKID,LDBANKMASTER.BANKNAME,LDBANKACS.ACCTYPE,LDBANKACS.PAYMENTMODE,LDBANKACS.INTERESTBEARING,LDBANKACS.BANKACCNO,LDPAYMENTIDTACC.S_PICKLISTNO " +
                                    "FROM VW_LDEXGBILLBO_GLOBAL B LEFT OUTER JOIN LD_DAY_ORDERS ON B.FIRMNUMBER = LD_DAY_ORDERS.FIRMNUMBER AND B.STCKSERIESCODE = LD_DAY_ORDERS.STCKSERIESCODE AND B.DEMATPREFIX = LD_DAY_ORDERS.BATCHPREFIX AND B.DEMATSUFFIX = LD_DAY_ORDERS.BATCHNO LEFT OUTER JOIN (Select SC_NAME,SC_CODE,ROW_ID,VALID_BOOKTYPE from VW_LDSCRIP_GLOBAL) C on B.SCRIPCODE=C.SC_CODE " +
                                     "LEFT OUTER JOIN LDPICKLIST ON B.FIRMNUMBER = LDPICKLIST.FIRMNUMBER AND B.DPID = LDPICKLIST.DPID AND B.CLIENTID = LDPICKLIST.CLIENTID AND B.ORDERPREFIX = LDPICKLIST.ORDERPREFIX AND " +
                                     "B.ORDERSUFFIX = LDPICKLIST.ORDERSUFFIX AND B.STCKSERIESCODE = LDPICKLIST.STCKSERIESCODE INNER JOIN LDACCOUNT ON B.FIRMNUMBER = LDACCOUNT.FIRMNUMBER AND B.DPID = LDACCOUNT.DPID AND B.CLIENTID = LDACCOUNT.CLIENTID " +
                                     "LEFT OUTER JOIN LDCLIENTB ON B.FIRMNUMBER = LDCLIENTB.FIRMNUMBER AND B.DPID = LDCLIENTB.DPID AND B.CLIENTID = LDCLIENTB.CLIENTID  " +
                                     "LEFT OUTER JOIN LDENTITYTRANSACDTL ON B.FIRMNUMBER = LDENTITYTRANSACDTL.FIRMNUMBER AND B.ENTITYNUMBER = LDENTITYTRANSACDTL.ENTITYNUMBER AND LDCLIENTB.BOENTITYNUMBER = LDENTITYTRANSACDTL.BOENTITYNUMBER AND B.BOOKTYPE = LDENTITYTRANSACDTL.BOOKTYPE AND NVL(B.EXCHANGECODE,'NSE') = LDENTITYTRANSACDTL.EXCHANGECODE " +
                                    " LEFT OUTER JOIN LDENTITYPAN ON B.FIRMNUMBER = LDENTITYPAN.FIRMNUMBER AND B.ENTITYNUMBER = LDENTITYPAN.ENTITYNUMBER " +
                                     "LEFT OUTER JOIN LDINV ON B.FIRMNUMBER = LDINV.FIRMNUMBER AND LDPICKLIST.DPID = LDINV.DPID AND LDPICKLIST.CLIENTID = LDINV.CLIENTID AND LDPICKLIST.ORDERPREFIX = LDINV.ORDERPREFIX AND " +
                                     "LDPICKLIST.ORDERSUFFIX = LDINV.ORDERSUFFIX AND LDPICKLIST.STCKSERIESCODE = LDINV.STCKSERIESCODE  LEFT OUTER JOIN LDACCBO ON LDACCOUNT.FIRMNUMBER = LDACCBO.FIRMNUMBER AND LDACCOUNT.ENTITYNUMBER = LDACCBO.ENTITYNUMBER " +
                                     "LEFT OUTER JOIN LDCONTACTDTL ON LDACCOUNT.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDACCOUNT.REFCLTID = LDCONTACTDTL.REFCLTID AND LDCONTACTDTL.MAPINTYPE = 'BO' " +
                                     "LEFT OUTER JOIN LDBROWSERSETTING ON LDCONTACTDTL.FIRMNUMBER = LDBROWSERSETTING.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBROWSERSETTING.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBROWSERSETTING.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBROWSERSETTING.TERMINALCODE " +

                                     "LEFT OUTER JOIN LDSTATEWISECOURIER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCONTACTDTL.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCONTACTDTL.BRANCHCODE AND LDSTATEWISECOURIER.STATECODE = LDCONTACTDTL.STCODE " +
                                     "LEFT OUTER JOIN LDCOURIERMASTER ON LDSTATEWISECOURIER.FIRMNUMBER = LDCOURIERMASTER.FIRMNUMBER AND LDSTATEWISECOURIER.BRANCHCODE = LDCOURIERMASTER.BRANCHCODE AND LDSTATEWISECOURIER.COURIERID = LDCOURIERMASTER.COURIERID " +
                                     "LEFT OUTER JOIN LDSTATUSMASTER ON B.STATUS = LDSTATUSMASTER.STATUSCODE " +
                                     "LEFT OUTER JOIN LDPAYMENTIDTACC ON B.FIRMNUMBER = LDPAYMENTIDTACC.FIRMNUMBER AND B.DPID = LDPAYMENTIDTACC.DPID AND B.CLIENTID = LDPAYMENTIDTACC.CLIENTID AND B.GOVVALSLIPNO = LDPAYMENTIDTACC.GOVVALSLIPNO " +
                                     "LEFT OUTER JOIN LDSTATEMAST ON LDCONTACTDTL.STCODE = LDSTATEMAST.STATECODE " +
                                     "LEFT OUTER JOIN LDBANKACS ON LDCONTACTDTL.FIRMNUMBER = LDBANKACS.FIRMNUMBER AND LDCONTACTDTL.BRANCHCODE = LDBANKACS.BRANCHCODE AND LDCONTACTDTL.SUBBROKERCODE = LDBANKACS.SUBBROKERCODE AND LDCONTACTDTL.TERMINALCODE = LDBANKACS.TERMINALCODE AND LDBANKACS.DEFAULTACC = 'Y' " +
                                     "LEFT OUTER JOIN LDBANKMASTER ON LDBANKACS.BANKID = LDBANKMASTER.BANKID " +
                                     "LEFT OUTER JOIN LDDISPATCHHISTORY ON B.FIRMNUMBER = LDDISPATCHHISTORY.FIRMNUMBER AND B.DPID = LDDISPATCHHISTORY.DPID AND B.CLIENTID = LDDISPATCHHISTORY.CLIENTID AND B.ORDERPREFIX = LDDISPATCHHISTORY.ORDERPREFIX AND B.ORDERSUFFIX = LDDISPATCHHISTORY.ORDERSUFFIX AND LDDISPATCHHISTORY.SLIPTYPE = 'PL' ";
                        // In this branch LDCONTACTDTL is joined only where MAPINTYPE is BO. The
                        // WHERE clause has no settlement bind and no LDINV test, so its rows are
                        // not limited to tcSettlementfilter.
                        lcSelectCmd = lcSelectCmd + " WHERE B.FIRMNUMBER =  '" + loVelmera.gcFirmnumber + "'";
                        // Rows need PARENTPRO 'VA', GOVVALTYPE 'XK001', STATUS '03' and a
                        // CLAIMSETT other than 1, with NULL counting as 0. DRAFTNO must appear
                        // among VW_LDDRAFTMASTER_GLOBAL drafts with PAY_TYPE SB or CD whose
                        // CPID||CLIENTID concatenation is found in LD_DUMMY_POOLACCOUNT rows of
                        // CLNTTYPE PO or ML.
                        lcSelectCmd = lcSelectCmd + " AND B.PARENTPRO = 'VA' AND B.GOVVALTYPE = 'XK001' AND B.STATUS IN ('03') AND NVL(B.CLAIMSETT,0)<>1 " +
                                    " AND (B.DRAFTNO IN (SELECT DISTINCT DRAFTNO FROM VW_LDDRAFTMASTER_GLOBAL WHERE PAY_TYPE IN ('SB','CD') AND (CPID||CLIENTID)  " +
                                    " IN (SELECT CPID||CLIENTID FROM LD_DUMMY_POOLACCOUNT WHERE CLNTTYPE IN ('PO','ML')))) ";
                        // tcDematfilter is appended last and ends the whole statement. It has to
                        // be a complete condition fragment that leaves nothing open for later
                        // text.
                        lcSelectCmd = lcSelectCmd + tcDematfilter;

                    }
                }//-----Dummy quantitysheet End

                // The finished statement goes into a fresh adapter that replaces the rate-query
                // adapter in moDataadapter.
                loVelmera.moDataadapter = (OracleDataAdapter)new OracleDataAdapter(lcSelectCmd, loVelmera.gcConn);
                // BindByName makes ODP.NET match parameters by name. Without it, binding is
                // positional, and every :SETTLEMENTFILTER occurrence would need its own parameter.
                // For tnAngleselection 1 that is seven branches with two placeholders each, 14 in
                // all; otherwise six branches, 12. With it, the single parameter added next serves
                // all of them.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                // tcSettlementfilter is bound as a Varchar2 input value rather than written into
                // the SQL text; the check near the top has already ensured it is neither null nor
                // empty.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("SETTLEMENTFILTER", OracleDbType.Varchar2, tcSettlementfilter, ParameterDirection.Input));
                // Fill runs the whole statement in one call on the open connection. An Oracle
                // error, such as mismatched columns between branches or a scalar subquery
                // returning several rows, throws here and is handled by the catch block.
                int lnCount3 = loVelmera.moDataadapter.Fill(loResult);
                // An empty result counts as a failure: the caller receives null, not an empty
                // table, and gcErrormessage reads Rows Count is 0.
                if (loResult.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "Rows Count is 0";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }
                // Success also closes the connection, so gcConn is not left open by any call that
                // got past the first check.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();

                // gcErrormessage is overwritten with the count text, for example Rows Count Is:
                // 25. This text does not begin with OK, the prefix tested after
                // getSettlementmaster above.
                loVelmera.gcErrormessage = "Rows Count Is: " + loResult.Rows.Count.ToString();
                // DefaultView.ToTable copies the rows visible in the table's default view into a
                // new DataTable with the same columns. No sort or row filter is set on the view,
                // so that is every row of loResult in fill order.
                return loResult.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                // Holds the text taken from the stack trace after the word line. It stays empty
                // when the trace carries no line information, for example when no debug symbols
                // are deployed with the assembly.
                string lcLinenum = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]+"))
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]+").Index > 0)
                        lcLinenum = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5));
                }
                // The message combines the exception text, the method name from reflection, which
                // is InternalmarketShortage here, and the extracted line text, with a newline
                // between the first two parts.
                loVelmera.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Error Procedure: " + MethodBase.GetCurrentMethod().Name + " Line number: " + lcLinenum;
                // Logs the method name, the stack trace, the message, an empty string, a fixed
                // code and the SQL text built so far. That SQL text is null when the failure
                // happened before the rate query was built.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "3owtr", lcSelectCmd);

                // Like the other exits, the error path closes the connection if it is still open
                // and then returns null, leaving the formatted message in gcErrormessage for the
                // caller.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();

                return null;
            }
        }

    }
}
