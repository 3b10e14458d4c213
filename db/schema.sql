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
-- Oracle's NVL takes max(DATE) (a timestamp here) beside a DATE (orafce's domain): one plain overload.
CREATE FUNCTION nvl(timestamp, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE TABLE settlementmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric);
CREATE TABLE bo_client_mstr (client_id varchar(20), client_code varchar(20), client_name varchar(100), client_type varchar(10),
  ba_number varchar(10), phy_client_id numeric, deleted_ind numeric, branch_id varchar(10), branch_code varchar(10),
  branch_name varchar(60), client_category varchar(20), person_kyc_code varchar(20), affiliate_ind varchar(1),
  phone_o varchar(20), dp_id varchar(16), dp_cltno varchar(16), subbroker_code numeric);
CREATE TABLE cmb_family (client_id varchar(20), tl_client_admin varchar(20));
CREATE TABLE cmb_subfamily (client_id varchar(20), tl_client_admin varchar(20));
CREATE TABLE cmb_subbrok_client_mapping (client_id varchar(20), user_code varchar(20));
CREATE TABLE cmb_user_client_mapping (firm_id varchar(10), user_id varchar(30), client_id varchar(20));
CREATE TABLE cmb_product_mapping (client_id varchar(20), child_client_id varchar(20), firm_id varchar(10), product_code varchar(10), deleted_ind numeric);
CREATE TABLE cmb_client_product_mapping (client_id varchar(20), firm_id varchar(10), rm_admin varchar(20));
CREATE TABLE all_tm_client_allocation (client_id varchar(20), firm_id varchar(10), ba_client_admin varchar(20), to_date date);
CREATE TABLE branch_mstr (ba_number varchar(10), branch_code varchar(10));
CREATE TABLE mt_settlement_mapping (settlement_no varchar(20), series varchar(10), exchange varchar(10));
CREATE TABLE mt_settlement_shortf (client_id varchar(20), firm_id varchar(10), financial_year varchar(10), compensate numeric,
  settlement_no varchar(20), series varchar(10), branch_cd varchar(10), shortage_type numeric, short_type numeric, isin varchar(12),
  deleted_ind numeric, pro_scrip_cd varchar(20), pro_avg_price numeric, sett_id numeric, market_type varchar(10), bo_dp_id varchar(16),
  exchange varchar(10), exchange_code varchar(10), pay_in date, pay_out date, deficiency numeric, margin_pay varchar(10),
  shortage_qty numeric, short_qty numeric, client_had_qty numeric, debit_qty numeric, remarks varchar(100),
  nser_fno varchar(20), disp_qty numeric, trade_no varchar(20), strike_price numeric);
CREATE TABLE mt_settlement_trade (client_id varchar(20), firm_id varchar(10), settlement_no varchar(20), series varchar(10),
  scrip_cd varchar(20), exchange_code varchar(10), debit_qty numeric, credit_qty numeric, client_had_qty numeric, client_held numeric,
  buy_qty numeric, deleted_ind numeric, shortage_type numeric);
CREATE TABLE dp_acct_mstr (branch_cd varchar(10), ba_number varchar(10), dp_id varchar(16), dp_cltno varchar(16), dptype varchar(10),
  default_ind numeric, default_dp numeric, deleted_ind numeric, sb_number numeric);
CREATE TABLE mt_exchange_master (ba_number varchar(10), remarks varchar(20), pay_in2 varchar(200));
CREATE TABLE tbat_poadtl (firmnumber varchar(10), customer_code varchar(20), customername varchar(100), poanumber varchar(20),
  poadate date, ponumber varchar(20), gradecode varchar(20), productgroupcode varchar(20), poaqty numeric, pondqty numeric,
  grswt numeric, ntwt numeric, remarks varchar(200), remarks1 varchar(200), shortdelqty numeric, greenstockqty numeric,
  branchbookedqty numeric, xlstockqty numeric, depot_code varchar(10), personcategorycode varchar(10), branch_code varchar(10));
CREATE TABLE tbat_customer (subbranchcode varchar(20), depot_code varchar(10), branch_code varchar(10), family_code varchar(20),
  subfamily_code varchar(20), dealer_code varchar(20), curdealer_code varchar(20), team_code varchar(20), intro_code varchar(20));
CREATE TABLE tbat_depot (depot_code varchar(10), order_sequence numeric);
CREATE TABLE tbat_productgrp (productgroup_code varchar(20));
CREATE TABLE tbat_branch (branchcode varchar(10), branch varchar(60));
CREATE TABLE vw_customer01 (customer_code varchar(20), confromfile varchar(20));
CREATE TABLE vw_document01 (branch_code varchar(10), document_finyear varchar(20), document_number varchar(20), confromfile varchar(20), pur_type varchar(10));
CREATE TABLE tbat_customerexcdelivery (customer_code varchar(20));
CREATE TABLE tbat_pocategory (pocategory_code varchar(10));
CREATE TABLE tbat_personcategory (personcategory_code varchar(10), personcategory varchar(60));
CREATE TABLE ba_exg_seg_mapping (exchange_code varchar(10), series varchar(10), ba_num varchar(10), deliveryout_blocked_ind numeric);


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

