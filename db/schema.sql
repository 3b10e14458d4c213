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
CREATE TABLE closingmarketrate (processdate oracle.date, firmnumber varchar(10), instname varchar(50), instgrpname varchar(50),
  instid varchar(20), clientinstname varchar(50), currname varchar(10), sourcename varchar(30), rate numeric,
  bidrate numeric, askrate numeric);
CREATE TABLE closingmarketrateotc (processdate oracle.date, firmnumber varchar(10), instname varchar(50), instgrpname varchar(50),
  instid varchar(20), clientinstname varchar(50), otcinstname varchar(50), currname varchar(10), sourcename varchar(30),
  bidrate numeric, askrate numeric);
CREATE VIEW v_closingmarketrateotc AS SELECT * FROM closingmarketrateotc;
-- Oracle package com9g.closingmarketrate: a package is a schema here (see the stand-in's rules).
CREATE SCHEMA closingmarketrate;
CREATE FUNCTION closingmarketrate.closingmarketratebase() RETURNS SETOF closingmarketrate
  LANGUAGE sql STABLE AS 'SELECT * FROM closingmarketrate';
CREATE TABLE ldmaster (is_active numeric, ld_client_code varchar(10), ld_fin_year varchar(9),
  ld_input_upper_case varchar(100), ld_import_export_files varchar(100),
  ld_client_order_id_format varchar(100), ld_use_remark_id varchar(100),
  ld_remark_id_format varchar(100), ld_use_auto_remark varchar(100),
  ld_surveillance_mandatory varchar(100), ld_giveup_code varchar(100),
  ld_ucc_exch_code varchar(100), ld_nse_fim_field varchar(100), ld_bse_fim_field varchar(100),
  ld_mcx_fim_field varchar(100), ld_ncdex_fim_field varchar(100), ld_bsemf_fim_field varchar(100),
  ld_nsecur_fim_field varchar(100), ld_bsecur_fim_field varchar(100),
  ld_nsemf_fim_field varchar(100), ld_nsefo_fim_field varchar(100),
  ld_bsefo_fim_field varchar(100), ld_bsx_fim_field varchar(100), ld_cds_fim_field varchar(100),
  ld_nslb_fim_field varchar(100), ld_show_basis varchar(100), ld_default_margin numeric,
  ld_show_feed varchar(100), ld_backup_retain_days numeric, ld_show_full_acccode varchar(100),
  ld_show_settrate varchar(100), ld_authorize_password varchar(100),
  ld_sett_type_list varchar(100), ld_use_close_out varchar(100), ld_update_buy_sell varchar(100),
  ld_update_quantity varchar(100), ld_use_transdate varchar(100),
  ld_use_trade_confirmation varchar(100), ld_use_trade_prefix varchar(100),
  ld_use_refcode varchar(100), ld_use_benificiary_code varchar(100),
  ld_use_authorizedparty varchar(100), ld_use_scriptchk varchar(100),
  ld_use_unmatched_script varchar(100), ld_use_unmatched_cp varchar(100),
  ld_use_unmatched_trade_type varchar(100), ld_default_firm_parameters varchar(100),
  ld_caption varchar(100), ld_app_socket_port numeric, ld_use_template varchar(100),
  ld_use_remark_id_aby varchar(100), ld_use_ctcl_aby varchar(100), ld_use_trdflw_aby varchar(100),
  ld_use_generatetransferplan_aby varchar(100), ld_closing_sptexrate varchar(100),
  ld_upldcp_exchage_closing varchar(100), ld_derivatives_cost varchar(100),
  ld_stock_cost varchar(100), ld_commodities_cost varchar(100), ld_currency_cost varchar(100),
  ld_margin_call_calc varchar(100), ld_interest_nxt_day_calc varchar(100),
  ld_transfer_mtm_position varchar(100));
CREATE TABLE usermaster (user_name varchar(30), location_name varchar(50), ip_address varchar(40), is_active numeric);
CREATE TABLE exorbitusers (exo_user_alias varchar(10), exo_custodian_code varchar(30));
CREATE TABLE ldtempapprovedtrades (transaction_date oracle.date, file_type varchar(10), file_name varchar(255),
  exchange_code varchar(10), booktype_code varchar(10), sett_no numeric, total_records numeric, total_success numeric,
  failed_records numeric, file_date oracle.date, location_name varchar(50), user_id varchar(30), file_size numeric,
  ip_address varchar(40));
CREATE TABLE transettings (tran_code varchar(10), transaction_date oracle.date, file_type varchar(10), file_name varchar(255),
  exchange_code varchar(10), booktype_code varchar(10), sett_no numeric, next_document_no numeric);
-- The security views ClientSecurity reads (one row a secured record, keyed by CHEQINO).
CREATE TABLE filvw (insurer_code varchar(10), userid varchar(30), cheqino varchar(20), partycode varchar(10));
CREATE TABLE indtvw (LIKE filvw);
CREATE TABLE ppindvw (LIKE filvw);


-- LdAddon (account lists, settlement master, exchange parameters)


-- Shortage reports I (Shortagedeliveries, getClientlisttable, Deliveryposition, InternalmarketShortage)


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

