/*
 * In-ride menu screen that fills the base's two button rows with seven MenuButtonViews and links
 * them for directional focus. Awake attaches a MenuScreenController as Controller. Initialize then
 * builds each button with a localized label and an icon from Resources. Each click is bound either
 * to a lambda that closes the menu and runs one of the controller's Action properties, or directly
 * to a controller method. CreateNavigationMap links focus between the buttons and the title's
 * close button.
 */
namespace Sydenor.UI.Training.Menu
{
    using Sydenor.UI.Training.Extensions;
    using PeldaRia.UI;
    using UnityEngine;
    using UnityEngine.UI;
    using Node = Common.Navigation.UINavigation.Node;
    using Color = UnityEngine.Color;
    using Component = UnityEngine.Component;

    public abstract class MenuScreen : Sydenor.UI.Menu.MenuScreenBase
    {
        protected const string iconsPathFormat = "Images/Icons/{0}";
        private const string iconEndRide = "menu-end-ride";
        private const string iconSettings = "menu-inride-settings";
        private const string iconFindRider = "menu-find-rider";
        private const string iconStatistics = "menu-statistics";
        private const string iconMap = "menu-map";
        private const string iconVideo = "menu-video";
        private const string iconSensors = "menu-sensors";
        public Sydenor.UI.Menu.MenuButtonView EndRide { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView Settings { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView FindRider { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView Statistics { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView Map { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView Video { get; private set; }

        public Sydenor.UI.Menu.MenuButtonView Sensors { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller must exist before Initialize runs, because Initialize casts
            // Controller to MenuScreenController and binds its methods immediately.
            Controller = this.AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            Video = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(topRow.transform);
            Video.SetButtonLabel(I18n.Other.Get("menuVideo"));
            Video.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconVideo)));
            // The menu closes before the action runs. The action is read at click time, so it can
            // be set on the controller after Initialize.
            Video.ButtonClickAction = () =>
            {
                Close();
                (Controller as MenuScreenController).VideoAction?.Invoke();
            };

            Map = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(topRow.transform);
            Map.SetButtonLabel(I18n.Other.Get("menuMap"));
            Map.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconMap)));
            Map.ButtonClickAction = () =>
            {
                Close();
                (Controller as MenuScreenController).MapAction?.Invoke();
            };

            Statistics = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(topRow.transform);
            Statistics.SetButtonLabel(I18n.Other.Get("menuStatistics"));
            Statistics.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconStatistics)));
            Statistics.ButtonClickAction = () =>
            {
                Close();
                (Controller as MenuScreenController).StatisticsAction?.Invoke();
            };

            FindRider = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(topRow.transform);
            FindRider.SetButtonLabel(I18n.Other.Get("menuFindRider"));
            FindRider.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconFindRider)));
            // Bound directly to the controller's method, so this click does not close the menu;
            // ShowFindRider only writes a log line.
            FindRider.ButtonClickAction = (Controller as MenuScreenController).ShowFindRider;

            
            Sensors = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(bottomRow.transform);
            Sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
            Sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconSensors)));
            // Sensors and Settings push a new screen through the controller without closing the
            // menu first.
            Sensors.ButtonClickAction = (Controller as MenuScreenController).ShowSensorSettings;

            Settings = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(bottomRow.transform);
            Settings.SetButtonLabel(I18n.Other.Get("menuSettings"));
            Settings.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconSettings)));
            Settings.ButtonClickAction = (Controller as MenuScreenController).ShowSettings;
            
            EndRide = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(bottomRow.transform);
            EndRide.SetButtonLabel(I18n.Other.Get("menuEndRide"));
            EndRide.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconEndRide)));
            EndRide.ButtonClickAction = () =>
            {
                Close();
                (Controller as MenuScreenController).EndRideAction.Invoke();
            };
        }

        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            Node videoButton = Navigation.Add(Video.Button.ButtonComponent);
            Node mapButton = Navigation.Add(Map.Button.ButtonComponent);
            Node statisticsButton = Navigation.Add(Statistics.Button.ButtonComponent);
            Node findRiderButton = Navigation.Add(FindRider.Button.ButtonComponent);
            Node sensorsButton = Navigation.Add(Sensors.Button.ButtonComponent);
            Node settingsButton = Navigation.Add(Settings.Button.ButtonComponent);
            Node endRideButton = Navigation.Add(EndRide.Button.ButtonComponent);
            Node closeButton = Navigation.Add(title.CloseButton.ButtonComponent);

            // Each Set call lists neighbours as left, up, right, down, matching the grid. For
            // example, Video has nothing to its left, the close button above, Map to its right and
            // Sensors below.
            videoButton.Set(null, closeButton, mapButton, sensorsButton);
            mapButton.Set(videoButton, closeButton, statisticsButton, settingsButton);
            // The bottom row has one fewer button, so Statistics and FindRider both move down to
            // EndRide, and FindRider ends the top row on the right.
            statisticsButton.Set(mapButton, closeButton, findRiderButton, endRideButton);
            findRiderButton.Set(statisticsButton, closeButton, null, endRideButton);

            // Bottom-row buttons have no down neighbour and point up to the buttons above them.
            sensorsButton.Set(null, videoButton, settingsButton, null);
            settingsButton.Set(sensorsButton, mapButton, endRideButton, null);
            endRideButton.Set(settingsButton, statisticsButton, null, null);

            // The close button only leads down, to Video.
            closeButton.Set(null, null, null, videoButton);

            // Focus starts on the close button.
            Navigation.Default = closeButton;
        }
    }
}
