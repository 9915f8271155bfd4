/*
 * Runs riders against a local race server and checks what each one sees. Riders on a shared route
 * appear and leave, a room that does not exist is refused, and an online race's finish is
 * confirmed and its result reaches the other rider. Each test gets a fresh TrainingFixture and a
 * server started on port 0, and every client made through Join is kept so Dispose can end it. Ride
 * advances each rider's training and client once, and TrainingFixture.RunUntil repeats it every
 * frame until the expected state appears or the timeout passes.
 */
extern alias RaceServer;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Sydenor.Backend.Network;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Xunit;
using RaceServerProgram = RaceServer::RaceServer.Program;
using NtpResponder = RaceServer::RaceServer.NtpResponder;

namespace Sydenor.Tests.Training
{
    /// <summary>Riders meeting through the race server stand-in: on a route and in an online race.</summary>
    [Collection("IoC")]
    public class RaceServerTests : IDisposable
    {
        private readonly TrainingFixture fixture = new TrainingFixture();
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own server reading the
        /// folder DataDir returns.
        /// </summary>
        private readonly RaceServer::RaceServer.Server server = RaceServerProgram.Create(DataDir());
        private readonly List<NetworkController> clients = new List<NetworkController>();

        /// <summary>
        /// Port 0 lets the system choose a free port, and the connection strings later read it back
        /// from server.Port.
        /// </summary>
        public RaceServerTests() => server.Start(0);

        public void Dispose()
        {
            // Clients end first, while the server still runs, then the server goes, then the
            // fixture with its bike.
            foreach (var client in clients)
                client.EndClient();
            server.Dispose();
            fixture.Dispose();
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the data folder is
        /// found three levels above it under stubs/ApiServer/data, whatever the working directory.
        /// </summary>
        internal static string DataDir([CallerFilePath] string path = null) =>
            Path.Combine(Path.GetDirectoryName(path), "..", "..", "..", "stubs", "ApiServer", "data");

        /// <summary>
        /// create lets a test supply a subclass such as OnlineRaceNetworkController, and otherwise
        /// a plain NetworkController on the local server is built. Either way the connect and
        /// disconnect events feed the ride's net riders, and the client is recorded for Dispose.
        /// </summary>
        private NetworkController Join(RouteTraining ride, Func<NetworkController> create = null)
        {
            var client = create?.Invoke() ?? new NetworkController(ride, "127.0.0.1:" + server.Port, "tests//1.0");
            client.OnRiderConnected += ride.AddNetRider;
            client.OnRiderDisconnected += ride.RemoveNetRider;
            clients.Add(client);
            return client;
        }

        private static void Ride(params (RouteTraining ride, NetworkController client)[] riders)
        {
            foreach (var (ride, client) in riders)
            {
                ride.Update();
                client.Update();
            }
        }

        [Fact]
        public void TwoRidersOnARouteSeeEachOtherAndTheOneLeaving()
        {
            var anna = new RouteTraining(TrainingFixture.Route(1), TrainingFixture.User(7, "anna"), false);
            var ben = new RouteTraining(TrainingFixture.Route(1), TrainingFixture.User(8, "ben"), false);
            var annaClient = Join(anna);
            var benClient = Join(ben);
            anna.Start();
            ben.Start();

            // Each side must hold one net rider, and anna's view of ben must have moved along the
            // route, so position updates have arrived and not only the join.
            Assert.True(TrainingFixture.RunUntil(() => anna.GetNetRiders().Length == 1 && ben.GetNetRiders().Length == 1 && anna.GetNetRiders()[0].RouteDistance > 0,
                10, () => Ride((anna, annaClient), (ben, benClient))));

            var benSeen = anna.GetNetRiderByUserID(8);
            Assert.Equal("ben", benSeen.Name);
            Assert.Equal(MPCommon.Messages.RiderStatus.Running, benSeen.Status);
            // Ben's power comes from the fixture's simulated trainer, so it is checked within a
            // band of 120 to 180.
            Assert.InRange(benSeen.GetCurrentValue(Sydenor.Backend.SydenorAttribute.Power), 120, 180);
            Assert.Equal("anna", ben.GetNetRiderByUserID(7).Name);
            Assert.Equal(2, ben.GetAllRiders().Count);

            // Ben's client ends before his training finishes, and from then on only anna is ridden
            // until her net riders are empty.
            benClient.EndClient();
            ben.Finish();
            Assert.True(TrainingFixture.RunUntil(() => anna.GetNetRiders().Length == 0, 10, () => Ride((anna, annaClient))));
        }

        [Fact]
        public void ARoomThatDoesNotExistIsRefused()
        {
            // Route id 99 is used so the client asks for a room the server does not have.
            var ride = new RouteTraining(TrainingFixture.Route(99), TrainingFixture.User(7, "anna"), false);
            var client = Join(ride);
            var refusals = new List<string>();
            client.ConnectionRefused += refusals.Add;
            ride.Start();

            Assert.True(TrainingFixture.RunUntil(() => refusals.Count > 0, 10, () => Ride((ride, client))));
            Assert.Equal(Sydenor.I18n.Other.Get("netMultiplayerConnectionFail"), refusals.Single());
            // no new attempt before a minute has passed
            TrainingFixture.RunUntil(() => false, 1, () => Ride((ride, client)));
            Assert.Single(refusals);
            Assert.Empty(ride.GetNetRiders());
        }

        [Fact]
        public void RaceFinishIsConfirmedAndTheFinishResultsReachTheOthers()
        {
            // A local NTP responder on a free port serves time, and AppConfig points the race
            // manager at it so ServerTimeUtc can be synchronized.
            using var ntp = new NtpResponder(0);
            AppConfig.LoadForTests("NtpServer = 127.0.0.1:" + ntp.Port);
            var races = new OnlineRaceManager(7);
            var services = IoC.GetInstance;
            // The lookup is wrapped so IOnlineRaceManager resolves to this manager, while every
            // other type falls back to the fixture's lookup.
            IoC.GetInstance = (type, key) => type == typeof(IOnlineRaceManager) ? races : services(type, key);
            races.StartServerTimeSynchronization();
            Assert.True(TrainingFixture.RunUntil(() => races.ServerTimeSynchronized, 10));
            // Server and client run on this machine, so the synchronized time must be within a
            // second of local time.
            Assert.InRange(races.ServerTimeUtc.Subtract(DateTime.UtcNow).TotalSeconds, -1, 1);

            // race 1 of the data, on a route whose finish split is at 1 km
            var race = new OnlineRaceData
            {
                Id = 1, RouteId = 1, Distance = 1000, StartTimeUtc = races.ServerTimeUtc.AddSeconds(-1),
                Racers = new List<OnlineRaceRiderData> { new OnlineRaceRiderData { UserId = 7 }, new OnlineRaceRiderData { UserId = 8 } },
            };
            var route = TrainingFixture.Route(1);
            // The finish is added as index 1, after the route's split at 400 m, which is why ben's
            // handler only keeps the results for index 1.
            route.Splits.Add(new RouteDetailSplitData { Distance = 1000, Name = "Finish" });
            var anna = new OnlineRaceTraining(route, TrainingFixture.User(7, "anna"), race);
            var ben = new OnlineRaceTraining(route, TrainingFixture.User(8, "ben"), race);
            // The cast holds because create returns the subclass and Join passes it through
            // unchanged.
            var annaClient = (OnlineRaceNetworkController)Join(anna, () => new OnlineRaceNetworkController(route.Splits.ToArray(), anna, "127.0.0.1:" + server.Port, "tests//1.0"));
            var benClient = (OnlineRaceNetworkController)Join(ben, () => new OnlineRaceNetworkController(route.Splits.ToArray(), ben, "127.0.0.1:" + server.Port, "tests//1.0"));
            var benFinishResults = new List<UserSplitResultData>();
            benClient.OnSplitDataChanged += (index, results) => { if (index == 1) benFinishResults = results; };
            Assert.True(anna.Start());
            Assert.True(ben.Start());
            Assert.True(TrainingFixture.RunUntil(() => ben.GetNetRiders().Length == 1, 10, () => Ride((anna, annaClient), (ben, benClient))));

            // anna crosses the finish line
            annaClient.SetSplitResult(1, 7, TimeSpan.FromSeconds(anna.OnlineRaceTime));
            // Waits both for the server to confirm anna's finish to her and for ben to receive
            // exactly one finish result.
            Assert.True(TrainingFixture.RunUntil(() => annaClient.IsFinishStatusConfirmed && benFinishResults.Count == 1, 10,
                () => Ride((anna, annaClient), (ben, benClient))));

            var result = benFinishResults.Single();
            Assert.Equal(7, result.UserId);
            Assert.Equal("anna", result.UserName);
            // The race started one second before, so anna's time is a few seconds; the 1 to 30 s
            // range leaves room for slow setup.
            Assert.InRange(result.Time.TotalSeconds, 1, 30);
            Assert.Equal(MPCommon.Messages.RiderStatus.Finished, ben.GetNetRiderByUserID(7).Status);
            Assert.True(ben.GetNetRiderByUserID(7).IsAtFinish);
        }
    }
}
