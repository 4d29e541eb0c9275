// Stands in for the business server: entry point of the console program.
using System;
using System.IO;
using System.Threading;

namespace CALRIDEX.Server
{
    /// <summary>
    /// CALRIDEX.Server.exe [port] [data folder]: serves the packet and form endpoints on 127.0.0.1.
    /// </summary>
    public static class Program
    {
        public const int DefaultPort = 18090;

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: CALRIDEX.Server.exe [port] [data folder]");
                return 2;
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(baseDir, "data");
            var server = new StandInServer(port, dataDir, Path.Combine(baseDir, "seed"));
            server.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/ (data: {1})", port, Path.GetFullPath(dataDir));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
