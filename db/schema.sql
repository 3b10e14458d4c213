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
CREATE TABLE settlementmaster (exchangecode varchar(10), booktypecode varchar(10), settlementno numeric, tradedate date,
  settlementtype varchar(5), settled_from date, settled_todate date);
CREATE TABLE exchangeparameter (bank_code varchar(10), finyear varchar(20), dpidno varchar(10));


-- Shortage reports I (Shortagedeliveries, getClientlisttable, Deliveryposition, InternalmarketShortage)


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)

