using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Tests.Routes.Managers;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.VirtualPartners;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Dashboard
{
    /// <summary>The virtual partners screen against the API stand-in's records of a route: the fastest first, one
    /// clicked is chosen for the route (kept for it), clicked again it is left out; a search by name holds when the order changes.</summary>
    [Collection("IoC")]
    public sealed class VirtualPartnersScreenTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        private LoggedIn context;
        /// <summary>
        /// Kept so the test can read the partners saved for the route from the same instance the
        /// screen uses.
        /// </summary>
        private RouteManager routeManager;

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
            context?.Dispose();
        }

        /// <summary>The available partner of that name, as the list shows it.</summary>
        private static VirtualPartnerView Shown(VirtualPartnersScreenBase screen, string name)
        {
            // One frame first so the list shows the latest state before the view is looked up.
            PlayerLoop.RunFrame();
            // Only the first list is searched; Single fails unless exactly one visible view
            // carries that name.
            return screen.GetComponentsInChildren<VirtualPartnersListView>()[0].VisibleItems.OfType<VirtualPartnerView>()
                .Single(v => v.GetComponentsInChildren<PeldaRia.UI.UILabel>().Any(l => l.Text == name));
        }

        [Fact]
        public void TheFastestAreListedFirst_AndOneClickedIsChosenForTheRoute_UntilClickedAgain_AndASearchHoldsWhenTheOrderChanges()
        {
            PlayerLoop.BindToCurrentThread();
            context = Task.Run(() => LoggedIn.StartAsync()).GetAwaiter().GetResult();
            Sydenor.Backend.Http.MediaCache.Init();
            var inner = IoC.GetInstance;
            routeManager = new RouteManager(LoggedIn.UserId);
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), new EventAggregator() }, { typeof(IRouteManager), routeManager } };
            // Resolved through IoC before the hook below replaces it, so the storage manager comes
            // from the earlier resolver.
            services[typeof(UserDao)] = new UserDao(IoC.Get<Sydenor.Backend.Storage.IStorageManager>());
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : inner(type, key);
            services[typeof(IUserManager)] = new UserManager(new UserData { Id = LoggedIn.UserId, Username = "anna" }, true);
            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            var screen = VirtualPartnersScreenBase.CreateScreen();
            // The route is set before the push so the screen loads that route's records.
            screen.Controller.SelectedRouteId = 1;
            root.AddComponent<ScreensController>().Push(screen);

            RunFramesUntil(() => screen.GetComponentsInChildren<VirtualPartnerView>().Length == 6);
            // Data[0] is the first in the default order, which the test expects to be the fastest.
            Assert.Equal("gina.road", screen.Controller.AvailableVirtualPartnersController.Data[0].UserName);

            // The click passes no pointer event data.
            Shown(screen, "eva.watts").OnPointerClick(null);
            Assert.Equal(new[] { "eva.watts" }, routeManager.LoadChosenVirtualPartners(1).Select(p => p.UserName));
            Assert.Single(screen.Controller.SelectedVirtualPartnersController.Data);

            Shown(screen, "eva.watts").OnPointerClick(null);
            // Clicking the chosen partner again leaves no choice saved, and the load then returns
            // null, not an empty list.
            Assert.Null(routeManager.LoadChosenVirtualPartners(1));

            // The true argument includes inactive objects, so the indicator is found while hidden.
            var waiting = screen.GetComponentsInChildren<UIWaitingIndicatorView>(true).Single();
            screen.Controller.Search("eva");
            RunFramesUntil(() => waiting.Hidden);
            // Each request is awaited until the indicator hides; after the order change only the
            // partner matching "eva" remains.
            screen.Controller.SetOrderType(VirtualPartnerOrderType.Name);
            RunFramesUntil(() => waiting.Hidden);
            Assert.Equal(new[] { "eva.watts" }, screen.Controller.AvailableVirtualPartnersController.Data.Select(p => p.UserName));
        }
    }
}
