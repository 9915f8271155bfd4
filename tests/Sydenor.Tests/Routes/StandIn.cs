using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Sydenor.Tests.Routes
{
    /// <summary>The API server stand-in (stubs/ApiServer) with its data files, running in the test's process on a free port.</summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public string Url { get; }

        /// <param name="videoRate">The rate the videos are sent at (bytes per second), 0 for no limit.</param>
        public StandIn(int videoRate = 0)
        {
            var server = ApiServer.Program.Create(FreePort(), DataDir(), TimeSpan.FromHours(1), videoRate);
            Url = server.Url.TrimEnd('/');
            server.Start();
            // RunAsync is not awaited. Dispose stops it through stop.
            _ = server.RunAsync(stop.Token);
        }

        public void Dispose() => stop.Cancel();

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port. The port is released before the server
            // binds it, so another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// CallerFilePath is this source file's path at build time, so the data folder is found
        /// three levels up from this file's folder in the source tree, wherever the tests run from.
        /// </summary>
        private static string DataDir([CallerFilePath] string path = null) =>
            Path.Combine(Path.GetDirectoryName(path), "..", "..", "..", "stubs", "ApiServer", "data");
    }
}
