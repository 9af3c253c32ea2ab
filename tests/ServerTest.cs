using System;
using System.Reflection;
using System.ServiceModel;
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

        /// <summary>
        /// Acorta a un segundo el plazo de las llamadas del canal actual, que es de un minuto.
        /// </summary>
        protected void ShortenTimeout()
        {
            object channel = typeof(KBpRecEv).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
