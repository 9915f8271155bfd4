/*
 * Root UI component that wires up backend start-up, child controllers and the first screen, then
 * reacts to app-wide messages. Awake resolves services from IoC and subscribes to the event
 * aggregator. Start initializes the backend, builds the screens, flash-message, sounds and map
 * objects, and shows the dashboard or the login screen depending on whether a user is logged in.
 * Switching between login and dashboard clears the screen stack, pushes a platform-specific
 * screen, and applies window mode, graphics quality and resolution. Message handlers cover forced
 * logout, quality and scale changes, update notices, clock skew and screen appearance.
 */
using System;
using PeldaRia.Logging;
using UnityEngine;
using Sydenor.UI.Update;
using Sydenor.UI.Menu.Settings;
using PeldaRia;
using PeldaRia.UI.Controller;
using Sydenor.UI.Sounds;
using Sydenor.UI.Login;
using Sydenor.UI.Map;
using System.Collections;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using PeldaRia.UI;
using Sydenor.UI.Dashboard;
using Sydenor.Utils;
using Sydenor.Backend.Http;
using Sydenor.Backend.Platform;
using Sydenor.Backend.AR;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Api;
using UnityEngine.SceneManagement;
using Sydenor.Backend.Settings;
using System.Collections.Generic;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.OnlineRace;
using Sydenor.UI.Factories;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using static Sydenor.I18n;
using UnityEngine.Analytics;
using UnityEngine.CrashReportHandler;
using UnityEngine.UI;

namespace Sydenor.UI
{
    public class UIController : MonoBehaviourWithLog,
        IHandle<ApiForceLogoutMessage>,
        IHandle<GraphicsQualityChangedMessage>,
        IHandle<VideoQualityChangedMessage>,
        IHandle<UIScaleChangedMessage>,
        IHandle<UpdateAvailableMessage>,
        IHandle<ServerTimeSynchronizedMessage>,
        IHandle<ScreenAppearedMessage>
    {
        private IEventAggregator messenger;
        private ILoginManager loginManager;
        private AppSettingsManager appSettingsManager;
        private ScreensController screensController;
        private MyCanvasScaler canvasScaler;

        void Awake()
        {
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            messenger = IoC.Get<IEventAggregator>();
            // Handlers are dispatched on the UI thread, where the Unity screen, quality and
            // resource calls they make must run. OnDestroy removes this subscription.
            messenger.SubscribeBeginOnUIThread(this);

            // Keeps the existing editor platform when AppConfig provides none.
            UIScreen.EditorPlatformType = AppConfig.EditorPlatformType ?? UIScreen.EditorPlatformType;
        }

        void Start()
        {
            // Must run before the IsLogged check at the end of Start, because it calls
            // LoginLastLoggedUser.
            InitBackend();

            #region [-- Free Space Logging --]

            var freeSpaceLabel = Units.FormatMemory(FilesystemUtils.GetFreeSpace());
            log.Info("Available disk space: " + freeSpaceLabel);

            #endregion

            // Prevents the device screen from dimming or sleeping while the app runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Cached for UpdateUIScale and the ScreenAppeared handler, which both dereference it.
            canvasScaler = GetComponent<MyCanvasScaler>();

            // Must be assigned before ShowDashboard or ShowLogin below, because both clear the
            // stack and push onto it.
            screensController = AddController<ScreensController>("Screens");
            AddController<FlashMessagesController>("FlashMessages");

            var soundsGO = new GameObject("Sounds");
            soundsGO.transform.parent = transform;
            soundsGO.AddComponent<SoundsController>();

            var mapGO = new GameObject("Map");
            // The map object is created at the scene root, not under this transform.
            mapGO.AddComponent<RouteMapController>();

            mapGO.layer = 8;

            if (loginManager.IsLogged)
            {
                ShowDashboard();
            }
            else
            {
                ShowLogin();
            }
        }

        void OnDestroy()
        {
            messenger.Unsubscribe(this);
        }

        /// <summary>
        /// Replaces every screen with the dashboard and switches to full screen. Through
        /// SetFullScreen this also reapplies graphics quality and resolution.
        /// </summary>
        public void ShowDashboard()
        {
            screensController.Clear();

            StartCoroutine(UnloadUnusedAssetsInNextFrame());

            // The type arguments list the base type followed by the desktop, mobile and Apple TV
            // variants.
            var dashboardScreen = UIScreen.CreateScreen<DashboardScreenBase, DashboardScreenDesktop, DashboardScreenMobile, DashboardScreenAppleTv>();
            screensController.Push(dashboardScreen);

            SetFullScreen(true);
        }

        private void ShowUpdateScreen()
        {
            var screen = UIRect.Create<UpdateScreen>();
            screensController.Push(screen);
        }

        /// <summary>
        /// The login screen is shown before the login manager ends the session.
        /// </summary>
        public void Logout()
        {
            ShowLogin();

            loginManager.Logout();
        }

        /// <summary>
        /// Any exception during start-up is logged as fatal, and the application quits with exit
        /// code -1.
        /// </summary>
        private void InitBackend()
        {
            try
            {
                MediaCache.CleanUp();

                IoC.Get<PlatformMethods>().Init();
                IoC.Get<ARManager>().Init();
                IoC.Get<RouteVideoManager>().Init();

                var updater = IoC.Get<Updater>();
                // The null-conditional skips the update check when IoC returns no Updater.
                updater?.CheckForUpdate();

                loginManager.LoginLastLoggedUser();
            }
            catch (Exception e)
            {
                SydenorLogger.GetLogger(this).Fatal(e, "Backend init failed: " + PeldaRia.Utils.ExceptionUtils.StrictToString(e));
                Application.Quit(-1);
            }
        }

        /// <summary>
        /// Works like ShowDashboard but leaves full screen.
        /// </summary>
        public void ShowLogin()
        {
            screensController.Clear();

            StartCoroutine(UnloadUnusedAssetsInNextFrame());

            var loginScreen = UIScreen.CreateScreen<LoginScreenBase, LoginScreenDesktop, LoginScreenMobile, LoginScreenAppleTv>();
            screensController.Push(loginScreen);

            SetFullScreen(false);
        }



        /// <summary>
        /// Creates a named child whose RectTransform stretches from anchor (0,0) to (1,1) with a
        /// zero size delta, so it fills this object's rect. The requested component is added last
        /// and returned.
        /// </summary>
        private T AddController<T>(string name) where T : Component
        {
            var controllerGO = new GameObject(name);
            controllerGO.transform.parent = transform;
            controllerGO.transform.localScale = Vector3.one;

            var rectTransform = controllerGO.AddComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(0, 0);
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.sizeDelta = new Vector2(0, 0);

            var controller = controllerGO.AddComponent<T>();
            return controller;
        }

        private void SetFullScreen(bool fullScreen)
        {
            Screen.fullScreen = fullScreen;
            UpdateGraphicsQuality(fullScreen);
        }

        /// <summary>
        /// Reads the stored quality level and applies it to QualitySettings and the crash-report
        /// metadata. It then sets a resolution from GraphicsQuality for that level.
        /// </summary>
        private void UpdateGraphicsQuality(bool fullScreen)
        {
            var appSettings = appSettingsManager.Get();

            var level = appSettings.GraphicsQuality;
            // -1 marks an unset level. It is replaced by Normal and saved, so later calls skip
            // this branch.
            if (level == -1)
            {
                level = GraphicsQuality.Normal;
                appSettingsManager.Change(s => { s.GraphicsQuality = level; }); 
            }

            // The second argument tells Unity to apply expensive changes, such as anti-aliasing,
            // immediately.
            QualitySettings.SetQualityLevel(level, true);

            switch (level)
            {
                case GraphicsQuality.Low:
                    CrashReportHandler.SetUserMetadata("GraphicQuality", "low");
                    break;
                case GraphicsQuality.Normal:
                    CrashReportHandler.SetUserMetadata("GraphicQuality", "normal");
                    break;
                case GraphicsQuality.High:
                    CrashReportHandler.SetUserMetadata("GraphicQuality", "high");
                    break;
            }

            CrashReportHandler.SetUserMetadata("PreferedQuality", appSettings.VideoQuality.ToString());


            var resolution = GraphicsQuality.GetScreenResolution(level);
            Screen.SetResolution(resolution.x, resolution.y, fullScreen);
        }

        /// <summary>
        /// Only the top screen's orientation and ScreenScale matter. If the top screen is not a
        /// BaseScreen, the scaler is left unchanged.
        /// </summary>
        private void UpdateUIScale()
        {
            var screen = screensController.Top as BaseScreen;
            if (screen == null)
            {
                return;
            }

            var v = canvasScaler.referenceResolution;
            var defaultHeight = screen.Orientation == ScreenOrientation.Portrait ? UIUtils.PortraitHeight : UIUtils.DefaultHeight;
            // Example: on desktop in landscape the default height is 576, so ScreenScale 1.2 gives
            // a reference height of 480, while ScreenScale 1 keeps 576.
            v.y = defaultHeight / screen.ScreenScale;
            canvasScaler.referenceResolution = v;
        }

        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
        {
            var appSettings = appSettingsManager.Get();
            CrashReportHandler.SetUserMetadata("PreferedQuality", appSettings.VideoQuality.ToString());
        }

        void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message)
        {
            // An unsupported client is logged out whichever user the message names.
            if (message.InvalidClient)
            {
                Analytics.CustomEvent("NotSupportedClient");

                Logout();
                FlashMessageFactory
                    .CreateError(Other.Get("loginInvalidAppVersion"), location: FlashMessageLocation.Bottom, timeout: 6f)
                    .Show();
            }
            else
            {
                Analytics.CustomEvent("ApiLogout");

                // A forced logout for a different user id is ignored, although the analytics event
                // above has already been sent.
                if (loginManager.LoggedUserId != message.UserId)
                {
                    return;
                }

                Logout();
                FlashMessageFactory
                    .CreateError(Other.Get("apiForceLogout"), location: FlashMessageLocation.Bottom, timeout: 6f)
                    .Show();
            }
        }

        void IHandle<GraphicsQualityChangedMessage>.Handle(GraphicsQualityChangedMessage message)
        {
            // Reuses the current window mode, so only quality and resolution change.
            UpdateGraphicsQuality(Screen.fullScreen);
        }

        void IHandle<UIScaleChangedMessage>.Handle(UIScaleChangedMessage message)
        {
            UpdateUIScale();
        }

        void IHandle<UpdateAvailableMessage>.Handle(UpdateAvailableMessage message)
        {
            FlashMessageFactory
                .CreateActionMessage($"{General.Get("updateAvailableMessage")} ({message.UpdateInfo.Version})", General.Get("updateButton"), ShowUpdateScreen, timeout: 30f)
                .Show();
        }

        void IHandle<ServerTimeSynchronizedMessage>.Handle(ServerTimeSynchronizedMessage message)
        {
            // Example: an offset of -60 or +56 minutes triggers the warning, while 55 or less in
            // either direction does not.
            if (Math.Abs(message.Offset.TotalMinutes) > 55)
            {
                FlashMessageFactory
                    .CreateWarning("Your system time or time zone is set incorrectly")
                    .Show();
            }
        }

        void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message)
        {
            UpdateUIScale();
            // Makes the scaler apply the new reference resolution right away.
            canvasScaler.ForceUpdate();

            // When the message says the screen was not pushed, assets are unloaded at once rather
            // than one frame later.
            if (!message.Pushed)
                Resources.UnloadUnusedAssets();
        }

        private IEnumerator UnloadUnusedAssetsInNextFrame()
        {
            // Resumes one frame later; objects destroyed during this frame are gone by then, so
            // their assets can be unloaded.
            yield return null;
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Static sizing helpers: reference heights per platform and orientation, a global scale
    /// factor, avatar URLs and aspect-fill image sizing.
    /// </summary>
    public static class UIUtils
    {
        public enum ScreenOrientation
        {
            Portrait = 0,
            Landscape = 1
        }

        public static float DefaultHeight => ScreenHeight(ScreenOrientation.Landscape);
        public static float PortraitHeight => ScreenHeight(ScreenOrientation.Portrait);
        /// <summary>
        /// Desktop uses 576 in landscape and 768 in portrait; every other platform uses 768 and
        /// 1024.
        /// </summary>
        public static float ScreenHeight(ScreenOrientation orientation)
        {
            if (UIScreen.Platform() == UIScreen.PlatformType.Desktop)
            {
                return orientation == ScreenOrientation.Landscape ? 576 : 768;
            }
            else
            {
                return orientation == ScreenOrientation.Landscape ? 768 : 1024;
            }
        }

        public static float GetScale(float globalUIScale = 1f)
        {
            // Example: a 1080-pixel-tall desktop screen gives 1080 / 576 = 1.875, which is then
            // multiplied by globalUIScale.
            return Screen.height / DefaultHeight * globalUIScale;
        }

        public static string GetAvatarUrl(int userId)
        {
            // Builds the URL from the configured CDN base and the user id alone; nothing checks
            // that the file exists.
            return $"{AppConfig.AvatarCdnUrl}/useravatar/{userId}/avatar_mobile.jpg";
        }

        /// <summary>
        /// Sizes the image to cover the target box while keeping its aspect ratio, so one side
        /// matches the target and the other overflows. Example: a 1600x900 texture (ratio 1.78) in
        /// a 400x400 box gives 711x400, and a 900x1600 texture gives 400x711.
        /// </summary>
        public static void SetImageSizeToFill(UIRawImage image, float targetWidth, float targetHeight)
        {
            var imageRatio = image.Texture.width / (float)image.Texture.height;
            var targetRatio = targetWidth / targetHeight;

            if (imageRatio > targetRatio)
            {
                image.Size = new Vector2(targetHeight * imageRatio, targetHeight);
            }
            else
            {
                image.Size = new Vector2(targetWidth, targetWidth / imageRatio);
            }
        }
    }
}
