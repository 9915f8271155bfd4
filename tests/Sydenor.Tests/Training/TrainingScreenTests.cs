/*
 * Drives the training screen through whole rides inside the UI stack. Each test builds the screen
 * with Create and pushes it on the ScreensController. It then clicks dialog buttons and runs
 * frames until labels, dialogs or scene objects show the expected state. Create layers its own
 * services over the fixture's IoC lookup, adds the map, event system and screens controller, and
 * initializes the controller for a route ride, a time trial or an online race. Dispose destroys
 * the game objects, runs one frame so the destruction takes effect, then disposes the fixture.
 */
extern alias RaceServer;

using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend;
using Sydenor.Backend.AR;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Network;
using Sydenor.Backend.Training;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Map;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Splits;
using Sydenor.Tests.DeviceUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using Xunit;
using RaceServerProgram = RaceServer::RaceServer.Program;
using NtpResponder = RaceServer::RaceServer.NtpResponder;

namespace Sydenor.Tests.Training
{
    /// <summary>A route ride on the training screen, as the dashboard hands it on: its dialogs from the start to the end,
    /// a virtual partner among the nearby riders, a time trial's splits and results, an online race from its start to its end.</summary>
    [Collection("IoC")]
    public class TrainingScreenTests : IDisposable
    {
        private readonly TrainingFixture fixture = new TrainingFixture();
        private readonly GameObject root = new GameObject("UI");
        private readonly GameObject map = new GameObject("Map");

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            UnityEngine.Object.Destroy(map);
            PlayerLoop.RunFrame();
            fixture.Dispose();
        }

        private T Dialog<T>(TrainingScreenBase screen) where T : BaseDialog
        {
            // The dialog's type name is the failure message, so a timeout names the dialog that
            // never appeared.
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<T>() != null, 5), typeof(T).Name);
            return screen.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Set only by Create, so a test must call Create before using it.
        /// </summary>
        private ScreensController screens;

        /// <summary>The training screen of the route, initialized as the dashboard does (pushed by the caller).</summary>
        private TrainingScreenBase Create(bool race, IOnlineRaceManager races = null, OnlineRaceData onlineRace = null,
            RouteDetailData route = null, PeldaRia.AR.ARData arData = null)
        {
            // The fixture's lookup is kept so the new one can fall back to it for every type it
            // does not handle itself.
            var services = IoC.GetInstance;
            var settings = new AppSettingsManager();
            var videos = new RouteVideoManager();
            races ??= new OnlineRaceManager(7);
            var users = new UserDao();
            UserManager user = null;
            // IUserManager is only overridden once user is set, and until then it falls back to
            // the fixture's manager. Each ARManager lookup builds a new instance.
            IoC.GetInstance = (type, key) => type == typeof(AppSettingsManager) ? settings : type == typeof(RouteVideoManager) ? videos :
                type == typeof(IOnlineRaceManager) ? races : type == typeof(UserDao) ? users : type == typeof(IUserManager) && user != null ? user :
                type == typeof(ARManager) ? new ARManager() : services(type, key);
            user = new UserManager(TrainingFixture.User(7, "anna"), true);
            Sydenor.Backend.Http.MediaCache.Init();
            map.AddComponent<RouteMapController>();
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            root.AddComponent<EventSystem>();
            screens = root.AddComponent<ScreensController>();
            // The screen is created but not pushed, so tests can give it partners or split results
            // before pushing it.
            var screen = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenDesktop>();
            // Without an online race, the route defaults to the fixture's 1 km route. With one,
            // the route is built from the race's RouteId and no AR data is passed.
            if (onlineRace == null)
                screen.Controller.Initialize(route ?? TrainingFixture.Route(), arData, race);
            else
                screen.Controller.Initialize(TrainingFixture.Route(onlineRace.RouteId), null, onlineRace);
            return screen;
        }

        [Fact]
        public void ARideGoesThroughWarmUpPauseEndAndCoolDown()
        {
            var screen = Create(false);
            screens.Push(screen);

            // The start dialog's RightButton leads to the warm-up, while the other tests use
            // MainButton and go straight to the ride.
            Dialog<StartTrainingDialog>(screen).RightButton.OnClick.Invoke();
            var warmUp = Dialog<WarmUpDialog>(screen);
            warmUp.MainButton.OnClick.Invoke();
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<WarmUpDialog>() == null, 3));
            var time = screen.GetComponentInChildren<TrainingTimeView>().GetComponentInChildren<UILabel>();
            Assert.True(TrainingFixture.RunUntil(() => time.Text == "0:00:02", 4));

            // The first pause is resumed with MainButton, and the second stays paused to check
            // that the clock stops.
            screen.Controller.PauseOrResume();
            Dialog<TrainingPausedDialog>(screen).MainButton.OnClick.Invoke();
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<BaseDialog>() == null, 3));
            screen.Controller.PauseOrResume();
            // The time is read only once the paused dialog is there, and 1.2 s of frames must then
            // leave it unchanged.
            var paused = Dialog<TrainingPausedDialog>(screen) != null ? time.Text : null;
            TrainingFixture.RunUntil(() => false, 1.2);
            Assert.Equal(paused, time.Text);
            // RightButton on the paused dialog ends the ride and brings the cool-down, whose
            // MainButton closes the screen.
            Dialog<TrainingPausedDialog>(screen).RightButton.OnClick.Invoke();
            Dialog<CoolDownDialog>(screen).MainButton.OnClick.Invoke();

            Assert.True(TrainingFixture.RunUntil(() => !screens.Screens.Contains(screen), 3));
        }
    
        [Fact]
        public void AVirtualPartnerRidesAmongTheNearbyRiders()
        {
            var screen = Create(false);
            // The partner's activity has 120 samples of speed 8, with distance rising by 8 per
            // sample from 0 to 952.
            var activity = new ActivityApiData
            {
                UserWeight = 60,
                Timeseries = new Dictionary<SydenorAttribute, List<double>>
                {
                    [SydenorAttribute.Speed] = Enumerable.Repeat(8.0, 120).ToList(),
                    [SydenorAttribute.Distance] = Enumerable.Range(0, 120).Select(i => 8.0 * i).ToList(),
                },
            };
            // Partners are set before the push, so they are present when the ride starts.
            screen.Controller.SetVirtualPartners(new[] { new VirtualPartnerData { UserName = "gina" } }, new[] { activity });
            screens.Push(screen);
            Dialog<StartTrainingDialog>(screen).MainButton.OnClick.Invoke();

            var nearby = screen.GetComponentInChildren<NearbyRidersViewBase>();
            // The nearby riders must list both the partner and the user's own rider.
            Assert.True(TrainingFixture.RunUntil(() => DeviceScreens.Texts(nearby).Contains("gina") && DeviceScreens.Texts(nearby).Contains("anna"), 5));
        }

        [Fact]
        public void ARouteRideWithARDataShowsTheRidersAndTheObjectsOnTheRoute()
        {
            // The local server provides both the route video and the AR file under its Url.
            using var standIn = new Routes.StandIn();
            var route = TrainingFixture.Route(25416);
            route.RouteInfo.Videos = new List<RouteVideoData> { new RouteVideoData { Quality = 720, Url = standIn.Url + "/cdn/videos/25416/720.mp4" } };
            // The video points are a default point and one at distance 1000 with video time 110.
            route.VideoPoints = new List<RouteVideoPointData> { new RouteVideoPointData(), new RouteVideoPointData { Distance = 1000, VideoTime = 110 } };
            // Result blocks until the download finishes, and the bytes are passed as received to
            // ARData.LoadFromByteData.
            var file = new System.Net.Http.HttpClient().GetByteArrayAsync(standIn.Url + "/cdn/ar-25416.json.gz").Result;
            var screen = Create(false, route: route, arData: PeldaRia.AR.ARData.LoadFromByteData(file));
            screens.Push(screen);
            Dialog<StartTrainingDialog>(screen).MainButton.OnClick.Invoke();

            // The AR data must yield exactly one female rider renderer and at least one sign
            // object.
            Assert.True(TrainingFixture.RunUntil(() => UnityEngine.Object.FindObjectsOfType<PeldaRia.AR.Objects.RiderRendererFemale>().Length == 1, 5));
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<PeldaRia.AR.Objects.SimpleRendererObject>(), o => o.ObjectType == PeldaRia.AR.ARObjectType.Sign);
        }

        [Fact]
        public void ATimeTrialShowsTheSplitsAndTheResultsAtTheFinish()
        {
            var screen = Create(true);
            // The same result, 60 s by filip, is the only one at both the 400 split and the 1000
            // finish.
            var best = new UserSplitResultData { UserId = 9, UserName = "filip", Time = TimeSpan.FromSeconds(60) };
            screen.Controller.SetSplitResults(new List<RouteSplitResultData>
            {
                new RouteSplitResultData { Distance = 400, UserResults = new List<UserSplitResultData> { best } },
                new RouteSplitResultData { Distance = 1000, UserResults = new List<UserSplitResultData> { best } },
            });
            screens.Push(screen);
            Dialog<StartTrainingDialog>(screen).MainButton.OnClick.Invoke();
            // Waits until the clock shows a second, so the ride is running before the rider is
            // moved.
            Assert.True(TrainingFixture.RunUntil(() => DeviceScreens.Texts(screen.GetComponentInChildren<TrainingTimeView>()).Contains("0:00:01"), 8));

            // The altitude chart's position callback moves the main rider: 395 sits 5 before the
            // split at 400, and 995 sits 5 before the finish at 1000.
            var moveTo = screen.Controller.AltitudeChartController.MainRiderPositionChangedAction;
            moveTo(395);
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<SplitResultsView>()?.DisplayedResults == 2, 5));
            moveTo(995);
            var results = Dialog<ResultsDialog>(screen);
            Assert.Contains("filip", DeviceScreens.Texts(results));
            Assert.Contains("anna", DeviceScreens.Texts(results));
            Assert.NotNull(Dialog<CoolDownDialog>(screen));
        }

        [Fact]
        public void AnOnlineRaceWarmsUpUntilItsStartMeetsTheOtherRiderAndEnds()
        {
            // The server, NTP responder and race manager are disposed by using declarations when
            // the test ends.
            using var server = RaceServerProgram.Create(RaceServerTests.DataDir());
            server.Start(0);
            using var ntp = new NtpResponder(0);
            AppConfig.LoadForTests("NtpServer = 127.0.0.1:" + ntp.Port);
            using var races = new OnlineRaceManager(7);
            races.StartServerTimeSynchronization();
            Assert.True(TrainingFixture.RunUntil(() => races.ServerTimeSynchronized, 10));
            var race = new OnlineRaceData
            {
                Id = 1, RouteId = 1, Distance = 1000, StartTimeUtc = races.ServerTimeUtc.AddSeconds(7),
                Racers = new List<OnlineRaceRiderData> { new OnlineRaceRiderData { UserId = 7 }, new OnlineRaceRiderData { UserId = 8 } },
            };
            // The race starts 7 s after the synchronized server time, so the warm-up dialog's main
            // button is inactive and the dialog closes by itself at the start.
            var screen = Create(true, races, race);
            screen.Controller.SetMultiplayer(new MultiplayerServerInfo { ConnectionString = "127.0.0.1:" + server.Port });
            screens.Push(screen);
            var route = TrainingFixture.Route(1);
            // Ben is a second racer on his own client. No screen drives him, so each RunUntil step
            // updates his training and his client.
            var ben = new OnlineRaceTraining(route, TrainingFixture.User(8, "ben"), race);
            var benClient = new OnlineRaceNetworkController(route.Splits.ToArray(), ben, "127.0.0.1:" + server.Port, "tests//1.0");
            benClient.OnRiderConnected += ben.AddNetRider;
            ben.Start();

            var warmUp = Dialog<WarmUpDialog>(screen);
            Assert.False(warmUp.MainButton.Active);
            // Ten seconds covers the 7 s until the race starts.
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<WarmUpDialog>() == null, 10, () => { ben.Update(); benClient.Update(); }));
            var nearby = screen.GetComponentInChildren<NearbyRidersViewBase>();
            Assert.True(TrainingFixture.RunUntil(() => DeviceScreens.Texts(nearby).Contains("ben"), 10, () => { ben.Update(); benClient.Update(); }));
            var time = screen.GetComponentInChildren<TrainingTimeView>();
            Assert.True(TrainingFixture.RunUntil(() => DeviceScreens.Texts(time).Contains("0:00:01"), 8, () => { ben.Update(); benClient.Update(); }));

            // Pausing an online race asks whether to end it; RightButton confirms and leads to the
            // cool-down.
            screen.Controller.PauseOrResume();
            Dialog<EndRaceConfirmationDialog>(screen).RightButton.OnClick.Invoke();
            Dialog<CoolDownDialog>(screen).MainButton.OnClick.Invoke();
            Assert.True(TrainingFixture.RunUntil(() => !screens.Screens.Contains(screen), 3));
            // Nothing else ends ben's client, since it was not created through a fixture or a list
            // that Dispose goes through.
            benClient.EndClient();
        }
    }
}
