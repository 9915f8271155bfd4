/*
 * Runs one ride on a route, together with an optional warm-up and cool-down. Awake resolves
 * services, and one of the Initialize overloads must run before Start, because Start reads
 * routeData and training. Initialize picks either a RouteTraining or an OnlineRaceTraining and
 * builds the video and AR objects. Start then either offers a start dialog with auto-start
 * polling, or for an online race starts straight away or begins a warm-up. Each frame, Update
 * drives pedaling detection, the view-mode animation, the race countdown, the network, the
 * training, the charts and the splits. Pause, resume and finish keep AR, video and map in step,
 * and Close tears everything down and may open the activity detail screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.Device;
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.AR;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Pedaling;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Activity;
using Sydenor.UI.AR;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Video;
using PeldaRia.AR;
using PeldaRia.Maths;
using PeldaRia.UI;
using FlashMessage = PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Sydenor.UI.Training
{
	public class TrainingScreenController : BaseScreenController, IHandle<VideoQualityChangedMessage>
	{
		/// <summary>
		/// Seconds after a view change during which ChangeViewMode ignores another click (except
		/// from Statistics) and UpdateViewMode animates the map instead of snapping it.
		/// </summary>
		private const float MapChangeModeDuration = 0.6f;
		/// <summary>
		/// Time for ZoomToVideoState to run from 0 to 1; at 0.5 s a 0.016 s frame moves it by
		/// 0.032.
		/// </summary>
		private const float MapChangeModeAnimDuration = 0.5f;
		/// <summary>
		/// Auto-start polling begins 5 s after Start and repeats every second until
		/// StartTrainingInternal cancels it.
		/// </summary>
		private const float TryAutoStartDelay = 5f;
		private const float TryAutoStartInterval = 1f;
		/// <summary>
		/// Warm-up and cool-down resistance moves in steps of this size and is clamped to the range
		/// 0 to MaxResistance.
		/// </summary>
		private const double ResistanceStep = 5d;
		private const double MaxResistance = 500d;

		private TrainingScreenBase screen;

		private AppSettingsManager appSettingsManager;
		private IUserManager userManager;
		private RouteVideoManager routeVideoManager;

		private UserSettingsData userSettings;
		private UserData user;

		private RouteDetailData routeData;
		private ARData arData;
		private OnlineRaceData onlineRace;
		private IOnlineRaceManager onlineRaceManager;

		private PedalingChecker pedalingChecker;

		private RouteMapController map;
		private TrainingARController arController;
		private SplitsChecker splitsChecker;
		private RouteVideo video;
		
		private NetworkController networkController;

		/// <summary>
		/// The main ride; warmUp and coolDown are separate free rides and are null whenever that
		/// phase is not active.
		/// </summary>
		private RouteTraining training;
		private FreeRideTraining warmUp;
		private FreeRideTraining coolDown;

		/// <summary>
		/// autoPaused lets Update auto-pause only once per stop and is cleared when pedaling
		/// returns; autoResume marks a pause as automatic so that only such a pause resumes on
		/// pedaling.
		/// </summary>
		private bool autoPaused;
		private bool autoResume;
		
		/// <summary>
		/// Download ids returned when Initialize pauses video downloads; Close resumes each of
		/// them.
		/// </summary>
		private List<int> pausedVideoDownloads;

		/// <summary>
		/// True for a local race and always true for an online race.
		/// </summary>
		public bool RaceMode { get; private set; }
		public bool OnlineRaceMode => onlineRace != null;
		public bool WarmUpEnabled => userSettings.WarmUpEnabled;
		public bool CoolDownEnabled => userSettings.CoolDownEnabled;

		public TrainingViewMode ViewMode { get; private set; } = TrainingViewMode.Video;

		public TrainingAltitudeChartController AltitudeChartController { get; set; }
		public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
		public CurrentValuesViewController CurrentValuesViewController { get; set; }
		public NearbyRidersController NearbyRidersController { get; set; }
		public StatisticsController StatisticsController { get; set; }
		public SplitResultsViewController SplitsController { get; set; }

		private TrainingScreenAnalytics analytics = new TrainingScreenAnalytics();

		/// <summary>
		/// Time of the last altitude-chart drag; while set, video updates are held, and Update
		/// releases them 0.5 s later and resets this to MinValue.
		/// </summary>
		private DateTime lastDistanceChanged = DateTime.MinValue;
		/// <summary>
		/// MinValue makes the first view change count as long past, so it is neither throttled nor
		/// animated.
		/// </summary>
		private DateTime lastViewModeChanged = DateTime.MinValue;

		/// <summary>
		/// float.MinValue means no countdown was ever started, a positive value is a running
		/// countdown, and 0 means it has finished.
		/// </summary>
		private float countDown = float.MinValue;

		public float UIScale => userManager.GetSettings().UIScale;

		/// <summary>
		/// Called by the splits checker when the main rider passes a split. The online race clock
		/// is used instead of the training clock when the ride is an online race. The split row is
		/// sent with the final flag set, and the time is stored on the training. It is reported to
		/// the server only in an online race with a real index.
		/// </summary>
		private void OnRiderPassSplit(int splitIndex)
		{
			RouteDetailSplitData splitData = splitsChecker.GetSplit(splitIndex);
			List<UserSplitResultData> splitResults = splitsChecker.GetSplitResults(splitIndex);
			double trainingTime = training.Time;
			if (training is OnlineRaceTraining)
			{
				trainingTime = ((OnlineRaceTraining)training).OnlineRaceTime;
			}

			log.Info($"Rider passed split, index: {splitIndex}, time: {trainingTime}, results: {splitResults != null}");
			if (SplitsController != null)
			{
				SplitsController.UpdateSplit(splitData, splitResults, training.MainRider, trainingTime, true, OnlineRaceMode);
			}

			training.SetSplitResult(splitData.Distance, trainingTime);
			if (networkController is OnlineRaceNetworkController &&
			    splitIndex != -1)
			{
				OnlineRaceNetworkController onlineRaceNetworkController = (OnlineRaceNetworkController)networkController;
				onlineRaceNetworkController.SetSplitResult(splitIndex, training.MainRider.UserId, TimeSpan.FromSeconds(trainingTime));
			}
		}

		/// <summary>
		/// Runs before Initialize, so the services, user and settings it caches are ready for that
		/// call; the pedaling checker watches the current bike device set.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			SetCrashHandlerScreenName("training");
			
			SubscribeEvents();

			screen = this.GetScreen<TrainingScreenBase>();

			appSettingsManager = IoC.Get<AppSettingsManager>();
			userManager = IoC.Get<IUserManager>();
			routeVideoManager = IoC.Get<RouteVideoManager>();

			map = UnityEngine.Object.FindObjectOfType<RouteMapController>();
			onlineRaceManager = IoC.Get<IOnlineRaceManager>();

			user = userManager.GetUser();
			userSettings = userManager.GetSettings();
			pedalingChecker = new PedalingChecker(IoC.Get<BikeManager>().DeviceSet);
			
			this.AddComponent<DeviceAdapterStatusController>();
		}

		/// <summary>
		/// Depends on Initialize having set routeData and training. If the online race start time
		/// has not yet come on the server clock, a warm-up runs, and its branch in Update later
		/// triggers the countdown.
		/// </summary>
		protected override void Start()
		{
			map.Initialize(screen);
			map.MapItemsGameObject.transform.SetAsFirstSibling();

			pedalingChecker.PedalingChangedAction = OnPedalingChanged;

			DetailAltitudeChartController.SetData(routeData, user.UnitSystem, false);
			AltitudeChartController.SetData(routeData, user.UnitSystem, training.Race);

			if (!OnlineRaceMode)
			{
				screen.ShowStartTrainingDialog();
				InvokeRepeating(nameof(TryAutoStartTraining), TryAutoStartDelay, TryAutoStartInterval);
			}
			else
			{
				if (onlineRace.StartTimeUtc <= onlineRaceManager.ServerTimeUtc)
				{
					StartTraining();
				}
				else
				{
					StartWarmUp();
				}
			}
		}

		/// <summary>
		/// Video and AR were created as separate root game objects, so they are not destroyed with
		/// this component and are removed here.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (video != null)
			{
				UnityEngine.Object.Destroy(video.gameObject);
			}
			if (arController != null)
			{
				UnityEngine.Object.Destroy(arController.gameObject);
			}
		}

		public void ShowDeviceScreen()
		{
			ScreensController.Push(PairedDevicesScreenBase.CreateScreen());
		}

		public void Initialize(RouteDetailData routeData, ARData arData, bool raceMode)
		{
			this.routeData = routeData;
			this.arData = arData;
			RaceMode = raceMode;
			Initialize();
		}

		public void Initialize(RouteDetailData routeData, ARData arData, OnlineRaceData onlineRace)
		{
			this.routeData = routeData;
			this.arData = arData;
			this.onlineRace = onlineRace;
			RaceMode = true;
			Initialize();
			// Builds a splits checker with the route splits and no stored results; an online race
			// receives results later through OnSplitDataChanged.
			SetSplitResults(null);
		}

		private void Initialize()
		{
			analytics.Race(RaceMode);
			analytics.AR(arData != null);
			analytics.WarmUp(false);
			analytics.CoolDown(false);
			analytics.AutoStop(false);

			// A finish split is added unless some split lies within 2 units of the route length.
			// With a length of 10000, a split at 9999 counts as the finish, but with the last
			// split at 9990 a "Finish" split at 10000 is appended to routeData.Splits.
			if (!routeData.Splits.Any(s => Math.Abs(s.Distance - routeData.RouteInfo.Length) < 2))
			{
				var finishSplit = new RouteDetailSplitData
				{
					Distance = routeData.RouteInfo.Length,
					Name = "Finish"
				};
				routeData.Splits.Add(finishSplit);
			}

			// Downloads are held for the whole ride and resumed in Close.
			pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();

			if (onlineRace != null)
			{
				training = new OnlineRaceTraining(routeData, user, onlineRace);
			}
			else
			{
				training = new RouteTraining(routeData, user, RaceMode);
			}

			if (routeData.RouteInfo.HasVideo)
			{
				var videoGameObject = new GameObject("Video");
				videoGameObject.layer = 9;
				video = videoGameObject.AddComponent<RouteVideo>();
				video.SetVideoPoints(routeData.VideoPoints);

				// A downloaded file is played if one exists; otherwise the video is streamed at
				// the quality from app settings.
				if (routeVideoManager.ContainsVideoFile(routeData.Id))
				{
					analytics.Video(TrainingScreenAnalytics.VideoUseType.download);
					RouteVideoInfo videoInfo = routeVideoManager.GetVideoInfo(routeData.Id);
					string videoPath = routeVideoManager.GetVideoFilePath(routeData.Id);
					video.SetVideoUrl(videoPath, VideoSource.File);
					log.Info($"Setup video player videourl:{videoPath} quality:{videoInfo.Quality}");
				}
				else
				{
					analytics.Video(TrainingScreenAnalytics.VideoUseType.stream);
					int videoQuality = appSettingsManager.Get().VideoQuality;
					// A stored quality of zero or less falls back to 720; GetVideoForQuality may
					// give null, leaving the url null.
					if (videoQuality <= 0)
					{
						videoQuality = 720;
					}
					string url = RouteUtils.GetVideoForQuality(routeData.RouteInfo, videoQuality)?.Url;
					video.SetVideoUrl(url, VideoSource.Stream);
					log.Info($"Setup video player videourl:{url} quality:{videoQuality}");
				}
			}
			else
			{
				analytics.Video(TrainingScreenAnalytics.VideoUseType.none);
			}

			if (arData != null)
			{
				// If AR setup throws, the partly built AR object is destroyed and the ride
				// continues without AR content.
				try
				{
					var arGameObject = new GameObject("AR");
					arGameObject.layer = 9;

					arController = arGameObject.AddComponent<TrainingARController>();
					arController.Initialize(video, arData);
					arController.AddRider(training.MainRider);
					// AR stays paused until StartTrainingInternal resumes it.
					arController.Pause();
				}
				catch (Exception ex)
				{
					if (arController != null)
					{
						UnityEngine.Object.Destroy(arController.gameObject);
					}
					log.Error(ex, "loading asset file failed");
				}
			}

			AltitudeChartController.RouteLength = routeData.RouteInfo.Length;
			AltitudeChartController.RaceMode = RaceMode;

			screen.SetRaceMode(RaceMode);

			// A route without video can only start in map view.
			if (!routeData.RouteInfo.HasVideo)
			{
				ViewMode = TrainingViewMode.Map;
			}
		}

		/// <summary>
		/// Sorts the splits and the results by distance, and each result's user rows by time,
		/// before building a new splits checker that starts at the main rider's current distance.
		/// This replaces any previous checker. Because it reads training.MainRider, it must run
		/// after Initialize.
		/// </summary>
		public void SetSplitResults(List<RouteSplitResultData> splitResults)
		{
			List<RouteDetailSplitData> orderedSplits = routeData.Splits?.OrderBy(s => s.Distance).ToList();
			List<RouteSplitResultData> orderedResults = splitResults?.OrderBy(r => r.Distance).ToList();

			if (orderedResults != null)
			{
				foreach (RouteSplitResultData result in orderedResults)
				{
					result.UserResults = result.UserResults?.OrderBy(r => r.Time).ToList();
				}
			}

			splitsChecker = new SplitsChecker(orderedSplits, orderedResults, training.MainRider.RouteDistance);
			splitsChecker.SplitPassedAction = OnRiderPassSplit;
		}

		/// <summary>
		/// partners and activities are parallel lists, so activities[i] belongs to partners[i], and
		/// a partner whose activity is null is skipped. Skin and jersey colors come from the rider
		/// id modulo the palette size; for example, id 7 with a five-color palette takes index 2.
		/// </summary>
		public void SetVirtualPartners(IList<VirtualPartnerData> partners, IList<ActivityApiData> activities)
		{
			analytics.VirtualPartners(partners.Count);
			for (int i = 0; i < partners.Count; i++)
			{
				var partner = partners[i];
				var activity = activities[i];
				if (activity != null)
				{
					var rider = new VirtualRider(partner, activity, training.Route);
					training.AddVirtualRider(rider);
					rider.SetJerseyAndColors(Colors.SkinColors[rider.Id % Colors.SkinColors.Length],
						Colors.RiderColors[rider.Id % Colors.RiderColors.Length], 0);
					if (arController != null)
					{
						arController.AddRider(rider);
					}
					map.AddRider(rider);
				}
			}

			CrashReportHandler.SetUserMetadata("partners", partners.Count.ToString());
		}

		public void SetMultiplayer(MultiplayerServerInfo serverInfo)
		{
			// Without server info only a warning is shown; networkController stays null and Update
			// skips the network.
			if (serverInfo == null)
			{
				FlashMessageFactory.Create(I18n.Other.Get("netMultiplayerInitializeFail"), PeldaRia.UI.FlashMessage.FlashMessageType.Warning,
					PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
				return;
			}

			log.Info($"setting up multiplayer serverinfo:{serverInfo.ConnectionString}");

			if (OnlineRaceMode)
			{
				// The online race controller receives the route splits so that split times can be
				// exchanged by index; both controllers send a platform//version string.
				networkController = new OnlineRaceNetworkController(
					routeData.Splits.ToArray(),
					training as OnlineRaceTraining,
					serverInfo.ConnectionString,
					$"{PlatformMethods.GetPlatform()}//{Application.version}");
			}
			else
			{
				networkController = new NetworkController(
					training,
					serverInfo.ConnectionString,
					$"{PlatformMethods.GetPlatform()}//{Application.version}");
			}
			networkController.OnRiderConnected += NetworkController_OnRiderConnected;
			networkController.OnRiderDisconnected += NetworkController_OnRiderDisconnected;
			networkController.ConnectionRefused += NetworkController_ConnectionRefused;
			if (networkController is OnlineRaceNetworkController)
			{
				((OnlineRaceNetworkController)networkController).OnSplitDataChanged +=
					OnlineRaceNetworkController_OnSplitDataChanged;
			}
		}

		/// <summary>
		/// Merges server split results into the checker. If the update concerns the last split and
		/// the main rider is already at the finish, the results dialog opens. Position is the
		/// 1-based index by time: with times 300, 310 and 320 and the user at 310, the position is
		/// 2. If the user is not yet listed, the rank is computed from the user's own race time.
		/// </summary>
		private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
		{
			if (splitsChecker != null)
			{
				splitsChecker.SetSplitResults(splitIndex, splitResults);
			}

			bool lastSplit = (splitIndex == routeData.Splits.Count - 1);
			if (training.MainRider.IsAtFinish && lastSplit)
			{
				UserSplitResultData result = splitResults.Find(r => r.UserId == user.Id);
				if (result != null)
				{
					int position = splitResults.OrderBy(r => r.Time).ToList().IndexOf(result) + 1;
					result.Position = position;
					screen.ShowResultsDialog(splitResults, result);
				}
				else
				{
					double trainingTime = ((OnlineRaceTraining)training).OnlineRaceTime;
					int rank = SplitsHelper.GetSplitRank(trainingTime, splitResults, true);
					result = CreateUserResult(trainingTime, rank);
					screen.ShowResultsDialog(splitResults, result);
				}
			}
		}

		private void NetworkController_ConnectionRefused(string message)
		{
			log.Warn("Network connecttion refused reason:" + message);
			FlashMessageFactory.Create(message, PeldaRia.UI.FlashMessage.FlashMessageType.Error,
				PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
		}

		/// <summary>
		/// Removes the rider from training, AR, map and the nearby list, so each view stops drawing
		/// it.
		/// </summary>
		private void NetworkController_OnRiderDisconnected(NetRider rider)
		{
			log.Info($"Network rider disconnecred and removing from UI");
			training.RemoveNetRider(rider);

			if (arController != null)
			{
				arController.RemoveRider(rider);
			}

			map.RemoveRider(rider);
			NearbyRidersController.RemoveRider(rider);

		}

		/// <summary>
		/// Adds the rider to training, AR and map, and records the current network rider count for
		/// crash reports.
		/// </summary>
		private void NetworkController_OnRiderConnected(NetRider rider)
		{
			log.Info($"Network rider connected and inserying into UI");
			training.AddNetRider(rider);

			if (arController != null)
			{
				arController.AddRider(rider);
			}

			map.AddRider(rider);

			CrashReportHandler.SetUserMetadata("net_riders", training.GetNetRiders().Length.ToString());
		}

		/// <summary>
		/// Does nothing until the training is prepared. A local race starts a 5 s countdown only
		/// when none has been started yet, so repeated calls do not restart it, and UpdateCountDown
		/// starts the ride when it reaches zero. Other rides start at once. The start dialog is
		/// hidden either way.
		/// </summary>
		public void StartTraining()
		{
			if (!training.IsPrepared)
			{
				return;
			}
			if (training.Race && !OnlineRaceMode)
			{
				if (countDown == float.MinValue)
				{
					countDown = 5f;
					screen.ShowCountDown(countDown);
				}
			}
			else
			{
				StartTrainingInternal();
			}
			screen.HideDialog<StartTrainingDialog>();
		}
		private void StartTrainingInternal()
		{
			// If Start fails, auto-start polling is left running so it can try again.
			if (!training.Start())
			{
				return;
			}

			CrashReportHandler.SetUserMetadata("training", "YES");

			CancelInvoke(nameof(TryAutoStartTraining));

			// Unsubscribed again in FinishTraining.
			training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;

			if (arController != null)
			{
				arController.Resume();
			}

			if (video != null)
			{
				video.VideoPlayer.Resume();
				video.Rider = training.MainRider;
			}

			map.ZoomOutMode = false;
			map.AddRider(training.MainRider);

			// Dragging on the altitude chart moves the main rider, clamped to 0 through length
			// minus 1. With length 10000, a drag to 10500 gives 9999 and a drag to -20 gives 0.
			// Video updates are held until Update sees 0.5 s without a drag.
			AltitudeChartController.MainRiderPositionChangedAction =
				(double distance) =>
				{
					training.MainRider.RouteDistance = Math.Max(0, Math.Min(routeData.RouteInfo.Length - 1, distance));
					if(screen is TrainingScreenDesktop)
					{
						((TrainingScreenDesktop) screen).UpdateNavigation();
					}
					lastDistanceChanged = DateTime.UtcNow;
					if (video != null)
					{
						video.VideoPlayerControl.AllowUpdate = false;
					}
					analytics.PinDistanceChange();
				};

			CurrentValuesViewController.Rider = training.MainRider;

			if(screen is TrainingScreenDesktop)
			{
				((TrainingScreenDesktop) screen).UpdateNavigation();
			}
		}

		/// <summary>
		/// Invoked repeatedly from Start; starts only while no warm-up or cool-down is active, the
		/// training is prepared and the rider is pedaling.
		/// </summary>
		private void TryAutoStartTraining()
		{
			if (warmUp == null && coolDown == null && training.IsPrepared && pedalingChecker.IsPedaling)
			{
				StartTraining();
			}
		}

		/// <summary>
		/// A race cannot be paused. A running race asks for confirmation to end, and otherwise
		/// every phase is finished and the screen closes. Other rides toggle between pause and
		/// resume.
		/// </summary>
		public void PauseOrResume()
		{
			if (RaceMode)
			{
				if (training.IsRunning)
				{
					screen.ShowEndTrainingConfirmationDialog(true);
				}
				else
				{
					FinishWarmUp();
					FinishTraining();
					FinishCoolDown();
					Close();
				}
				return;
			}

			if (training.IsPaused)
			{
				ResumeTraining();
			}
			else if (training.IsRunning)
			{
				PauseTraining();
			}
		}

		/// <summary>
		/// Races never pause. When training.Pause refuses, AR, video and map are left unchanged. At
		/// the finish line the finished dialog is shown instead of the paused one.
		/// </summary>
		public void PauseTraining()
		{
			if (training.Race)
			{
				return;
			}
			if (!training.Pause())
			{
				return;
			}
			if (arController != null)
			{
				arController.Pause();
			}
			if (video != null)
			{
				video.VideoPlayer.Pause();
			}

			map.ZoomOutMode = true;

			if (training.MainRider.IsAtFinish)
			{
				screen.ShowTrainingFinishedDialog();
			}
			else
			{
				screen.ShowTrainingPausedDialog();
			}
		}

		/// <summary>
		/// Clearing autoResume stops a later manual pause from being resumed automatically by
		/// pedaling.
		/// </summary>
		public void ResumeTraining()
		{
			if (!training.Resume())
			{
				return;
			}
			if (arController != null)
			{
				arController.Resume();
			}
			if (video != null)
			{
				video.VideoPlayer.Resume();
			}

			map.ZoomOutMode = false;
			autoResume = false;

			screen.HideDialog<TrainingPausedDialog>();
		}

		/// <summary>
		/// Ends the main ride only once, because later calls return when training.Finish refuses;
		/// clearing the current-values rider stops its display.
		/// </summary>
		public void FinishTraining()
		{
			if (!training.Finish())
			{
				return;
			}
			if (arController != null)
			{
				arController.Pause();
			}
			if (video != null)
			{
				video.VideoPlayer.Pause();
			}

			training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;

			CurrentValuesViewController.Rider = null;
		}

		/// <summary>
		/// Moves every rider, virtual and network riders included, back to the start and then
		/// resumes through ResumeTraining.
		/// </summary>
		public void RideAgain()
		{
			foreach (IRouteRider rider in training.GetAllRiders())
			{
				rider.BackToStart();
			}
			ResumeTraining();
		}

		/// <summary>
		/// The warm-up is a separate free ride named after the route; the current values panel
		/// follows its rider until FinishWarmUp.
		/// </summary>
		public void StartWarmUp()
		{
			if (warmUp != null)
			{
				return;
			}
			analytics.WarmUp(true);
			warmUp = new FreeRideTraining(user, ActivityType.Warmup);
			warmUp.RouteName = routeData.RouteInfo.Name;
			warmUp.Start();
			screen.ShowWarmUpDialog(onlineRace != null);

			CurrentValuesViewController.Rider = warmUp.MainRider;
		}

		/// <summary>
		/// Setting warmUp to null re-enables auto-start polling and automatic resume, which both
		/// require it to be null.
		/// </summary>
		public void FinishWarmUp()
		{
			if (warmUp == null)
			{
				return;
			}
			warmUp.Finish();
			warmUp = null;
			screen.HideWarmUpDialog();

			CurrentValuesViewController.Rider = null;
		}

		/// <summary>
		/// The new resistance is rounded by VTMath.Round using the step and clamped to 0 through
		/// MaxResistance, so it never leaves that range.
		/// </summary>
		public void IncreaseWarmUpResistance()
		{
			if (warmUp == null)
			{
				return;
			}
			double resistance = warmUp.MainRider.PowerResistance;
			resistance = VTMath.Round(resistance + ResistanceStep, ResistanceStep);
			warmUp.MainRider.PowerResistance = VTMath.Clamp(resistance, 0, MaxResistance);
		}

		/// <summary>
		/// Same as the increase but one step down, with the same clamp at 0.
		/// </summary>
		public void DecreaseWarmUpResistance()
		{
			if (warmUp == null)
			{
				return;
			}
			double resistance = warmUp.MainRider.PowerResistance;
			resistance = VTMath.Round(resistance - ResistanceStep, ResistanceStep);
			warmUp.MainRider.PowerResistance = VTMath.Clamp(resistance, 0, MaxResistance);
		}

		/// <summary>
		/// Started after a race finish when cool-down is enabled; it stops when pedaling stops,
		/// which also closes the screen.
		/// </summary>
		public void StartCoolDown()
		{
			if (coolDown != null)
			{
				return;
			}
			analytics.CoolDown(true);
			coolDown = new FreeRideTraining(user, ActivityType.Cooldown);
			coolDown.RouteName = routeData.RouteInfo.Name;
			coolDown.Start();
			screen.ShowCooldownDialog();

			CurrentValuesViewController.Rider = coolDown.MainRider;
		}

		public void FinishCoolDown()
		{
			if (coolDown == null)
			{
				return;
			}
			coolDown.Finish();
			coolDown = null;
			screen.HideCoolDownDialog();

			CurrentValuesViewController.Rider = null;
		}

		public void IncreaseCoolDownResistance()
		{
			if (coolDown == null)
			{
				return;
			}
			double resistance = coolDown.MainRider.PowerResistance;
			resistance = VTMath.Round(resistance + ResistanceStep, ResistanceStep);
			coolDown.MainRider.PowerResistance = VTMath.Clamp(resistance, 0, MaxResistance);
		}

		public void DecreaseCoolDownResistance()
		{
			if (coolDown == null)
			{
				return;
			}
			double resistance = coolDown.MainRider.PowerResistance;
			resistance = VTMath.Round(resistance - ResistanceStep, ResistanceStep);
			coolDown.MainRider.PowerResistance = VTMath.Clamp(resistance, 0, MaxResistance);
		}

		/// <summary>
		/// Order of teardown: crash metadata is cleared, the screen is popped and closed, and the
		/// network client is ended. The map is reset to map view without the main rider, video is
		/// stopped and AR content is cleared. Analytics is then sent and paused downloads are
		/// resumed. Finally an activity is built from the training.
		/// </summary>
		public void Close()
		{
			log.Info("Closing training screen");

			CrashReportHandler.SetUserMetadata("training", "NO");
			CrashReportHandler.SetUserMetadata("partners", null);
			CrashReportHandler.SetUserMetadata("net_riders", null);

			ScreensController.PopTo(screen);
			screen.Close();

			if (networkController != null)
			{
				networkController.EndClient();
				networkController = null;
			}

			ViewMode = TrainingViewMode.Map;
			map.ZoomOutMode = true;
			map.RemoveRider(training.MainRider);
			map.UnityCamera.enabled = true;
			if (map.MapItemsGameObject != null)
			{
				map.MapItemsGameObject.SetActive(map.UnityCamera.enabled);
			}
			map.DeInitialize();
			if (video != null)
			{
				video.UnityCamera.enabled = false;
				video.Stop();
				video.Rider = null;
			}
			if (arController != null)
			{
				arController.ClearARContent();
			}

			analytics.Send();
			
			foreach (var downloadId in pausedVideoDownloads)
			{
				//video downloads need resume but do should not wait
				routeVideoManager.ResumeVideoDownloadAsync(downloadId);
			}

			ActivityData activityData = training.CreateActivity();
			bool activitySave = false;
			// The detail screen opens only when the power series has at least 30 entries; 29
			// entries open nothing.
			if (activityData.Timeseries.TryGetValue(SydenorAttribute.Power, out var power))
			{
				activitySave = power.Count >= 30;
			}

			if (activitySave)
			{
				ActivityImportState importState = ActivityImportState.Importing;
				// Without an import object the detail screen shows the Importing state.
				if (training.ActivityImport != null)
				{
					importState = training.ActivityImport.State;
				}
				// This local screen is the activity detail screen, not the training screen field.
				var screen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDekstop,
					ActivityDetailScreenMobile, ActivityDetailScreenAppleTv>();
				screen.Controller.SetActivityData(activityData, importState, training.MainRider, training.Time);
				ScreensController.Push(screen);
			}
		}
		
		/// <summary>
		/// Records a lap on the main ride and shows it; the null check guards calls made before
		/// Initialize.
		/// </summary>
		public void Lap()
		{
			if (training == null)
			{
				return;
			}
			Lap lap = training.Lap();
			screen.ShowLap(lap);
			analytics.Lap();
		}

		/// <summary>
		/// Ignored within 0.6 s of the last change unless the current mode is Statistics. With
		/// video the cycle is Map, Video, Statistics, Map; without video it alternates between Map
		/// and Statistics.
		/// </summary>
		public void ChangeViewMode()
		{
			if ((DateTime.UtcNow - lastViewModeChanged).TotalSeconds < MapChangeModeDuration
				&& ViewMode != TrainingViewMode.Statistics)
			{
				return;
			}
			if (routeData.RouteInfo.HasVideo)
			{
				SetViewMode(ViewMode == TrainingViewMode.Map
					? TrainingViewMode.Video
					: ViewMode == TrainingViewMode.Video
						? TrainingViewMode.Statistics
						: TrainingViewMode.Map);
			}
			else
			{
				SetViewMode(ViewMode == TrainingViewMode.Map
					? TrainingViewMode.Statistics
					: TrainingViewMode.Map);
			}
			analytics.ViewChangeClick();
		}

		/// <summary>
		/// Stamping the time drives both the throttle in ChangeViewMode and the zoom animation in
		/// UpdateViewMode.
		/// </summary>
		private void SetViewMode(TrainingViewMode mode)
		{
			lastViewModeChanged = DateTime.UtcNow;
			ViewMode = mode;
		}

		/// <summary>
		/// Opens the menu with callbacks into this controller. Ending the ride asks for
		/// confirmation while training runs, and otherwise finishes every phase and closes. The
		/// first three button flags mark the current view mode, and video is also marked when the
		/// route has none. The last flag is true while the end-ride confirmation or paused dialog
		/// is shown.
		/// </summary>
		public void ShowMenu()
		{
			var screen =
				UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();
			var controller = screen.Controller as MenuScreenController;
			controller.EndRideAction = () =>
			{
				if (training.IsRunning)
				{
					this.screen.ShowEndTrainingConfirmationDialog(RaceMode);
				}
				else
				{
					FinishTraining();
					FinishWarmUp();
					FinishCoolDown();
					Close();
				}
			};
			controller.VideoAction = () =>
			{
				SetViewMode(TrainingViewMode.Video);
			};
			controller.MapAction = () =>
			{
				SetViewMode(TrainingViewMode.Map);
			};
			controller.StatisticsAction = () =>
			{
				SetViewMode(TrainingViewMode.Statistics);
			};
			controller.LapAction = () =>
			{
				Lap();
			};
			ScreensController.Push(screen);

			var menuController = screen.Controller as MenuScreenController;
			bool endRideButtonEnabled = this.screen.EndRideConfirmationDialogDisplayed ||
				this.screen.TrainingPausedDialogDisplayed;
			bool mapButtonEnabled = ViewMode == TrainingViewMode.Map;
			menuController.SetDisabledButtons(ViewMode == TrainingViewMode.Video || !routeData.RouteInfo.HasVideo,
				mapButtonEnabled,
				ViewMode == TrainingViewMode.Statistics, false, false, endRideButtonEnabled);
		}

		/// <summary>
		/// Pedaling resumes only a pause made by auto-pause. Stopping pedaling ends the warm-up
		/// except in an online race, where the countdown ends it, and ends the cool-down together
		/// with the whole screen.
		/// </summary>
		private void OnPedalingChanged(bool isPedaling)
		{
			if (warmUp == null && coolDown == null && training != null && training.IsPaused && isPedaling && autoResume)
			{
				ResumeTraining();
			}
			if (warmUp != null && warmUp.InProgress && !isPedaling && !OnlineRaceMode)
			{
				FinishWarmUp();
			}
			if (coolDown != null && coolDown.InProgress && !isPedaling)
			{
				FinishCoolDown();
				Close();
			}
			if (isPedaling)
			{
				autoPaused = false;
			}
		}

		/// <summary>
		/// Per-frame work: settings are copied to AR, then pedaling, view mode, countdown and
		/// network are updated, followed by the main ride, warm-up, cool-down and the release of
		/// held video updates.
		/// </summary>
		protected void Update()
		{
			if (arController != null)
			{
				arController.RiderCameraDistance = userManager.GetSettings().RiderCameraDistance;
				arController.PowerUnit = userManager.GetSettings().PowerUnit;
			}

			pedalingChecker.CheckPedaling();
			UpdateViewMode();
			UpdateCountDown();
			if (networkController != null)
			{
				networkController.Update();
			}

			if (training != null)
			{
				// Races always use reality level 1, and other rides use the user's setting.
				training.RealityLevel = RaceMode ? 1f : userManager.GetSettings().RealityLevel;

				if (!pedalingChecker.IsPedaling)
				{
					// Two hours since the last pedaling finishes the ride and closes the screen;
					// the return skips the rest of the frame.
					if (DateTime.UtcNow > pedalingChecker.LastPedaling.AddHours(2))
					{
						//if for two hours does not detected pedaling finish ride
						analytics.AutoStop(true);
						FinishTraining();
						Close();
						return;
					}
				}

				training.Update();

				// Auto-pause applies only to a running non-race ride with auto-pause enabled, no
				// pedaling, speed under 3 km/h (about 0.83 m/s) and no auto-pause yet in this
				// stop.
				if (training.IsRunning && !training.Race
				                       && !pedalingChecker.IsPedaling
				                       && userSettings.RouteAutoPause
				                       && !autoPaused
				                       && training.MainRider.GetCurrentValue(SydenorAttribute.Speed) <
				                       VTMath.KilometerPerHourToMetersPerSecond(3))
				{
					analytics.AutoPause();
					autoPaused = true;
					autoResume = true;
					PauseTraining();
				}

				double trainingTime = training.Time;
				if (training is OnlineRaceTraining)
				{
					trainingTime = ((OnlineRaceTraining)training).OnlineRaceTime;
				}
				screen.SetTrainingTime(trainingTime);

				AltitudeChartController.UpdateChart(training.GetAllRiders(), training.MainRider);
				DetailAltitudeChartController.UpdateChart(training.GetAllRiders(), training.MainRider);
				NearbyRidersController.UpdateList(training.GetAllRiders(), training.MainRider);
				if (StatisticsController.StatisticsDisplayed)
				{
					StatisticsController.UpdateStatistics(training.MainRider);
				}

				// An index of -1 means no split is current; otherwise the splits view is shown and
				// its live row is updated with the final flag cleared.
				if (splitsChecker != null)
				{
					splitsChecker.Update(training.MainRider.RouteDistance);
					int currectSplit = splitsChecker.CurrectSplitIndex;
					if (currectSplit != -1)
					{
						//if we have next split go to second page with split results
						screen.ShowSplitsView();
						if (SplitsController != null)
						{
							RouteDetailSplitData splitData = splitsChecker.GetSplit(currectSplit);
							List<UserSplitResultData> splitResults = splitsChecker.GetSplitResults(currectSplit);
							SplitsController.UpdateSplit(splitData, splitResults, training.MainRider, trainingTime, false, OnlineRaceMode);
						}
					}
				}
			}

			if (warmUp != null)
			{
				warmUp.Update();

				double resistance = warmUp.MainRider.PowerResistance;
				screen.SetWarmUpResistance(resistance);

				double heartRate = warmUp.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
				screen.SetWarmUpHeartRate(heartRate);

				// In an online race the warm-up shows the time left to the server start. At 5 s or
				// less, for example 4.8 s, the countdown takes that value and the warm-up ends, so
				// UpdateCountDown finishes the count.
				if (OnlineRaceMode)
				{
					TimeSpan fromWarmUpToStart = onlineRace.StartTimeUtc - onlineRaceManager.ServerTimeUtc;
					screen.SetWarmUpTime(fromWarmUpToStart.TotalSeconds);
					if (fromWarmUpToStart.TotalSeconds <= 5d)
					{
						countDown = (float) fromWarmUpToStart.TotalSeconds;
						screen.ShowCountDown(countDown);
						FinishWarmUp();
					}
				}
				else
				{
					screen.SetWarmUpTime(warmUp.Time);
				}
			}

			if (coolDown != null)
			{
				coolDown.Update();
				screen.SetCoolDownTime(coolDown.Time);

				double resistance = coolDown.MainRider.PowerResistance;
				screen.SetCoolDownResistance(resistance);

				double heartRate = coolDown.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
				screen.SetCoolDownHeartRate(heartRate);
			}

			// Restores video updates 0.5 s after the last altitude-chart drag.
			if (lastDistanceChanged != DateTime.MinValue)
			{
				if ((DateTime.UtcNow - lastDistanceChanged).TotalSeconds > 0.5)
				{
					if (video != null)
					{
						video.VideoPlayerControl.AllowUpdate = true;
					}
					lastDistanceChanged = DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// In a race the ride finishes, the user is ranked against the finish split results and the
		/// results dialog opens, followed by the cool-down or the end dialog. Other rides are
		/// paused, and at the finish that shows the finished dialog.
		/// </summary>
		private void MainRider_FinishLineCrossed()
		{
			if (training.Race)
			{
				FinishTraining();

				double trainingTime = training.Time;
				if (training is OnlineRaceTraining)
				{
					trainingTime = ((OnlineRaceTraining)training).OnlineRaceTime;
				}
				int rank = SplitsHelper.GetSplitRank(trainingTime, splitsChecker.FinishSplitResults, OnlineRaceMode);
				UserSplitResultData result = CreateUserResult(trainingTime, rank);

				screen.ShowResultsDialog(splitsChecker.FinishSplitResults, result);
				if (CoolDownEnabled)
				{
					StartCoolDown();
				}
				else
				{
					screen.ShowEndTrainingDialog();
				}
			}
			else
			{
				PauseTraining();
			}
		}

		/// <summary>
		/// Statistics are shown only in Statistics mode with no dialog open, and the method then
		/// returns with cameras unchanged. Video applies in Video or Statistics mode once prepared.
		/// After the 0.6 s window the zoom snaps to 0 or 1.
		/// </summary>
		private void UpdateViewMode()
		{
			var nowShowStatistics = ViewMode == TrainingViewMode.Statistics && !screen.IsAnyDialogDisplayed;
			StatisticsController.ShowStatistics(nowShowStatistics);
			if (nowShowStatistics)
			{
				screen.NeedsLayoutChildren = true;
				return;
			}
			bool nowShowVideo = video != null &&
				(ViewMode == TrainingViewMode.Video || ViewMode == TrainingViewMode.Statistics)
				&& video.Prepared;
			var delta = (DateTime.UtcNow - lastViewModeChanged).TotalSeconds;
			bool showVideo = false;
			if (delta > MapChangeModeDuration)
			{
				showVideo = nowShowVideo;
				map.ZoomToVideoState = nowShowVideo ? 1f : 0;
			}
			else
			{
				// Towards video, the zoom rises at 2 per second while the map camera stays on,
				// since delta here is at most 0.6; the video camera turns on once the window has
				// passed.
				if (nowShowVideo)
				{
					map.ZoomToVideoState += Time.deltaTime * (1f / MapChangeModeAnimDuration);
					if (map.ZoomToVideoState >= 1f)
					{
						map.ZoomToVideoState = 1f;
					}
					showVideo = map.ZoomToVideoState == 1f && delta > 1.25 ? nowShowVideo : !nowShowVideo;
				}
				else
				{
					// Towards map, the video camera turns off at once and the zoom begins falling
					// only after 0.1 s.
					if (delta > 0.1f)
					{
						map.ZoomToVideoState -= Time.deltaTime * (1f / MapChangeModeAnimDuration);
					}
					if (map.ZoomToVideoState < 0f)
					{
						map.ZoomToVideoState = 0f;
					}
					showVideo = nowShowVideo;
				}
			}
			map.UnityCamera.enabled = !showVideo;
			if (map.MapItemsGameObject != null)
			{
				map.MapItemsGameObject.SetActive(map.UnityCamera.enabled);
			}
			if (video != null)
			{
				video.UnityCamera.enabled = showVideo;
			}
		}

		/// <summary>
		/// Runs only while countDown is positive and freezes while another screen is on top. It is
		/// clamped at zero, starts the ride and shows 0; a 5 s count at 60 fps takes about 300
		/// frames.
		/// </summary>
		private void UpdateCountDown()
		{
			if (countDown > 0f)
			{
				if (!screen.IsOnTop)
				{
					return;
				}
				countDown -= Time.deltaTime;
				if (countDown <= 0f)
				{
					countDown = 0f;
					StartTrainingInternal();
				}
				screen.ShowCountDown(countDown);
			}
		}
		
		/// <summary>
		/// Builds a result row for the current user with the given time in seconds and the given
		/// rank.
		/// </summary>
		private UserSplitResultData CreateUserResult(double time, int position)
		{
			return new UserSplitResultData
			{
				UserId = userManager.GetUser().Id,
				Time = TimeSpan.FromSeconds(time),
				UserName = userManager.GetUser().Username,
				UserAvatarUrl = userManager.GetUser().AvatarUrl,
				Position = position
			};
		}

		/// <summary>
		/// Only streamed video changes quality; a downloaded file keeps playing as is.
		/// </summary>
		private void ChangeVideoQuality(int quality)
		{
			if (video != null && video.VideoSource == VideoSource.Stream)
			{
				string url = RouteUtils.GetVideoForQuality(routeData.RouteInfo, quality)?.Url;
				video.SetVideoUrl(url, VideoSource.Stream);
				log.Info($"Setup video player videourl:{url} quality:{quality}");
			}
		}

		/// <summary>
		/// Quality changes arrive as messages and are applied straight to the stream.
		/// </summary>
		void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
		{
			ChangeVideoQuality(message.VideoQuality);
		}
	}
}
