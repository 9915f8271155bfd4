/*
 * Sends a target power or slope to a connected device for the debug screen and reports the values
 * back to it. SetDevice must be called once before Start. Start closes the screen if the device is
 * missing or not connected, and otherwise creates a ResistanceController and sends the first 100 W
 * target. Update refreshes the labels every frame and sends the target again at most once a
 * second, in whichever mode was last chosen. AddPower and AddSlope change the targets and select
 * the mode.
 */
using System;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using UnityEngine;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    public class DebugScreenController : BaseScreenController
    {
        private DebugScreen screen;

        private Backend.Device.BaseDevice device;
        private ResistanceController resistanceController;

        /// <summary>
        /// Starts in power mode at 100 W with a slope of 0.
        /// </summary>
        private int targetPower = 100;
        private bool powerMode = true;
        private double targetSlope = 0.0;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("device_debug");
        }

        protected override void Start()
        {
            base.Start();
            
            screen = GetComponent<DebugScreen>();

            if (device == null || !device.IsConnected)
            {
                log.Warn("Device not set or not connected, exiting Calibration screen");
                screen.Close();
                return;
            }

            // Not reached when Start closes the screen, so the controller stays null in that case.
            resistanceController = new ResistanceController(device);

            // The timestamp is set only on success; otherwise it stays at 0, and Update resends
            // once Time.time passes one second.
            if (resistanceController.SetTargetPower(targetPower))
            {
                resistanceSetAttemptTimestamp = Time.time;
            }
            
            UpdatePriorities();
        }

        private void UpdatePriorities()
        {
            // Says "default" when AppConfig holds no custom list, then lists the priority
            // identifiers one per line.
            screen.SetPriorities(
                $"Controllable priorities ({(AppConfig.BleControllablePriorities.IsNullOrEmpty() ? "default" : "custom")}):\n" +
                $"{string.Join("\n", BleApiPriorities.ControllablePriorities.Select(guid => guid.ToLogString()))}");
        }

        private float resistanceSetAttemptTimestamp;
        protected void Update()
        {
            // With no device or no reading, the label shows just " W".
            screen.SetCurrentPower($"{device?.CurrentValue(SydenorAttribute.Power)?.Value} W");
            screen.SetTargetPower($"{targetPower} W");
            // The slope fraction is shown as a percentage; 0.025 becomes "2.5%" and 0 becomes
            // "0%".
            screen.SetTargetSlope($"{targetSlope * 100.0:#0.#}%");

            // Resends in the current mode once more than one second has passed since the last
            // send.
            if (Time.time - resistanceSetAttemptTimestamp > 1.0)
            {
                if (powerMode)
                {
                    resistanceController.SetTargetPower(targetPower);
                }
                else
                {
                    resistanceController.SetTargetSlope(targetSlope);
                }

                resistanceSetAttemptTimestamp = Time.time;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException on a second call and ArgumentException on null.
        /// </summary>
        public void SetDevice(Backend.Device.BaseDevice baseDevice)
        {
            if (device != null)
            {
                throw new InvalidOperationException("Device can be set just once");
            }
            
            device = baseDevice ?? throw new ArgumentException("Device cannot be null");
        }

        /// <summary>
        /// Has no bounds; five clicks on -10 W from 100 give 50 W.
        /// </summary>
        public void AddPower(int increment)
        {
            targetPower += increment;
            powerMode = true;
        }
        
        /// <summary>
        /// The fraction grows with no bounds; slope mode replaces power mode until AddPower is
        /// called.
        /// </summary>
        public void AddSlope(double increment)
        {
            targetSlope += increment;
            powerMode = false;
        }
    }
}
