/*
 * Feeds the live values panel. Awake resolves BikeManager and IUserManager through IoC and calls
 * SubscribeEvents. Start finds the view and applies the settings, the state and the UI scale.
 * Whenever more than half a second has passed, Update refreshes the connect overlay, the units and
 * the power unit. It then pushes each attribute, read from Rider when one is set and otherwise
 * from the bike manager. A settings message changes the power display mode, and a scale message
 * reapplies the scale.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesViewController : ViewController, IHandle<UserSettingsChangedMessage>, IHandle<UIScaleChangedMessage>
    {
        /// <summary>
        /// When null, values come from the local bike manager; when set, they come from this rider.
        /// </summary>
        public RealRider Rider { get; set; }

        private PowerUnit powerDisplayMode;
        private BikeManager bikeManager;
        private IUserManager userManager;
        private CurrentValuesView view;

        protected override void Awake()
        {
            base.Awake();
            
            bikeManager = IoC.Get<BikeManager>();
            userManager = IoC.Get<IUserManager>();
            
            SubscribeEvents();
        }

        protected override void Start()
        {
            base.Start();
            // The view is looked up in Start, so every update path here needs it to be on the same
            // object.
            view = GetComponent<CurrentValuesView>();
            UpdateUserSettings(userManager.GetSettings());
            UpdateState();
            UpdateScale();
        }

        /// <summary>
        /// Starts at default(TimeSpan) and is reset after each refresh.
        /// </summary>
        private TimeSpan updateValueTimestamp;
        protected void Update()
        {
            // Refreshes at most about twice a second instead of every frame.
            if (Clock.SecondsSince(updateValueTimestamp) > 0.5)
            {
                UpdateState();
                UpdateValue(UiSydenorAttribute.Power);
                UpdateValue(UiSydenorAttribute.PowerZone);
                UpdateValue(UiSydenorAttribute.Speed);
                UpdateValue(UiSydenorAttribute.Cadence);
                UpdateValue(UiSydenorAttribute.HeartRate);
                UpdateValue(UiSydenorAttribute.HeartRateZone);

                // Only one of Ftp and WKG is pushed, because both share one label in the view.
                if (powerDisplayMode == PowerUnit.Ftp)
                    UpdateValue(UiSydenorAttribute.Ftp);
                else
                    UpdateValue(UiSydenorAttribute.WKG);
                
                updateValueTimestamp = Clock.Now;
            }
        }
        
        protected void UpdateUserSettings(UserSettingsData settingsData)
        {
            // Only stored here. The view receives it at the next refresh, through UpdateState.
            powerDisplayMode = settingsData.PowerUnit;
        }

        private void UpdateState()
        {
            // The connect overlay shows while the bike manager has no Power device.
            view.ShowConnectButton(bikeManager.GetDevice(DeviceSourceType.Power) == null);
            view.SetUnits(userManager.GetUser().UnitSystem);
            view.SetPowerUnit(powerDisplayMode);
        }

        private void UpdateValue(UiSydenorAttribute attribute)
        {
            var user = userManager.GetUser();
            var support = false;
            
            var value = Rider == null
                ? bikeManager.GetCurrentValue(attribute, out support, user)
                : Rider.GetCurrentValue(attribute, out support, user);

            view.UpdateValue(attribute, value, support);
        }

        private void UpdateScale()
        {
            // Inside a TrainingScreenBase parent the scale stays 1; elsewhere the user's UIScale
            // setting applies.
            var scale = GetComponentInParent<TrainingScreenBase>() == null ? userManager.GetSettings().UIScale : 1;
            view.SetScaleXY(scale);
        }

        public void Handle(UserSettingsChangedMessage message) => UpdateUserSettings(message.Data);
        /// <summary>
        /// The message content is unused; UpdateScale reads the settings again.
        /// </summary>
        public void Handle(UIScaleChangedMessage message) => UpdateScale();
    }
}
