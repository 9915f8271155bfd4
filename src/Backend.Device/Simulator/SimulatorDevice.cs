/*
 * Simulates a fitness device that reports live samples and answers a few roll-down calibration
 * queries. The constructor seeds one sample per supported attribute, starts a one-second timer
 * after a two-second delay, and fills the hardware data in the background. Each timer tick sets
 * the connection state from InfoPower and the signal strength, then random-walks every attribute
 * from its previous sample within a per-attribute range and records the result. RecordValue is the
 * single write path: it stores the sample in the values map and raises sampleChanged. SendCommand
 * reads calibrationStatus and calibrationParams, and the timer can move the status from InProgress
 * to Success.
 */
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Device.Simulator
{
    public class SimulatorDevice : BaseDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once for the type, so debug output needs both the debug log level and the
        /// adapter setting to be on when the class is first used.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && Backend.Settings.AppConfig.DebugDeviceAdapter;

        private readonly Timer timer;
        private readonly Random randomGenerator;

        /// <summary>
        /// Holds the latest sample per attribute, replaced on each tick from the timer thread;
        /// CurrentValues and CurrentValue read it directly.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

        /// <summary>
        /// Selects which speed pattern TimerCallback produces; the tick itself sets Success once an
        /// InProgress roll-down reaches zero speed.
        /// </summary>
        private RollDownCalibrationStatus calibrationStatus = RollDownCalibrationStatus.NotCalibrated;
        private KeepSpeedCalibrationParameters calibrationParams = new KeepSpeedCalibrationParameters(10, 15, TimeSpan.FromSeconds(10));

        /// <summary>
        /// Drives the simulation: a negative value disconnects the device on the next tick, zero
        /// pins every attribute except heart rate to its default, and a positive value is the
        /// centre of the simulated power band.
        /// </summary>
        public int InfoPower
        {
            get;
            set;
        }

        public SimulatorDevice(DeviceInfo info,
                               IDeviceEnvironment settings,
                               CommandType supportedCommands = CommandType.None,
                               int infoPower = 150) : base(info, settings)
        {
            this.InfoPower = infoPower;

            // Seeding goes through RecordValue, so sampleChanged fires once per supported
            // attribute before the timer starts.
            foreach (SydenorAttribute attribute in this.DeviceInfo.SupportedAttributes)
            {
                this.RecordValue(attribute, attribute.DefaultValue());
            }

            this.randomGenerator = new Random();
            this.timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, 2000, 1000);

            // Not awaited, so the constructor returns at once and the hardware fields appear one
            // by one over about 17 seconds (5 plus six 2-second delays).
            this.CreateHwInfo();
            this.SupportedCommands = supportedCommands;
            this.ConnectionStatus = DeviceConnectionStatus.Connecting;
        }

        public override bool SendCommand(Command command)
        {
            if (command == null)
            {
                log.Error("Unable to invoke null command");
                return false;
            }

            // An unsupported type still gets its callback, with NotSupported and no data, so
            // callers are not left waiting.
            if (!this.SupportsCommands(command.Type))
            {
                command.Action?.Invoke(new CommandResponseStatus(command.Type, CommandResponseCode.NotSupported), null);
                return false;
            }

            // Only the three calibration queries are answered, each with Success and the current
            // state; any other supported type falls through and returns false without invoking the
            // action.
            switch (command.Type)
            {
                case CommandType.GetRollDownCalibrationStatus:
                    command.InvokeAction(CommandResponseCode.Success, this.calibrationStatus);
                    return true;
                case CommandType.GetRollDownCalibrationParameters:
                    command.InvokeAction(CommandResponseCode.Success, this.calibrationParams);
                    return true;
                case CommandType.GetRollDownCalibrationType:
                    command.InvokeAction(CommandResponseCode.Success, RollDownCalibrationType.KeepSpeed);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Exposes the dictionary's live value view, so it reflects later ticks rather than a
        /// snapshot.
        /// </summary>
        public override IEnumerable<TrainingSample> CurrentValues => this.values.Values;
        protected internal override void Release()
        {
            // Disposing the timer first stops further ticks from recording samples while the base
            // release runs.
            this.timer.Dispose();
            if (debug)
            {
                log.Debug("Device " + Name + " [" + this.DeviceInfo.Address + "] destroyed!");
            }
            base.Release();
        }

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return this.values.GetValueOrDefault(attribute);
        }

        public override CommandType SupportedCommands { get; }

        private void TimerCallback(object state)
        {
            // The connection state is decided before the values because it controls whether every
            // attribute reads NaN or a simulated value on this same tick.
            if (this.InfoPower < 0)
            {
                this.ConnectionStatus = DeviceConnectionStatus.Disconnected;
            }
            else if (!SignalStrength.IsValid(this.SignalStrength) || this.SignalStrength.Value <= 0)
            {
                this.ConnectionStatus = DeviceConnectionStatus.Connecting;
            }
            else
            {
                this.ConnectionStatus = DeviceConnectionStatus.Connected;
            }

            foreach (SydenorAttribute attribute in this.DeviceInfo.SupportedAttributes)
            {
                double value;

                if (this.ConnectionStatus != DeviceConnectionStatus.Connected)
                {
                    value = double.NaN;
                }
                else
                {
                    // Each value walks from the last recorded sample; a missing or NaN sample
                    // (left by a disconnected tick) restarts the walk at 0.
                    value = this.CurrentValue(attribute)?.Value ?? 0.0;
                    if (double.IsNaN(value))
                    {
                        value = 0.0;
                    }

                    if (attribute == SydenorAttribute.HeartRate)
                    {
                        // Heart rate is handled before the InfoPower == 0 check, so it keeps
                        // moving by -3..+3 even when the other attributes are pinned to defaults.
                        value = VTMath.Clamp(value + this.randomGenerator.Next(-3, 4), 70.0, 210.0);
                    }
                    else if (this.InfoPower == 0)
                    {
                        value = attribute.DefaultValue();
                    }
                    else
                    {
                        switch (attribute)
                        {
                            case SydenorAttribute.Power:
                                // Random.Next excludes its upper bound, so the step is -10..+8;
                                // with InfoPower 150 the band is [120, 180], and a walk starting
                                // at 0 jumps straight to 120 on the first tick.
                                value = VTMath.Clamp(value + this.randomGenerator.Next(-10, 9), Math.Max(0, this.InfoPower - 30), this.InfoPower + 30);
                                break;
                            case SydenorAttribute.Cadence:
                                value = VTMath.Clamp(value + this.randomGenerator.Next(-3, 4), 40.0, 70.0);
                                break;
                            case SydenorAttribute.Speed:
                                {
                                    switch (this.calibrationStatus)
                                    {
                                        case RollDownCalibrationStatus.WarmUp:
                                            if (this.calibrationParams.RequiredSpeedMin <= value
                                                && value <= this.calibrationParams.RequiredSpeedMax)
                                            {
                                                // Inside the required window the step is -1 or 0,
                                                // clamped back into the window; outside it, -1..+2
                                                // within 3..15, so speed drifts upward until it
                                                // enters the window.
                                                value = VTMath.Clamp(value + this.randomGenerator.Next(-1, 1), this.calibrationParams.RequiredSpeedMin, this.calibrationParams.RequiredSpeedMax);
                                            }
                                            else
                                            {
                                                value = VTMath.Clamp(value + this.randomGenerator.Next(-1, 3), 3, 15);
                                            }
                                            break;
                                        case RollDownCalibrationStatus.Initializing:
                                            // Forces speed into the required window whatever the
                                            // previous value was.
                                            value = VTMath.Clamp(value + this.randomGenerator.Next(-1, 1), this.calibrationParams.RequiredSpeedMin, this.calibrationParams.RequiredSpeedMax);
                                            break;
                                        case RollDownCalibrationStatus.InProgress:
                                            // A roll-down: each tick removes 1 or 2, and the tick
                                            // after the value reaches 0 reports Success. From 15
                                            // this takes 8 to 15 ticks, then one more.
                                            if (value < 0.1)
                                            {
                                                value = 0;
                                                this.calibrationStatus = RollDownCalibrationStatus.Success;
                                            }
                                            else
                                            {
                                                value = VTMath.Clamp(value + this.randomGenerator.Next(-2, 0), 0, this.calibrationParams.RequiredSpeedMax);
                                            }
                                            break;
                                        default:
                                            value = VTMath.Clamp(value + this.randomGenerator.Next(-2, 3), 3.0, 15.0);
                                            break;
                                    }
                                }
                                break;
                            case SydenorAttribute.PowerBalance:
                                value = VTMath.Clamp(value + this.randomGenerator.Next(-3, 4), 30, 70);
                                break;
                        }
                    }
                }

                this.RecordValue(attribute, value);
            }
        }

        /// <summary>
        /// Every sample gets a fresh Clock.Now timestamp, even if its value is unchanged.
        /// </summary>
        private void RecordValue(SydenorAttribute type, double value)
        {
            var sample = new TrainingSample(type, value, Clock.Now);
            this.values[type] = sample;
            this.sampleChanged.Call(this, sample);
        }

        /// <summary>
        /// async void, so an exception here is not observed by the constructor.
        /// </summary>
        private async void CreateHwInfo()
        {
            // Make some delays
            await Task.Delay(TimeSpan.FromSeconds(5));

            this.DeviceHwData.Manufacturer = "Sydenor Hw Division";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.Location = "Lakeside";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.Serial = "13579";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.Model = "Sydenor AR Simulator";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.SwRevision = "0.9.9 alfa";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.HwRevision = "0.0.1 zeta";
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.DeviceHwData.FwRevision = "1.2.3";
        }
    }
}
