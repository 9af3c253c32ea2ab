using System;
using AppServer;

namespace KBpRecEvBD.Tests
{
    /// <summary>
    /// Each test gets its own stand-in server on a free loopback port, with one provider.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        protected StandInServer server = new StandInServer(0, new[] { "Clientes" });
        protected KBpRecEv component = new KBpRecEv();

        protected ServerTest()
        {
            server.Start();
            component.Set_Appserver("127.0.0.1", server.Port.ToString());
        }

        /// <summary>
        /// Logs in as the client program does; returns ProgramLogin's result.
        /// </summary>
        protected int Login(string user, out object dataOut, out string error)
        {
            return component.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
