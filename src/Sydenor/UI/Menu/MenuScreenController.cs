/*
 * Carries out the main menu tile actions. Each Show method creates the target screen, pushes it
 * onto the screen stack over the menu and increments the matching analytics counter. Logout and
 * Exit count, then send analytics before handing off, since the menu does not stay around after
 * either action.
 */
using Sydenor.Backend;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Menu.Activity;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using PeldaRia.Scripts.Utils;
using Sydenor.UI.Video;

namespace Sydenor.UI.Menu
{
    public class MenuScreenController : MenuScreenControllerBase
    {
        #region MonoBehaviour  
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("dashboard_menu");
        }

        #endregion

        #region Public 
        public void ShowSensors()
        {
            var sensorsScreen = PairedDevicesScreenBase.CreateScreen();
            ScreensController.Push(sensorsScreen);
            Analytics.SensorsCount();
        }

        public void ShowInrideSettings()
        {
            var settingsScreen = SettingsScreenBase.CreateScreen();
            ScreensController.Push(settingsScreen);
            Analytics.InRideSettngsCount();
        }

        public void ShowVideo()
        {
            var videos = VideoManagerScreenBase.CreateScreen();
            ScreensController.Push(videos);

            Analytics.VideoCount();
        }

        public void ShowLastActivities()
        {
            // Picks the screen variant through CreateScreen, which takes a base type and three
            // concrete types.
            var recentRides = UIScreen.CreateScreen<LastActivitiesScreenBase, LastActivitiesScreenDesktop, LastActivitiesScreenMobile, LastActivitiesScreenAppleTv>();
            ScreensController.Push(recentRides);

            Analytics.LastActivitesCount();
        }

        public void ShowAbout()
        {
            // The fourth type argument repeats the desktop About screen, where ShowLastActivities
            // passes its own distinct fourth type.
            var about = UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenDesktop>();
            ScreensController.Push(about);

            Analytics.AboutCount();
        }

        public void Logout()
        {
            Analytics.LogoutCount();
            Analytics.Send();
            // Logout goes to the UIController found among this component's parents.
            GetComponentInParent<UIController>().Logout();
        }

        public void Exit()
        {
            Analytics.ExitCount();
            Analytics.Send();
            ApplicationUtils.Quit();
        }
        #endregion
    }
}
