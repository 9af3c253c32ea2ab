// Stand-in for the application server, which is the maker's and can't be had: a console
// program that serves IKBpRecEvWCF over net.tcp on 127.0.0.1:PORT.
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// Uso: AppServer PORT PROVIDER...
        /// </summary>
        public static void Main(string[] args)
        {
            StandInServer server = new StandInServer(int.Parse(args[0]), args.Skip(1).ToArray());
            server.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
