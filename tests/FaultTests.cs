using System.Runtime.InteropServices;
using Xunit;

namespace KBpRecEvBD.Tests
{
    public class FaultTests : ServerTest
    {
        [Fact]
        public void ServerFaultsReachTheCallerWithTheServerText()
        {
            // No login yet, so the server faults any call but ProgramLogin.
            COMException before = Assert.Throws<COMException>(() => component.AS_GetProviderNames());
            Assert.Contains("ProgramLogin", before.Message);

            Login("ana", out _, out _);
            object owner = null;
            // Only Clientes is a provider here, so Ventas faults.
            COMException unknown = Assert.Throws<COMException>(() => component.AS_GetParams("Ventas", ref owner));
            Assert.Equal("Proveedor desconocido: Ventas", unknown.Message);
        }
    }
}
