/*
 * Loads the online races from the race manager, splits them into all, own and planned lists, and
 * feeds those lists to the view's three pages. It also carries out the action button's register,
 * unregister or start step for the selected race. Start gives each list its data source, then
 * loads the races, first waiting for server time synchronization if it has not finished, because
 * the start decision compares race start times with server time. Three cached lists keep the
 * unfiltered results: Search filters from these caches, while ordering rewrites the data each list
 * currently shows. The async void methods check view.IsDestroyed after awaiting, because the view
 * may be gone by then.
 */
using PeldaRia.UI.Controller;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewController : ViewController, IHandle<RouteDetailRefreshedMessage>
    {
        public OnlineRacesDashboardViewBase view { get; private set; }

        public DashboardScreenController DashboardController { get; set; }

        /// <summary>
        /// These hold the full results of the last load and are the base that Search filters.
        /// Clearing the keyword therefore brings back every race, while the lists' own Data holds
        /// only what is currently shown.
        /// </summary>
        private List<OnlineRaceData> allRaces = new List<OnlineRaceData>();
        private List<OnlineRaceData> myRaces = new List<OnlineRaceData>();
        private List<OnlineRaceData> upcomingRaces = new List<OnlineRaceData>();
        public OnlineRaceData SelectedRace { get; private set; }

        /// <summary>
        /// This reaches through the view, so it works only after the view has created its
        /// RouteDetailView.
        /// </summary>
        public RouteDetailViewController RouteDetailController { get => view.RouteDetailView.Controller; }

        #region Backend

        private IOnlineRaceManager raceManager;
        private IRouteManager routeManager;
        private UserData loggedUser;
        public int LoggedUserId { get => loggedUser.Id; }
        public DateTime ServerTimeUtc { get => raceManager.ServerTimeUtc; }
        /// <summary>
        /// Both keep their enum's default value until the filter bar calls SetOrder or
        /// SetOrderType.
        /// </summary>
        private OnlineRaceOrderType orderType;
        private OnlineRaceOrder order;

        #endregion

        #region Unity callbacks

        protected override void Awake()
        {
            base.Awake();

            SubscribeEvents();

            // The view added this controller to its own GameObject, so GetComponent on that
            // GameObject finds it.
            view = GetComponent<OnlineRacesDashboardViewBase>();

            raceManager = IoC.Get<IOnlineRaceManager>();
            routeManager = IoC.Get<IRouteManager>();
            loggedUser = IoC.Get<IUserManager>().GetUser();

            // Removed in OnDestroy, so the manager stops calling LoadRaces on this controller once
            // it is destroyed.
            raceManager.ServerTimeSynchronizationFinished += RaceManager_ServerTimeSynchronizationFinished;
        }

        /// <summary>
        /// The bool result is ignored; the races load whether or not synchronization succeeded.
        /// </summary>
        private void RaceManager_ServerTimeSynchronizationFinished(object sender, bool e)
        {
            LoadRaces();
        }

        protected override void Start()
        {
            base.Start();

            // Each list gets its own data source, built from the user id, this controller and the
            // user's unit system.
            view.AllRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            view.MyRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            view.UpcomingRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);

            SynchronizeTimeAndLoad();
        }

        private void SynchronizeTimeAndLoad()
        {
            // The indicator is shown here and hidden in LoadRaces once the lists are filled. When
            // sync is still pending, loading waits for the ServerTimeSynchronizationFinished
            // event.
            view.SetWaiting(true);

            if (!raceManager.ServerTimeSynchronized)
            {
                raceManager.StartServerTimeSynchronization();
            }
            else
            {
                LoadRaces();
            }
        }

        #endregion

        #region Data loading

        public async void LoadRaces()
        {
            // The lists are cleared before the await, so old races are not shown during the
            // refresh.
            ClearLists();

            await raceManager.RefreshOnlineRacesFromApi();

            // A null race collection counts as empty, and finished races are left out of all three
            // lists. The query is deferred and runs again for each ToList below.
            var races = (raceManager.OnlineRaces ?? Enumerable.Empty<OnlineRaceData>()).Where(r => r.Status != OnlineRaceStatus.Finished);

            allRaces = races.ToList();
            // One race can be in several lists. For example, a planned race the user has joined
            // appears in all three.
            myRaces = races.Where(r => r.IsUserRegistered(loggedUser.Id)).ToList();
            upcomingRaces = races.Where(r => r.Status == OnlineRaceStatus.Planned).ToList();

            // The view may be destroyed during the await. In that case only the cached lists are
            // updated.
            if (!view.IsDestroyed())
            {
                view.AllRacesList.Controller.AddItems(allRaces);
                view.MyRacesList.Controller.AddItems(myRaces);
                view.UpcomingRacesList.Controller.AddItems(upcomingRaces);

                view.SetWaiting(false);
                // Applies the current sort order to the items that were just added.
                FilterRaces();

                if (view is OnlineRacesDashboardViewDesktop)
                {
                    // Only on desktop, the race navigation is rebuilt one frame later through a
                    // coroutine.
                    StartCoroutine((view as OnlineRacesDashboardViewDesktop).UpdateNavigationInNextFrame());
                }
            }
        }

        #endregion

        public void ClearLists()
        {
            ClearList(view.AllRacesList);
            ClearList(view.MyRacesList);
            ClearList(view.UpcomingRacesList);
        }

        private void ClearList(OnlineRacesListView list)
        {
            // Empties the list's backing data, then redraws it.
            list.Controller.Data.Clear();
            list.ReloadData();
        }

        public void CreateOnlineRace()
        {
            Application.OpenURL(SydenorUris.GetUrlForCreateOnlineRace(loggedUser.Username));
        }

        public async void ActionButtonClicked()
        {
            if (SelectedRace == null)
            {
                return;
            }

            // The button is disabled to block repeat clicks. Each path below turns it back on:
            // directly, in the register callbacks, or through the password dialog's right button.
            view.ActionButton.Interactable = false;

            try
            {
                // Example: a start at 12:00:00 with server time 11:58:45 gives 75 s, which is
                // under 90, so the start path is taken. A start time that has already passed gives
                // a negative number and also takes that path.
                var raceTimeToStart = SelectedRace.StartTimeUtc.Subtract(raceManager.ServerTimeUtc).TotalSeconds;
                var startSignalReceived = raceTimeToStart < 90; // can start to connect
                var isEntering = SelectedRace.Status == OnlineRaceStatus.Entering;

                if (startSignalReceived || isEntering)
                {
                    if (SelectedRace.IsUserRegistered(LoggedUserId))
                    {
                        // starting online race
                        await DashboardController.StartTraining(SelectedRace);
                    }
                    else
                    {
                        // Register does not wait for the registration to finish, so on this path
                        // the button is turned back on below right away.
                        Register(RegisterAndStart);
                    }

                    if (!view.IsDestroyed())
                    {
                        view.ActionButton.Interactable = true;
                    }
                }
                else
                {
                    if (!SelectedRace.IsUserRegistered(LoggedUserId))
                    {
                        Register(RegisterToRace);
                    }
                    else
                    {
                        // After unregistering, the user id is removed from the local race as well,
                        // so IsUserRegistered gives the new answer without a reload. Only the My
                        // races list drops the race.
                        await raceManager.Unregister(SelectedRace.Id);
                        SelectedRace.RacerIds.Remove(LoggedUserId);

                        if (!view.IsDestroyed())
                        {
                            view.MyRacesList.Controller.RemoveItem(SelectedRace);
                            view.ReloadData();

                            view.ActionButton.Interactable = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the button is turned back on. The errors thrown
                // inside the register callbacks are handled in those callbacks instead.
                log.Error(e, "Online race action button error");

                if (!view.IsDestroyed())
                {
                    view.ActionButton.Interactable = true;
                }
            }
        }

        /// <summary>
        /// For a race that needs a password, this opens the dialog, gives it registerAction to run
        /// on submit, and makes its right button turn the action button back on. Otherwise
        /// registerAction runs at once with a null password.
        /// </summary>
        private void Register(Action<string> registerAction)
        {
            if (SelectedRace.PasswordRequired)
            {
                var dialog = view.ShowPasswordDialog();
                dialog.SubmitPasswordAction = registerAction;
                dialog.RightButton.OnClick.AddListener(() => view.ActionButton.Interactable = true);

                (DashboardController.View as DashboardScreenDesktop)?.UpdateRaceNavigation(null);
            }
            else
            {
                registerAction(null);
            }
        }

        /// <summary>
        /// On success the race is added to the My races list. An ApiErrorException is shown as a
        /// flash message; any other exception leaves this async void method. The finally block
        /// turns the button back on in every case.
        /// </summary>
        private async void RegisterToRace(string password = null)
        {
            try
            {
                await raceManager.Register(SelectedRace.Id, password);

                if (!view.IsDestroyed())
                {
                    view.MyRacesList.Controller.AddItem(SelectedRace);
                    view.ReloadData();
                }
            }
            catch (ApiErrorException e)
            {
                // error message
                FlashMessageFactory.CreateError(e.Message).Show();
            }
            finally
            {
                if (!view.IsDestroyed())
                {
                    view.ActionButton.Interactable = true;
                }
            }
        }

        /// <summary>
        /// If registration throws, StartTraining is skipped and the error is shown as a flash
        /// message.
        /// </summary>
        private async void RegisterAndStart(string password = null)
        {
            try
            {
                await raceManager.Register(SelectedRace.Id, password);
                await DashboardController.StartTraining(SelectedRace);

                if (!view.IsDestroyed())
                {
                    view.ReloadData();
                }
            }
            catch (ApiErrorException er)
            {
                // error message
                FlashMessageFactory.CreateError(er.Message).Show();
            }
            finally
            {
                if (!view.IsDestroyed())
                {
                    view.ActionButton.Interactable = true;
                }
            }
        }

        /// <summary>
        /// Reorders only what each list currently shows, so a search filter that is active stays in
        /// place.
        /// </summary>
        private void FilterRaces()
        {
            view.AllRacesList.Controller.Data = OrderList(view.AllRacesList.Controller.Data);
            view.MyRacesList.Controller.Data = OrderList(view.MyRacesList.Controller.Data);
            view.UpcomingRacesList.Controller.Data = OrderList(view.UpcomingRacesList.Controller.Data);
        }

        /// <summary>
        /// The sort key is the start time in ticks or the distance. For example, ascending by start
        /// time puts the earliest race first.
        /// </summary>
        private List<OnlineRaceData> OrderList(List<OnlineRaceData> list)
        {
            if (order == OnlineRaceOrder.Descending)
            {
                return list.OrderByDescending(r => orderType == OnlineRaceOrderType.StartTime ? r.StartTimeUtc.Ticks : r.Distance).ToList();
            }

            return list.OrderBy(r => orderType == OnlineRaceOrderType.StartTime ? r.StartTimeUtc.Ticks : r.Distance).ToList();
        }

        public void SetOrder(OnlineRaceOrder order)
        {
            // Storing the new value resorts the lists at once; SetOrderType below works the same
            // way.
            this.order = order;

            FilterRaces();
        }

        public void SetOrderType(OnlineRaceOrderType orderType)
        {
            this.orderType = orderType;

            FilterRaces();
        }

        /// <summary>
        /// Filters the cached lists by a case-insensitive substring of the name, then sorts. For
        /// example, "tour" matches "Alpine Tour". A null or empty keyword brings back the full
        /// lists.
        /// </summary>
        public void Search(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                view.AllRacesList.Controller.Data = OrderList(allRaces);
                view.MyRacesList.Controller.Data = OrderList(myRaces);
                view.UpcomingRacesList.Controller.Data = OrderList(upcomingRaces);
            }
            else
            {
                view.AllRacesList.Controller.Data = OrderList(allRaces.Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
                view.MyRacesList.Controller.Data = OrderList(myRaces.Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
                view.UpcomingRacesList.Controller.Data = OrderList(upcomingRaces.Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
            }
        }

        public void SelectedOnlineRaceChanged(OnlineRaceData race)
        {
            // The view's Update reads SelectedRace to show the detail panels and the action
            // button.
            SelectedRace = race;

            view.RaceDetailView.Set(race.Name, race.OwnerName, race.StartTimeUtc, race.RacerIds.Count, race.PasswordRequired);

            var routeInfo = routeManager.GetRouteInfo(race.RouteId);
            if (routeInfo != null)
            {
                view.RouteDetailView.UpdateView(routeInfo, loggedUser.UnitSystem);
                DashboardController.SetRoute(routeInfo);
            }

            // When the route detail is not available yet, the route panel keeps its waiting
            // indicator on until Handle receives the refreshed detail.
            var routeDetail = routeManager.GetRouteDetail(race.RouteId);
            if (routeDetail != null)
            {
                RouteDetailController.SetDetailData(routeDetail, loggedUser.UnitSystem, false);
            }
            else
            {
                view.RouteDetailView.SetWaitingIndicator(true);
            }
        }

        public void Handle(RouteDetailRefreshedMessage message)
        {
            // Finishes the wait started in SelectedOnlineRaceChanged, updating the route panel and
            // the dashboard's route from the message.
            view.RouteDetailView.UpdateView(message.RouteDetail, loggedUser.UnitSystem);
            DashboardController.SetRoute(message.RouteDetail.RouteInfo);

            view.RouteDetailView.SetWaitingIndicator(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            raceManager.ServerTimeSynchronizationFinished -= RaceManager_ServerTimeSynchronizationFinished;
        }
    }
}
