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
  sole_deal_cd varchar(20), service_tax_2 numeric, insurance_charges_2 numeric, service_tax_cess_2 numeric, total_dmat_qty numeric);
CREATE TABLE vw_delivery_physical_mst (LIKE vw_delivery_demat_mst);
CREATE TABLE vw_delivery_nsdl_mst (LIKE vw_delivery_demat_mst);
CREATE TABLE lddilient (firmnumber varchar(10), rate numeric, evtaria_short varchar(10), datatype varchar(10), divtype varchar(10), detailserial numeric);
CREATE TABLE lddilient_mst (firmnumber varchar(10), evtaria_short varchar(10), datatype varchar(10), divtype varchar(10), detailserial numeric);
CREATE TABLE ldpicklist (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), status varchar(4), lastinstno varchar(20),
  dealttype varchar(10), segmentcode varchar(10), settlmenttype varchar(10), emailid varchar(60), picklistprintdate date, serialnumber numeric,
  remarks varchar(100), updatedby varchar(30), dptype varchar(10), orderqty numeric, deleteqty numeric, partfillflag numeric,
  govvalslipno varchar(20), parentpro varchar(4), canceledflag varchar(1), completed varchar(1));
CREATE TABLE ldexgbillbo (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), status varchar(4), branchcode varchar(10));
CREATE TABLE ldexgbill (LIKE ldexgbillbo);
CREATE TABLE ldinv (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), sorderqty numeric, orderqty numeric, qty numeric,
  duration varchar(10), conditions varchar(10), settno varchar(20), settnosource varchar(10), booktype varchar(10), transno varchar(20), canceledflag varchar(1));
CREATE TABLE ldbillbo (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), orderprefix varchar(10), ordersuffix varchar(10), stckseriescode varchar(10), migratfrombilled numeric);
CREATE TABLE ldbill (LIKE ldbillbo);
CREATE TABLE ldaccount (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), fax varchar(20), entitynumber varchar(20), refcltid varchar(20), closedflag varchar(1),
  accsettfreeze varchar(1), accsettfreezeparty varchar(1), dpaccstatus varchar(1));
CREATE TABLE ldclientb (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), sebiclientid varchar(20));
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


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

