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


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)
CREATE TABLE intbal (inb_firmnumber varchar(10), inb_bookcode numeric, inb_virtwhstat varchar(10));
CREATE TABLE stockexchangemaster (firmnumber varchar(10), incomingcode varchar(10), stockexchange varchar(10));
CREATE TABLE stockmaster (sto_firmnumber varchar(10), sto_stockid varchar(20), sto_entryid numeric, sto_entrydate date,
  sto_stockexchange varchar(10), sto_virtwhstat varchar(10));
CREATE TABLE stkbalhistory (sth_trackid numeric, sth_stockexchange varchar(10), sth_entryid numeric, sth_stoentryid numeric,
  sth_date date, sth_booktype varchar(10), sth_setupby varchar(20), sth_transqty numeric, sth_defectiveqty numeric,
  sth_docnumber varchar(20), sth_docitem numeric, sth_item numeric, sth_virtwhstat varchar(10));
CREATE TABLE sohistory (sohist_docrev varchar(20), sohist_entryid numeric, sohist_stoentryid numeric, sohist_date date,
  sohist_booktype varchar(10), sohist_setupby varchar(20), sohist_transqty numeric, sohist_defectiveqty numeric,
  sohist_docnumber varchar(20), sohist_docitem numeric, sohist_item numeric, sohist_virtwhstat varchar(10));
CREATE TABLE merchanthierarchy (merch_number varchar(20), merch_firmnumber varchar(10), merch_stockexchange varchar(10), merch_status varchar(1));
CREATE TABLE trkstkbal (tsbmerchnumber varchar(20), tsbfirmnumber varchar(10), tsblocationcode varchar(20), tsbstatus varchar(1),
  tsbvarqty numeric, internaltransdate date);
CREATE TABLE dncontent (dnc_entryid numeric, dnc_stockid varchar(20), dnc_booktype varchar(10), dnc_inventitem numeric,
  dnc_trackingno varchar(20), dnc_uniqueno varchar(20), dnc_main varchar(1), dnc_stockexchange varchar(10),
  dnc_firmnumber varchar(10), dnc_canceled varchar(1));
CREATE TABLE dncontenthistory (LIKE dncontent);
CREATE TABLE icstkbal (icstockid varchar(20), icbooktype varchar(10), icsetupby varchar(20), icitem varchar(10),
  iclocationcode varchar(20), icfirmnumber varchar(10), giicgoodsqty numeric, gircode date);
CREATE TABLE invorderstktrans (iso_firmnumber varchar(10), iso_stockid varchar(20), iso_booktype varchar(10),
  iso_inventitem numeric, iso_transdate date);
CREATE SEQUENCE official_entryno;
CREATE SEQUENCE official_trackno;
CREATE FUNCTION logicnext_official_entryno() RETURNS numeric LANGUAGE sql AS 'SELECT nextval(''official_entryno'')';
CREATE FUNCTION logicnext_official_trackno() RETURNS numeric LANGUAGE sql AS 'SELECT nextval(''official_trackno'')';
CREATE TABLE fac_trades (trd_no varchar(20), trd_date date, trd_firm varchar(10), trd_fy varchar(10), trd_book varchar(1),
  trd_brn varchar(10), trd_code varchar(20), trd_fam varchar(20), trd_scrip varchar(20), trd_isin varchar(12),
  trd_series varchar(2), trd_bs varchar(1), trd_qty numeric, trd_rate numeric, trd_internal varchar(1), trd_acd varchar(1),
  trd_actcloseflag varchar(1), trd_exc_ref varchar(20), trd_dlv_ref varchar(20), trd_status varchar(10));
CREATE TABLE gen_seg (scr_code varchar(20), scr_exc_code varchar(10), scr_name varchar(60));
CREATE TABLE gen_exc (exc_code varchar(10), exc_exc_id varchar(10));
CREATE TABLE client_status (client_code varchar(20), ucc_code varchar(20), client_status varchar(1), freeze_status varchar(2),
  debit_status varchar(2));
CREATE TABLE client_master_dp (ucc_code varchar(20), pan_no varchar(20), passport_no varchar(20), family_id varchar(20),
  sub_family_id varchar(20), dealer_code varchar(10), bal_code varchar(10), teamleader_code varchar(10),
  introducer_code varchar(10), agent_code varchar(10), dp_id varchar(16), beneficiary_id varchar(16));
CREATE TABLE bah_ahmaster (bad_code varchar(20));
CREATE TABLE bis_tradefiles (receiptno varchar(400));
-- settlementmaster is the LdAddon section's; this minimal one stands until that section lands.
CREATE TABLE settlementmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric);
CREATE TABLE bilm (subbranchho varchar(10), l_regional_code varchar(10));
CREATE SCHEMA isettlements;
CREATE TABLE isettlements.order_processing_history (firm_no varchar(10), order_id varchar(20), party_code varchar(20),
  isin varchar(12), branchcode varchar(10), familycode varchar(10), user_id varchar(30), trader_id varchar(20),
  cterm_id varchar(20), client_type varchar(5), client_logintime date, settlement_date date, settlement_no varchar(10),
  order_time date, order_date date, bs varchar(1), company_code varchar(10), exchange varchar(10), status varchar(1));
CREATE SCHEMA cdsl;
CREATE TABLE cdsl.depmaster (firm_no varchar(10), party_code varchar(20), node_cd varchar(16), beneficairyid varchar(16),
  depository varchar(10), ee_cd varchar(10), isin_seq numeric, status varchar(10));
CREATE SCHEMA cdsldp;
CREATE TABLE cdsldp.drec (dpid varchar(16), beneficiary_ac_no varchar(16), trading_ac_no varchar(16));


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

