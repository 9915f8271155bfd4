/*
 * Runs the keep-speed warm-up. On each timer tick during WarmUp it checks that a valid speed
 * sample lies within RequiredSpeedMin..RequiredSpeedMax. timestamp holds the moment the speed
 * entered that range and is cleared as soon as the speed leaves it or becomes invalid. Once the
 * speed has stayed in range for RequiredTime, Status moves to Initializing. TimeToFinishKeepSpeed
 * reads the same timestamp to report the time remaining.
 */
using System;

using AiUnity.NLog.Core;

using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Settings;

using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Calibration
{
    public class KeepSpeedCalibrationController : BaseCalibrationController
    {
        #region Private variables ------------------------------------------------------

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly bool debug = AppConfig.DebugBleAdapter;

        private TimeSpan? timestamp;

        public KeepSpeedCalibrationController(BaseDevice device) : base(device, RollDownCalibrationType.KeepSpeed)
        {
        }

        #endregion

        #region Public methods ---------------------------------------------------------

        public KeepSpeedCalibrationParameters Parameters { get; private set; }

        protected override void TimerCallback(object state)
        {
            // Ticks in any other status do nothing, so the timestamp is neither started nor
            // cleared outside WarmUp.
            if (Status != RollDownCalibrationStatus.WarmUp)
                return;

            TrainingSample speed = Device.CurrentValue(SydenorAttribute.Speed);

            // Both range bounds are inclusive. A missing or invalid sample resets the countdown
            // exactly as an out-of-range speed does.
            if (speed == null || !speed.IsValid() || !(Parameters.RequiredSpeedMin <= speed.Value && speed.Value <= Parameters.RequiredSpeedMax))
            {
                timestamp = null;
                return;
            }

            // The first in-range tick only records the start time, so the transition can happen no
            // earlier than a later tick.
            if (timestamp == null)
            {
                timestamp = Clock.Now;
                return;
            }

            // Example: RequiredTime is 5 s and the speed enters range at 10 s. Status changes on
            // the first tick at or after 15 s, provided no tick in between reset the timestamp.
            if (Clock.Now - timestamp >= Parameters.RequiredTime)
            {
                Status = RollDownCalibrationStatus.Initializing;
            }
        }

        public TimeSpan TimeToFinishKeepSpeed
        {
            get
            {
                if (timestamp == null)
                {
                    // Before the speed has entered range, the full RequiredTime is reported.
                    return Parameters.RequiredTime;
                }

                // Example: RequiredTime is 10 s. After 3 s in range this gives 7 s. After 12 s it
                // gives -2 s, which is clamped to zero below.
                TimeSpan delta = Parameters.RequiredTime - (Clock.Now - timestamp.Value);

                return delta > TimeSpan.Zero ? delta : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Returns false and leaves Status unchanged.
        /// </summary>
        public override bool StartCalibration()
        {
            return false;
        }

        public override bool StopCalibration()
        {
            return false;
        }

        #endregion
    }
}
