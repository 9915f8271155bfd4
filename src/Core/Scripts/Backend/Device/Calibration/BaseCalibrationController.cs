/*
 * Base class for calibration controllers. Each controller is bound to one device and one
 * calibration type. A one-second timer feeds ticks to the derived class's TimerCallback. Status
 * starts at NotCalibrated and only derived classes can change it. IsInProgress counts WarmUp,
 * Initializing and InProgress as running. Dispose stops the timer first and then calls
 * StopCalibration.
 */
using System;
using System.Threading;

using AiUnity.NLog.Core;

using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Calibration
{
    public abstract class BaseCalibrationController
    {
        #region Private variables ------------------------------------------------------

        private readonly Timer timer;
        protected abstract void TimerCallback(object state);

        #endregion

        #region Public methods ---------------------------------------------------------

        public RollDownCalibrationStatus Status { get; protected set; } = RollDownCalibrationStatus.NotCalibrated;

        protected BaseCalibrationController(BaseDevice device, RollDownCalibrationType type)
        {
            // A null device is rejected with ArgumentException before the timer is created, so a
            // failed construction leaves no timer running.
            if (device == null)
            {
                throw new ArgumentException("Device can not be null");
            }

            // The due time is zero, so the first tick can arrive on a thread-pool thread before
            // the derived constructor body has run. After that, ticks repeat every second until
            // Dispose.
            timer = new Timer(new TimerCallback(TimerCallback), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            Device = device;
            Type = type;
        }

        public virtual void Dispose()
        {
            this.timer.Dispose();
            this.StopCalibration();
        }

        public BaseDevice Device { get; }
        public RollDownCalibrationType Type { get; }

        /// <summary>
        /// Falls back to 0 when the device has no current speed sample.
        /// </summary>
        public double CalibrationSpeed => Device.CurrentValue(SydenorAttribute.Speed)?.Value ?? 0;
        public bool IsInProgress => Status == RollDownCalibrationStatus.WarmUp || Status == RollDownCalibrationStatus.Initializing || Status == RollDownCalibrationStatus.InProgress;
        public abstract bool StartCalibration();
        public abstract bool StopCalibration();

        #endregion
    }
}
