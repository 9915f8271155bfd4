/*
 * Gets the user manager and the app settings manager through IoC in Awake. In Start it fills
 * SettingsViewBase through LoadData and then invokes NavigationInit. Every Update method and the
 * UiScaleIndex setter write through ChangeUserSettingsIf or ChangeAppSettingsIf. These skip the
 * write while the view is loading and when the value is unchanged. Only a real change is reported
 * to Analytics, and changes of UI scale, graphics quality and video quality are also published on
 * messenger. Index-based setters map the view's index back to a value through the same arrays
 * LoadData used for the items, so item order and those arrays must stay matched.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Menu.Settings {
    // Fills the settings view from the user's settings (IUserManager) and the application's settings
    // (AppSettingsManager), saves each change the user makes and announces the ones other parts apply.
    public class SettingsViewController : ViewController {
        /// <summary>
        /// LoadData selects the PowerUnit's int value, so these items must follow the enum's order.
        /// </summary>
        private static readonly string[] PowerUnitItems = { "W/kg", "% FTP" };
        /// <summary>
        /// Selected by the RiderCameraDistance int value in LoadData, so the order must match the
        /// enum.
        /// </summary>
        private static readonly string[] RiderCameraDistanceItems = { "First Person", "Near", "Far" };
        /// <summary>
        /// The stored level is used directly as the index, clamped in LoadData to 0 through
        /// GraphicsQuality.High.
        /// </summary>
        private static readonly string[] GraphicsQualityItems = { "Low", "Normal", "High" };

        public SettingsScreenAnalytics Analytics { get; } = new SettingsScreenAnalytics();
        public SettingsScreenController ScreenController { get; set; }
        public Action NavigationInit;

        /// <summary>
        /// Each scale is shown as a percent: 1.25 gives "125 %".
        /// </summary>
        public string[] UIScaleItems => UserSettingsData.UiScaleValues.Select(Percent).ToArray();

        public int UiScaleIndex {
            // A stored scale that isn't in UiScaleValues maps to index 0 instead of -1.
            get => Math.Max(0, Array.IndexOf(UserSettingsData.UiScaleValues, userManager.GetSettings().UIScale));
            set {
                // The index goes straight into UiScaleValues; no range check is made here.
                var scale = UserSettingsData.UiScaleValues[value];
                if (!ChangeUserSettingsIf(s => s.UIScale != scale, s => s.UIScale = scale)) {
                    return;
                }
                Analytics.UpdateUIScale(value);
                // Published only when the scale really changed.
                messenger.PublishOnUIThread(new UIScaleChangedMessage());
            }
        }

        private IUserManager userManager;
        private AppSettingsManager appSettingsManager;
        private SettingsViewBase view;
        private int[] videoQualities;
        private bool loading;

        protected override void Awake() {
            base.Awake();
            userManager = IoC.Get<IUserManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
        }

        protected override void Start() {
            base.Start();
            view = GetComponent<SettingsViewBase>();
            LoadData();
            NavigationInit?.Invoke();
        }

        public void UpdatePowerUnit(PowerUnit unit) {
            if (ChangeUserSettingsIf(s => s.PowerUnit != unit, s => s.PowerUnit = unit)) {
                Analytics.UpdatePowerUnit(unit);
            }
        }

        public void UpdateAutoPause(bool enabled) {
            if (ChangeUserSettingsIf(s => s.RouteAutoPause != enabled, s => s.RouteAutoPause = enabled)) {
                Analytics.UpdateAutoPause(enabled);
            }
        }

        public void UpdateRiderCameraDistance(RiderCameraDistance distance) {
            if (ChangeUserSettingsIf(s => s.RiderCameraDistance != distance, s => s.RiderCameraDistance = distance)) {
                Analytics.UpdateRiderCameraDistance(distance);
            }
        }

        public void UpdateRealityLevel(int index) {
            // Same array that LoadData turns into the items, so the index maps back to the shown
            // level.
            var level = UserSettingsData.RealityLevels[index];
            if (ChangeUserSettingsIf(s => s.RealityLevel != level, s => s.RealityLevel = level)) {
                Analytics.UpdateRealityLevel(index);
            }
        }

        public void UpdateEnableWarmUp(bool enabled) {
            // Warm-up and cool-down changes are saved but not reported to Analytics.
            ChangeUserSettingsIf(s => s.WarmUpEnabled != enabled, s => s.WarmUpEnabled = enabled);
        }

        public void UpdateEnableCoolDown(bool enabled) {
            ChangeUserSettingsIf(s => s.CoolDownEnabled != enabled, s => s.CoolDownEnabled = enabled);
        }

        public void UpdateGraphicsQuality(int level) {
            if (ChangeAppSettingsIf(s => s.GraphicsQuality != level, s => s.GraphicsQuality = level)) {
                Analytics.UpdateGraphicsQuality(level);
                messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(level));
            }
        }

        public void UpdateVideoQuality(int index) {
            // videoQualities is filled by LoadData, so this index is only meaningful after Start.
            var quality = videoQualities[index];
            if (ChangeAppSettingsIf(s => s.VideoQuality != quality, s => s.VideoQuality = quality)) {
                Analytics.UpdateVideoQuality(index);
                messenger.PublishOnUIThread(new VideoQualityChangedMessage(quality));
            }
        }

        public void UpdateEnableSounds(bool enabled) {
            if (ChangeAppSettingsIf(s => s.SoundsEnabled != enabled, s => s.SoundsEnabled = enabled)) {
                Analytics.UpdateSounds(enabled);
            }
        }

        private void LoadData() {
            // While this flag is set, any Update call caused by filling the controls is dropped by
            // the two ChangeXIf helpers, so loading neither saves nor reports anything.
            loading = true;
            var settings = userManager.GetSettings();
            var appSettings = appSettingsManager.Get();

            view.SetPowerUnitItems(PowerUnitItems);
            view.SetPowerUnitSelectedItem((int) settings.PowerUnit);
            view.SetRouteAutopause(settings.RouteAutoPause);
            view.SetRiderCameraDistanceItems(RiderCameraDistanceItems);
            view.SetRiderCameraDistanceSelectedItem((int) settings.RiderCameraDistance);
            view.SetGraphicsQualityItems(GraphicsQualityItems);
            // Keeps the selection inside the three items: a stored 5 selects High and -1 selects
            // 0.
            view.SetGraphicsQualitySelectedItem(Math.Max(0, Math.Min(appSettings.GraphicsQuality, GraphicsQuality.High)));

            videoQualities = RouteVideoData.StreamingQualities();
            view.SetVideoQualityItems(videoQualities.Select(q => string.Format(I18n.Other.Get("videoManagerQualityFormat"), q)).ToArray());
            var videoQuality = Array.IndexOf(videoQualities, appSettings.VideoQuality);
            // A stored quality missing from the streaming list selects the default quality's entry
            // instead.
            view.SetVideoQualitySelectedItem(videoQuality >= 0 ? videoQuality : Array.IndexOf(videoQualities, AppSettingsData.DefaultVideoQuality));

            view.SetEnableWarmUp(settings.WarmUpEnabled);
            view.SetEnableCoolDown(settings.CoolDownEnabled);
            view.SetEnableSounds(appSettings.SoundsEnabled);

            view.SetRealityLevelItems(UserSettingsData.RealityLevels.Select(Percent).ToArray());
            view.SetRealityLevelSelectedItem(Math.Max(0, Array.IndexOf(UserSettingsData.RealityLevels, settings.RealityLevel)));
            // A race is ridden at the route's real slopes.
            view.SetRealityLevelEnabled(!settings.RaceMode);
            // Cleared only at the end, after every control has its value.
            loading = false;
        }

        // Saves a change of the user's settings unless the view is being filled or nothing changes.
        private bool ChangeUserSettingsIf(Func<UserSettingsData, bool> differs, Action<UserSettingsData> change) {
            // False tells the caller nothing was saved, so it skips analytics and messages.
            if (loading || !differs(userManager.GetSettings())) {
                return false;
            }
            // The condition given to ChangeSettingsIf always returns true, because the difference
            // was checked above.
            userManager.ChangeSettingsIf(s => {
                change(s);
                return true;
            });
            return true;
        }

        private bool ChangeAppSettingsIf(Func<AppSettingsData, bool> differs, Action<AppSettingsData> change) {
            if (loading || !differs(appSettingsManager.Get())) {
                return false;
            }
            // The same checks as for user settings apply; the change delegate is handed to the
            // manager as is.
            appSettingsManager.Change(change);
            return true;
        }

        /// <summary>
        /// Rounds to whole percent: 0.9 gives "90 %".
        /// </summary>
        private static string Percent(float value) => Math.Round(value * 100) + " %";
    }
}
