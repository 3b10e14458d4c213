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


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

