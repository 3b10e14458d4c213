-- Tables and views the jobs read and write, in PostgreSQL + orafce SQL (the Oracle stand-in runs
-- every statement on it). Oracle DATE columns are oracle.date, NUMBER numeric, text varchar.
-- Loaded into a database that has the orafce extension and search_path oracle, public, pg_catalog.

-- Oracle's || skips a NULL operand: this one, found before pg_catalog's, does the same.
CREATE FUNCTION oracle_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT concat($1, $2)';
CREATE OPERATOR || (LEFTARG = text, RIGHTARG = text, FUNCTION = oracle_concat);
-- Oracle takes date - (date - date); orafce has date - numeric and gives date - date as double precision.
CREATE FUNCTION oracle_date_minus_days(oracle.date, double precision) RETURNS timestamp AS 'SELECT $1 - $2::numeric' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR - (LEFTARG = oracle.date, RIGHTARG = double precision, FUNCTION = oracle_date_minus_days);
-- Oracle's NVL takes max(DATE) (a timestamp here) beside a DATE (orafce's domain): one plain overload.
CREATE FUNCTION nvl(timestamp, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- Login (Velmera.ldclasslibrary.Initconnection)
CREATE TABLE vuserlogon (datasessionid numeric, username varchar(30), loginipaddress varchar(40));
CREATE TABLE vparameter (filestorage varchar(200), bankainvoicedir varchar(200), filepaths varchar(200), oracledmpdir varchar(200));
CREATE TABLE fmparameter2 (firmname varchar(10), username varchar(30), reportorder varchar(100), ignoredecimal varchar(3),
  runningbalance varchar(3), globalonmarket varchar(3), globalosonly varchar(3), financialsorting varchar(3));
CREATE TABLE fmparameter (firmname varchar(10), username varchar(30), subho numeric, subfamily numeric, dispatch numeric,
  finance numeric, tis numeric, sales numeric, indirecttax numeric, vms numeric, contractadmin numeric, filecategory numeric);
CREATE TABLE subhomaster (firmname varchar(10), subho numeric, vmscode varchar(10), salescode varchar(10), relationcode varchar(10),
  teamleader varchar(10), username varchar(30), freezing varchar(1), subflag varchar(1));
CREATE TABLE partymaster (firmname varchar(10), partycode varchar(10), subho numeric, vmscode varchar(10), salescode varchar(10),
  relationcode varchar(10), teamleader varchar(10), dealervmscode varchar(10), crossdealercode varchar(10));
CREATE TABLE vms (firmname varchar(10), vmscode varchar(10), username varchar(30), subflag varchar(1));
CREATE TABLE branchmaster (firmname varchar(10), username varchar(30), branchid numeric);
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
CREATE TABLE ldtempapprovedtrades (transaction_date oracle.date, file_type varchar(20), file_name varchar(400),
  exchange_code varchar(10), booktype_code varchar(10), sett_no numeric, total_records numeric, total_success numeric,
  failed_records numeric, file_date oracle.date, location_name varchar(50), user_id varchar(30), file_size numeric,
  ip_address varchar(40));
CREATE TABLE transettings (tran_code varchar(10), transaction_date oracle.date, file_type varchar(20), file_name varchar(400),
  exchange_code varchar(10), booktype_code varchar(10), sett_no numeric, next_document_no numeric);
-- The security views ClientSecurity reads (one row a secured record, keyed by CHEQINO).
CREATE TABLE filvw (insurer_code varchar(10), userid varchar(30), cheqino varchar(20), partycode varchar(10));
CREATE TABLE indtvw (LIKE filvw);
CREATE TABLE ppindvw (LIKE filvw);
-- The login hierarchy Loginoperatorfilter reads for a login of more than 75 branches.
CREATE TABLE insurer_corp (insccode varchar(30), supinscco varchar(30), rateline varchar(10), ratecode varchar(10), firm_number varchar(10));


-- LdAddon (account lists, settlement master, exchange parameters)
-- getAccountlisttable reads the firm's own schema, named as the firm (F001 here).
CREATE SCHEMA "F001";
CREATE TABLE "F001".account (account_number varchar, advisor_id varchar, agency_code varchar, back_office_assign_team_id varchar, back_office_assignment_user_id varchar, branch_number varchar, client_id varchar, institution_number varchar, market_value numeric, record_number varchar, tax_treatment varchar);
CREATE TABLE "F001".account_eisa (title varchar);
CREATE TABLE "F001".account_holding_solicited (acquired_date date, audit_trail_user_id varchar, cost_basis_price numeric, covered_person_id varchar, solicited_indicator varchar);
CREATE TABLE "F001".account_land (advice varchar, buy numeric, land_value numeric, sold numeric);
CREATE TABLE "F001".account_pts (account_number varchar);
CREATE TABLE "F001".account_service (service_code varchar);
CREATE TABLE "F001".account_status (title varchar);
CREATE TABLE "F001".account_type (account_type varchar, tax_qualification_code varchar);
CREATE TABLE "F001".address (city varchar, country_code varchar, line_1 varchar);
CREATE TABLE "F001".address_relationship (work_institution varchar);
CREATE TABLE "F001".back_office_workflow (assign_team_id varchar, bookkeeper varchar);
CREATE TABLE "F001".branch (branch_name varchar, branch_number varchar);
CREATE TABLE "F001".client (client_id varchar, date_of_birth date, email_id varchar, first_name varchar, last_name varchar, phone varchar, ssn_sin_id varchar, tax_id_type varchar);
CREATE TABLE "F001".employee ();
CREATE TABLE "F001".employer (employer_accepted_ind varchar, employer_id varchar, employer_name varchar);
CREATE TABLE "F001".enrollment (account_number varchar, branch_number varchar, citizen varchar, client_id varchar, enrolment_date date, first_name varchar, institution_number varchar, last_name varchar, old_tax_id varchar, residence_country varchar, tax_id varchar, telephone_number varchar);
CREATE TABLE "F001".intermediary_dealer (agency_code varchar, agency_name varchar, agency_number varchar);
CREATE TABLE "F001".investment_rep (first_name varchar, last_name varchar, main_agency_code varchar, main_agency_number varchar, user_id varchar);
CREATE TABLE "F001".plan (limit_eligibility varchar, title varchar);
CREATE TABLE "F001".plan_category (title varchar);
CREATE TABLE "F001".plan_provider (originator_user_id varchar, provider_type_id varchar, updated_date date, updated_user_id varchar, verified_date date, verified_user_id varchar);
CREATE TABLE "F001".plan_psu (psu_status_id varchar);
CREATE TABLE "F001".plan_psu_status (psu_status_id varchar, title varchar);
CREATE TABLE "F001".plan_status (title varchar);
CREATE TABLE "F001".plan_type (title varchar);
CREATE TABLE "F001".product (agency_code varchar, brokerage_price numeric, compensation_code varchar, consultant_compensation varchar, cusip_id varchar, issuer_number varchar, load_code varchar, load_description varchar, load_schedule_id varchar, market_value numeric, million_dollar_round varchar, payor_category varchar, product_id varchar, product_type varchar, rate_description varchar, wholesaler_branch_number varchar, wholesaler_category varchar, wholesaler_extra_interest varchar, wholesaler_id varchar);
CREATE TABLE "F001".product_name (product_name varchar);
CREATE TABLE "F001".product_type (title varchar);
CREATE TABLE "F001".prospect (branch_number varchar, client_group varchar, companion_prospect varchar, intermediary_dealer_code varchar, prospect_first_name varchar, prospect_last_name varchar, prospect_number varchar, referral_link_code varchar, referral_source varchar, referral_type varchar, referral_wholesaler varchar, referred_by varchar);
CREATE TABLE "F001".prospect_details (advisor_id varchar, client_id varchar, investment_rep_id varchar, prospect_number varchar);
CREATE TABLE "F001".prospect_eisa (title varchar);
CREATE TABLE "F001".prospect_intermediary_dealer (agency_code varchar, title varchar);
CREATE TABLE "F001".prospect_sic (sic_code varchar);
CREATE TABLE "F001".prospect_status (title varchar);
CREATE TABLE "F001".prospect_type (title varchar);
CREATE TABLE "F001".referral_data (url_code varchar, url_description varchar);
CREATE TABLE "F001".region (region_code varchar);
CREATE TABLE "F001".representative (branch_number varchar, client_id varchar, institution_number varchar, rep_code varchar);
CREATE TABLE "F001".representative_status (title varchar);
CREATE TABLE "F001".user_profile (first_name varchar, last_name varchar, user_id varchar);
CREATE TABLE "F001".wholesaler (first_name varchar, last_name varchar, title varchar, wholesaler_id varchar);
CREATE TABLE settlementmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric, tradedate oracle.date,
  settlementtype varchar(5), settled_from date, settled_todate date);
CREATE TABLE exchangeparameter (bank_code varchar(10), finyear varchar(20), dpidno varchar(10));


-- Shortage reports I (Shortagedeliveries, getClientlisttable, Deliveryposition, InternalmarketShortage)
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
  nser_fno varchar(20), disp_qty numeric, trade_no varchar(20), strike_price numeric, ibt_margin numeric);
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
CREATE TABLE vw_position (segment varchar(40), source varchar(40), statement_type varchar(40), data_type varchar(40),
  branch_group varchar(40), branch_hierarchy_level varchar(40), branch_code varchar(40), branch_name varchar(40),
  client_code varchar(40), party_code varchar(40), client_name varchar(40), ucc_code varchar(40), family_code varchar(40),
  subfamily_code varchar(40), family_name varchar(40), subfamily_name varchar(40), dealer_code varchar(40),
  dealer_name varchar(40), cross_dealer_code varchar(40), cross_dealer_name varchar(40), compliance_code varchar(40),
  compliance_name varchar(40), branch_manager_code varchar(40), branch_man_name varchar(40), relationship_code varchar(40),
  relationship_mgr_name varchar(40), introducer_code varchar(40), introducer_name varchar(40), intreffrencenumber varchar(40),
  scrippriceseries varchar(40), scrippricedate date, settlement_number varchar(40), trade_date date, settlement_end_date date,
  payout_date date, scrip_cd varchar(40), scripprice numeric, broker_cost_amt numeric, billable_statement numeric,
  split_statement numeric, bankcode varchar(40), bank_name varchar(40), bsemembercode varchar(40), bsemembername varchar(40),
  cmbpid varchar(40), statementtype varchar(40), member_code varchar(40), member_name varchar(40), old_member_name varchar(40),
  head_broker varchar(40), head_broker_name varchar(40), ho_code varchar(40), ho_name varchar(40), client_broker_id varchar(40),
  client_account_number varchar(40), scrip_group varchar(40), seg_scrip_type varchar(40), scrip_grp_cat varchar(40),
  scrip_issuer varchar(40), scrip_series varchar(40), scrip_name varchar(40), isin_code varchar(40), bse_sec_cd varchar(40),
  nse_sec_cd varchar(40), vat_flg numeric, vat_regd numeric, service_tax numeric, exch_turnover_tax numeric,
  service_tax_description varchar(40), insurance_charges numeric, sebi_turnover_fees numeric, other_chrg_service_tax numeric,
  levy_description varchar(40), exch_turnover numeric, exch_code varchar(40), exch_description varchar(40),
  exch_active_yn varchar(40), sebi_reg_no varchar(40), exch_reg_no varchar(40), comm_rate numeric, comm_amt numeric,
  stt_rate numeric, transaction_amount numeric, tax_amt_exch_curr numeric, levies_amount numeric, stt_amt numeric,
  cess_rate numeric, cess_amt numeric, surcharges_amount numeric, educational_cess_amt numeric, shecess_amount numeric,
  poaching_amount numeric, service_tax_cgst numeric, service_tax_sgst numeric, service_tax_igst numeric,
  service_tax_utgst varchar(40), service_tax_cess numeric, service_tax_oth_state numeric, levies_cgst varchar(40),
  levies_sgst varchar(40), levies_igst varchar(40), levies_utgst varchar(40), levies_cess varchar(40),
  levies_oth_state varchar(40), nettingrate numeric, debit_qty varchar(40), credit_qty varchar(40), open_to_sett numeric,
  open_to_sett_for_dp numeric, sale_to_oth_dp numeric, buy_for_trading_dp numeric, buy_for_investor_dp numeric,
  buy_by_oth_dp numeric, openbal_by_member numeric, add_bal_by_member numeric, total_bal_by_member numeric,
  payin_ap_prov numeric, payin_ac_prov numeric, other_exchanges_cha numeric, deposit_start_no varchar(40),
  deposit_end_no varchar(40), chequeno varchar(40), cheque_certificate_no varchar(40), cheque_cert_type varchar(40),
  opening_balance numeric, deposit numeric, withdrawal numeric, closing_balance numeric, bop numeric, total_debits numeric,
  total_credits numeric, margin_pledge_need numeric, margin_pledge_set numeric, eod_bal_pledged numeric,
  margin_pledge_avail numeric, add_bal_to_obl numeric, cgst numeric, sgst numeric, igst numeric, utgst varchar(40),
  oth_state_tax numeric, cess numeric, special_levi numeric, handling_charges numeric, lst_transaction_tax numeric,
  sauda_amt numeric, nbrok numeric, online_brokerage numeric, ins_charges numeric, ona_instr_charges numeric,
  ona_broker_cost numeric, direact_bank_name varchar(40), depository_id varchar(40), del_no varchar(40),
  nse_seb_inc_fee_amt numeric, cb_flag varchar(40), inter_sett_end_date date, indian_co_code varchar(40), cl_code varchar(40),
  sauda_date date, margin_amount numeric, incr_val varchar(40), schemecode varchar(40), trnx_type varchar(40),
  accttype varchar(40), cover_order_flg varchar(40), nse_inter_sett_end_date date, int_party_cd varchar(40), dpid varchar(40),
  billed varchar(40), firm_name varchar(40), participantcode varchar(40), sett_mst varchar(40));
CREATE TABLE vw_delivery_demat_mst (firm_name varchar(10), branch_cd varchar(10), party_code varchar(20), long_name varchar(100),
  family_name varchar(60), subfamily_name varchar(60), scrip_cd varchar(20), scrip_name varchar(60), member_code varchar(20), sub_broker varchar(20),
  sole_deal_cd varchar(20), service_tax_2 numeric, insurance_charges_2 numeric, service_tax_cess_2 numeric, total_dmat_qty numeric,
  party_broker_id varchar(20), isin_code varchar(20), cltdpid varchar(20));
CREATE TABLE vw_delivery_physical_mst (LIKE vw_delivery_demat_mst);
CREATE TABLE vw_delivery_nsdl_mst (LIKE vw_delivery_demat_mst);
CREATE TABLE vw_brkmt_delivery_nit (segment_name_ varchar(20), exchange varchar(4), firm_name varchar(10), branch_cd varchar(10),
  participantcode varchar(10), sett_mst varchar(20), client_cd varchar(20), client_code varchar(20), long_name varchar(100), series varchar(10),
  sauda_date date, insett_no varchar(20), sett_start_date date, sett_end_date date, scrip_cd varchar(20), scripcode varchar(20),
  scrip_name varchar(60), tm_cd varchar(20), instru_type varchar(10), buy_qty numeric, sale_qty numeric, net_open_qty numeric,
  net_settlement_qty numeric, trd_no varchar(20), trd_flg varchar(4), subtyp varchar(10));
CREATE TABLE lddilient (firmnumber varchar(10), rate numeric, evtaria_short varchar(10), datatype varchar(10), divtype varchar(10), detailserial numeric);
CREATE TABLE lddilient_mst (firmnumber varchar(10), evtaria_short varchar(10), datatype varchar(10), divtype varchar(10), detailserial numeric);
CREATE TABLE ldpicklist (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), status varchar(4), lastinstno varchar(20),
  dealttype varchar(10), segmentcode varchar(10), settlmenttype varchar(10), emailid varchar(60), picklistprintdate date, serialnumber numeric,
  remarks varchar(100), updatedby varchar(30), dptype varchar(10), orderqty numeric, deleteqty numeric, partfillflag numeric,
  govvalslipno varchar(20), parentpro varchar(4), canceledflag varchar(1), completed varchar(1), govvaltype varchar(10), claimsett numeric,
  draftno varchar(20), dematprefix varchar(10), dematsuffix varchar(10), scripcode varchar(20), entitynumber varchar(20), booktype varchar(10), exchangecode varchar(10));
CREATE TABLE vw_ldexgbillbo_global (LIKE ldpicklist);
CREATE TABLE ldexgbillbo (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), status varchar(4), branchcode varchar(10));
CREATE TABLE ldexgbill (LIKE ldexgbillbo);
CREATE TABLE ldinv (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), sorderqty numeric, orderqty numeric, qty numeric,
  duration numeric, conditions numeric, settno varchar(20), settnosource varchar(10), booktype varchar(10), transno varchar(20), canceledflag varchar(1));
CREATE TABLE ldbillbo (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), migratfrombilled numeric);
CREATE TABLE ldbill (LIKE ldbillbo);
CREATE TABLE ldaccount (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), fax varchar(20), entitynumber varchar(20), refcltid varchar(20), closedflag varchar(1),
  accsettfreeze varchar(1), accsettfreezeparty varchar(1), dpaccstatus varchar(1));
CREATE TABLE ldclientb (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), sebiclientid varchar(20), boentitynumber varchar(20));
CREATE TABLE ldentitytransacdtl (firmnumber varchar(10), entitynumber varchar(20), boentitynumber varchar(20), booktype varchar(10), exchangecode varchar(10));
CREATE TABLE ldaccbo (firmnumber varchar(10), entitynumber varchar(20));
CREATE TABLE ld_day_orders (firmnumber varchar(10), stckseriescode varchar(10), batchprefix varchar(10), batchno varchar(10));
CREATE TABLE vw_ldscrip_global (sc_name varchar(60), sc_code varchar(20), row_id varchar(20), valid_booktype varchar(10));
CREATE TABLE vw_lddraftmaster_global (draftno varchar(20), pay_type varchar(4), cpid varchar(16), clientid varchar(16));
CREATE TABLE ld_dummy_poolaccount (cpid varchar(16), clientid varchar(16), clnttype varchar(4));
CREATE TABLE ldentitypan (firmnumber varchar(10), entitynumber varchar(20), pan_accholdername varchar(100), pan_fathrername varchar(100));
CREATE TABLE ldcontactdtl (firmnumber varchar(10), refcltid varchar(20), primaryno varchar(20), emailid varchar(60), branchcode varchar(10),
  subbrokercode varchar(10), terminalcode varchar(10), stcode varchar(4), fax varchar(20), mapintype varchar(4));
CREATE TABLE ldbrowsersetting (firmnumber varchar(10), branchcode varchar(10), subbrokercode varchar(10), terminalcode varchar(10), exchbrowserfrmdate date, exchbrowsertodate date);
CREATE TABLE ldstatewisecourier (firmnumber varchar(10), branchcode varchar(10), statecode varchar(4), courierid varchar(10), pincode varchar(10));
CREATE TABLE ldcouriermaster (firmnumber varchar(10), branchcode varchar(10), courierid varchar(10), awbno varchar(20));
CREATE TABLE ldstatusmaster (statuscode varchar(4), status varchar(40), billsagestatus varchar(40));
CREATE TABLE ldpaymentidtacc (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), govvalslipno varchar(20), serial_no numeric, settlmentperiod varchar(20), booktype varchar(10), s_picklistno varchar(20));
CREATE TABLE ldstatemast (statecode varchar(4), statename varchar(40));
CREATE TABLE ldbankacs (firmnumber varchar(10), branchcode varchar(10), subbrokercode varchar(10), terminalcode varchar(10), defaultacc varchar(1),
  bankid varchar(10), acctype varchar(10), paymentmode varchar(10), interestbearing varchar(1), bankaccno varchar(30));
CREATE TABLE ldbankmaster (bankid varchar(10), bankname varchar(60));
CREATE TABLE lddispatchhistory (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), sliptype varchar(4), mhqstno varchar(20), mhqedno varchar(20), updatedby varchar(30));
CREATE TABLE ldquantityidtacc (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderyear varchar(10), orderno varchar(10), serial_no numeric);
CREATE TABLE ba_exg_seg_mapping (exchange_code varchar(10), series varchar(10), ba_num varchar(10), deliveryout_blocked_ind numeric);
CREATE TABLE cmn_scrip_master (scrip_cd varchar(20), isin varchar(20), exchange_code varchar(10), bsda_applicable numeric);


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)
CREATE TABLE mktshortage_fir (coid varchar(10), cstcode varchar(10), cstname varchar(10), vrname varchar(20), vrno numeric,
  vrdate date, item varchar(20), commrate numeric, extprice numeric, lineno numeric, qty numeric, unitprice numeric);
CREATE SCHEMA IF NOT EXISTS ld;
CREATE TABLE ld.dodomainlist (firmnumber varchar(10), branchcode varchar(10), dealercode varchar(10), donumber varchar(20),
  doitemnumber varchar(10), dodate date, dotypecode varchar(4), itemnumber varchar(20), sizecode varchar(10), booktypekey varchar(10),
  doqtyinpc numeric, canceledqty numeric, fulfilledqty numeric, orderqtyinpc numeric, quantityinpc numeric, donetqtyinpc numeric,
  domarkuppercentage numeric, dorate numeric, doratewithmarkup numeric, orderinputtax numeric, orderinputsurcharge numeric,
  orderinputadditionaltax numeric, orderinputextendedprice numeric, primecuruastcode varchar(10), crossdealercode varchar(10));
CREATE TABLE ld.dotransactions (firmnumber varchar(10), financialyear varchar(10), branchcode varchar(10), dealercode varchar(10),
  donumber varchar(20), doitemnumber varchar(10), dosubtnnumber varchar(4), transactiontypecode varchar(4), booktypecode varchar(10),
  transactiondate date, itemnumber varchar(20), sizecode varchar(10), quantityinpc numeric, closeoutonmarketdiff numeric,
  closeoutonmarketrate numeric, active varchar(1));
CREATE TABLE ld.powertransactionsnormal (firmnumber varchar(10), donumber varchar(20), doitemnumber varchar(10), dealercode varchar(10),
  powtranstype numeric, powactive varchar(1), normalqty numeric, normalextendedprice numeric, normaltax numeric, normalsurcharge numeric,
  normaladditionaltax numeric, normalwithholdingtax numeric, powlinecharge numeric, powcrateresponsibilityfactor numeric);
CREATE TABLE ld.cliostockdetailhistory (firmnumber varchar(10), clientcode varchar(10), itemnumber varchar(20), sizecode varchar(10),
  stocktransdate date, dronhandpc numeric);
CREATE TABLE ld.itemmaster (firmnumber varchar(10), itemnumber varchar(20), active varchar(1));
CREATE TABLE ld.dealermaster (firmnumber varchar(10), dealercode varchar(10), blocked varchar(1), familycode varchar(10),
  subfamilycode varchar(10), teamleadercode varchar(10), introducercode varchar(10), relationshipcode varchar(10));
CREATE TABLE ld.booktypemaster (firmnumber varchar(10), booktypekey varchar(10));
CREATE TABLE ah_primarydtl (pr_co_code varchar(10), pr_br_code varchar(10), pr_br_accsrno numeric, pr_br_srno numeric,
  pr_br_branch varchar(10), pr_br_fullinst varchar(40), pr_deliveryorder varchar(20), br_type varchar(10), pr_br_nobtimes numeric,
  pr_br_fromdate date, pr_br_executiondate date, pr_br_ex_code varchar(10), pr_br_business varchar(10), pr_br_sb_code varchar(10),
  pr_br_partialyn varchar(1), pr_br_stlgbasis varchar(1), pr_tr_nature varchar(30), pr_internalyn varchar(1), pr_int_npsno varchar(20));
CREATE TABLE ah_recorddtl (pr_co_code varchar(10), pr_br_branch varchar(10), pr_br_accsrno numeric, pr_roho_code varchar(10),
  pr_rosho_code varchar(10), pr_ro_cmpl varchar(10), pr_ro_rmcode varchar(10), br_ro_hoc varchar(10),
  pr_rosd_code varchar(10), br_curdealer varchar(10), pr_rotl_code varchar(10), pr_roit_code varchar(10));
CREATE TABLE ah_transfer_hdr (tr_code varchar(20), tr_transferorderno varchar(20), tr_name varchar(20), tr_date date,
  tr_quantity numeric, tr_status_flag varchar(1), tr_cancel_flag varchar(1));
CREATE TABLE ah_transfer_dtl (trd_code varchar(20), trd_quantity numeric);
CREATE TABLE ah_sales_dp_lgr_hdr (sp_sh_code varchar(20), sp_sh_rlvnce varchar(20), sp_sh_date date, sp_sh_status varchar(1), sp_sh_cancel varchar(1));
CREATE TABLE ah_sales_dp_lgr_dtl (sp_shd_code varchar(20));
CREATE TABLE en_esc_hdr (es_code varchar(20), es_date date, es_status_flag varchar(1), es_cancel_flag varchar(1));
CREATE TABLE en_esc_dtl (esd_code varchar(20));
CREATE TABLE ah_prtbackenddemat_dtl (pr_co_code varchar(10), pr_br_code varchar(10), pr_br_branch varchar(10), pr_br_srno numeric,
  pr_br_accsrno numeric, pr_br_quantity numeric, pr_obalance numeric);
CREATE TABLE ah_de_dplgrbal_hdr (de_drfnumber varchar(20), de_trfdrfno varchar(20), mp_deliveryorderno varchar(20), fd_trfcode varchar(20),
  de_date date, de_irqty numeric, de_credit numeric, de_debit numeric, de_iqty numeric, de_status_flag varchar(1), de_cancel_flag varchar(1));
CREATE TABLE ah_backend_hdr (bh_srno numeric);
CREATE TABLE ah_dmat_backendreversal (br_srno numeric);
CREATE TABLE ah_primaryseries_excluded (pr_br_srno numeric);
CREATE TABLE ah_primaryseries_backenddemat (pr_br_srno numeric, pr_hide_backendyn varchar(1));
CREATE TABLE ah_dematreversal_backend (dr_br_srno numeric);
CREATE TABLE ldm_mstdp_cdslholding (settno varchar(10), clientcode varchar(10), scripcode varchar(12), segment varchar(4),
  seriescode varchar(4), isin varchar(12), buysell varchar(1), quantity numeric, upddatetime date, reasoncode varchar(4));
CREATE TABLE ldm_client_broker (firmnumber varchar(10), settlementno varchar(10), clientcode varchar(10), clientname varchar(60),
  tradingaccno varchar(20), branchcode varchar(10), regulatoryid varchar(10), contactperson1 varchar(60), offadd1 varchar(60),
  offadd2 varchar(60), offadd3 varchar(60), offadd4 varchar(60), offadd5 varchar(60), offcity varchar(30), offpin varchar(10),
  resiadd1 varchar(60), resiadd2 varchar(60), resiadd3 varchar(60), resiadd4 varchar(60), resiadd5 varchar(60), resicity varchar(30),
  resipin varchar(10), panno1 varchar(10), emailaddress varchar(60), clientmobileno varchar(15), offtelno1 varchar(15), resitelno1 varchar(15));
CREATE TABLE ldm_scrip_broker (settlementno varchar(10), scripcode varchar(12), segment varchar(4), exchangecode varchar(12), scripname varchar(60));
CREATE TABLE ldm_regulatory (regulatoryid varchar(10), regulatoryname varchar(60));
CREATE TABLE ldm_series (seriescode varchar(4));
CREATE TABLE ldm_branch_dealer (mapincode varchar(10), accountname varchar(60), branchcode varchar(10), maptype numeric, familyid varchar(10),
  subfamilyid varchar(10), dealerid varchar(10), cur_dealerid varchar(10), cd_map_id varchar(10), teamleaderid varchar(10),
  introducerid varchar(10), re_ind_id varchar(10));
CREATE TABLE ldm_alias_code (ld_code varchar(10), aliascode varchar(20));


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)
CREATE FUNCTION NumConvert(tcValue varchar) RETURNS numeric AS $$
BEGIN
  RETURN tcValue::numeric;
EXCEPTION WHEN others THEN
  RETURN 0;
END $$ LANGUAGE plpgsql IMMUTABLE;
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
CREATE TABLE bilm (subbranchho varchar(10), l_regional_code varchar(10));
CREATE SCHEMA isettlements;
CREATE TABLE isettlements.order_processing_history (firm_no varchar(10), order_id varchar(20), party_code varchar(20),
  isin varchar(12), branchcode varchar(10), familycode varchar(10), user_id varchar(30), trader_id varchar(20),
  cterm_id varchar(20), client_type varchar(5), client_logintime date, settlement_date date, settlement_no varchar(10),
  order_time date, order_date date, bs varchar(1), company_code varchar(10), exchange varchar(10), status varchar(1),
  sub_broker varchar(20), subbranchho varchar(10));
CREATE SCHEMA cdsl;
CREATE TABLE cdsl.depmaster (firm_no varchar(10), party_code varchar(20), node_cd varchar(16), beneficairyid varchar(16),
  depository varchar(10), ee_cd varchar(10), isin_seq numeric, status varchar(10));
CREATE SCHEMA cdsldp;
CREATE TABLE cdsldp.drec (dpid varchar(16), beneficiary_ac_no varchar(16), trading_ac_no varchar(16));


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)
CREATE TABLE enrol (firm_number varchar(10), firm varchar(10), enrol_number varchar(20), submitted_code1 varchar(20), submitted_code2 varchar(20),
  enrol_date oracle.date, client_name1 varchar(60), client_name2 varchar(60), from_to_1 varchar(30), from_to_2 varchar(30), accrual_value numeric,
  accrual_amount1 numeric, accrual_amount2 numeric, nfhm_code varchar(10), opt_status_1 varchar(5), opt_status_2 varchar(5), action_type varchar(20));
CREATE TABLE enter (firm varchar(10), firm_number varchar(10), user_id varchar(30));
CREATE TABLE head_office_nfhm (firm_number varchar(10), nfhm_code varchar(10));
CREATE TABLE dealer (firm_number varchar(10), branch_code varchar(10), family_code varchar(10), sub_family_code varchar(10), dealer_code varchar(10),
  cur_dealer_code varchar(10), team_leader_code varchar(10), introducer_code varchar(10));
CREATE TABLE dealer_fields (dealer_code varchar(10));
CREATE TABLE branch (firm_number varchar(10), branch_code varchar(10));
CREATE TABLE report_request (trigger_code varchar(20), trigger_date oracle.date, log_date oracle.date, firm_number varchar(10), firm varchar(10),
  nfhm_code varchar(10), state varchar(10));
-- The report that a trigger code produces, and where it is read (get_report_url).
CREATE TABLE report_trigger (trigger_code varchar(20), report_url varchar(200));
CREATE FUNCTION get_report_url(tccode varchar) RETURNS varchar LANGUAGE sql STABLE
  AS $$ SELECT max(report_url) FROM report_trigger WHERE trigger_code = tccode $$;
CREATE TABLE prospect_source (firm_number varchar(10), prospect_cpd varchar(10), prospect_id varchar(20), prospect_source varchar(20),
  prospect_type varchar(20), date_assigned oracle.date, pd_pr_status_code varchar(5), pd_pr_dsp_method varchar(5), pd_pr_ptp numeric,
  pd_pr_date_called numeric, disposition_date oracle.date, nfhm_code varchar(10));
-- A date kept as a signed YYYYMMDD number; zero or less stands for no date.
CREATE FUNCTION to_signed_date(tndate numeric) RETURNS oracle.date LANGUAGE sql IMMUTABLE
  AS $$ SELECT CASE WHEN tndate > 0 THEN to_date(trunc(tndate)::text, 'YYYYMMDD') END $$;
CREATE SCHEMA llretail;
CREATE TABLE llretail.mtmclientsumm (firm varchar(10), clientcode varchar(10), booktype varchar(10), tdate oracle.date, exchangecode varchar(10),
  commodity varchar(20), xdate oracle.date, currencycode varchar(5), buydate oracle.date, buydate2 oracle.date, strikeprice numeric, analysis text,
  buyqty numeric, buyval numeric, sellqty numeric);
CREATE TABLE llretail.clientaccounts (clientcode varchar(10), clientgroup varchar(10), branchcode varchar(10), network varchar(10), tradetype varchar(10));
-- The name that the sub-branch filters read without the schema (a synonym on Oracle).
CREATE VIEW clientaccounts AS SELECT * FROM llretail.clientaccounts;
CREATE TABLE llretail.products (code varchar(20), nature varchar(10), multiplicationfactor numeric);
CREATE TABLE llretail.stfutstf (firm varchar(10), code varchar(10), booktype varchar(10), odate oracle.date, exchangecode varchar(10),
  groupcode varchar(10), product varchar(20), commodity varchar(20), expiry oracle.date, fixingcurr varchar(5), err varchar(10), buydate oracle.date,
  buydate2 oracle.date, strike numeric, dper oracle.date, per oracle.date, buyqty numeric, bqty numeric, buyval numeric, tradpricerate numeric,
  sdate oracle.date, network varchar(10), qty numeric);
CREATE TABLE llretail.branchview (firm varchar(10), code varchar(10), name varchar(60), name1 varchar(60), mapcode varchar(10), tradetype varchar(10));
CREATE TABLE llretail.product_series_linkage (firm varchar(10), product varchar(20));
CREATE TABLE llretail.txdmatst (firm varchar(10), ctt varchar(10), exc varchar(10), scrtype varchar(5), udlc varchar(10));
CREATE TABLE family_firmaccess (rmcode varchar(10), usercode varchar(30), family varchar(10), subfamily varchar(10));
CREATE TABLE drstransactiondigital (gfirm_num varchar(10), gc_accountname varchar(60), gc_fromaccount varchar(10), gc_toaccount varchar(10),
  drscode varchar(20), clientstatusname varchar(60), emailid varchar(100), mobile2 varchar(20), gc_branchcode varchar(10), gl_resentcount numeric,
  gl_digital numeric, c_category varchar(10), gl_econfirm numeric, gl_subbroker numeric, gl_family numeric, family_code varchar(10),
  sub_family_code varchar(10), dealer_code varchar(10), curr_dealer_code varchar(10), cross_dealer_code varchar(10), teamleader_code varchar(10),
  introducer_code varchar(10));
CREATE TABLE bomaster (branchcode varchar(10), emailid varchar(100), mobile2 varchar(20), region varchar(20));
CREATE TABLE bocode (f_name varchar(10), u_name varchar(30), chd_branchcode varchar(10));


-- ftpservertransfer (transfer servers)
CREATE TABLE transfer_server (firm varchar(10), customer_server_ip_addr varchar(40), server_ip_addr varchar(40),
  transfer_uname varchar(30), transfer_pswd varchar(30), transfer_port numeric);
CREATE TABLE gocustomer (customer_name varchar(30), server_ip_addr varchar(40));

