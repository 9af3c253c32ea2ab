using System.Runtime.InteropServices;
using Xunit;

namespace KBpRecEvBD.Tests
{
    public class ReconnectTests : ServerTest
    {
        public ReconnectTests()
        {
            Login("ana", out _, out _);
        }

        /// <summary>
        /// Stops the server and starts it again on the same port: its sessions are gone.
        /// </summary>
        private void Restart()
        {
            server.Stop();
            server.Start();
        }

        [Fact]
        public void LostConnectionIsReopenedAndLoggedInAgainWhereTheCodeRetries()
        {
            object owner = null;
            component.AS_ApplyUpdates("Clientes", new object[] { "r1" }, 0, out _, ref owner);
            Restart();

            object parameters = null;
            Assert.Equal(new object[] { "r1" }, (object[])component.AS_GetRecords("Clientes", -1, out int recsOut, 0, "", ref parameters, ref owner));
            // A count of two sessions shows that a new connection was opened and logged in again,
            // and the record survives because providers outlive Stop and Start.
            Assert.Equal(2, server.Sessions.Count);

            Restart();
            // Generic is expected not to retry, so the lost connection surfaces as a COMException
            // with this text.
            COMException lost = Assert.Throws<COMException>(() => component.Generic(new object[] { "a" }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);

            // Sin servidor el login repetido falla, y la llamada no se reintenta
            server.Stop();
            Assert.Throws<COMException>(() => component.AS_GetProviderNames());
        }

        [Fact]
        public void TimeoutAfterTheServerAppliedTheDeltaIsRaisedAndNotSentAgain()
        {
            ShortenTimeout();
            server.Delay = 3000;
            object owner = null;
            COMException timeout = Assert.Throws<COMException>(() => component.AS_ApplyUpdates("Clientes", new object[] { "r1" }, 0, out _, ref owner));
            Assert.Contains("TimeoutException", timeout.Message);
            Assert.Single(server.Providers["Clientes"].Records);
        }

        [Fact]
        public void TimeoutAfterTheServerRanTheSqlIsRaisedAndNotRunAgain()
        {
            ShortenTimeout();
            server.Delay = 3000;
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => component.EjecutarSQL(new object[] { "delete" }, out _, out _)).Message);
            // A single session shows that no second connection and login were made to run the SQL
            // again.
            Assert.Single(server.Sessions);
        }

        [Fact]
        public void DisposeClosesTheChannelAndAbortsAFaultedOne()
        {
            component.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => component.Generic(new object[] { "a" }, out _)).Message);

            component.Set_Appserver("127.0.0.1", server.Port.ToString());
            Login("ana", out _, out _);
            Restart();
            Assert.Throws<COMException>(() => component.Generic(new object[] { "a" }, out _));
            component.Dispose();
        }
    }
}
