// Stand-in of the app's REST API and OAuth2 sign-in server (AppConfig.ApiUrl): the entry point.
// Usage: ApiServer --port N [--data DIR] [--token-lifetime SECONDS] [--video-rate BYTES_PER_SECOND] [--race-server HOST:PORT] [--tokens FILE] [--imports FILE]
// DIR defaults to the data folder beside this source; its JSON files are read at start, changes are kept in memory.
// HOST:PORT is the race server stand-in's address, given out at /multiplayer/server (else the data file's).
// FILE keeps the refresh tokens given, so that remembered users stay signed in when the server starts again; the
// imports FILE keeps the activity imports (their jobs and workouts) likewise.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string dataDir = Path.Combine(SourceDir(), "data");
            int tokenLifetime = 3600;
            int videoRate = 1 << 20;
            string raceServer = null;
            string tokensFile = null;
            string importsFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataDir = args[i + 1]; break;
                    case "--token-lifetime": tokenLifetime = int.Parse(args[i + 1]); break;
                    case "--video-rate": videoRate = int.Parse(args[i + 1]); break;
                    case "--race-server": raceServer = args[i + 1]; break;
                    case "--tokens": tokensFile = args[i + 1]; break;
                    case "--imports": importsFile = args[i + 1]; break;
                    default: return Usage();
                }
            }
            if (port <= 0 || args.Length % 2 != 0)
                return Usage();

            var server = Create(port, dataDir, TimeSpan.FromSeconds(tokenLifetime), videoRate, raceServer, tokensFile, importsFile);

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
            server.Start();
            Console.WriteLine($"ApiServer listening on {server.Url} (data: {dataDir})");
            server.RunAsync(stop.Token).GetAwaiter().GetResult();
            return 0;
        }

        /// <summary>The server with its handlers and the data of dataDir, not started yet.</summary>
        public static HttpServer Create(int port, string dataDir, TimeSpan tokenLifetime, int videoRate, string raceServer = null, string tokensFile = null, string importsFile = null)
        {
            var users = Users.Load(Path.Combine(dataDir, "users.json"));
            var tokens = new Tokens(Clients.Load(Path.Combine(dataDir, "clients.json")), tokenLifetime, tokensFile);
            var server = new HttpServer(port, tokens);
            server.Add("/oauth2/", new OAuthHandler(users, tokens));
            server.Add("/user/", new UserHandler(users));
            var cdn = new CdnHandler(server.Url, videoRate);
            var routes = new RouteHandler(Path.Combine(dataDir, "routes.json"), cdn);
            var races = new RaceHandler(Path.Combine(dataDir, "races.json"), users, cdn, raceServer);
            server.Add("/cdn/", cdn);
            server.Add("/www/images/", cdn);
            server.Add("/route/", routes);
            server.Add("/user/route/", routes);
            server.Add("/multiplayer/route/", routes);
            server.Add("/multiplayer/", races);
            server.Add("/challenges/", new ChallengeHandler(Path.Combine(dataDir, "challenges.json"), cdn));
            var workouts = Workouts.Load(Path.Combine(dataDir, "workouts.json"), importsFile);
            server.Add("/workout/", new WorkoutHandler(workouts, users));
            server.Add("/async/", new AsyncHandler(workouts));
            server.Add("/update/", new UpdateHandler(Path.Combine(dataDir, "update.txt"), server.Url));
            return server;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: ApiServer --port N [--data DIR] [--token-lifetime SECONDS] [--video-rate BYTES_PER_SECOND] [--race-server HOST:PORT] [--tokens FILE] [--imports FILE]");
            return 2;
        }

        static string SourceDir([CallerFilePath] string path = null) => Path.GetDirectoryName(path);
    }
}
