/*
 * Runs one Oracle query that totals buy-side notional for futures, cash and spot products, grouped
 * by product, contract group, fixing currency, both buy dates and firm, and returns the rows as a
 * DataTable or null. It first checks that the shared connection on loVelmera is open and that a
 * 64-bit operating system is running a 64-bit process. It then turns the caller's flags and the
 * sub-branch arrays held on loVelmera into SQL fragments. Those fragments are spliced into two
 * UNION ALL branches, one over mtmclientsumm and one over stfutstf, inside a grouping query.
 * Status and error text come back through loVelmera.gcErrormessage. The connection is closed
 * before returning, except when it was never open or when a successful call came from
 * SPGLOBALALLSUMMARYOUTPUT.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Velmera;

namespace globalreports
{
	public partial class globaldetails
	{
		/// <summary>
		/// tcExchangecode, tcBooktypecode, tcFirmfilter, tcMainstring and tcSubstring are copied
		/// into the SQL text exactly as given, so each must already be valid SQL where it lands.
		/// For example, the code lists go inside IN (...) and must be quoted, comma-separated
		/// values.
		/// </summary>
		public DataTable Futuresnotionalplincl(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, string tchavingfilter, string tcTransactiontype, bool tlIgnorebroughtforward, string tcClientfilter, int tnIgnoreExtra, int tnMarkethistory, DateTime tdMarketdate, string tcFirmfilter, Velmera.ldclasslibrary loVelmera, string tcProductfilter, string tcScripfilter, LdAddon.ldclasslibrary loLdAddon, int tnExcludeOptionsbf)
				{
					// Declared outside the try so the catch block can write whatever SQL had been
					// built into the error log.
					string lcSqlstring = string.Empty;
					try
					{
						// Returns null without touching the connection, because there is nothing
						// open to close.
						if (loVelmera.gcConn.State != ConnectionState.Open)
						{
							loVelmera.gcErrormessage = "Connection problem.";
							return null;
						}
						// A 32-bit process on a 64-bit OS is refused: the method closes the
						// connection and reports the same message as a closed connection.
						if (Environment.Is64BitOperatingSystem)
						{
							if (!Environment.Is64BitProcess)
							{
								loVelmera.gcErrormessage = "Connection problem.";
								if (loVelmera.gcConn.State == ConnectionState.Open)
								{
									loVelmera.gcConn.Close();
								}
								return null;
							}
						}
						// Every fragment starts as null; C# string concatenation treats null as
						// empty, so any fragment a path never assigns adds nothing to the query.
						string lcExchangeand = null;
						string lcBookand = null;
						string lcExchnageorclient = null;
						string lcBookorclient = null;
						string lcCommodityorclient = null;
						string lcSettlementand = null;
						string lcOrigtable = null;
						string lcChavingFilter = null;
						string lcClientfilter = null;
						string lcDateclause = null;
						string lcFirmfilter = null;
						string lcNotypeform = null;
						string lcNotypewhere = null;
						string lcOdate = null;
						string lcCommodity = null;
						lcSqlstring = string.Empty;
						string lcGranfirm = "";
						string lcGranbooking = "";
						DataTable Loop1;
						string lcClientdownlinefirm = "";
						// Row-level access limits apply only to branch ids that start with "S" but
						// are not exactly "S". An empty gcBranchid makes Substring throw, which
						// lands in the catch and returns null.
						if (loVelmera.gcBranchid.Substring(0, 1) == "S")
						{
							if (loVelmera.gcBranchid != "S")
							{
								if (loVelmera.gnSubho == 1)
								{
									int X ;
									// Up to 75 sub-branches, or any individual login, are inlined
									// as literal values; larger sets are read from
									// family_firmaccess for the current firm and user instead.
									if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
									{
										lcGranfirm = "(select ";
										lcGranbooking = "(select ";

										// Builds a UNION of single-row selects from DUAL and stops
										// at the first blank entry. For example, {"A","B",""}
										// gives "(select 'A' From Dual Union select 'B' From Dual
										// )"; a full array is closed when the last element is
										// reached.
										for (X = 0; X <= loVelmera.gaSubbranchho.Length - 1; X++)
										{
											lcGranfirm = lcGranfirm + " '" + loVelmera.gaSubbranchho[X] + "' ";
											lcGranbooking = lcGranbooking + " '" + loVelmera.gaSubbranchho[X] + "' ";

											if (X + 1 <= loVelmera.gaSubbranchho.Length - 1)
											{
												if (loVelmera.gaSubbranchho[X + 1].Trim() != string.Empty)
												{
													lcGranfirm = lcGranfirm + " From Dual Union select ";
													lcGranbooking = lcGranbooking + " From Dual Union select ";
												}
												else
												{
													lcGranfirm = lcGranfirm + " From Dual )";
													lcGranbooking = lcGranbooking + " From Dual )";
													break;
												}
											}
											else { lcGranfirm = lcGranfirm + " From Dual )"; lcGranbooking = lcGranbooking + " From Dual )"; }
										}
									}
									else
									{
										lcGranfirm = "(SELECT distinct family as code from family_firmaccess ";
										lcGranfirm = lcGranfirm + " where rmcode ='" + loVelmera.gcFirmnumber + "' and usercode ='" + loVelmera.gcUserid + "' ";
										lcGranfirm = lcGranfirm + ") ";
										lcGranbooking = "(SELECT distinct subfamily as code from family_firmaccess ";
										lcGranbooking = lcGranbooking + " where rmcode ='" + loVelmera.gcFirmnumber + "' and usercode ='" + loVelmera.gcUserid + "' ";
										lcGranbooking = lcGranbooking + ") ";
									}

									// When any of the eight downline flags is set, the client
									// codes are narrowed further to clients whose clientgroup is
									// one of gaSubbranchcode.
									if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
									{
										int U ;
										lcClientdownlinefirm = lcClientdownlinefirm + "(";

										// Each element adds one clientcode select joined by "
										// Union ", using the same stop-at-first-blank rule as
										// above. For example, {"G1","G2"} yields "( SELECT ...
										// clientgroup ='G1'  Union  SELECT ... clientgroup ='G2'
										// )".
										for (U = 0; U <= loVelmera.gaSubbranchcode.Length - 1; U++)
										{
											if (loVelmera.gnFamilyfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnSubFamilyfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnDealerfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnCurDealerfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnCrossdealerfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' union SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnTeamleaderfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else if (loVelmera.gnIntroducerfilter == 1)
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " SELECT clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											else
											{
												lcClientdownlinefirm = lcClientdownlinefirm + " select  clientcode from clientaccounts where clientgroup ='" + loVelmera.gaSubbranchcode[U] + "' ";
											}
											if (U + 1 <= loVelmera.gaSubbranchcode.Length - 1)
											{
												if (loVelmera.gaSubbranchcode[U + 1].Trim() != string.Empty)
												{
													lcClientdownlinefirm = lcClientdownlinefirm + " Union ";
												}
												else
												{
													lcClientdownlinefirm = lcClientdownlinefirm + " )";
													break;
												}
											}
											else { lcClientdownlinefirm = lcClientdownlinefirm + " )"; }
										}
										// The same subquery limits the first branch on
										// mtmclientsumm.clientcode and the second branch on
										// stfutstf.code.
										lcExchnageorclient = " and mtmclientsumm.clientcode in " + lcClientdownlinefirm;
										lcCommodityorclient = " and stfutstf.code in " + lcClientdownlinefirm;
									}
								}
								else
								{
									// Without sub-HO access, the branch restriction collapses to
									// the user's own gcBranchcode.
									lcGranfirm = "(select distinct '" + loVelmera.gcBranchcode + "' as code from dual )";
									lcGranbooking = "(select distinct '" + loVelmera.gcBranchcode + "' as code  from dual )";
								}
							}
						}
						Loop1 = new DataTable();
						string lcClientinp = string.Empty;
						string lcClientinpOrg = string.Empty;
						// The two split forms of the client filter go to the first and second
						// branch respectively; they stay empty when no client filter is given.
						if (!string.IsNullOrEmpty(tcClientfilter))
						{
							lcClientinp = loVelmera.Inputstringsplitter(tcClientfilter, 2);
							lcClientinpOrg = loVelmera.Inputstringsplitter(tcClientfilter, 20);
						}
						// These prefixes let one set of rules produce matching fragments for both
						// source tables.
						lcOrigtable = "mtmclientsumm";
						lcCommodity = "llretail.stfutstf";
						// The exchange filter applies only when tnEntireexchange is 0.
						lcExchangeand = tnEntireexchange == 0 ? " and " + lcOrigtable + ".exchangecode in (" + tcExchangecode + ")" : "";
						lcBookand = tnEntireexchange == 0 ? " and " + lcCommodity + ".exchangecode in (" + tcExchangecode + ")" : "";
						// A book-type filter needs both tnEntireexchange and tnEntirebooktype to
						// be 0. lcChavingFilter targets mtmclientsumm and lcClientfilter targets
						// stfutstf.
						lcChavingFilter = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " and " + lcOrigtable + ".booktype in (" + tcBooktypecode + ")" : "";
						lcClientfilter = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " and " + lcCommodity + ".booktype in (" + tcBooktypecode + ")" : "";
						lcSettlementand = "";
						lcNotypeform = "";
						// The settlement filter applies only when both bounds are non-zero. Equal
						// bounds give an equality test; otherwise an inclusive range is used. For
						// example, 3 and 7 give "tdate >= 3 and tdate <= 7", and sdate gets the
						// same range on stfutstf.
						if (tnEntireexchange == 0 && tnStartsettlement != 0 && tnEndSettlement != 0)
						{
							if (tnStartsettlement == tnEndSettlement)
							{
								lcSettlementand = " and " + lcOrigtable + ".tdate = " + tnStartsettlement.ToString() + " ";
								lcNotypeform = " and " + lcCommodity + ".sdate = " + tnStartsettlement.ToString() + " ";
							}
							else
							{
								lcSettlementand = " and " + lcOrigtable + ".tdate >= " + tnStartsettlement.ToString() + " and " + lcOrigtable + ".tdate <= " + tnEndSettlement.ToString() + " ";
								lcNotypeform = " and " + lcCommodity + ".sdate >= " + tnStartsettlement.ToString() + " and " + lcCommodity + ".sdate <= " + tnEndSettlement.ToString() + " ";
							}
						}
						// With tnIgnorefirmnumber 0 only the logged-in firm is read; otherwise the
						// caller's tcFirmfilter list is used.
						lcFirmfilter = tnIgnorefirmnumber == 0 ? " and " + lcOrigtable + ".firm = '" + loVelmera.gcFirmnumber + "'" : " and " + lcOrigtable + ".firm in (" + tcFirmfilter + ")";
						lcNotypewhere = tnIgnorefirmnumber == 0 ? " and " + lcCommodity + ".firm = '" + loVelmera.gcFirmnumber + "'" : " and " + lcCommodity + ".firm in (" + tcFirmfilter + ")";
						// Dates are sent as quoted day-abbreviated-month-year strings. The month
						// abbreviation comes from the current culture, and the database must read
						// that text as a date.
						if (tdStartdate == tdEnddate)
						{
							lcDateclause = " and " + lcOrigtable + ".tdate = '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
							lcOdate = " and " + lcCommodity + ".odate = '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
						}
						else
						{
							lcDateclause = " and " + lcOrigtable + ".tdate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "' and " + lcOrigtable + ".tdate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "'";
							lcOdate = " and " + lcCommodity + ".odate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "' and " + lcCommodity + ".odate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "'";
						}
						string lcCheckforoption = "";

						// The outer query sums bnotional and snotional per product, contract
						// group, fixing currency, buydate, buydate2 and firm across both branches.
						lcSqlstring += "select stfxrate.product,stfxrate.contractgroup, stfxrate.fixingcurrency,stfxrate.buydate, stfxrate.buydate2, Sum(stfxrate.bnotional) As bnotional,Sum(stfxrate.snotional) As snotional,stfxrate.firm from ";
						// First branch: mtmclientsumm rows for FUTURES, CASH or SPOT products with
						// a buydate and zero sellqty. Expiry is taken from the EXPIRYDATE node of
						// the analysis XML, or from xdate when that node is null. buyrate is
						// buyval/buyqty divided by the product multiplication factor, where a null
						// or 0 factor counts as 1.
						lcSqlstring += "(SELECT  mtmclientsumm .firm, mtmclientsumm.clientcode as code,booktype as booktype, tdate odate,mtmclientsumm.exchangecode as exchangecode, '' As grname,'' As grname1,llretail.clientaccounts.clientgroup As groupcode, '' grmapcode, llretail.clientaccounts.branchcode clmapcode, '' series,mtmclientsumm.commodity product,mtmclientsumm.commodity, xdate exper,currencycode fixingcurrency, llretail.clientaccounts.clientgroup  contractgroup,buydate buydate, buydate2 buydate2,strikeprice strike,Substr(DECODE(EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE'),null, To_Char(xdate,'YYYYMMDD'),EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE')),1,6) mper,xdate As dper,buyqty As notional,buyqty As trnover,buyqty As buyqty,0 As sellqty,0 triggerprice,0 As dtrnover,0 As settleprice, 0 As closerate,buyval As value,DECODE(EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE'),null,To_Char(xdate,'YYYYMM'),Substr(EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE'),1,6)) per,DECODE(EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE'),null,To_Char(xdate,'YYYYMMDD'), EXTRACTVALUE(XMLTYPE(analysis),'/ANALYSIS/DEFAULT/EXPIRYDATE')) expiry, 0 As dkeyno, (buyval / buyqty) /decode(llretail.products.multiplicationfactor,null,1,0,1,llretail.products.multiplicationfactor) As buyrate,buyval buyvalue,0 sellvalue, tdate sdate ,'BU' As groupby,buyqty As bnotional, 0 As snotional, '' trxncode, llretail.clientaccounts.network, llretail.clientaccounts.tradetype, clientaccounts.tradetype, 'Granted Report 5' remark FROM LLRETAIL.mtmclientsumm join llretail.clientaccounts on clientaccounts.clientcode = mtmclientsumm.clientcode left join llretail.products on products.code=llretail.mtmclientsumm.commodity WHERE mtmclientsumm.commodity in (select code from llretail.products where nature in('FUTURES','CASH','SPOT')) and buydate is not null and sellqty=0 ";
						lcSqlstring = lcSqlstring + " " + lcExchnageorclient + lcBookorclient + lcCheckforoption;
						lcSqlstring = lcSqlstring + lcExchangeand + lcChavingFilter + lcSettlementand + lcFirmfilter + (lcGranfirm == "" ? "" : " and llretail.clientaccounts.branchcode in " + lcGranfirm);
						lcSqlstring = lcSqlstring + tcMainstring + tcSubstring + lcDateclause + lcClientinp + " ";
						// Second branch: stfutstf rows for the same product natures, joined to
						// branchview twice, byr by groupcode and clr by the row's own code. Its
						// err column serves as the contract group.
						lcSqlstring += " Union all Select stfutstf.firm, stfutstf.code,stfutstf.booktype as booktype, stfutstf.odate,stfutstf.exchangecode as exchangecode,byr.name As grname,byr.name1 As grname1, stfutstf.groupcode, byr.mapcode As grmapcode, clr.mapcode As clmapcode, '' series, stfutstf.product as product,stfutstf.commodity,stfutstf.expiry As exper,stfutstf.fixingcurr as fixingcurrency, stfutstf.err As contractgroup,stfutstf.buydate, stfutstf.buydate2,stfutstf.strike,To_Char(stfutstf.dper,'YYYYMM') As mper, stfutstf.per As dper,0 As notional,stfutstf.buyqty As trnover,stfutstf.bqty As buyqty, 0 As sellqty,0 triggerprice,0 As dtrnover,0 As settleprice, 0 As closerate,stfutstf.buyval As value, To_Char(stfutstf.expiry,'YYYYMM') per, To_Char(stfutstf.expiry,'YYYYMMDD') expiry, 0 As dkeyno, stfutstf.tradpricerate buyrate,stfutstf.buyval buyvalue,0 As sellvalue,stfutstf.sdate,'BU' As groupby,stfutstf.buyqty As bnotional, 0 As snotional, '' trxncode, stfutstf.network, byr.tradetype, clr.tradetype branchstatus ,'Granted Report 3' remark from llretail.stfutstf Join llretail.branchview byr on byr.firm = stfutstf.firm and (byr.code = stfutstf.groupcode) Join llretail.branchview clr on clr.firm = stfutstf.firm and (clr.code = stfutstf.code) where stfutstf.product  in (select code from llretail.products where nature in('FUTURES','CASH','SPOT')) ";
						// The extra qty=0 condition is added only when tnExcludeOptionsbf is 1.
						if (tnExcludeOptionsbf == 1)
						{
							lcSqlstring += " and stfutstf.qty=0 ";
						}
						lcSqlstring += " and stfutstf.buydate is not null ";
						lcSqlstring = lcSqlstring + " " + lcBookand;
						lcSqlstring = lcSqlstring + lcClientfilter + lcNotypeform + lcNotypewhere + (lcGranbooking == "" ? "" : " and clr.mapcode in " + lcGranbooking) + lcCommodityorclient;
						lcSqlstring = lcSqlstring + tcMainstring + tcSubstring + lcOdate + lcClientinpOrg + " ";
						// Both joins are LEFT joins limited to the current firm. Rows with no
						// txdmatst match survive the WHERE, because coalesce turns the missing
						// scrtype into 'X' and udlc is null.
						lcSqlstring += ") stfxrate Left Join llretail.product_series_linkage On stfxrate.product = llretail.product_series_linkage.product ";
						lcSqlstring = lcSqlstring + " and llretail.product_series_linkage.firm = '" + loVelmera.gcFirmnumber + "' ";
						lcSqlstring += " Left Join llretail.txdmatst On stfxrate.contractgroup = llretail.txdmatst.ctt and stfxrate.exchangecode = llretail.txdmatst.exc ";
						lcSqlstring = lcSqlstring + " and llretail.txdmatst.firm = '" + loVelmera.gcFirmnumber + "' ";
						lcSqlstring += " Where coalesce(llretail.txdmatst.scrtype, 'X') <> 'OF'  and llretail.txdmatst.udlc is null ";
						lcSqlstring = lcSqlstring + " and stfxrate.firm = '" + loVelmera.gcFirmnumber + "' ";
						// Grouping and ordering keys match, so each output row is one product,
						// currency, contract-group and buy-date combination.
						lcSqlstring += " Group By stfxrate.product,stfxrate.buydate,stfxrate.buydate2,stfxrate.contractgroup,stfxrate.fixingcurrency,stfxrate.firm Order By stfxrate.product,stfxrate.fixingcurrency,stfxrate.contractgroup,stfxrate.buydate ";

						// The adapter is kept on loVelmera, replacing any earlier one; Fill leaves
						// an already open connection open.
						loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
						int lnresult = loVelmera.moDataadapter.Fill(Loop1);

						// On success the row count is reported through the same message field used
						// for errors.
						loVelmera.gcErrormessage = "Returned Rows " + Loop1.Rows.Count.ToString();

						// One frame up the call stack gives the caller's name. When it matches
						// SPGLOBALALLSUMMARYOUTPUT, ignoring case, the connection stays open for
						// that caller's next queries.
						if (new StackTrace().GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "SPGLOBALALLSUMMARYOUTPUT" && loVelmera.gcConn.State == ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}
						return Loop1;
					}
					catch (Exception Excep)
					{
						// Takes the trailing line number from the stack trace when it ends in
						// ":line N"; otherwise 0 is reported.
						int lnErrorPos = 0;
						if (Regex.IsMatch(Excep.StackTrace, "\\:line\\s[0-9]+$"))
						{
							if (Regex.Match(Excep.StackTrace, "\\:line\\s[0-9]+$").Index > 0)
							{
								lnErrorPos = Convert.ToInt32(Regex.Match(Excep.StackTrace, "\\:line\\s([0-9]+)$").Groups[1].Value);
							}
						}
						loVelmera.gcErrormessage = "Error : " + Excep.Message + Environment.NewLine + "Found in method : " + MethodBase.GetCurrentMethod().Name + " on Line Nuber : " + lnErrorPos.ToString();
						// The SQL built so far is logged with the message, then the connection is
						// closed and null returned.
						loVelmera.WriteToErrorLog("Futuresnotionalplincl", Excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSqlstring);
						if (loVelmera.gcConn.State == ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}
						return null;
					}
				}
	}
}
