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

