using System;
using KBpRecEvBD;

namespace Example
{
    /// <summary>
    /// Hace la parte del programa cliente (aquí no hay COM): uso Example HOST PORT USER.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KBpRecEv component = new KBpRecEv();
            component.Set_Appserver(args[0], args[1]);

            int login = component.ProgramLogin(new object[] { args[2] }, out object dataOut, out string error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 1)
            {
                Console.WriteLine("Providers: " + component.AS_GetProviderNames());
                Console.WriteLine("Server date: " + component.BuscarFechaServidor());
            }
            component.Dispose();
        }
    }
}
