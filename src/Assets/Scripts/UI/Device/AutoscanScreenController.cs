/*
 * Runs the automatic device scan when its screen starts and then either starts training or opens
 * the paired-devices screen. Start creates an AutoscanController2 only when the device adapter is
 * on, and passes it AutoscanCompleted as the completion callback. If the adapter is off, Start
 * calls that callback at once. Update copies the scan progress into the screen every frame while a
 * scan exists. AutoscanCompleted sends analytics about the devices found and picks the next screen
 * from them. StartTrainingAction must be assigned before the scan completes for auto-start to be
 * possible.
 */
using System;
using System.Linq;
using Assets.Scripts.UI.Device;
using AiUnity.Common.Attributes.Obfuscation;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Sits beside an AutoscanScreen on the same object; Start looks that screen up with
    /// GetComponent.
    /// </summary>
    public class AutoscanScreenController : BaseScreenController
    {
        private AutoscanScreen screen;
        private AutoscanController2 scanController;
        private BikeManager bikeManager;
        /// <summary>
        /// Collects one record per completed scan; AutoscanCompleted fills it and sends it.
        /// </summary>
        private readonly AutoSetupAnalytics analytics = new AutoSetupAnalytics();

        public Action StartTrainingAction { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("auto_scan");
            
            bikeManager = IoC.Get<BikeManager>();

            this.AddComponent<DeviceAdapterStatusController>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<AutoscanScreen>();
            // Closing the screen cancels a running scan; the null check covers the case where the
            // adapter was off and no scan was created.
            screen.CloseAction = () => { scanController?.Cancel(); };

            if (bikeManager.DeviceAdapter.State == DeviceAdapterState.On)
            {
                scanController = new AutoscanController2(AutoscanCompleted);
            }
            else
            {
                // With the adapter off there is nothing to scan, so the current device set is
                // judged as it stands.
                AutoscanCompleted();
            }
        }

        protected void Update()
        {
            if (scanController != null)
            {
                screen.SetProgress(scanController.Progress);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The scan controller is disposed only here, so it lives as long as this component.
            scanController?.Dispose();
        }

        private void StartTraining()
        {
            screen.Close();
            
            StartTrainingAction();
        }

        /// <summary>
        /// Called once per screen, either from the scan or straight from Start. Every call reports
        /// all five device figures and sends them.
        /// </summary>
        private void AutoscanCompleted()
        {
            analytics.SourcesCount(bikeManager.DeviceSet.SourceDevices.Count());
            analytics.Power(bikeManager.DeviceSet.PowerSource != null);
            analytics.Cadence(bikeManager.DeviceSet.CadenceSource != null);
            analytics.Resistance(bikeManager.DeviceSet.ResistanceController != null);
            analytics.HeartRate(bikeManager.DeviceSet.HeartRateSource != null);
            
            // Auto-start needs a power source, a resistance controller and a start action. For
            // example, a set with power and heart rate but no resistance controller goes to the
            // paired-devices screen.
            if (bikeManager.DeviceSet.PowerSource != null && bikeManager.DeviceSet.ResistanceController != null && StartTrainingAction != null)
            {
                analytics.AutoStart(AutoSetupAnalytics.AutoStartType.Success);
                StartTraining();
            }
            else
            {
                // Fail means a start action was set but the devices were not enough; None means no
                // start action was set at all.
                analytics.AutoStart(StartTrainingAction != null ? AutoSetupAnalytics.AutoStartType.Fail : AutoSetupAnalytics.AutoStartType.None);
                NavigatePairedDevicesScreen();
            }

            analytics.Send();
        }

        public override void OnClose()
        {
            base.OnClose();
            
            // Refreshes the crash report data after the screen closes.
            bikeManager.UpdateCrashReports();
        }

        private void NavigatePairedDevicesScreen()
        {
            screen.Close();
            ScreensController.Push(PairedDevicesScreenBase.CreateScreen());
        }
    }
}
