/*
 * Backs the training menu. It holds the Action callbacks that the menu buttons fire, sets which
 * buttons are interactable, and opens sensor or settings screens by pushing them on
 * ScreensController. During Awake it finds its MenuScreen on the same GameObject.
 */
namespace Sydenor.UI.Training.Menu
{
    using System;
    using Sydenor.UI.Device;
    using UnityEngine;

    public class MenuScreenController : Sydenor.UI.Menu.MenuScreenControllerBase
    {
        private MenuScreen screen;

        public Action EndRideAction { get; set; }

        public Action MapAction { get; set; }

        public Action VideoAction { get; set; }

        public Action StatisticsAction { get; set; }

        /// <summary>
        /// Only MenuScreenMobile's lap button fires this action.
        /// </summary>
        public Action LapAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            this.SetCrashHandlerScreenName("training_menu");

            // MenuScreen adds this component in its own Awake, so the MenuScreen is already on the
            // GameObject when this lookup runs.
            screen = GetComponent<MenuScreen>();
        }

        /// <summary>
        /// The video, map, statistics, settings and end-ride flags are inverted into
        /// Button.interactable, so calling with no arguments makes those five clickable again. Call
        /// it only after the screen's Initialize has created the buttons.
        /// </summary>
        public void SetDisabledButtons(
            bool videoDisabled = false,
            bool mapDisabled = false,
            bool statisticsDisabled = false,
            bool findRiderDisabled = false,
            bool settingsDisabled = false,
            bool endRideDisabled = false)
        {
            screen.Video.Button.ButtonComponent.interactable = !videoDisabled;
            screen.Map.Button.ButtonComponent.interactable = !mapDisabled;
            screen.Statistics.Button.ButtonComponent.interactable = !statisticsDisabled;
            screen.FindRider.Button.ButtonComponent.interactable = false;
            screen.Settings.Button.ButtonComponent.interactable = !settingsDisabled;
            screen.EndRide.Button.ButtonComponent.interactable = !endRideDisabled;
        }


        public void ShowStatistics()
        {
            Debug.Log("Show statistics");
        }

        public void ShowFindRider()
        {
            Debug.Log("Show find rider");
        }

        public void ShowSensorSettings()
        {
            // Creates a fresh paired-devices screen on each call and pushes it.
            var screen = Sydenor.UI.Device.PairedDevicesScreenBase.CreateScreen();
            ScreensController.Push(screen);
        }

        public void ShowSettings()
        {
            // Creates a fresh settings screen on each call and pushes it.
            Sydenor.UI.Menu.Settings.SettingsScreenBase screen = Sydenor.UI.Menu.Settings.SettingsScreenBase.CreateScreen();
            ScreensController.Push(screen);
        }
    }
}
