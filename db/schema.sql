-- Tables and views the jobs read and write, in PostgreSQL + orafce SQL (the Oracle stand-in runs
-- every statement on it). Oracle DATE columns are oracle.date, NUMBER numeric, text varchar.
-- Loaded into a database that has the orafce extension and search_path oracle, public, pg_catalog.

-- Login (Velmera.ldclasslibrary.Initconnection)
CREATE TABLE vuserlogon (datasessionid numeric, username varchar(30), loginipaddress varchar(40));
CREATE TABLE vparameter (filestorage varchar(200), bankainvoicedir varchar(200), filepaths varchar(200), oracledmpdir varchar(200));
CREATE TABLE fmparameter2 (firmname varchar(10), username varchar(30), reportorder varchar(100), ignoredecimal varchar(3),
  runningbalance varchar(3), globalonmarket varchar(3), globalosonly varchar(3), financialsorting varchar(3));
CREATE TABLE fmparameter (firmname varchar(10), username varchar(30), subho numeric, subfamily numeric, dispatch numeric,
  finance numeric, tis numeric, sales numeric, indirecttax numeric, vms numeric, contractadmin numeric, filecategory numeric);
CREATE TABLE subhomaster (firmname varchar(10), subho varchar(10), vmscode varchar(10));
CREATE TABLE partymaster (firmname varchar(10), partycode varchar(10), subho varchar(10), vmscode varchar(10));
CREATE TABLE vms (firmname varchar(10), vmscode varchar(10), username varchar(30));
CREATE TABLE branchmaster (firmname varchar(10), username varchar(30), branchid varchar(10));
CREATE TABLE user_applications (processid numeric, firmid varchar(10), user_id varchar(30), logtime timestamp);

-- Velmera session calls (logs, closing rates, setup parameters, import stats, security)


-- LdAddon (account lists, settlement master, exchange parameters)


-- Shortage reports I (Shortagedeliveries, getClientlisttable, Deliveryposition, InternalmarketShortage)


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)
CREATE FUNCTION NumConvert(tcValue varchar) RETURNS numeric AS $$
BEGIN
  RETURN tcValue::numeric;
EXCEPTION WHEN others THEN
  RETURN 0;
END $$ LANGUAGE plpgsql IMMUTABLE;
-- Oracle takes date - (date - date); orafce has date - numeric and gives date - date as double precision.
CREATE FUNCTION oracle_date_minus_days(oracle.date, double precision) RETURNS timestamp AS 'SELECT $1 - $2::numeric' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR - (LEFTARG = oracle.date, RIGHTARG = double precision, FUNCTION = oracle_date_minus_days);
CREATE TABLE financialsystemmaster (firmnumber varchar(10), f_name varchar(20), financial_lock varchar(10), issystem numeric);
CREATE TABLE loginmaster (firmnumber varchar(10), financialyear varchar(20), f_name varchar(60), f_authorisedby numeric);
CREATE TABLE scripmaster (scripcode varchar(30), scripname varchar(100), cusipnumber varchar(20));
CREATE TABLE dpmaster (bpid varchar(20), bpblno varchar(20), bpname varchar(100), dptype numeric, recordtype numeric);
CREATE TABLE beneficiarymaster (accountno varchar(20), firmnumber varchar(10), bpid varchar(20), f_bpname varchar(100), f_family varchar(20),
  f_stateregistrationnumber varchar(10), f_categorycode varchar(10), f_memtype varchar(10), f_benbranchaccno varchar(20));
CREATE TABLE familymaster (firmnumber varchar(10), f_familycode varchar(20));
CREATE TABLE personsegmentmaster (accountno varchar(20), f_segment varchar(10));
CREATE TABLE persondetail (firmnumber varchar(10));
CREATE TABLE systemmaster (firmnumber varchar(10), settlementno numeric, scripcode varchar(30));
CREATE TABLE obligationmktmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric, scripcode varchar(30),
  bpid varchar(20), bpblno varchar(20), beneficiaryaccno varchar(20), clobqty numeric, obqty numeric, marginqty numeric,
  captialbenifitqty numeric, deliveredqty numeric, poatomarketpendingqty numeric, bpcashorderqty numeric, marketdealfor varchar(20));
CREATE TABLE f_stockmovementorderlog (firmnumber varchar(10), f_orderid numeric, f_dptype numeric, f_amount numeric, f_benaccno varchar(20));
CREATE TABLE f_stockmovementdaybooklog (firmnumber varchar(10), f_orderid numeric, exchangecode varchar(10), booktypecode varchar(10),
  settlementno numeric, f_scripcode varchar(30), f_bpid varchar(20), f_bpblno varchar(20), f_qty numeric, f_filterqty numeric,
  trn_desc varchar(100), trn_lowleveldesc varchar(100));
CREATE TABLE deliveryupdate (firmnumber varchar(10), clierecno numeric, accno numeric, custtype varchar(5), isin_code varchar(20),
  isin_name varchar(100), egquareshortcut varchar(30), settype varchar(5), position varchar(5), settno varchar(20), continl varchar(20),
  reqqty numeric, delqty numeric, segment varchar(10), betaqty numeric, eventdate oracle.date, selfqty numeric, transqty numeric,
  edittime oracle.date, reference1 varchar(50));
CREATE TABLE deliveryupdatearch (LIKE deliveryupdate);
-- Also in the LdAddon and Velmera sections (getSettlementmaster, getExchangeparameter, setUserImportFilesstat):
CREATE TABLE settlementmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric, settlementtype varchar(5), tradedate oracle.date);
CREATE TABLE exchangeparameter (bank_code varchar(10), finyear varchar(20), dpidno varchar(10));
CREATE TABLE usermaster (user_name varchar(30), location_name varchar(60), ip_address varchar(40), is_active numeric);
CREATE TABLE exorbitusers (exo_custodian_code varchar(30), exo_user_alias varchar(20));
CREATE TABLE ldtempapprovedtrades (transaction_date oracle.date, file_type varchar(20), file_name varchar(400), exchange_code varchar(10),
  booktype_code varchar(10), sett_no numeric, total_records numeric, success_records numeric, failed_records numeric, file_date oracle.date,
  location_name varchar(60), user_id varchar(30), file_length numeric, ip_address varchar(40));
CREATE TABLE transettings (tran_code varchar(5), transaction_date oracle.date, file_type varchar(20), file_name varchar(400),
  exchange_code varchar(10), booktype_code varchar(10), sett_no numeric, next_document_no varchar(20));


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

