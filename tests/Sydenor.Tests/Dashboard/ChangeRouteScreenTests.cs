/*
 * Pushes the change route screen onto a ScreensController and drives its categories, filter,
 * search and route list. It invokes clicks and sets the search text, then runs frames until the
 * list shows what is expected. Show logs in and routes IoC through a dictionary holding a new
 * messenger, a RouteManager and a UserManager for the logged-in user. It also subscribes a
 * Recorder that collects each RouteSelectedMessage into selected. Routes reads the list from the
 * name labels of the active views, so each assertion sees the list as it is rendered. Dispose
 * destroys the UI root, runs a frame, then ends the login context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Tests.Routes.Managers;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.ChangeRoute.Categories;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Messages;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Dashboard
{
    /// <summary>
    /// The change route screen against the API stand-in's routes: a category's routes, the order chosen in the
    /// filter, the search by name (from its third letter) and the route chosen.
    /// </summary>
    [Collection("IoC")]
    public sealed class ChangeRouteScreenTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        private readonly List<object> selected = new List<object>();
        private LoggedIn context;
        private Recorder recorder; // the messenger holds its subscribers weakly

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
            context?.Dispose();
        }

        private ChangeRouteScreenBase Show()
        {
            // The test's thread runs the frames: what the screens send to the UI thread runs in them
            PlayerLoop.BindToCurrentThread();
            // Run with Task.Run and waited on, so the login's continuations do not need the test
            // thread, which blocks here.
            context = Task.Run(() => LoggedIn.StartAsync()).GetAwaiter().GetResult();
            Sydenor.Backend.Http.MediaCache.Init();
            var messenger = new EventAggregator();
            recorder = new Recorder(selected);
            messenger.Subscribe(recorder);
            var inner = IoC.GetInstance;
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), messenger } };
            // Types in the dictionary win; every other type goes to the resolver that was set
            // before.
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : inner(type, key);
            services[typeof(IRouteManager)] = new RouteManager(LoggedIn.UserId);
            services[typeof(IUserManager)] = new UserManager(new UserData { Id = LoggedIn.UserId, Username = "anna" }, true);

            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            var screens = root.AddComponent<ScreensController>();
            var screen = UIScreen.CreateScreen<ChangeRouteScreenBase, ChangeRouteScreenDesktop, ChangeRouteScreenMobile, ChangeRouteScreenDesktop>();
            screens.Push(screen);
            return screen;
        }

        /// <summary>
        /// Adds each RouteSelectedMessage it handles to the test's selected list.
        /// </summary>
        private sealed class Recorder : IHandle<RouteSelectedMessage>
        {
            private readonly List<object> selected;
            public Recorder(List<object> selected) => this.selected = selected;
            public void Handle(RouteSelectedMessage message) => selected.Add(message);
        }

        /// <summary>The names of the routes the list shows, in its order.</summary>
        private static List<string> Routes(ChangeRouteScreenBase screen) =>
            screen.GetComponentInChildren<RoutesListViewBase>().VisibleItems
                .OfType<RouteViewsListViewItem>()
                .SelectMany(item => Enumerable.Range(0, item.Count).Select(item.Get))
                .Where(view => view.gameObject.activeInHierarchy)
                .Select(view => view.GetComponentsInChildren<UILabel>().First(l => l.name == "nameLabel").Text)
                .ToList();

        /// <summary>Types the text into the search field letter by letter, as the user does.</summary>
        private static void Type(SearchView search, string text)
        {
            // Each prefix is set in turn, so the field sees every intermediate text: "Prag"
            // arrives as P, Pr, Pra, Prag.
            for (int i = 1; i <= text.Length; i++)
                search.InputField.InputFieldComponent.text = text.Substring(0, i);
        }

        /// <summary>
        /// Single throws if no category, or more than one, has that text.
        /// </summary>
        private static CategoryView Category(ChangeRouteScreenBase screen, string name) =>
            screen.GetComponentsInChildren<CategoryView>().Single(c => c.Text == name);

        [Fact]
        public void TheFirstCategoryIsShown_ThenTheOneClicked()
        {
            var screen = Show();
            // The first category shows two routes.
            RunFramesUntil(() => Routes(screen).Count == 2);
            Assert.Equal(new[] { "Col du Tourmalet (no video)", "Passo dello Stelvio from Prato" }, Routes(screen));

            // Clicking another category replaces the list; the wait is on a route that only this
            // category has.
            Category(screen, "Flat and rolling").OnClick.Invoke();
            RunFramesUntil(() => Routes(screen).Contains("Lake Constance Shore"));
            Assert.Equal(new[] { "Lake Constance Shore", "Prague Vltava Loop" }, Routes(screen));
        }

        [Fact]
        public void TheFilterOrdersTheRoutes_ByTheValueChosen_UpOrDown()
        {
            var screen = Show();
            RunFramesUntil(() => Routes(screen).Count == 2);
            var filter = screen.GetComponentInChildren<FilterView>();

            // Sorted by rating, Tourmalet comes first at first, and Stelvio comes first after
            // switching to descending.
            filter.RatingButton.OnClick.Invoke();
            RunFramesUntil(() => Routes(screen).First() == "Col du Tourmalet (no video)");
            filter.SortDescendingButton.OnClick.Invoke();
            RunFramesUntil(() => Routes(screen).First() == "Passo dello Stelvio from Prato");

            // Sorted by distance in the direction left set, Stelvio leads; switching to ascending
            // puts Tourmalet first.
            filter.DistanceButton.OnClick.Invoke();
            RunFramesUntil(() => Routes(screen).First() == "Passo dello Stelvio from Prato");
            filter.SortAscendingButton.OnClick.Invoke();
            RunFramesUntil(() => Routes(screen).First() == "Col du Tourmalet (no video)");
        }

        [Fact]
        public void TheSearchFindsRoutesByName_FromItsThirdLetter_AndAClickedRouteIsChosen()
        {
            var screen = Show();
            RunFramesUntil(() => Routes(screen).Count == 2);

            screen.GetComponentsInChildren<UIButton>().Single(b => b.name == "searchButton").OnClick.Invoke();
            var search = screen.GetComponentInChildren<SearchView>();
            // Once the search is open, the list is empty until a query matches.
            Assert.Empty(Routes(screen));

            Type(search, "Pr");
            // Twenty frames give any search time to answer; with two letters the list stays empty.
            for (int i = 0; i < 20; i++) PlayerLoop.RunFrame();
            Assert.Empty(Routes(screen));

            Type(search, "Prag");
            // "Prag" matches a single route.
            RunFramesUntil(() => Routes(screen).SequenceEqual(new[] { "Prague Vltava Loop" }));

            // Clicking the one visible route publishes a RouteSelectedMessage, and its RouteId is
            // expected to be 3.
            screen.GetComponentsInChildren<RouteViewBase>().First(v => v.gameObject.activeInHierarchy).OnClick.Invoke();
            RunFramesUntil(() => selected.Count == 1);
            Assert.Equal(3, ((RouteSelectedMessage)selected[0]).RouteId);
        }
    }
}
