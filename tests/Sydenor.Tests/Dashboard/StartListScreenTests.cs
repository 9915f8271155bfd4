/*
 * Logs in, opens one race's start list screen in a canvas, then presses the filter view's sort,
 * order and search buttons and checks the rider names the list shows. Show swaps IoC's resolver
 * for one that serves a few services from a local dictionary and sends every other type to the
 * resolver it replaced. Show must run before Riders, and Dispose undoes its work: it destroys the
 * UI root, runs a frame and disposes the login context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.User;
using Sydenor.Tests.Routes.Managers;
using Sydenor.UI.Dashboard.OnlineRace.StartList;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Dashboard
{
    /// <summary>An online race's start list screen against the API stand-in: its riders by name or FTP, up or down,
    /// and those whose name holds the text searched.</summary>
    [Collection("IoC")]
    public sealed class StartListScreenTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        /// <summary>
        /// Stays null until Show runs, so Dispose has to use the null-conditional call.
        /// </summary>
        private LoggedIn context;

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            // Unity's Object.Destroy only takes effect at the end of a frame, so one frame is run
            // to actually remove the UI before the login context goes away.
            PlayerLoop.RunFrame();
            context?.Dispose();
        }

        private StartListScreenBase Show(int raceId)
        {
            PlayerLoop.BindToCurrentThread();
            // Runs StartAsync on a thread-pool thread and blocks until it ends, so Show can stay
            // synchronous.
            context = Task.Run(() => LoggedIn.StartAsync()).GetAwaiter().GetResult();
            Sydenor.Backend.Http.MediaCache.Init();
            // The old resolver is captured before IoC.GetInstance is replaced, so the lambda can
            // fall back to it. Reading IoC.GetInstance inside the lambda would call the lambda
            // itself without end.
            var inner = IoC.GetInstance;
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), new EventAggregator() } };
            // Uses the storage manager from the old resolver, because the override is not set up
            // yet.
            services[typeof(UserDao)] = new UserDao(IoC.Get<Sydenor.Backend.Storage.IStorageManager>());
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : inner(type, key);
            // Added after the override, yet still served: the lambda reads the dictionary on each
            // call, not when it is created.
            services[typeof(IOnlineRaceManager)] = new OnlineRaceManager(LoggedIn.UserId);
            services[typeof(IUserManager)] = new UserManager(new UserData { Id = LoggedIn.UserId, Username = "anna" }, true);

            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            var screens = root.AddComponent<ScreensController>();
            var screen = UIScreen.CreateScreen<StartListScreenBase, StartListScreenDesktop, StartListScreenMobile, StartListScreenDesktop>();
            screen.Controller.RaceId = raceId;
            screens.Push(screen);
            return screen;
        }

        private static string[] Riders(StartListScreenBase screen) =>
            screen.Controller.RacersListViewController.Data.Select(r => r.Name).ToArray();

        [Fact]
        public void TheRegisteredRiders_AreOrderedByNameOrFtp_AndFilteredByTheNameSearched()
        {
            var screen = Show(1);
            // Waits until the race's two registered riders have loaded. The first order is by
            // name, ascending.
            RunFramesUntil(() => Riders(screen).Length == 2);
            Assert.Equal(new[] { "carla.sprint", "dan.tempo" }, Riders(screen));
            var filter = screen.RacersFilterView;

            filter.FtpSortButton.OnClick.Invoke();
            Assert.Equal(new[] { "dan.tempo", "carla.sprint" }, Riders(screen));
            // Reverses the FTP order.
            filter.DescendingButton.OnClick.Invoke();
            Assert.Equal(new[] { "carla.sprint", "dan.tempo" }, Riders(screen));

            // The upper-case "DAN" still matches "dan.tempo", so the search ignores case.
            filter.SearchInput.InputFieldComponent.text = "DAN";
            filter.SearchButton.OnClick.Invoke();
            Assert.Equal(new[] { "dan.tempo" }, Riders(screen));
        }
    }
}
