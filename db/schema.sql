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
CREATE TABLE subhomaster (firmname varchar(10), subho numeric, vmscode varchar(10), salescode varchar(10), relationcode varchar(10),
  teamleader varchar(10), username varchar(30), freezing varchar(1), subflag varchar(1));
CREATE TABLE partymaster (firmname varchar(10), partycode varchar(10), subho numeric, vmscode varchar(10), salescode varchar(10),
  relationcode varchar(10), teamleader varchar(10), dealervmscode varchar(10), crossdealercode varchar(10));
CREATE TABLE vms (firmname varchar(10), vmscode varchar(10), username varchar(30), subflag varchar(1));
CREATE TABLE branchmaster (firmname varchar(10), username varchar(30), branchid numeric);
CREATE TABLE user_applications (processid numeric, firmid varchar(10), user_id varchar(30), logtime timestamp);

-- Velmera session calls (logs, closing rates, setup parameters, import stats, security)


-- LdAddon (account lists, settlement master, exchange parameters)


-- Shortage reports I (Shortagedeliveries, getClientlisttable, Deliveryposition, InternalmarketShortage)


-- Shortage II (internal market shortage, Positioncloseout, Dematreversal, demattransaction)


-- Shortage III (ProbableShortagedeliveries, ProbableShortageExport, NotionalEarlyPayinexport)


-- Shortage IV (SaveProvauctiondr, ShortageTradefile, Notionaldematfile)


-- globalreports (getClientlisttable, Futuresnotionalplincl, Globaldigitalclientfilter)


-- ftpservertransfer (transfer servers)
CREATE TABLE transfer_server (firm varchar(10), customer_server_ip_addr varchar(40), server_ip_addr varchar(40),
  transfer_uname varchar(30), transfer_pswd varchar(30), transfer_port numeric);
CREATE TABLE gocustomer (customer_name varchar(30), server_ip_addr varchar(40));

