/*
 * Drives the dashboard screen. When the component wakes it resolves backend managers, then shows
 * the user and the selected route, and it opens other screens such as the menu, route picker,
 * device pairing, profile and start lists. Selecting a route caches its detail, which feeds the
 * altitude chart and the map. Refresh messages from the event aggregator keep that cache and the
 * user data current. StartTraining checks devices and subscription, reloads online race data,
 * downloads route geometry, split results, partner activities, AR data, models and multiplayer
 * server info, then pushes the training screen under a 60-second cancellation token.
 */
using PeldaRia.AR;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Menu;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Login;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Dashboard.OnlineRace;
using Sydenor.UI.Dashboard.OnlineRace.StartList;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Training;
using Sydenor.UI.UserProfile;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Caliburn.Micro;
using Sydenor.Backend.Api;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenController : BaseScreenController,
        IHandle<UserRefreshedMessage>, IHandle<UserSubscriptionRefreshedMessage>, IHandle<RouteDetailRefreshedMessage>
    {
        /// <summary>
        /// Seconds between automatic race-list refreshes. Update measures this from the last
        /// attempt, not from the last successful load.
        /// </summary>
        private const float OnlineRacesAutoRefreshInterval = 300; //[s]
        private const float LiveRidersAutoRefreshInterval = 300; //[s]

        private ILoginManager loginManager;
        private IUserManager userManager;
        private IRouteManager routeManager;
        private ARManager arManager;
        private IActivityManager activityManager;
        private BikeManager bikeManager;
        /// <summary>
        /// Current user, replaced when a UserRefreshedMessage arrives. StartTraining reads its
        /// subscription, and its Id to find the user among the racers of an online race.
        /// </summary>
        private UserData user;
        private IOnlineRaceManager onlineRaceManager;


        public RouteMapController Map { get; private set; }
        /// <summary>
        /// Set at the start of each refresh call even when no view controller exists, so Update
        /// measures the interval from that moment.
        /// </summary>
        public TimeSpan LastRefreshOnlineRacesAttempt { get; set; }
        public TimeSpan LastRefreshLiveRidersAttempt { get; set; }

        public DashboardScreenBase View { get; private set; }
        public IAltitudeChartController AltitudeChartController { get; set; }

        public RouteDashboardViewController RouteDashboardController { get; set; }
        public OnlineRacesDashboardViewController OnlineRacesDashboardViewController { get; set; }

        /// <summary>
        /// Id of the selected route. SetRoute sets it, and StartTraining overwrites it with an
        /// online race's route before downloading geometry.
        /// </summary>
        int routeId;
        /// <summary>
        /// Cached route detail. It holds only a detail that passed CheckRouteDetailValidity, or
        /// null, and StartTraining falls back to it when a fresh download is invalid.
        /// </summary>
        RouteDetailData lastRouteDetail;

        #region Screen interface

        /// <summary>
        /// Resolves dependencies from the IoC container and tags crash reports with the user, so
        /// userManager must return a user here. Start relies on the Map and View found in this
        /// method.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            SubscribeEvents();

            SetCrashHandlerScreenName("dashboard");

            loginManager = IoC.Get<ILoginManager>();
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<IRouteManager>();
            arManager = IoC.Get<ARManager>();
            activityManager = IoC.Get<IActivityManager>();
            bikeManager = IoC.Get<BikeManager>();
            user = userManager.GetUser();

            View = GetComponent<DashboardScreenBase>();
            Map = UnityEngine.Object.FindObjectOfType<RouteMapController>();
            onlineRaceManager = IoC.Get<IOnlineRaceManager>();

            CrashReportHandler.SetUserMetadata("username", user.Username);
            CrashReportHandler.SetUserMetadata("userId", user.Id.ToString());
            // Marks crash reports as taken outside a training session.
            CrashReportHandler.SetUserMetadata("training", "NO");
            bikeManager.UpdateCrashReports();
        }

        protected override void Start()
        {
            base.Start();

            // Runs in Start, after the managers were resolved in Awake.
            loginManager.InitAfterLogin();
            arManager.LoadJerseys();

            // Every map load now calls OnMapLoaded, which fades the background out.
            Map.MapLoadedAction = OnMapLoaded;
            View.SetUserData(user);
            View.ShowRouteDashboard();
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);

            // Refreshes the race list only when the screen appears without having been pushed.
            // Gaining focus refreshes both lists.
            if (!pushed)
                RefreshOnlineRaces();
        }

        public override void OnFocus(bool focused)
        {
            base.OnFocus(focused);

            if (focused)
            {
                RefreshOnlineRaces();
                RefreshLiveRiders();
            }
        }

        protected void Update()
        {
            // Polls every frame. With the 300-second interval, an attempt at 1000 s triggers the
            // next one on the first frame after about 1300 s. Each refresh resets its timestamp
            // first, so it fires once per interval, and only while its controller exists.
            if (OnlineRacesDashboardViewController != null && Clock.SecondsSince(LastRefreshOnlineRacesAttempt) > OnlineRacesAutoRefreshInterval)
                RefreshOnlineRaces();
            if (RouteDashboardController != null && Clock.SecondsSince(LastRefreshLiveRidersAttempt) > LiveRidersAutoRefreshInterval)
                RefreshLiveRiders();
        }

        #endregion Screen interface


        #region User interface

        public void ShowMenu()
        {
            MenuScreen menuScreen = UIRect.Create<MenuScreen>();
            ScreensController.Push(menuScreen);
        }

        public void ShowNotifications()
        {
            Debug.Log("ShowNotifications");
        }

        public void Upgrade()
        {
        }

        protected void OnMapLoaded()
        {
            // Fades the background image to fully transparent over half a second, but only while
            // the first training-type tab is selected.
            if (View.TrainingTypeToggleBar.SelectedIndex == 0)
            {
                var color = View.BackgroundImage.Color;
                color.a = 0;
                View.BackgroundImage.SetColorAnimated(color, 0.5f);
            }
        }

        public float GetUIScale()
        {
            return userManager.GetSettings().UIScale;
        }

        public void ShowChangeRoute()
        {
            ChangeRouteScreenBase screen = UIScreen.CreateScreen<ChangeRouteScreenBase, ChangeRouteScreenDesktop,
                ChangeRouteScreenMobile, ChangeRouteScreenDesktop>();
            ScreensController.Push(screen);
        }

        public void ShowDevicesScreen()
        {
            ShowDevicesScreen(false);
        }

        private void ShowDevicesScreen(bool startTrainingAfter)
        {
            // When source devices are already paired, the paired-devices list opens and
            // startTrainingAfter is ignored. Otherwise autoscan runs.
            if (bikeManager.DeviceSet.SourceDevices.Any())
            {
                ScreensController.Push(PairedDevicesScreenBase.CreateScreen());
                return;
            }

            AutoscanScreen autoscanScreen = UIRect.Create<AutoscanScreen>();
            if (startTrainingAfter)
            {
                var controller = autoscanScreen.GetController<AutoscanScreenController>();
                // After autoscan, training restarts through StartTraining with no online race. A
                // start interrupted here therefore resumes as a plain route ride.
                controller.StartTrainingAction = async () => await StartTraining();
            }
            ScreensController.Push(autoscanScreen);
        }

        /// <summary>
        /// A route is usable only with at least two geometry points. For example, a detail with one
        /// point is treated the same as null.
        /// </summary>
        private bool CheckRouteDetailValidity(RouteDetailData data)
        {
            if (data == null)
                return false;
            if (data.Geometry == null || data.Geometry.Count < 2)
                return false;
            return true;
        }


        private void RefreshOnlineRaces()
        {
            // The timestamp is set before the null check, so Update waits a full interval before
            // the next attempt.
            LastRefreshOnlineRacesAttempt = Clock.Now;

            if (OnlineRacesDashboardViewController != null)
            {
                log.Info("RefreshOnlineRaces");
                OnlineRacesDashboardViewController.LoadRaces();
            }
        }

        private void RefreshLiveRiders()
        {
            LastRefreshLiveRidersAttempt = Clock.Now;

            if (RouteDashboardController != null)
            {
                log.Info("RefreshLiveRiders");
                RouteDashboardController.RefreshVirtualPartnersAndLiveRidersCount();
            }
        }

        /// <summary>
        /// Holds None while no start attempt is running. StartTraining compares its own captured
        /// token with this field to learn whether it still owns the attempt.
        /// </summary>
        private CancellationToken startTrainingCancellationToken = CancellationToken.None;
        /// <summary>
        /// Source for the current attempt, created with a 60-second timeout. It is null when no
        /// attempt is running.
        /// </summary>
        private CancellationTokenSource startTrainingCancellationTokenSource;

        public void CancelStartTraining()
        {
            // Cancelling fires the callback registered in StartTraining, which resets the attempt
            // state on the UI thread. The running StartTraining then stops at its next
            // cancellation check.
            if (startTrainingCancellationTokenSource != null)
                startTrainingCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Clears the attempt fields, so the running StartTraining sees a different token and skips
        /// its own cleanup and error reporting.
        /// </summary>
        private void OnStartTrainingCancelRequested()
        {
            log.Info("Start training cancel requested");
            startTrainingCancellationTokenSource.Dispose();
            startTrainingCancellationTokenSource = null;
            startTrainingCancellationToken = CancellationToken.None;
            SetProgress(false);
        }

        /// <summary>
        /// Resets the attempt and hides progress before reporting. With logOnly set, the error goes
        /// to the log instead of a six-second flash message.
        /// </summary>
        private void ExitStartWithError(string error, bool logOnly = false)
        {
            startTrainingCancellationTokenSource?.Dispose();
            startTrainingCancellationTokenSource = null;
            startTrainingCancellationToken = CancellationToken.None;
            SetProgress(false);
            if (!logOnly)
                FlashMessageFactory.CreateError(error, FlashMessageLocation.Bottom, 6).Show();
            else
                log.Error(error);
        }

        /// <summary>
        /// A null argument starts a plain route ride on routeId. A race argument is used only for
        /// its Id, because its full detail is downloaded again.
        /// </summary>
        public async Task StartTraining(OnlineRaceData onlineRace = null)
        {
            // Missing devices divert to the devices screen, which can call this method again after
            // autoscan.
            if (bikeManager.DeviceSet.ReadyForTraining == false)
            {
                ShowDevicesScreen(true);
                return;
            }

            if (AppConfig.CheckSubscription)
            {
                // Any limited access type other than None stops the start with the helper's
                // message.
                LimitedAccessType accessType = UserSubscriptionHelper.GetLimitedAccessType(user.Subscription);
                if (accessType != LimitedAccessType.None)
                {
                    string errorMessage = UserSubscriptionHelper.GetLimitedAccessMessage(accessType);
                    ExitStartWithError(errorMessage);
                    return;
                }
            }

            if (onlineRace != null)
            {
                // Race data is fetched again so that racers and statuses are current. A null
                // result aborts the start.
                onlineRace = await onlineRaceManager.GetOnlineRaceDetailFromApi(onlineRace.Id);
                if (onlineRace == null)
                {
                    ExitStartWithError("Online race data download failed");
                    return;
                }

                routeId = onlineRace.RouteId;
                // Drops the cached detail when it belongs to another route, so the fallback below
                // never uses another route's geometry.
                if (lastRouteDetail != null && lastRouteDetail.Id != routeId)
                    lastRouteDetail = null;
            }

            TrainingScreenBase trainingScreen = null;

            // Every exit past here clears these fields, either through ExitStartWithError, the
            // cancel callback or the final block.
            startTrainingCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            startTrainingCancellationToken = startTrainingCancellationTokenSource.Token;
            // The callback can run from the timeout timer, so it is marshalled to the UI thread.
            startTrainingCancellationToken.Register(() =>
            {
                Execute.OnUIThread(OnStartTrainingCancelRequested);
            });
            // Captures this attempt's token. If the field later differs, a cancel or timeout has
            // already cleaned up, and this attempt leaves the shared state alone.
            var cancelTokenInternal = startTrainingCancellationToken;

            try
            {
                #region Check online race validity

                if (onlineRace != null)
                {
                    // The user must be among the racers, the race must be unfinished and the
                    // user's own run must be unfinished. A missing registration is only logged.
                    var myRider = onlineRace.Racers.FirstOrDefault(x => x.UserId == user.Id);
                    if (myRider == null)
                    {
                        ExitStartWithError("User is not registred to race", true);
                        return;
                    }

                    if (onlineRace.Status == OnlineRaceStatus.Finished)
                    {
                        ExitStartWithError("Online race already finished");
                        return;
                    }

                    if (myRider.Status == OnlineRaceRiderStatus.Finished)
                    {
                        ExitStartWithError("You have already finished this race");
                        return;
                    }
                }

                #endregion


                //---------- Route geometry
                SetProgress(true);
                SetProgressLabel(I18n.Other.Get("DownloadingRouteData"));

                // A valid fresh detail replaces the cache. A null or invalid one falls back to the
                // cached detail, so a failed download with a valid two-point cached route still
                // continues.
                var freshRouteDetail = await routeManager.GetFreshRouteDetailAsync(routeId);
                cancelTokenInternal.ThrowIfCancellationRequested();

                if (CheckRouteDetailValidity(freshRouteDetail))
                    lastRouteDetail = freshRouteDetail;

                if (CheckRouteDetailValidity(lastRouteDetail) == false)
                {
                    ExitStartWithError(I18n.Dashboard.Get("routeDownloadFailedError"));
                    return;
                }

                Map.SetData(lastRouteDetail);


                //---------- Split reuslts
                List<RouteSplitResultData> splitResults = null;

                // Split results are loaded only in race mode for plain rides. Online races skip
                // them.
                if (RaceMode && onlineRace == null)
                {
                    var _splitResults = await routeManager.GetSplitResults(routeId, true);
                    cancelTokenInternal.ThrowIfCancellationRequested();
                    splitResults = _splitResults?.ToList();
                }


                //---------- Virtual partners
                List<VirtualPartnerData> virtualPartners = null;
                List<ActivityApiData> virtualPartnersActivities = null;

                if (onlineRace == null)
                {
                    // At most 50 chosen partners are used, and their activities list stays
                    // index-aligned with them.
                    virtualPartners = routeManager.LoadChosenVirtualPartners(routeId)?.Take(50).ToList();
                    if (virtualPartners != null && virtualPartners.Count > 0)
                    {
                        SetProgressLabel(I18n.Other.Get("DownloadingVirtualPartners"));
                        virtualPartnersActivities = await DownloadVirtualPartnersActivities(virtualPartners, cancelTokenInternal);
                        // A null entry means that partner's activity did not load. Training still
                        // starts after a warning.
                        if(virtualPartnersActivities.Contains(null))
                            FlashMessageFactory.CreateWarning(I18n.Other.Get("DownloadingVirtualPartnersFailed"), FlashMessageLocation.Bottom, 6).Show();
                    }
                }


                //---------- AR
                string arDataFile = null;
                // AR data comes from a file whose path the AR manager returns. An empty path
                // leaves arData null, and the ride starts without AR.
                if (lastRouteDetail.RouteInfo.IsAr)
                {
                    SetProgressLabel(I18n.Other.Get("DownloadingARData"));
                    arDataFile = await arManager.GetARFileAsync(lastRouteDetail.RouteInfo);
                    cancelTokenInternal.ThrowIfCancellationRequested();
                }

                ARData arData = null;
                if (!string.IsNullOrEmpty(arDataFile))
                {
                    SetProgressLabel(I18n.Other.Get("LoadingARData"));
                    // Parsing runs on a worker thread, so the UI keeps updating the progress
                    // overlay.
                    await Task.Run(() => arData = ARData.LoadFromByteData(File.ReadAllBytes(arDataFile)));
                    cancelTokenInternal.ThrowIfCancellationRequested();
                }

                if (arData != null)
                {
                    SetProgressLabel("Downloading models...");
                    foreach (ARObjectData objectData in arData.Objects)
                    {
                        if (string.IsNullOrEmpty(objectData.CustomUrl) == false)
                            objectData.CustomUrl = objectData.CustomUrl + "_" + PlatformMethods.GetPlatform().ToLower();
                    }

                    var modelsUrls = arData.Objects.Where(x => !string.IsNullOrEmpty(x.CustomUrl)).Select(x => x.CustomUrl).Distinct().ToArray();
                    foreach (string modelUrl in modelsUrls)
                    {
                        if (string.IsNullOrEmpty(modelUrl) == false)
                        {
                            string modelDataFile = await arManager.GetModelFileAsync(modelUrl);
                            if (string.IsNullOrEmpty(modelDataFile) == false)
                            {
                                try
                                {
                                    // A model that fails to load is logged and skipped, and the
                                    // rest of the start goes on.
                                    ARCustomModelLoader.LoadModelFromFile(modelUrl, modelDataFile);
                                }
                                catch (Exception ex)
                                {
                                    log.Error(ex, "AR model file load has failed");
                                }
                            }
                        }
                    }
                }


                MultiplayerServerInfo multiplayerServerInfo;
                // Server info is optional for plain rides, where a null value goes to
                // SetMultiplayer. It is required for online races.
                if (onlineRace != null)
                    multiplayerServerInfo = await arManager.GetServerInfoForOnlineRace(onlineRace.Id);
                else
                    multiplayerServerInfo = await arManager.GetServerInfoForRoute(lastRouteDetail.Id);
                cancelTokenInternal.ThrowIfCancellationRequested();

                if (onlineRace != null && multiplayerServerInfo == null)
                {
                    log.Warn($"Downloading multiplayer server info failed for online race :{onlineRace.Id}");
                    ExitStartWithError("Multiplayer connection failed.");
                    return;
                }


                trainingScreen = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenDesktop>();
                // Plain rides pass the race-mode flag plus optional split results and partners.
                // Online races pass the race instead.
                if (onlineRace == null)
                {
                    trainingScreen.Controller.Initialize(lastRouteDetail, arData, RaceMode);

                    if (splitResults != null && RaceMode)
                        trainingScreen.Controller.SetSplitResults(splitResults);

                    if (virtualPartners != null && virtualPartners.Count > 0)
                        trainingScreen.Controller.SetVirtualPartners(virtualPartners, virtualPartnersActivities);
                }
                else
                {
                    trainingScreen.Controller.Initialize(lastRouteDetail, arData, onlineRace);
                }

                trainingScreen.Controller.SetMultiplayer(multiplayerServerInfo);
                ScreensController.Push(trainingScreen);
            }
            catch (OperationCanceledException)
            {
                log.Info("Start training canceled");
            }
            catch (Exception ex)
            {
                // A differing token means the attempt was cancelled or timed out and its state was
                // already reset, so the failure is dropped silently.
                if (cancelTokenInternal != startTrainingCancellationToken)
                    return;

                try
                {
                    // Closes a half-initialised training screen. If its controller fails to close,
                    // the screen itself is closed directly.
                    if (trainingScreen != null)
                        trainingScreen.Controller.Close();
                }
                catch
                {
                    trainingScreen.Close();
                }

                FlashMessageFactory.CreateError("Start has failed - unknown error", FlashMessageLocation.Bottom, 6).Show();
                log.Error(ex, "Training start failed");
            }

            // Only the attempt that still owns the fields clears them and hides progress. A
            // cancelled attempt finds them already reset.
            if (startTrainingCancellationToken == cancelTokenInternal)
            {
                startTrainingCancellationTokenSource.Dispose();
                startTrainingCancellationTokenSource = null;
                startTrainingCancellationToken = CancellationToken.None;
                SetProgress(false);
            }
        }

        private void SetProgress(bool show)
        {
            View.ShowStartProgress(show);
        }

        private void SetProgressLabel(string label)
        {
            View.SetProgressLabel(label);
        }

        /// <summary>
        /// Starts every activity request before awaiting any, so the downloads overlap, then awaits
        /// them in input order so the result at index i belongs to partner i. Cancellation is
        /// checked after each await.
        /// </summary>
        private async Task<List<ActivityApiData>> DownloadVirtualPartnersActivities(ICollection<VirtualPartnerData> virtualPartners, CancellationToken cancellationToken)
        {
            List<Task<ActivityApiData>> tasks = new List<Task<ActivityApiData>>();

            foreach (var virtualPartnerData in virtualPartners)
            {
                var task = activityManager.GetActivityFromApi(virtualPartnerData.ActivityId);
                tasks.Add(task);
            }

            //REMARK: We can't use Task.WhenAll because of exceptions!
            List<ActivityApiData> activities = new List<ActivityApiData>();
            foreach (var task in tasks)
            {
                ActivityApiData activity = await task;
                cancellationToken.ThrowIfCancellationRequested();
                activities.Add(activity);
            }
            return activities;
        }

        /// <summary>
        /// Backed by user settings rather than a field. The setter writes through ChangeSettings.
        /// </summary>
        public bool RaceMode
        {
            get { return userManager.GetSettings().RaceMode; }
            set
            {
                userManager.ChangeSettings(s => s.RaceMode = value);
            }
        }

        public void ShowUserSettings()
        {
            UserProfileScreenBase screen = UIScreen.CreateScreen<UserProfileScreenBase,
                UserProfileScreenDesktop, UserProfileScreenMobile, UserProfileScreenAppleTv>();
            ScreensController.Push(screen);
        }

        public void ShowVirtualPartners()
        {
            VirtualPartnersScreenBase screen = VirtualPartnersScreenBase.CreateScreen();
            // The partners screen shares this dashboard's route controller and the currently
            // selected route.
            screen.Controller.RouteDashboardController = RouteDashboardController;
            screen.Controller.SelectedRouteId = this.routeId;
            ScreensController.Push(screen);
        }

        public void ShowSubscriptionWebPage()
        {
            Application.OpenURL(SydenorUris.GetUrlForBuyOrExtendLicence(user.Username));
        }

        /// <summary>
        /// Loads the route detail synchronously. A refreshed copy for the same route can arrive
        /// later through RouteDetailRefreshedMessage.
        /// </summary>
        public void SetRoute(RouteInfoData routeInfo)
        {
            CrashReportHandler.SetUserMetadata("routeId", routeInfo.Id.ToString());

            routeId = routeInfo.Id;
            RouteDetailData routeDetail = routeManager.GetRouteDetail(routeId);
            SetRouteDetail(routeDetail);
        }

        /// <summary>
        /// Invalid details become null, so the cache and chart are cleared rather than shown with
        /// unusable geometry. The map is updated only while the first toggle tab is active.
        /// </summary>
        private void SetRouteDetail(RouteDetailData routeDetail)
        {
            if (CheckRouteDetailValidity(routeDetail) == false)
                routeDetail = null;

            lastRouteDetail = routeDetail;
            AltitudeChartController.SetData(routeDetail, user.UnitSystem, false);
            if (View.TrainingTypeToggleBar.SelectedIndex == 0)
            {
                Map.SetData(routeDetail);
            }
            if (routeDetail != null)
            {
                // Starts fetching the route's AR file without awaiting it, so this method returns
                // at once.
                arManager.GetARFileAsync(routeDetail.RouteInfo);
            }
        }
        #endregion User interface

        #region Event handler impl.

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            // Both the field and the view are updated on the UI thread, where StartTraining also
            // reads user.
            Execute.BeginOnUIThread(() =>
            {
                user = message.User;
                View.SetUserData(message.User);
            });
        }

        void IHandle<UserSubscriptionRefreshedMessage>.Handle(UserSubscriptionRefreshedMessage message)
        {
            Execute.BeginOnUIThread(() => View.SetSubscription(message.Subscription));
        }

        /// <summary>
        /// Ignores refreshes for other routes. A null detail shows an error only when no cached
        /// detail for the current route exists; a failed refresh of route 12 while
        /// lastRouteDetail.Id is 12 stays silent.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (message.RouteId != routeId)
                return;

            if (message.RouteDetail != null)
                SetRouteDetail(message.RouteDetail);
            else
            {
                if (lastRouteDetail != null && routeId == lastRouteDetail.Id)
                    return;

                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeDownloadFailedError"), FlashMessageLocation.Bottom, 6).Show();
            }
        }

        #endregion Event handler impl.

        public void ShowStartList(int? raceId)
        {
            // Without a race id nothing opens.
            if (!raceId.HasValue)
                return;

            StartListScreenBase screen = UIScreen.CreateScreen<StartListScreenBase, StartListScreenDesktop, StartListScreenMobile, StartListScreenDesktop>();
            screen.Controller.RaceId = raceId.Value;
            ScreensController.Push(screen);
        }
    }
}
