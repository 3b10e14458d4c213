using System;
using Xunit;

namespace Backoffice.Tests
{
    [Collection("db")]
    public class LoginTests
    {
        [Fact]
        public void Initconnection_logs_in_and_records_the_session()
        {
            var session = Db.Login();
            Assert.Equal("", session.gcErrormessage);
            Assert.Equal(System.Data.ConnectionState.Open, session.gcConn.State);
            Assert.Equal("127.0.0.1", session.gcLoginipaddress);
            Assert.Equal("/tmp", session.gcOracledmpdir);
            Assert.Equal(2026, session.gnFinancialyear);
        }
    }
}
