/*
 * Connects the route dashboard view to the route and user backends: on startup it resolves the
 * saved route id, then shows that route's info and detail and keeps the start button, virtual
 * partner count and live rider count current. It listens for route selection and route detail
 * refresh messages through the Caliburn.Micro event aggregator. If a selected route is unknown
 * locally, it is fetched fresh, then applied and saved to user settings. The routeId field is the
 * shared key: refreshes for other routes are ignored, and both counts are read for it.
 * DashboardController must be assigned after Awake and before Start, because its setter reads View
 * and SetRoute calls into it.
 */
using System.Threading.Tasks;
using UnityEngine;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Messages;
using Sydenor.Backend.Route.VirtualPartner;
using PeldaRia.UI.Controller;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Dashboard
{
	public class RouteDashboardViewController : ViewController, IHandle<RouteDetailRefreshedMessage>, IHandle<RouteSelectedMessage>
	{
		/// <summary>
		/// Indexes into the training/race toggle bar; the DashboardController setter picks one from
		/// the dashboard's RaceMode flag.
		/// </summary>
		private const int TrainingModeIndex = 0;
		private const int RaceModeIndex = 1;

        public RouteDashboardViewBase View
        {
            get;
            private set;
        }

		public RouteDetailViewController RouteDetailController
		{
			get;
			set;
		}

		private IRouteManager routeManager;
		private IUserManager userManager;
		private UserData user;
		private int routeId;
		private DashboardScreenController dashboardController;
		/// <summary>
		/// Assigning this wires the view's change-route, virtual partner and challenge callbacks to
		/// the dashboard and sets the toggle to match its race mode.
		/// </summary>
		public DashboardScreenController DashboardController
		{
			get
			{
				return dashboardController;
			}
			set
			{
				dashboardController = value;
			    View.RouteDetailView.Controller.ChangeRouteAction = dashboardController.ShowChangeRoute;
                View.TrainingModeToggleBar.SelectedIndex = dashboardController.RaceMode ? RaceModeIndex : TrainingModeIndex;
                View.VirtualPartnersView.ButtonClickAction = dashboardController.ShowVirtualPartners;
                View.ChallengesView.DataChanged = () =>
                {
                    // The surrounding layout is refreshed only while this dashboard is the
                    // dashboard's current view, or while no view is current yet. On desktop that
                    // reruns route navigation; on mobile it flags a relayout.
                    if (DashboardController.View.CurrentView == View.transform || DashboardController.View.CurrentView == null)
                    {
                        var desktopComponent = DashboardController.View as DashboardScreenDesktop;
                        if (desktopComponent != null)
                        {
                            desktopComponent.UpdateRouteNavigation();
                        }
                        
                        var mobileComponent = View as RouteDashboardViewMobile;
                        if (mobileComponent != null)
                        {
                            mobileComponent.NeedsLayoutChildren = true;
                        }
                    }
                };
            }
		}

        protected override void Awake()
        {
            base.Awake();
            SubscribeEvents();
            
            routeManager = IoC.Get<IRouteManager>();
            userManager = IoC.Get<IUserManager>();
            user = userManager.GetUser();
            View = GetComponent<RouteDashboardViewBase>();
        }

        protected override void Start()
        {
            base.Start();
            var selectedRouteID = userManager.GetSettings().SelectedRouteId;
            // A stored id of zero or less counts as no selection and falls back to a fixed route
            // id; if that id has no info either, DefaultRoute supplies it.
            if (selectedRouteID <= 0)
            {
                selectedRouteID = 25416;
            }

            var route = routeManager.GetRouteInfo(selectedRouteID);
            if (route == null)
            {
                route = DefaultRoute.GetDefaultRouteInfo();
            }
            SetRoute(route);
        }

        private void SetRoute(RouteInfoData routeInfo)
        {
            // routeId is set first because SetRouteDetail and the count refresh both read it.
            routeId = routeInfo.Id;
            SetRouteInfo(routeInfo);
            DashboardController.SetRoute(routeInfo);
            // Detail may be null here, and downloadFailed is false, so the start button stays
            // disabled until a RouteDetailRefreshedMessage arrives for this route.
            var detail = routeManager.GetRouteDetail(routeId);
            SetRouteDetail(detail, false);
        }

        private void SetRouteInfo(RouteInfoData routeInfo)
        {
            // Start stays disabled while only the info is known; SetRouteDetail decides when to
            // enable it.
            View.StartButton.Interactable = false;
            RouteDetailController.SetInfoData(routeInfo, user.UnitSystem);
        }

        private void SetRouteDetail(RouteDetailData routeDetail, bool downloadFailed = false)
        {
            RouteDetailController.SetDetailData(routeDetail, user.UnitSystem, downloadFailed);
            // Enabled when detail exists or after a failed download. It stays disabled only while
            // detail is null and no failure has been reported.
            View.StartButton.Interactable = routeDetail != null || downloadFailed;
            RefreshVirtualPartnersAndLiveRidersCount();
        }

        public async Task<int> GetLiveRacersCount()
	    {
	        return await routeManager.GetLiveRidersCount(routeId);
	    }

		private async Task HandleSelectedRouteAsync(int routeId)
		{
			var route = routeManager.GetRouteInfo(routeId);
			if (route == null)
			{
                // A route missing from the local info store is fetched as fresh detail, and the
                // waiting indicator is shown during the await.
                View.SetRouteDetailWaitingIndicator(true);
                var details = await routeManager.GetFreshRouteDetailAsync(routeId);

                // The component may be destroyed while the fetch runs; returning here keeps the
                // code from touching a destroyed view.
                if (IsDestroyed)
                {
                    return;
                }

                // A null fetch result leaves route null, so nothing is applied or saved below.
                route = details != null ? details.RouteInfo : null;
                View.SetRouteDetailWaitingIndicator(false);
            }

            if (route != null)
            {
                SetRoute(route);
                // Only a route that was actually applied is saved as the user's selection.
                userManager.ChangeSettings(s => s.SelectedRouteId = route.Id);
            }
        }

        public async void RefreshVirtualPartnersAndLiveRidersCount()
        {
            var virtualPartners = routeManager.LoadChosenVirtualPartners(routeId);
            // A null partner list counts as zero. The live rider count is awaited before either
            // number reaches the view.
            View.SetVirtualPartnersCount(virtualPartners?.Count ?? 0, await GetLiveRacersCount()); 
        }

        public void Handle(RouteSelectedMessage message)
		{
	        // Starts the async handling without awaiting it, so the handler returns before the
	        // route is applied.
	        HandleSelectedRouteAsync(message.RouteId);
		}

		public void Handle(RouteDetailRefreshedMessage message)
		{
			// Detail refreshes for any route other than the current one are dropped.
			if (message.RouteId != routeId)
			{
				return;
			}
			// A null detail in the message is treated as a failed download, which still enables
			// the start button.
			SetRouteDetail(message.RouteDetail, message.RouteDetail == null);
		}
	}
}
