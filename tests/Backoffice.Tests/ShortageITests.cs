/*
 * Integration tests for the report methods of Shortage.Shortdelivery (Shortagedeliveries,
 * getClientlisttable, Deliveryposition and InternalmarketShortage), run against the database
 * reached through the Db helper. The constructor seeds one shared settlement a single time, and
 * single tests add their own rows beside it. Each call gets a session from Db.Login and its
 * filters as SQL text. The tests check the returned DataTable, or null on failure, together with
 * the session's gcErrormessage, which holds either a status text or the failure text. Branch and
 * family rights are set on the session's gnSubho, gaSubbranchho, gnFamilyfilter and
 * gaSubbranchcode fields before the call.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    /// <summary>
    /// xUnit runs test classes of one collection one after another, so this class and the other
    /// "db" class do not write to the shared tables at the same time.
    /// </summary>
    [Collection("db")]
    public class ShortageITests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the constructor runs once per test. This
        /// static lock and the flag below make the seed inserts run only once for all instances.
        /// </summary>
        private static readonly object moLock = new object();
        /// <summary>
        /// Static, so it is shared by every instance. Once set, later constructors skip the
        /// inserts; inserting a second time would double every seeded quantity the assertions add
        /// up.
        /// </summary>
        private static bool mlReady;

        // One settlement 2026001/N on NSE: clients C1 (branch B1, with the pool account) and C2 (branch B2)
        // short by 100 and delivered 60 through the exchange, 10 more in the physical file; C3 (branch
        // B3) short by 25 on inter-branch margin.
        public ShortageITests()
        {
            // The check and the inserts sit under one lock, so two constructors running at once
            // cannot both find the flag false and both seed.
            lock (moLock)
            {
                if (mlReady) return;
                // Shortagedeliveries checks its tnSettlement against this table. The helper's
                // default 2026001 must exist here, or every call fails with "111;Settlement ...
                // not found".
                Db.Exec("INSERT INTO settlementmaster (exchangecode, booktypecode, settlementno) VALUES ('NSE', 'N', 2026001)");
                Db.Exec("INSERT INTO bo_client_mstr (client_id, client_code, client_name, client_type, ba_number, phy_client_id, deleted_ind) VALUES ('B0', 'BRK', 'Broker', '*3', 'F001', 1, 1)");
                // C1 and C2 get the same rows and differ only in branch. This is what lets the
                // branch-login test tell them apart.
                foreach (var (lcId, lcBranch) in new[] { ("C1", "B1"), ("C2", "B2") })
                {
                    // Db.Exec binds its extra arguments to $1 and $2 in order. The client code
                    // equals the id, so CLIENT_CODE in the results reads C1 or C2.
                    Db.Exec("INSERT INTO bo_client_mstr (client_id, client_code, client_name, client_type, ba_number, phy_client_id, deleted_ind, branch_id, branch_code, branch_name, client_category, person_kyc_code, subbroker_code) VALUES ($1, $1, 'Client ' || $1, 'I', 'F001', 5, 1, 'BR', $2, 'Branch ' || $2, 'RET', 'PAN' || $1, 1)", lcId, lcBranch);
                    // shortage_qty 100 is the exchange shortage and short_qty 10 the physical one;
                    // the physical row's SHORT_SET_QTY of 10 comes from here. The 'late' remarks
                    // and margin pay 'M9' also come back in the result columns.
                    Db.Exec("INSERT INTO mt_settlement_shortf (client_id, firm_id, financial_year, compensate, settlement_no, series, branch_cd, shortage_type, isin, deleted_ind, pro_scrip_cd, exchange, exchange_code, pay_in, shortage_qty, short_qty, bo_dp_id, remarks, margin_pay) VALUES ($1, 'F001', '2026-2027', 5, '2026001', 'N', $2, 0, 'INE001A01', 1, 'S1', 'NSE', 'NSE', '2026-12-05', 100, 10, 'IN300', 'late', 'M9')", lcId, lcBranch);
                    // debit_qty 60 is what the exchange delivered, so the angle 1 row shows
                    // DELIVERY_QTY 60 and NOT_DELIVERY_QTY 40 (100 - 60).
                    Db.Exec("INSERT INTO mt_settlement_trade (client_id, firm_id, settlement_no, series, scrip_cd, debit_qty, credit_qty, client_had_qty) VALUES ($1, 'F001', '2026001', 'N', 'INE001A01', 60, 0, 90)", lcId);
                }
                // C3 has no pool account in its branch B3 and is used only through its
                // inter-branch margin shortage.
                Db.Exec("INSERT INTO bo_client_mstr (client_id, client_code, client_name, client_type, ba_number, phy_client_id, deleted_ind, branch_id, branch_code, branch_name, subbroker_code) VALUES ('C3', 'C3', 'Client C3', 'I', 'F001', 6, 1, 'BR', 'B3', 'Branch B3', 1)");
                // shortage_type 2 with ibt_margin 1 keeps this row out of angle 1, where the
                // result has only four rows, all for C1 and C2. Angle 3 reads it, and its
                // short_qty 25 comes back as SHORT_REC_QTY.
                Db.Exec("INSERT INTO mt_settlement_shortf (client_id, firm_id, financial_year, compensate, settlement_no, series, branch_cd, shortage_type, ibt_margin, isin, deleted_ind, exchange, exchange_code, pay_in, short_qty) VALUES ('C3', 'F001', '2026-2027', 5, '2026001', 'N', 'B3', 2, 1, 'INE003A01', 1, 'NSE', 'NSE', '2026-12-05', 25)");
                // debit_qty 5 against the shortage of 25 gives angle 3's NOT_DELIVERY_QTY of 20.
                Db.Exec("INSERT INTO mt_settlement_trade (client_id, firm_id, settlement_no, series, scrip_cd, debit_qty, buy_qty) VALUES ('C3', 'F001', '2026001', 'N', 'INE003A01', 5, 30)");
                Db.Exec("INSERT INTO mt_settlement_mapping (settlement_no, series, exchange) VALUES ('2026001', 'N', 'NSE')");
                // Only branch B1 has this pool account. dp_id and dp_cltno joined make the
                // MERGEDCLIENTID 'IN300111' seen on C1's exchange row, and dptype 'POOL' is what
                // the 'POOL' demat filter matches.
                Db.Exec("INSERT INTO dp_acct_mstr (branch_cd, dp_id, dp_cltno, dptype, default_dp, deleted_ind, sb_number) VALUES ('B1', 'IN300', '111', 'POOL', 1, 1, 1)");
                // The flag is set only after every insert has gone through. An exception before
                // this line leaves it false.
                mlReady = true;
            }
        }

        /// <summary>
        /// Wraps Shortagedeliveries with the seeded defaults: angle 1, settlement 2026001, criteria
        /// MATCHED_QUANTITY, demat filter 'BEN' and a fixed run date of 2026-12-18. The filters go
        /// in as SQL text, so string values must carry their own quotes, as in "'2026001'".
        /// tnSettlement is checked on its own, apart from tcSettlementfilter.
        /// </summary>
        private static DataTable Shortage(Velmera.ldclasslibrary toSession, int tnAngle = 1, int tnSettlement = 2026001, string tcPhysicalfilter = "5",
            string tcSettlementfilter = "'2026001'", string tcCriteria = "MATCHED_QUANTITY", string tcDematfilter = "'BEN'", string tcClientfilter = "")
            => new Shortage.Shortdelivery().Shortagedeliveries(tnAngle, 1, "", "", "", 0, tcCriteria, "NSE", "N", tnSettlement,
                " AND n.settlement_no = '2026001'", tcPhysicalfilter, tcDematfilter, toSession, tcSettlementfilter, tcClientfilter, new LdAddon.ldclasslibrary(), "", "", "", new DateTime(2026, 12, 18));

        /// <summary>
        /// Builds "CLIENT_CODE/SETTLEMENT_NO" keys and sorts them, so assertions do not depend on
        /// row order. Exchange rows carry "2026001-N" and physical rows the bare "2026001", so one
        /// client can give two keys.
        /// </summary>
        private static string[] Clients(DataTable toRows) => toRows.Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"] + "/" + r["SETTLEMENT_NO"]).OrderBy(c => c).ToArray();

        [Fact]
        public void Shortagedeliveries_sums_exchange_and_physical_rows()
        {
            var loSession = Db.Login();
            DataTable loRows = Shortage(loSession);
            Assert.True(loRows != null, loSession.gcErrormessage);
            // Exchange rows are told apart from physical rows by the "-N" series suffix on
            // SETTLEMENT_NO.
            var loExchange = loRows.Select("CLIENT_CODE = 'C1' AND SETTLEMENT_NO = '2026001-N'").Single();
            Assert.Equal(60m, loExchange["DELIVERY_QTY"]);
            Assert.Equal(40m, loExchange["NOT_DELIVERY_QTY"]);
            Assert.Equal(60m, loExchange["EXCESS_DELIVERY"]);
            Assert.Equal("IN300111", loExchange["MERGEDCLIENTID"]);
            var loPhysical = loRows.Select("CLIENT_CODE = 'C1' AND SETTLEMENT_NO = '2026001'").Single();
            Assert.Equal(10m, loPhysical["SHORT_SET_QTY"]);
            Assert.Equal("late", loPhysical["REMARKS"]);
            // Four rows: one exchange row and one physical row each for C1 and C2.
            Assert.Equal(4, loRows.Rows.Count);

            // The pool's demat deliveries come on top, for the branch that holds the pool.
            loSession = Db.Login();
            // With the POOL filter, C1 gets the pool's demat delivery of 60 on top of its exchange
            // 60, making 120. C2, in branch B2 without the pool, stays at 60.
            loRows = Shortage(loSession, tcDematfilter: "'POOL'");
            Assert.True(loRows != null, loSession.gcErrormessage);
            Assert.Equal(120m, loRows.Compute("SUM(DELIVERY_QTY)", "CLIENT_CODE = 'C1' AND SETTLEMENT_NO = '2026001-N'"));
            Assert.Equal(60m, loRows.Compute("SUM(DELIVERY_QTY)", "CLIENT_CODE = 'C2' AND SETTLEMENT_NO = '2026001-N'"));
        }
    
        /// <summary>
        /// Each scrip must be matched only with trades of its own scrip_cd. Otherwise the delivered
        /// quantities 25 and 4 would mix across the two ISINs.
        /// </summary>
        [Fact]
        public void Shortagedeliveries_gives_each_scrip_its_own_trades()
        {
            // Client AX3 short in two scrips of one settlement, on IN ISINs (2026005) and others (2026007).
            Db.Exec("INSERT INTO bo_client_mstr (client_id, client_code, client_name, client_type, ba_number, phy_client_id, deleted_ind, branch_id, branch_code, branch_name) VALUES ('AX3', 'AX3', 'Client AX3', 'I', 'F001', 8, 1, 'BR', 'B5', 'Branch B5')");
            Db.Exec("INSERT INTO mt_settlement_mapping (settlement_no, series, exchange) VALUES ('2026005', 'N', 'NSE'), ('2026007', 'N', 'NSE')");
            // Each tuple is settlement, ISIN, shortage and delivered quantity. The not-delivered
            // figures expected below are 40 - 25 = 15 and 10 - 4 = 6.
            foreach (var (lcSettlement, lcIsin, lnShort, lnDelivered) in new[] { ("2026005", "INE777X01", 40, 25), ("2026005", "INE999Z01", 10, 4), ("2026007", "GBP777X01", 40, 25), ("2026007", "JPY999Z01", 10, 4) })
            {
                Db.Exec("INSERT INTO mt_settlement_shortf (client_id, firm_id, financial_year, compensate, settlement_no, series, branch_cd, shortage_type, isin, deleted_ind, exchange, exchange_code, pay_in, shortage_qty) VALUES ('AX3', 'F001', '2026-2027', 5, $1, 'N', 'B5', 0, $2, 1, 'NSE', 'NSE', '2026-12-05', $3)", lcSettlement, lcIsin, lnShort);
                Db.Exec("INSERT INTO mt_settlement_trade (client_id, firm_id, settlement_no, series, scrip_cd, exchange_code, debit_qty) VALUES ('AX3', 'F001', $1, 'N', $2, 'NSE', $3)", lcSettlement, lcIsin, lnDelivered);
            }
            // Angles 1 and 5 read the settlement with IN ISINs and angle 7 the one without. Each
            // checks both scrips.
            foreach (var (lnAngle, lcSettlement, lcFirst, lcSecond) in new[] { (1, "'2026005'", "INE777X01", "INE999Z01"), (5, "'2026005'", "INE777X01", "INE999Z01"), (7, "'2026007'", "GBP777X01", "JPY999Z01") })
            {
                var loSession = Db.Login();
                // Only the settlement filter changes. tnSettlement stays at the seeded 2026001, so
                // the settlement check passes while the filter picks 2026005 or 2026007.
                DataTable loRows = Shortage(loSession, lnAngle, tcSettlementfilter: lcSettlement);
                Assert.True(loRows != null, loSession.gcErrormessage);
                // Sorted as strings, the first scrip's key always comes first, since both ISIN
                // pairs differ at the same position.
                Assert.Equal(new[] { lcFirst + "/25/15", lcSecond + "/4/6" },
                    loRows.Select("CLIENT_CODE = 'AX3'").Select(r => r["SCRIP_CD"] + "/" + r["DELIVERY_QTY"] + "/" + r["NOT_DELIVERY_QTY"]).OrderBy(c => c));
            }
        }

        [Fact]
        public void getClientlisttable_lists_open_orders_with_pending_quantity()
        {
            // The customer, depot, product group and branch rows let the order lines join to their
            // masters. Depot D1 is also the branch that names them.
            Db.Exec("INSERT INTO tbat_customer (subbranchcode, depot_code) VALUES ('K1', 'D1')");
            Db.Exec("INSERT INTO tbat_depot (depot_code, order_sequence) VALUES ('D1', 1)");
            Db.Exec("INSERT INTO tbat_productgrp (productgroup_code) VALUES ('G1')");
            Db.Exec("INSERT INTO tbat_branch (branchcode, branch) VALUES ('D1', 'Depot one')");
            // Pending quantity is ordered minus short-delivered: 10 - 4 = 6, 5 - 5 = 0 and 8 - 0 =
            // 8. The order with nothing pending is left out, which leaves two.
            foreach (var (lcPo, lnQty, lnShort) in new[] { ((string)null, 10, 4), ("PO1", 5, 5), ("PO2", 8, 0) })
            {
                Db.Exec("INSERT INTO tbat_poadtl (firmnumber, customer_code, customername, poanumber, poadate, ponumber, gradecode, productgroupcode, poaqty, shortdelqty, depot_code) VALUES ('F001', 'K1', 'Buyer', $1, '2026-12-01', 'N1', 'A', 'G1', $2, $3, 'D1')", lcPo, lnQty, lnShort);
            }
            var loSession = Db.Login();
            DataTable loRows = new Shortage.Shortdelivery().getClientlisttable(16, 1, "", "Customername", " and a.ponumber = 'N1'", " and a.ponumber = 'N1'", "", loSession, DateTime.Today);
            Assert.True(loRows != null, loSession.gcErrormessage);
            // On success the count of listed orders comes back as text in gcErrormessage.
            Assert.Equal("PO Count is 2", loSession.gcErrormessage);
            // The order without a PO number comes last, after PO2. The order is asserted as given,
            // not sorted.
            Assert.Equal(new object[] { "PO2", DBNull.Value }, loRows.Rows.Cast<DataRow>().Select(r => r["POANUMBER"]).ToArray());
            Assert.Equal(new object[] { 8m, 6m }, loRows.Rows.Cast<DataRow>().Select(r => r["PENDINGQTY"]).ToArray());
        }
    
        [Fact]
        public void Deliveryposition_joins_position_demat_and_physical_files()
        {
            // debit_qty is given as text and comes back unchanged as DEBIT_QTY "5" in the position
            // row.
            Db.Exec("INSERT INTO vw_position (firm_name, client_code, party_code, scrip_cd, settlement_number, settlement_end_date, debit_qty) VALUES ('F001', 'P1', 'P1', 'S1', '2026001', '2026-12-10', '5')");
            Db.Exec("INSERT INTO vw_delivery_demat_mst (firm_name, party_code, scrip_cd, member_code, sub_broker, total_dmat_qty) VALUES ('F001', 'P1', 'S1', 'M1', 'SB', 7)");
            Db.Exec("INSERT INTO vw_delivery_physical_mst (firm_name, party_code, scrip_cd) VALUES ('F001', 'P2', 'S1')");
            // This row is on scrip S2 and is dropped by the scrip filter. That is why only three
            // rows come back.
            Db.Exec("INSERT INTO vw_delivery_nsdl_mst (firm_name, party_code, scrip_cd) VALUES ('F001', 'P3', 'S2')");
            var loSession = Db.Login();
            DataTable loRows = new Shortage.Shortdelivery().Deliveryposition(1, 1, "", "", "", " ", " and A.scrip_cd = 'S1'", " and A.scrip_cd = 'S1'",
                loSession, " and D.SETTLEMENT_NUMBER = '2026001'", "", "", "", "", "", "", "", "", "", "");
            Assert.True(loRows != null, loSession.gcErrormessage);
            // The demat row shows its total_dmat_qty of 7 with a D prefix. The physical row has no
            // quantity and shows 0. The rows are compared in the order the method returns them.
            Assert.Equal(new[] { "P1/Sutira Dematfile/D7", "P1/Sutira/5", "P2/Sutira Physicalfile/0" },
                loRows.Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"] + "/" + r["SOURCE"] + "/" + r["DEBIT_QTY"]).ToArray());
            // CMBPID joins the demat row's member_code and sub_broker with a slash.
            Assert.Equal("M1/SB", loRows.Rows[0]["CMBPID"]);
        }
    
        [Fact]
        public void Deliveryposition_client_and_scrip_filters_reach_every_part()
        {
            // Three client and scrip pairs go into vw_position and each of the three delivery
            // views, so every part holds three rows and each filter matches two of them.
            foreach (var (lcClient, lcScrip) in new[] { ("P5", "S5"), ("P5", "S6"), ("P6", "S5") })
            {
                Db.Exec("INSERT INTO vw_position (firm_name, client_code, party_code, scrip_cd, settlement_number) VALUES ('F001', $1, $1, $2, '2026006')", lcClient, lcScrip);
                foreach (string lcView in new[] { "vw_delivery_demat_mst", "vw_delivery_physical_mst", "vw_delivery_nsdl_mst" })
                {
                    // isin_code gets the scrip code too, so a part that filters on ISIN rather
                    // than scrip code still matches S5.
                    Db.Exec("INSERT INTO " + lcView + " (firm_name, party_code, scrip_cd, isin_code) VALUES ('F001', $1, $2, $2)", lcClient, lcScrip);
                }
            }
            // Each call gets a fresh session, since the method leaves its message and connection
            // state on the session.
            DataRow[] Rows(string tcClientfilter, string tcScripfilter)
            {
                var loSession = Db.Login();
                DataTable loRows = new Shortage.Shortdelivery().Deliveryposition(1, 1, "", "", "", " ", " and A.scrip_cd in ('S5', 'S6')", " and A.scrip_cd in ('S5', 'S6')",
                    loSession, " and D.SETTLEMENT_NUMBER = '2026006'", tcClientfilter, tcScripfilter, "", "", "", "", "", "", "", "");
                Assert.True(loRows != null, loSession.gcErrormessage);
                return loRows.Rows.Cast<DataRow>().ToArray();
            }
            // Each of the four parts keeps two of its three rows.
            DataRow[] loScrip = Rows("", "= |S5|");
            // 8 is four parts times two matching rows each.
            Assert.Equal(8, loScrip.Length);
            Assert.All(loScrip, r => Assert.Equal("S5", r["SCRIP_CD"]));
            DataRow[] loClient = Rows("= |P5|", "");
            Assert.Equal(8, loClient.Length);
            Assert.All(loClient, r => Assert.Equal("P5", r["CLIENT_CODE"]));
        }

        [Fact]
        public void InternalmarketShortage_lists_open_picklists_of_the_settlement()
        {
            Db.Exec("INSERT INTO lddilient (firmnumber, rate) VALUES ('F001', 12)");
            // The pick list has orderqty 30 with 5 deleted, against an invoice of 100 ordered and
            // 40 given. Angle 1 reports 70 and angle 2's own parts report 40.
            Db.Exec("INSERT INTO ldpicklist (firmnumber, dpid, clientid, orderprefix, ordersuffix, stckseriescode, status, dptype, orderqty, deleteqty, parentpro) VALUES ('F001', 'IN300', 'K9', '2026', '7', 'EQ', '30', 'N', 30, 5, 'LD')");
            Db.Exec("INSERT INTO ldinv (firmnumber, dpid, clientid, orderprefix, ordersuffix, stckseriescode, sorderqty, orderqty, qty, settno, transno) VALUES ('F001', 'IN300', 'K9', '2026', '7', 'EQ', 100, 100, 40, '2026001', 'T1')");
            Db.Exec("INSERT INTO ldaccount (firmnumber, dpid, clientid, dpaccstatus) VALUES ('F001', 'IN300', 'K9', 'A')");
            var loSession = Db.Login();
            DataTable loRows = new Shortage.Shortdelivery().InternalmarketShortage(1, 1, "", "", "", 0, "NSE", "N", 2026001, " AND B.DPID = 'IN300'",
                " AND B.DPTYPE = 'P'", " ", loSession, "2026001", new LdAddon.ldclasslibrary());
            Assert.True(loRows != null, loSession.gcErrormessage);
            // A successful call reports "Rows Count Is: 1", while an empty one reports "Rows Count
            // is 0" with a lower-case "is". Both texts are asserted exactly.
            Assert.Equal("Rows Count Is: 1", loSession.gcErrormessage);
            Assert.Equal(70m, loRows.Rows[0]["QTY"]);
            Assert.Equal("K9", loRows.Rows[0]["CLIENTID"]);

            loSession = Db.Login();
            // Angle 2 with DPTYPE 'N' returns six rows for the same pick list: three with the
            // invoice quantity and three with the computed one.
            loRows = new Shortage.Shortdelivery().InternalmarketShortage(2, 1, "", "", "", 0, "NSE", "N", 2026001, " AND B.DPID = 'IN300'",
                " AND B.DPTYPE = 'N'", " ", loSession, "2026001", new LdAddon.ldclasslibrary());
            Assert.True(loRows != null, loSession.gcErrormessage);
            // Angle 2 takes the invoice quantity in its own parts; the parts shared with angle 1 compute it.
            Assert.Equal("40,40,40,70,70,70", string.Join(",", loRows.Rows.Cast<DataRow>().Select(r => r["QTY"]).OrderBy(q => q)));

            // A demat filter adds the dummy quantity sheets of pool-account drafts, with no quantity.
            Db.Exec("INSERT INTO vw_ldexgbillbo_global (firmnumber, dpid, clientid, parentpro, govvaltype, status, draftno) VALUES ('F001', 'IN301', 'K8', 'VA', 'XK001', '03', 'DR1')");
            // The draft, pool account and ldaccount rows join the bill on DR1, CP and K8. All four
            // are needed for K8 to appear.
            Db.Exec("INSERT INTO vw_lddraftmaster_global (draftno, pay_type, cpid, clientid) VALUES ('DR1', 'SB', 'CP', 'K8')");
            Db.Exec("INSERT INTO ld_dummy_poolaccount (cpid, clientid, clnttype) VALUES ('CP', 'K8', 'PO')");
            Db.Exec("INSERT INTO ldaccount (firmnumber, dpid, clientid) VALUES ('F001', 'IN301', 'K8')");
            loSession = Db.Login();
            // The third filter is the demat filter on DPID IN301. It brings in K8's draft with
            // quantity 0, beside K9's pick list at 70.
            loRows = new Shortage.Shortdelivery().InternalmarketShortage(1, 1, "", "", "", 0, "NSE", "N", 2026001, " AND B.DPID = 'IN300'",
                " AND B.DPTYPE = 'P'", " AND B.DPID = 'IN301'", loSession, "2026001", new LdAddon.ldclasslibrary());
            Assert.True(loRows != null, loSession.gcErrormessage);
            Assert.Equal("K8/0,K9/70", string.Join(",", loRows.Rows.Cast<DataRow>().Select(r => r["CLIENTID"] + "/" + r["QTY"]).OrderBy(c => c)));
        }
    
        [Fact]
        public void Shortagedeliveries_branch_logins_see_their_branches_only()
        {
            // A login made with a branch code sees only clients of its own branch, here C1 in B1.
            var loSession = Db.Login(false, "CB1");
            Assert.Equal(new[] { "C1/2026001", "C1/2026001-N" }, Clients(Shortage(loSession)));

            loSession = Db.Login(false, "CB1");
            // gnSubho with gaSubbranchho narrows rows to the listed sub-branches, so this login
            // sees C2 in B2 in place of C1. The arrays end with an empty string, as every branch
            // and family array in these tests does.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B2", "" };
            Assert.Equal(new[] { "C2/2026001", "C2/2026001-N" }, Clients(Shortage(loSession)));

            // Maps C1 to family T1, so the family filter set below can keep C1 and drop C2.
            Db.Exec("INSERT INTO cmb_family (client_id, tl_client_admin) VALUES ('C1', 'T1')");
            loSession = Db.Login(false, "CB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "T1", "" };
            // Sub-branches B1 and B2 would allow both clients, but the family filter on T1 leaves
            // only C1.
            Assert.Equal(new[] { "C1/2026001", "C1/2026001-N" }, Clients(Shortage(loSession)));
        }

        [Fact]
        public void Shortagedeliveries_angles_pick_their_own_quantities()
        {
            // 2: the client-held shortfall beside the exchange rows.
            var loSession = Db.Login();
            // Angle 2 is called with the SHORTAGE_QUANTITY criteria in place of the default
            // MATCHED_QUANTITY.
            DataTable loRows = Shortage(loSession, 2, tcCriteria: "SHORTAGE_QUANTITY");
            Assert.True(loRows != null, loSession.gcErrormessage);
            Assert.Equal(30m, loRows.Select("CLIENT_CODE = 'C1' AND SETTLEMENT_NO = '2026001-N'").Single()["SHORT_SET_NQTY"]);

            // 3: inter-branch margin shortages only.
            loSession = Db.Login();
            loRows = Shortage(loSession, 3);
            Assert.True(loRows != null, loSession.gcErrormessage);
            var loRow = loRows.Select("CLIENT_CODE = 'C3'").Single();
            Assert.Equal(25m, loRow["SHORT_REC_QTY"]);
            // 25 short less the 5 debited in C3's trade row gives 20.
            Assert.Equal(20m, loRow["NOT_DELIVERY_QTY"]);

            // 5: the settlement shortfall with the client's margin pay.
            loSession = Db.Login();
            loRows = Shortage(loSession, 5);
            Assert.True(loRows != null, loSession.gcErrormessage);
            loRow = loRows.Select("CLIENT_CODE = 'C2' AND SETTLEMENT_NO = '2026001-N'").Single();
            Assert.Equal(30m, loRow["SHORT_SET_QTY"]);
            Assert.Equal("M9", loRow["MARGIN_PAY"]);

            // 8: scrips without an IN ISIN; currency (NSECD) rows get the settlement's pay-in text in MERGEDCLIENTID.
            Db.Exec("INSERT INTO bo_client_mstr (client_id, client_code, client_name, client_type, ba_number, phy_client_id, deleted_ind, branch_id, branch_code) VALUES ('C4', 'C4', 'Client C4', 'I', 'F001', 7, 1, 'BR', 'B4')");
            Db.Exec("INSERT INTO mt_settlement_mapping (settlement_no, series, exchange) VALUES ('2026002', 'CD', 'NSECD')");
            Db.Exec("INSERT INTO mt_settlement_shortf (client_id, firm_id, financial_year, compensate, settlement_no, series, branch_cd, shortage_type, isin, deleted_ind, exchange, exchange_code, pay_in, shortage_qty) VALUES ('C4', 'F001', '2026-2027', 5, '2026002', 'CD', 'B4', 0, 'EURUSD01', 1, 'NSECD', 'NSECD', '2026-12-07', 50)");
            // 20 debited against a shortage of 50 gives the NOT_DELIVERY_QTY of 30 asserted below.
            Db.Exec("INSERT INTO mt_settlement_trade (client_id, firm_id, settlement_no, series, scrip_cd, exchange_code, debit_qty, client_had_qty, shortage_type, deleted_ind) VALUES ('C4', 'F001', '2026002', 'CD', 'EURUSD01', 'NSECD', 20, 45, 0, 1)");
            Db.Exec("INSERT INTO cmn_scrip_master (scrip_cd, isin, exchange_code) VALUES ('EUR', 'EURUSD01', 'NSECD')");
            // This exchange master row for NSECD supplies the pay-in text that ends up in
            // MERGEDCLIENTID.
            Db.Exec("INSERT INTO mt_exchange_master (ba_number, remarks, pay_in2) VALUES ('F001', 'NSECD', '</Table>')");
            loSession = Db.Login();
            // The settlement filter picks 2026002, and tnSettlement stays 2026001 so the
            // settlement check still passes.
            loRows = Shortage(loSession, 8, tcSettlementfilter: "'2026002'");
            Assert.True(loRows != null, loSession.gcErrormessage);
            loRow = loRows.Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "C4", 20m, 30m, 25m, 25m }, new[] { "CLIENT_CODE", "DELIVERY_QTY", "NOT_DELIVERY_QTY", "SHORT_SET_QTY", "SHORT_SET_NQTY" }.Select(c => loRow[c]));
            // The full MERGEDCLIENTID text is compared as one string, so any change in field order
            // or tags breaks it.
            Assert.Equal("<Table><pay_in>2026002-CD<exchangename>MATCHED_QUANTITY<short_del_nqty>EURUSD01C446363<short_del_nqty>EURUSD01<client_code>C4<enddate>46363</Table>", loRow["MERGEDCLIENTID"]);

            // 31: the client list is a plain comma list that Inputstringsplitter quotes.
            loSession = Db.Login();
            // C9 has no rows, so the list's second code matches nothing. Only C2's exchange row
            // comes back.
            Assert.Equal(new[] { "C2/2026001-N" }, Clients(Shortage(loSession, 31, tcClientfilter: "C2, C9")));
            // 1: the physical and demat parts take the list, here with its codes quoted; the exchange part keeps every client.
            loSession = Db.Login();
            Assert.Equal(new[] { "C1/2026001-N", "C2/2026001", "C2/2026001-N" }, Clients(Shortage(loSession, 1, tcClientfilter: "'C2', 'C9'")));
        }

        [Fact]
        public void Shortagedeliveries_stops_on_closed_connection_missing_settlement_or_no_rows()
        {
            // Closing the session's connection before the call makes it fail at connect time. It
            // returns null with a message starting "Uable to connect", compared as written.
            var loSession = Db.Login();
            loSession.gcConn.Close();
            Assert.Null(Shortage(loSession));
            Assert.StartsWith("Uable to connect", loSession.gcErrormessage);

            loSession = Db.Login();
            // A tnSettlement missing from settlementmaster ends the call with null, a "111;"
            // prefixed message and the connection left closed.
            Assert.Null(Shortage(loSession, tnSettlement: 2026999));
            Assert.StartsWith("111;Settlement 2026999 not found", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);

            loSession = Db.Login();
            // Physical filter "0" with a settlement that has no rows gives null and "No values to
            // load" in place of an empty table.
            Assert.Null(Shortage(loSession, tcPhysicalfilter: "0", tcSettlementfilter: "'2026999'"));
            Assert.Equal("No values to load", loSession.gcErrormessage);
        }
    
        [Fact]
        public void Deliveryposition_branch_login_keeps_its_participant_and_branch()
        {
            foreach (string lcBranch in new[] { "B1", "B2" })
            {
                // Position rows are told apart by participantcode and demat rows by branch_cd.
                // Each branch gets one of each, prefixed Q and R.
                Db.Exec("INSERT INTO vw_position (firm_name, participantcode, client_code, scrip_cd, settlement_number) VALUES ('F001', $1, 'Q' || $1, 'S7', '2026002')", lcBranch);
                Db.Exec("INSERT INTO vw_delivery_demat_mst (firm_name, branch_cd, party_code, scrip_cd, total_dmat_qty) VALUES ('F001', $1, 'R' || $1, 'S7', 3)", lcBranch);
            }
            var loSession = Db.Login(false, "HB1");
            DataTable loRows = new Shortage.Shortdelivery().Deliveryposition(2, 1, "", "", "", " ", " and A.scrip_cd = 'S7'", " and A.scrip_cd = 'S7'",
                loSession, " and D.SETTLEMENT_NUMBER = '2026002'", "", "", "", "", "", "", "", "", "", "");
            Assert.True(loRows != null, loSession.gcErrormessage);
            // The login for branch B1 keeps only B1's demat row and position row, with the demat
            // row first.
            Assert.Equal(new[] { "RB1", "QB1" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]).ToArray());
        }

        [Fact]
        public void Deliveryposition_angle_3_reads_the_commodity_positions_of_the_family()
        {
            foreach (var (lcBranch, lcFamily, lnQty) in new[] { ("B1", "T1", 4), ("B1", "T2", 6), ("B2", "T1", 8) })
            {
                // Three commodity positions: branch B1 with families T1 and T2, and branch B2 with
                // T1. Each family's client code is M followed by the family.
                Db.Exec("INSERT INTO vw_brkmt_delivery_nit (segment_name_, exchange, firm_name, participantcode, sett_mst, client_cd, insett_no, scrip_cd, buy_qty, sale_qty) VALUES ('MCX', 'M', 'F001', $1, $2, 'M' || $2, '2026003', 'S9', $3, 1)", lcBranch, lcFamily, lnQty);
            }
            Db.Exec("INSERT INTO vw_delivery_demat_mst (firm_name, branch_cd, party_code, scrip_cd, total_dmat_qty) VALUES ('F001', 'B1', 'RD', 'S9', 2)");
            var loSession = Db.Login(false, "HB1");
            loSession.gnSubho = 1;
            // Sub-branch B1 with family T1 leaves only the B1/T1 position, MT1, with buy 4 and
            // sale 1.
            loSession.gaSubbranchho = new[] { "B1", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "T1", "" };
            DataTable loRows = new Shortage.Shortdelivery().Deliveryposition(3, 1, "", "", "", " ", " and A.scrip_cd = 'S9'", " and A.scrip_cd = 'S9'",
                loSession, " and D.insett_no = '2026003'", "", "", "", "", "", "", "", "", "", "");
            Assert.True(loRows != null, loSession.gcErrormessage);
            // The demat row's quantity 2 shows with a D prefix as BUY_QTY and a C prefix as
            // SALE_QTY, beside the Brokermate position.
            Assert.Equal(new[] { "MT1/Brokermate/4/1", "RD/Sutira Dematfile/D2/C2" },
                loRows.Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"] + "/" + r["SOURCE"] + "/" + r["BUY_QTY"] + "/" + r["SALE_QTY"]).OrderBy(c => c).ToArray());
        }

        [Fact]
        public void getClientlisttable_branch_login_keeps_its_branch()
        {
            foreach (string lcBranch in new[] { "B1", "B2" })
            {
                // The same order goes to branches B1 and B2 with PO numbers PBB1 and PBB2, so the
                // result shows which branch was kept.
                Db.Exec("INSERT INTO tbat_poadtl (firmnumber, customer_code, customername, poanumber, ponumber, productgroupcode, poaqty, depot_code, branch_code) VALUES ('F001', 'K1', 'Buyer', 'PB' || $1, 'N2', 'G1', 3, 'D1', $1)", lcBranch);
            }
            var loSession = Db.Login(false, "YB2");
            DataTable loRows = new Shortage.Shortdelivery().getClientlisttable(16, 1, "", "", "", " and a.ponumber = 'N2'", "", loSession, DateTime.Today);
            Assert.True(loRows != null, loSession.gcErrormessage);
            // The branch login for B2 lists only PBB2.
            Assert.Equal(new object[] { "PBB2" }, loRows.Rows.Cast<DataRow>().Select(r => r["POANUMBER"]).ToArray());
        }

        [Fact]
        public void InternalmarketShortage_branch_logins_see_their_branches_bills()
        {
            foreach (var (lcClient, lcBranch) in new[] { ("K6", "B1"), ("K7", "B2") })
            {
                Db.Exec("INSERT INTO ldpicklist (firmnumber, dpid, clientid, orderprefix, ordersuffix, stckseriescode, status, dptype, parentpro) VALUES ('F001', 'IN302', $1, '2026', '8', 'EQ', '30', 'N', 'LD')", lcClient);
                // The bill's branchcode decides which branch login sees the client: K6 is on B1
                // and K7 on B2.
                Db.Exec("INSERT INTO ldexgbillbo (firmnumber, dpid, clientid, orderprefix, ordersuffix, stckseriescode, status, branchcode) VALUES ('F001', 'IN302', $1, '2026', '8', 'EQ', '03', $2)", lcClient, lcBranch);
                Db.Exec("INSERT INTO ldinv (firmnumber, dpid, clientid, orderprefix, ordersuffix, stckseriescode, sorderqty, settno, transno) VALUES ('F001', 'IN302', $1, '2026', '8', 'EQ', 9, '2026004', 'T2')", lcClient);
                Db.Exec("INSERT INTO ldaccount (firmnumber, dpid, clientid) VALUES ('F001', 'IN302', $1)", lcClient);
            }
            // This local function hides the class's Clients helper inside this test. It returns
            // the CLIENTID values joined with commas for settlement 2026004.
            string Clients(Velmera.ldclasslibrary toSession) => string.Join(",", new Shortage.Shortdelivery().InternalmarketShortage(1, 1, "", "", "", 0, "NSE", "N", 2026001,
                " AND B.DPID = 'IN302'", " AND B.DPTYPE = 'P'", " ", toSession, "2026004", new LdAddon.ldclasslibrary()).Rows.Cast<DataRow>().Select(r => r["CLIENTID"]));
            Assert.Equal("K6", Clients(Db.Login(false, "XB1")));
            var loSession = Db.Login(false, "XB1");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B2", "" };
            // The sub-branch list moves the same login from B1's client K6 to B2's client K7.
            Assert.Equal("K7", Clients(loSession));
        }

        [Fact]
        public void InternalmarketShortage_says_so_when_no_picklist_is_open()
        {
            var loSession = Db.Login();
            // No pick list is open for settlement 2026999, so the call returns null instead of an
            // empty table.
            Assert.Null(new Shortage.Shortdelivery().InternalmarketShortage(1, 1, "", "", "", 0, "NSE", "N", 2026001, " AND B.DPID = 'IN300'",
                " AND B.DPTYPE = 'P'", " ", loSession, "2026999", new LdAddon.ldclasslibrary()));
            Assert.Equal("Rows Count is 0", loSession.gcErrormessage);
        }
    }
}
