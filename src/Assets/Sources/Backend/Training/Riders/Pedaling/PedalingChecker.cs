/*
 * Turns device power readings into a debounced pedaling flag. CheckPedaling must be called
 * repeatedly, and PedalingChangedAction fires only when the flag flips.
 */
using System;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Training.Riders.Pedaling
{
    public class PedalingChecker
    {
        //number of seconds for changing pedaling status

        private const double ChangeInterval = 5;

        private BikeDeviceSet deviceSet;

        /// <summary>
        /// Starts 10 s in the past, so early checks without power report not pedaling.
        /// </summary>
        public DateTime LastPedaling { get; private set; } = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(10));

        /// <summary>
        /// MinValue lets the first valid positive power reading switch pedaling on at once.
        /// </summary>
        private DateTime lastNotPedaling = DateTime.MinValue;

        public Action<bool> PedalingChangedAction { get; set; }

        private bool isPedaling;

        public PedalingChecker(BikeDeviceSet deviceSet)
        {
            this.deviceSet = deviceSet;
        }

        public bool IsPedaling
        {
            get { return isPedaling; }
            set
            {
                if (value == isPedaling)
                    return;

                isPedaling = value;

                PedalingChangedAction?.Invoke(isPedaling);
            }
        }

        /// <summary>
        /// A bad reading keeps or sets the flag true only while the last good reading is at most 5
        /// s old. A good reading keeps the flag true, or sets it once the last bad reading is more
        /// than 5 s old, so any zero sample restarts that wait.
        /// </summary>
        public void CheckPedaling()
        {
            var powerSample = deviceSet.CurrentValue(SydenorAttribute.Power);

            if (powerSample == null || powerSample.Value <= 0 || !TrainingSampleValidator.IsValid(powerSample))
            {
                lastNotPedaling = DateTime.UtcNow;
                IsPedaling = lastNotPedaling <= LastPedaling.AddSeconds(ChangeInterval);
            }
            else
            {
                LastPedaling = DateTime.UtcNow;
                IsPedaling = IsPedaling || LastPedaling > lastNotPedaling.AddSeconds(ChangeInterval);
            }
        }
    }
}
