using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.Server;
using Xunit;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free port of 127.0.0.1 with a fresh data folder and points
    /// NetParamsMgr at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "calridex-server-" + Guid.NewGuid().ToString("N"));
            Server = new StandInServer(FreePort(), DataDir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed"));
            Server.Start();
            string root = "http://127.0.0.1:" + Server.Port + "/privelix/";
            NetParamsMgr.NetParams = new NetParams
            {
                Server = root + "packet",
                UpgradeServer = root + "packet",
                UploadServer = root + "upload",
                DownloadServer = root + "download",
                UpgradeDownloadServer = root + "download"
            };
        }

        public StandInServer Server { get; private set; }

        public string DataDir { get; private set; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>
    /// The server tests share the logged-in user in AppContext and the server in NetParamsMgr, so they run alone.
    /// </summary>
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
