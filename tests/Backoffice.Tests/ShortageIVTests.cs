using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class ShortageIVTests
    {
        private static readonly DateTime Reversal = new DateTime(2026, 6, 30);

        static ShortageIVTests()
        {
            Db.Exec("INSERT INTO intbal VALUES ('F001', 0, 'VW')");
            Db.Exec("INSERT INTO stockexchangemaster VALUES ('F001', 'NS', 'NSE'), ('F001', 'BS', 'BSE')");
            Db.Exec("INSERT INTO merchanthierarchy VALUES ('M1', 'F001', 'FIN', 'N')");
        }

        // The auction file as the front end writes it: one row a stock.
        private static string AuctionXml(string name, bool withIndicator, params object[][] rows)
        {
            var table = new DataTable("Auction");
            foreach (string column in new[] { "STOCKEXCHANGE", "UNIQUENO", "MERCHNUMBER", "LOCATIONCODE", "MERCHQUANTITY", "DEFECTIVEQUANTITY", "TRACKINGNO", "INVENTITEM", "INDICATOR" })
            {
                if (column != "INDICATOR" || withIndicator) table.Columns.Add(column);
            }
            foreach (object[] row in rows) table.Rows.Add(withIndicator ? row : row.Take(row.Length - 1).ToArray());
            string path = Path.Combine(Path.GetTempPath(), "h7_" + name + ".xml");
            table.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        private static string Save(string xml, string booktype, int byExchange)
        {
            var session = Db.Login();
            string result = new Shortage.Shortdelivery().SaveProvauctiondr(session, xml, booktype, byExchange, Reversal, Reversal);
            Assert.True(result == "Done", session.gcErrormessage);
            return result;
        }

        private static long Count(string sql, params object[] values) => Convert.ToInt64(Db.Scalar(sql, values));

        [Fact]
        public void SaveProvauctiondr_writes_both_passes_each_row_on_its_own_exchange()
        {
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'S1', 11, '2026-01-01', 'NSE', 'V1'), ('F001', 'S2', 12, '2026-01-01', 'BSE', 'V2')");
            string xml = AuctionXml("save", true,
                new object[] { "NS", "S1", "M1", "LOC1", "10", "1", "7", "1", "1" },
                new object[] { "BS", "S2", "M1", "LOC1", "20", "2", "8", "2", "2" });
            Save(xml, "1REV", 1);

            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOC1' AND sth_stockexchange = 'NSE' AND sth_stoentryid = 11"));
            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOC1' AND sth_stockexchange = 'BSE' AND sth_stoentryid = 12"));
            Assert.Equal("1,1REV,2", Db.Scalar("SELECT string_agg(DISTINCT sth_booktype, ',') FROM stkbalhistory WHERE sth_setupby = 'LOC1'"));
            // Each row's own virtual warehouse status and docnumber, in both passes.
            Assert.Equal(4L, Count("SELECT count(*) FROM sohistory WHERE sohist_setupby = 'LOC1' AND sohist_docnumber = 'VW' AND sohist_virtwhstat IN ('V1', 'V2')"));
            Assert.Equal(2L, Count("SELECT count(*) FROM dncontent WHERE dnc_stockid IN ('S1', 'S2') AND dnc_stockexchange IN ('NSE', 'BSE')"));
            Assert.Equal(2L, Count("SELECT count(*) FROM dncontenthistory WHERE dnc_stockid IN ('S1', 'S2')"));
            Assert.Equal("N,Y", Db.Scalar("SELECT string_agg(tsbstatus, ',' ORDER BY tsbstatus) FROM trkstkbal WHERE tsblocationcode = 'LOC1'"));
            Assert.Equal(4L, Count("SELECT count(*) FROM icstkbal WHERE icsetupby = 'LOC1' AND icstockid IN ('S1', 'S2')"));
        }

        [Fact]
        public void SaveProvauctiondr_on_FIN_books_every_FIN_merchant_not_yet_reversed()
        {
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'F1', 31, '2026-01-01', 'FIN', 'V1')");
            Db.Exec("INSERT INTO merchanthierarchy VALUES ('M2', 'F001', 'FIN', 'N'), ('M3', 'F001', 'FIN', 'Y')");
            Save(AuctionXml("fin", true, new object[] { "NS", "F1", "M1", "LOCF", "5", "0", "3", "4", "9" }), "0REV", 0);

            Assert.Equal(2L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOCF' AND sth_stockexchange = 'FIN'"));
            Assert.Equal("M1,M2", Db.Scalar("SELECT string_agg(tsbmerchnumber, ',' ORDER BY tsbmerchnumber) FROM trkstkbal WHERE tsblocationcode = 'LOCF' AND tsbstatus = 'Y'"));
            // INDICATOR 9 has no book type: the second pass writes no history of its DN content.
            Assert.Equal(0L, Count("SELECT count(*) FROM dncontenthistory WHERE dnc_stockid = 'F1'"));
        }

        [Fact]
        public void SaveProvauctiondr_rolls_back_the_first_pass_when_the_second_fails()
        {
            Db.Exec("INSERT INTO stockmaster VALUES ('F001', 'R1', 41, '2026-01-01', 'NSE', 'V1')");
            string xml = AuctionXml("rollback", false, new object[] { "NS", "R1", "M1", "LOCR", "5", "0", "1", "1", "1" });
            var session = Db.Login();
            Assert.Null(new Shortage.Shortdelivery().SaveProvauctiondr(session, xml, "1REV", 1, Reversal, Reversal));
            Assert.Contains("INDICATOR", session.gcErrormessage);
            Assert.Equal(0L, Count("SELECT count(*) FROM stkbalhistory WHERE sth_setupby = 'LOCR'"));
            Assert.Equal(0L, Count("SELECT count(*) FROM dncontent WHERE dnc_stockid = 'R1'"));
            Assert.Equal(0L, Count("SELECT count(*) FROM trkstkbal WHERE tsblocationcode = 'LOCR'"));

            session = Db.Login();
            Assert.Null(new Shortage.Shortdelivery().SaveProvauctiondr(session, "/tmp/h7_none.xml", "1REV", 1, Reversal, Reversal));
            Assert.Contains("could not be located", session.gcErrormessage);
        }
    }
}
