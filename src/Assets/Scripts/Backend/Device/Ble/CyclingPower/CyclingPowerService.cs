/*
 * Handles a Bluetooth LE Cycling Power service, turning its characteristics into power, speed,
 * cadence and pedal-balance readings and crank-length commands. When characteristics are
 * discovered, it reads the feature and sensor location characteristics and subscribes to the
 * measurement and control point characteristics, each with its own callback. CheckState requires
 * both a successful feature read and a successful measurement subscription. Each measurement
 * notification is parsed by MeasurementValue and compared with the previous one to derive speed
 * and cadence from revolution counts and event times. Crank-length commands are written to the
 * control point, and the notification that answers them is matched against the pending command's
 * type.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Service;

#endregion

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Service wrapper whose state and supported attributes are driven by the callbacks registered
    /// in CharacteristicsDiscovered.
    /// </summary>
    public class CyclingPowerService : BleService
    {
        #region Constants

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        #endregion

        #region Members

        /// <summary>
        /// Stays null until a sensor location read succeeds.
        /// </summary>
        public SensorLocation? SensorLocation;

        /// <summary>
        /// Copied from the feature characteristic on a successful feature read.
        /// </summary>
        public DistributeSystemSupport DistributeSystemSupport;

        /// <summary>
        /// Set only after a successful feature read and consulted by CheckState.
        /// </summary>
        private bool featureRead;

        /// <summary>
        /// Set only after the measurement subscription succeeds; the control point subscription
        /// does not affect it.
        /// </summary>
        private bool subscribed;

        /// <summary>
        /// Previous successfully parsed measurement, the baseline for speed and cadence deltas;
        /// null until the first one arrives.
        /// </summary>
        private MeasurementValue lastValue;

        /// <summary>
        /// Assigned during discovery, before its subscription result is known; both crank-length
        /// command types resolve to it.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;

        #endregion

        #region Constructors

        internal CyclingPowerService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged)
            : base(service, settings, hwInterface, serviceStateChanged)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both flags are needed; a failed feature read or measurement subscription sets Failed
        /// directly instead.
        /// </summary>
        protected override bool CheckState()
        {
            return featureRead && subscribed;
        }

        /// <summary>
        /// Returns false when no characteristic can be resolved for the command; only the two
        /// crank-length types are handled here, and every other type falls through to the base
        /// class.
        /// </summary>
        public override bool SendCommand(Commands.Command command)
        {
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);

            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.RequestCrankLength:
                    return ProcessBasicCommand(command, characteristic, SendGetCrankLength);
                case CommandType.SetCrankLength:
                    // The lambda maps a double to CrankLengthParams, which SendSetCrankLength then
                    // encodes into the write packet.
                    return ProcessBasicCommand(command, characteristic, (double d) => new CrankLengthParams(d), SendSetCrankLength);
            }

            return base.SendCommand(command);
        }

        /// <summary>
        /// Any command type other than the two crank-length ones resolves to null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.RequestCrankLength:
                case CommandType.SetCrankLength:
                    return controlPointCharacteristic;

                default:
                    return null;
            }
        }

        #endregion

        #region ProtocolRequestsResponses

        /// <summary>
        /// Dispatches each discovered characteristic by GUID; unrecognized characteristics are
        /// ignored, and each matched one gets its own asynchronous read or subscribe callback.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerFeature))
                {
                    hwInterface.ReadCharacteristic(characteristic, CyclingPowerFeatureCharacteristicRead);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerMeasurement))
                {
                    // Power is marked supported as soon as the measurement characteristic is
                    // found, before the subscription result arrives.
                    AddSupportedAttribute(SydenorAttribute.Power);
                    hwInterface.SubscribeCharacteristic(characteristic, CyclingPowerMeasurementCharacteristicSubscribed);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerControlPoint))
                {
                    controlPointCharacteristic = characteristic;
                    hwInterface.SubscribeCharacteristic(characteristic, CyclingPowerControlPointCharacteristicSubscribed);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
                {
                    hwInterface.ReadCharacteristic(characteristic, SensorLocationCharacteristicRead);
                }
            });
        }

        /// <summary>
        /// The write result only goes to CyclingPowerControlPointCharacteristicWrote; the
        /// crank-length value itself arrives later as a control point notification.
        /// </summary>
        private bool SendGetCrankLength(BleCharacteristicInfo characteristic)
        {
            return hwInterface.WriteCharacteristic(characteristic, CyclingPowerFactory.RequestCrankLengthPacket(), BleCharacteristicWriteType.WriteWithResponse, CyclingPowerControlPointCharacteristicWrote);
        }

        /// <summary>
        /// Uses the same write callback as the request, so both commands complete through
        /// CyclingPowerControlPointCharacteristicRead.
        /// </summary>
        private bool SendSetCrankLength(Command command, BleCharacteristicInfo characteristic, CrankLengthParams crankLength)
        {
            return hwInterface.WriteCharacteristic(characteristic, CyclingPowerFactory.SetCrankLengthPacket(crankLength), BleCharacteristicWriteType.WriteWithResponse, CyclingPowerControlPointCharacteristicWrote);
        }

        /// <summary>
        /// A failed or unparseable feature read fails the whole service, and featureRead stays
        /// false.
        /// </summary>
        private void CyclingPowerFeatureCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Check success and parse response
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new FeatureValue(response.Data), out FeatureValue feature) != CommandResponseCode.Success)
            {
                State = ServiceState.Failed;
                return;
            }

            // Set supported attributes
            if (feature.SupportsPedalBalance)
            {
                AddSupportedAttribute(SydenorAttribute.PowerBalance);
            }

            if (feature.SupportsSpeed)
            {
                AddSupportedAttribute(SydenorAttribute.Speed);
            }

            if (feature.SupportsCadence)
            {
                AddSupportedAttribute(SydenorAttribute.Cadence);
            }

            if (feature.SupportsCrankLength)
            {
                // Both crank-length commands become available together, and only when the feature
                // flags allow adjustment.
                SupportedCommands |= CommandType.RequestCrankLength | CommandType.SetCrankLength;
            }

            DistributeSystemSupport = feature.DistributeSystemSupport;

            // Notify
            characteristicChanged.Call(this, feature);

            // Check state
            featureRead = true;
            // Runs after the attributes and commands above are set, so they are in place by the
            // time the state re-check runs.
            CheckAndSetState();
        }

        /// <summary>
        /// Unlike the control point, a failed measurement subscription fails the whole service.
        /// </summary>
        private void CyclingPowerMeasurementCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                State = ServiceState.Failed;
                return;
            }

            // No change, subscribed report
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, CyclingPowerMeasurementCharacteristicRead);

            // Check state
            subscribed = true;
            CheckAndSetState();
        }

        /// <summary>
        /// A failed control point subscription only returns, leaving the service state alone, but
        /// no handler is registered, so replies to crank-length commands are never processed.
        /// </summary>
        private void CyclingPowerControlPointCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            // Subscribed?
            if (!CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                return;
            }

            // Report
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, CyclingPowerControlPointCharacteristicRead);
        }

        /// <summary>
        /// The pending command is removed before parsing, so it is dropped even if the reply fails
        /// to parse; a notification with no pending command is only broadcast.
        /// </summary>
        private void CyclingPowerControlPointCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Handle command
            CommandWrapper wrapper = GetAndRemoveCommand(characteristic);

            // Check success and parse response
            CommandResponseCode code = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data), out ControlPointValue controlPoint);
            if (code != CommandResponseCode.Success)
            {
                InvokeError(wrapper, code);
                return;
            }

            // Notify
            characteristicChanged.Call(this, controlPoint);
            if (wrapper?.Command is Command command)
            {
                switch (command.Type)
                {
                    // A reply counts only when its request op code matches the pending command
                    // type; both matching cases report the crank length from the reply.
                    case CommandType.RequestCrankLength when controlPoint.RequestOpCode == ControlPointOpCodes.RequestCrankLength:
                    case CommandType.SetCrankLength when controlPoint.RequestOpCode == ControlPointOpCodes.SetCrankLength:
                        command.InvokeAction(CommandResponseCode.Success, controlPoint.CrankLength.CrankLength);
                        return;
                    default:
                        // Any mismatch between command type and op code is logged and reported as
                        // UnexpectedResult.
                        log.Warn($"{characteristic.ToLogString()} unexpected command type: {command.Type} " +
                                          $"and request op code: {controlPoint.RequestOpCode}");
                        InvokeError(wrapper, CommandResponseCode.UnexpectedResult);
                        return;
                }
            }
        }

        /// <summary>
        /// A measurement that fails to parse is dropped and leaves lastValue unchanged, so the next
        /// delta spans the gap.
        /// </summary>
        private void CyclingPowerMeasurementCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Check success and parse response
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) =>
                new MeasurementValue(bleResponse.Data), out MeasurementValue measurement) != CommandResponseCode.Success)
            {
                return;
            }

            // Report power
            RecordValue(SydenorAttribute.Power, measurement.Power);

            // Report cadence present
            if (measurement.Flags.HasFlag(MeasurementFlags.CrankRevolutionDataPresent))
            {
                // Flags in the measurement can add attributes that the feature characteristic did
                // not announce.
                CheckAndAddSupportedAttribute(SydenorAttribute.Cadence);
            }

            // Report wheelspeed present
            if (measurement.Flags.HasFlag(MeasurementFlags.WheelRevolutionDataPresent))
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.Speed);
            }

            // Report power balance model present
            if (measurement.Flags.HasFlag(MeasurementFlags.PedalPowerBalancePresent))
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.PowerBalance);
            }

            // Calculate and report speed, if needed
            if (SupportsAttribute(SydenorAttribute.Speed))
            {
                // Speed is recalculated only when the wheel event time changes, so repeated
                // notifications for the same event add no new value; the first wheel sample
                // differs from a null baseline and records NaN, because WheelFrequency has no
                // previous value.
                if (lastValue?.WheelRevolution?.Time != measurement.WheelRevolution?.Time)
                {
                    // Revolutions per second multiplied by the configured wheel circumference; for
                    // example, 3 rev/s with a circumference of 2.1 gives 6.3.
                    RecordValue(SydenorAttribute.Speed, measurement.WheelFrequency(lastValue) * settings.WheelCircumference);
                }
            }

            // Calculate and report cadence, if needed
            if (SupportsAttribute(SydenorAttribute.Cadence))
            {
                if (lastValue?.CrankRevolution?.Time != measurement.CrankRevolution?.Time)
                {
                    // Revolutions per second times 60 gives revolutions per minute; for example, 2
                    // rev/s gives 120.
                    RecordValue(SydenorAttribute.Cadence, measurement.CrankFrequency(lastValue) * 60);
                }
            }

            // Report power balance, if needed
            if (SupportsAttribute(SydenorAttribute.PowerBalance))
            {
                // NaN is recorded when this measurement carries no balance byte, even though the
                // attribute is supported.
                RecordValue(SydenorAttribute.PowerBalance, measurement.PedalBalance ?? double.NaN);
            }

            // Report changed value
            characteristicChanged.Call(this, measurement);
            // Updated last, so the frequency calculations above still compare against the previous
            // measurement.
            lastValue = measurement;
        }

        /// <summary>
        /// A failed read is ignored, and SensorLocation stays null.
        /// </summary>
        private void SensorLocationCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Check success and parse response
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) =>
                new SensorLocationValue(bleResponse.Data), out SensorLocationValue location) != CommandResponseCode.Success)
            {
                return;
            }

            // Report
            characteristicChanged.Call(this, location);
            SensorLocation = location.SensorLocation;
        }

        /// <summary>
        /// Only the write acknowledgement is checked here; the command outcome is resolved by the
        /// control point notification.
        /// </summary>
        private void CyclingPowerControlPointCharacteristicWrote(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response)
        {
            CheckCharacteristicWroteResponse(characteristic, response, true);
        }

        #endregion

    }

    /// <summary>
    /// Parses the Cycling Power Feature flags, accepting either a 16-bit or a 32-bit value.
    /// </summary>
    public class FeatureValue : SuccessOnlyCharacteristicValue
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private static readonly bool debug = AppConfig.DebugBleAdapter;

        public FeatureFlags Flags { get; }

        public bool SupportsSpeed => Flags.HasFlag(FeatureFlags.WheelRevolutionDataSupported);

        public bool SupportsCadence => Flags.HasFlag(FeatureFlags.CrankRevolutionDataSupported);

        public bool SupportsPedalBalance => Flags.HasFlag(FeatureFlags.PedalPowerBalanceSupported);

        public bool SupportsCrankLength => Flags.HasFlag(FeatureFlags.CrankLengthAdjustmentSupported);

        /// <summary>
        /// Masks bits 20 and 21 and shifts them down, giving a value from 0 to 3; for example,
        /// flags 0x00200000 yield 2.
        /// </summary>
        public DistributeSystemSupport DistributeSystemSupport => (DistributeSystemSupport)(((int)Flags & 0x300000) >> 20);

        public FeatureValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerFeature, data)
        {
            if (data == null)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}: no data provided", nameof(data));
            }

            // Two bytes are accepted (with a warning when debug is on) and leave the upper flag
            // bits zero; any length other than 2 or 4 throws.
            switch (data.Length)
            {
                case 2:
                    if (debug)
                    {
                        log.Warn($"{Id.ToLogString()} has only 16bit response, should be 32bit.");
                    }
                    Flags = (FeatureFlags)data.ToUInt16();
                    break;
                case 4:
                    Flags = (FeatureFlags)data.ToUInt32();
                    break;
                default:
                    throw new ArgumentException($"Invalid data for {Id.ToLogString()}: {data.ToHexString()}.", nameof(data));
            }
        }
    }

    /// <summary>
    /// Parses a variable-length measurement: flags and power take the first 4 bytes, then each
    /// optional field follows in a fixed order only when its flag is set, with index advanced by
    /// that field's width.
    /// </summary>
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        #region Struct types

        /// <summary>
        /// Holds two 12-bit angles; the setters mask off everything above bit 11.
        /// </summary>
        public struct ExtremeAngleValue
        {
            private ushort min;
            private ushort max;

            public ushort Min
            {
                get => min;
                // For example, assigning 0x1ABC stores 0xABC.
                set => min = (ushort)(value & 0xFFF);
            }

            public ushort Max
            {
                get => max;
                set => max = (ushort)(value & 0xFFF);
            }
        }

        public struct ExtremeForceValue
        {
            public short Min;
            public short Max;
        }

        public struct ExtremeTorqueValue
        {
            public double Min;
            public double Max;
        }

        #endregion

        #region Properties

        public PedalPowerBalanceReference PedalPowerBalanceReference { get; }

        public AccumulatedTorqueSource AccumulatedTorqueSource { get; }

        public bool OffsetCompensationIndicator { get; }

        public short Power { get; }

        public MeasurementFlags Flags { get; }

        public double? PedalBalance { get; }

        public double? AccumulatedTorque { get; }

        public WheelRevolution? WheelRevolution { get; }

        public CrankRevolution? CrankRevolution { get; }

        public ExtremeForceValue? ExtremeForce { get; }

        public ExtremeTorqueValue? ExtremeTorque { get; }

        public ExtremeAngleValue? ExtremeAngle { get; }

        public ushort? TopDeadSpotAngle { get; }

        public ushort? BottomDeadSpotAngle { get; }

        public ushort? AccumulatedEnergy { get; }

        #endregion

        #region Constructors

        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerMeasurement, data)
        {
            // Four bytes is the minimum, covering the 16-bit flags and the 16-bit power value.
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            // Flags
            Flags = (MeasurementFlags)data.ToUInt16();
            // When the flag is clear, the property keeps the enum's default value.
            if (Flags.HasFlag(MeasurementFlags.PedalPowerBalanceReference))
            {
                PedalPowerBalanceReference = PedalPowerBalanceReference.Left;
            }

            if (Flags.HasFlag(MeasurementFlags.AccumulatedTorqueSource))
            {
                AccumulatedTorqueSource = AccumulatedTorqueSource.CrankBased;
            }

            if (Flags.HasFlag(MeasurementFlags.OffsetCompensationIndicator))
            {
                OffsetCompensationIndicator = true;
            }

            // Instantaneous Power
            Power = data.ToInt16(2);

            // Optional fields starting from index 4
            int index = 4;

            if (Flags.HasFlag(MeasurementFlags.PedalPowerBalancePresent))
            {
                // One raw byte halved; for example, raw 101 gives 50.5.
                PedalBalance = data.ToUInt8(index) / 2.0;
                index += 1;
            }

            if (Flags.HasFlag(MeasurementFlags.AccumulatedTorquePresent))
            {
                // Raw value divided by 32; for example, raw 64 gives 2.0.
                AccumulatedTorque = data.ToUInt16(index) / 32.0;
                index += 2;
            }

            if (Flags.HasFlag(MeasurementFlags.WheelRevolutionDataPresent))
            {
                // A 4-byte cumulative count followed by a 2-byte event time, 6 bytes in all.
                WheelRevolution = new WheelRevolution
                {
                    Count = data.ToUInt32(index),
                    Time = data.ToUInt16(index + 4)
                };

                index += 6;
            }

            if (Flags.HasFlag(MeasurementFlags.CrankRevolutionDataPresent))
            {
                // A 2-byte count and a 2-byte event time, 4 bytes in all.
                CrankRevolution = new CrankRevolution
                {
                    Count = data.ToUInt16(index),
                    Time = data.ToUInt16(index + 2)
                };

                index += 4;
            }

            if (Flags.HasFlag(MeasurementFlags.ExtremeForceMagnitudesPresent))
            {
                // Max is read before Min, matching the field order in the packet.
                ExtremeForce = new ExtremeForceValue
                {
                    Max = data.ToInt16(index),
                    Min = data.ToInt16(index + 2)
                };

                index += 4;
            }

            if (Flags.HasFlag(MeasurementFlags.ExtremeTorqueMagnitudesPresent))
            {
                // Both values are signed 16-bit reads scaled by 1/32, like the accumulated torque.
                ExtremeTorque = new ExtremeTorqueValue
                {
                    Max = data.ToInt16(index) / 32.0,
                    Min = data.ToInt16(index + 2) / 32.0
                };

                index += 4;
            }

            if (Flags.HasFlag(MeasurementFlags.ExtremeAnglesPresent))
            {
                // Two 12-bit angles share 3 bytes: Max keeps the low 12 bits of the 16-bit read at
                // index, and Min takes the 16-bit read at index+1 shifted right by 4; for example,
                // a read of 0x4321 at index gives Max 0x321.
                ExtremeAngle = new ExtremeAngleValue
                {
                    Max = data.ToUInt16(index),
                    Min = (ushort)(data.ToUInt16(index + 1) >> 4)
                };

                index += 3;
            }

            if (Flags.HasFlag(MeasurementFlags.TopDeadSpotAnglePresent))
            {
                TopDeadSpotAngle = data.ToUInt16(index);
                index += 2;
            }

            if (Flags.HasFlag(MeasurementFlags.BottomDeadSpotAnglePresent))
            {
                BottomDeadSpotAngle = data.ToUInt16(index);
                index += 2;
            }

            // This is the last optional field, so index is not advanced after it.
            if (Flags.HasFlag(MeasurementFlags.AccumulatedEnergyPresent))
            {
                AccumulatedEnergy = data.ToUInt16(index);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns wheel revolutions per second from the difference with the previous measurement,
        /// or NaN if either side lacks wheel data; event time is in 1/2048 s, so a difference of 3
        /// revolutions over 2048 ticks gives 3.0.
        /// </summary>
        public double WheelFrequency(MeasurementValue lastValue)
        {
            if (!WheelRevolution.HasValue || lastValue?.WheelRevolution.HasValue != true)
            {
                return double.NaN;
            }

            WheelRevolution period = WheelRevolution.Value - lastValue.WheelRevolution.Value;

            // A zero time difference would divide by zero, which the caller avoids by skipping
            // unchanged event times.
            return period.Count / (period.Time / 2048.0);
        }

        /// <summary>
        /// Same as WheelFrequency but with 1/1024 s event time; for example, a difference of 2
        /// revolutions over 1024 ticks gives 2.0.
        /// </summary>
        public double CrankFrequency(MeasurementValue lastValue)
        {
            if (!CrankRevolution.HasValue || lastValue?.CrankRevolution.HasValue != true)
            {
                return double.NaN;
            }

            CrankRevolution period = CrankRevolution.Value - lastValue.CrankRevolution.Value;

            return period.Count / (period.Time / 1024.0);
        }

        #endregion
    }
}
