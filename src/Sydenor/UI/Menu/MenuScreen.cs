/*
 * Main menu with five tiles in the top row (sensors, in-ride settings, video, last activities,
 * about) and two in the bottom row (logout, exit). Awake installs a MenuScreenController as
 * Controller. Initialize creates each tile with its caption, its icon loaded from Resources and
 * its click action bound to a controller method. CreateNavigationMap then links the tiles and the
 * title's close button into a grid that wraps around, and the base class calls it from Start.
 */
using Sydenor.UI.Menu.Activity;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Menu
{
    public class MenuScreen : MenuScreenBase
    {
        /// <summary>
        /// Expands an icon name into a Resources path; for example, "menu-exit" becomes
        /// "Images/Icons/menu-exit".
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";
        #region Icons
        private const string iconExit = "menu-exit";
        private const string iconLogout = "menu-logout";
        private const string iconAbout = "menu-about";
        private const string iconLastActivities = "menu-last-activities";
        private const string iconVideo = "menu-video";
        private const string iconInRideSettings = "menu-inride-settings";
        private const string iconSensors = "menu-sensors";

        #endregion Icons
        #region Fields

        private MenuButtonView sensors;
        private MenuButtonView inRideSettings;
        private MenuButtonView video;
        private MenuButtonView lastActivities;
        private MenuButtonView about;
        private MenuButtonView logout;
        private MenuButtonView exit;        

        #endregion Fields
        #region UIComponent
        protected override void Awake()
        {
            base.Awake();
            // Must be a MenuScreenController, because Initialize casts Controller to that type to
            // bind each tile's click action.
            Controller = AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            #region Buttons Setup

            sensors = UIRect.Create<MenuButtonView>(topRow.transform);
            // Each button object gets its own name, so the seven tiles are told apart in the scene
            // hierarchy.
            sensors.Button.name = "sensorsButtonView";
            sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
            sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSensors)));
            sensors.ButtonClickAction = (Controller as MenuScreenController).ShowSensors;

            inRideSettings = UIRect.Create<MenuButtonView>(topRow.transform);
            inRideSettings.Button.name = "inRideSettingsButtonView";
            inRideSettings.SetButtonLabel(I18n.Other.Get("menuInRideSettings"));
            inRideSettings.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconInRideSettings)));
            inRideSettings.ButtonClickAction = (Controller as MenuScreenController).ShowInrideSettings;

            video = UIRect.Create<MenuButtonView>(topRow.transform);
            video.Button.name = "videoButtonView";
            video.SetButtonLabel(I18n.Other.Get("menuVideo"));
            video.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            video.ButtonClickAction = (Controller as MenuScreenController).ShowVideo;

            lastActivities = UIRect.Create<MenuButtonView>(topRow.transform);
            lastActivities.Button.name = "lastActivitiesButtonView";
            lastActivities.SetButtonLabel(I18n.Other.Get("menuLastActivities"));
            lastActivities.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLastActivities)));
            lastActivities.ButtonClickAction = (Controller as MenuScreenController).ShowLastActivities;

            about = UIRect.Create<MenuButtonView>(topRow.transform);
            about.Button.name = "aboutButtonView";
            about.SetButtonLabel(I18n.Other.Get("menuAbout"));
            about.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconAbout)));
            about.ButtonClickAction = (Controller as MenuScreenController).ShowAbout;

            logout = UIRect.Create<MenuButtonView>(bottomRow.transform);
            logout.Button.name = "logoutButtonView";
            logout.SetButtonLabel(I18n.Other.Get("menuLogout"));
            logout.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLogout)));
            logout.ButtonClickAction = (Controller as MenuScreenController).Logout;

            exit = UIRect.Create<MenuButtonView>(bottomRow.transform);
            exit.Button.name = "exitButtonView";
            exit.SetButtonLabel(I18n.Other.Get("menuExit"));
            exit.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconExit)));
            exit.ButtonClickAction = (Controller as MenuScreenController).Exit;
            #endregion Buttons Setup
        }

        /// <summary>
        /// The base call clears the map first, so calling this again rebuilds the map instead of
        /// adding duplicate nodes.
        /// </summary>
        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();
            var sensorsNode = Navigation.Add(sensors.Button.ButtonComponent);
            var inRideSettingsNode = Navigation.Add(inRideSettings.Button.ButtonComponent);
            var videoNode = Navigation.Add(video.Button.ButtonComponent);
            var lastActivitiesNode = Navigation.Add(lastActivities.Button.ButtonComponent);
            var aboutNode = Navigation.Add(about.Button.ButtonComponent);
            var logoutNode = Navigation.Add(logout.Button.ButtonComponent);
            var exitNode = Navigation.Add(exit.Button.ButtonComponent);
            var titleNode = Navigation.Add(title.CloseButton.ButtonComponent);

            // Each Set takes four neighbours. For top-row tiles, the first and third link to the
            // previous and next tile in creation order, and the second always points to the close
            // button. The fourth drops to logout for the first three tiles and to exit for the
            // last two. Both ends of the row lead to the close button instead of an empty slot.
            sensorsNode.Set(titleNode, titleNode, inRideSettingsNode, logoutNode);
            inRideSettingsNode.Set(sensorsNode, titleNode, videoNode, logoutNode);
            videoNode.Set(inRideSettingsNode, titleNode, lastActivitiesNode, logoutNode); 
            lastActivitiesNode.Set(videoNode, titleNode, aboutNode, exitNode);
            aboutNode.Set(lastActivitiesNode, titleNode, titleNode, exitNode);

            // The two bottom tiles are each other's first and third neighbours, so moving either
            // way swaps between them. Their second neighbour goes back up to the middle video
            // tile, and they have no fourth.
            logoutNode.Set(exitNode, videoNode, exitNode, null);
            exitNode.Set(logoutNode, videoNode, logoutNode, null);

            // The close button closes the loop: its first and fourth neighbours go to the about
            // tile, and its third goes to the sensors tile.
            titleNode.Set(aboutNode, null, sensorsNode, aboutNode);

            // Focus starts on the close button, which Initialize in the base class also selects.
            Navigation.Default = titleNode;
        }
        #endregion
    }
}
