// Stand-in of the online race server (a game's server): the entry point.
// Usage: RaceServer --port N [--ntp-port N] [--data DIR]
// It listens for the riders on 127.0.0.1:port (UDP, LiteNetLib) and answers NTP on 127.0.0.1:ntp-port (default
// 123); DIR (the API server stand-in's data folder, by default the one beside it) names the routes and races whose
// rooms may be joined. It runs until it is stopped (Ctrl-C or a signal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using MPCommon.Messages;

namespace RaceServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0, ntpPort = 123;
            string dataDir = Path.Combine(SourceDir(), "..", "ApiServer", "data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--ntp-port": ntpPort = int.Parse(args[i + 1]); break;
                    case "--data": dataDir = args[i + 1]; break;
                    default: return Usage();
                }
            }
            if (port <= 0 || args.Length % 2 != 0)
                return Usage();

            using var server = Create(dataDir);
            server.Start(port);
            using var ntp = new NtpResponder(ntpPort);
            Console.WriteLine($"RaceServer listening on 127.0.0.1:{server.Port}, NTP on 127.0.0.1:{ntp.Port} (data: {dataDir})");

            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            return 0;
        }

        /// <summary>The server with the rooms of dataDir's routes and races (not finished ones), not started yet.</summary>
        public static Server Create(string dataDir)
        {
            var routes = Ids(Path.Combine(dataDir, "routes.json"), "routes", "id", r => true);
            var races = Ids(Path.Combine(dataDir, "races.json"), "races", "raceid", r => (string)r["status"] != "finished");
            return new Server(room => room.Kind == RideKind.Route ? routes.Contains(room.Id) : room.Kind == RideKind.OnlineRace && races.Contains(room.Id));
        }

        static HashSet<int> Ids(string file, string list, string key, Func<JsonObject, bool> open) =>
            JsonNode.Parse(File.ReadAllText(file))[list].AsArray().Select(n => n.AsObject()).Where(open).Select(n => (int)n[key]).ToHashSet();

        static int Usage()
        {
            Console.Error.WriteLine("usage: RaceServer --port N [--ntp-port N] [--data DIR]");
            return 2;
        }

        static string SourceDir([CallerFilePath] string path = null) => Path.GetDirectoryName(path);
    }
}
