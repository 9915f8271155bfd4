/*
 * Drives a Tacx trainer through one BLE service: discovery keeps the write characteristic and
 * subscribes to the read characteristic, and the subscription callback then asks the device for
 * its capabilities page. Incoming pages add target power and slope to the supported commands, mark
 * the service ready, and record heart rate, speed, power and cadence. SendCommand chains writes
 * through their completion callbacks: user configuration first, then wind parameters for slope
 * commands, and finally the power or slope packet. Each write acknowledgement and each passed
 * command status updates shared caches of what the device holds. A cleared cache forces the next
 * matching command to be resent.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Tacx;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Tacx {

    public class TacxFecService : BleService {

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Static readonly, so it is computed once when the type initialises; later changes to the
        /// log level or the adapter setting do not affect this class.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        // Hw
        private bool capabilitiesRead = false;
        /// <summary>
        /// Null until CharacteristicsDiscovered finds it. It is returned for both power and slope
        /// commands, and it is the target of the capabilities request.
        /// </summary>
        private BleCharacteristicInfo tacxFecWriteCharacteristic;

        // Parameters of the previous commans sent to the device
        private UserConfigurationParams userConfigurationOnDevice;
        /// <summary>
        /// These caches hold the last parameters the device acknowledged, or null when unknown.
        /// Switching modes nulls the other caches, so returning to an earlier mode always rewrites
        /// its packet.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SlopeParams targetSlopeOnDevice;
        private WindParams windParamsOnDevice;
        /// <summary>
        /// Set just before the write is issued, not on acknowledgement, so a failed write still
        /// blocks another attempt for commandResendMinGap.
        /// </summary>
        private TimeSpan? lastUserConfigurationParamsSend = null;
        private TimeSpan? lastWindParamsSend = null;

        /// <summary>
        /// Even if a parameter changes less than this, the device may ignore command with it
        /// </summary>
        private TimeSpan commandResendMinGap = TimeSpan.FromSeconds(2);

        public TacxFecService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged) {
        }

        /// <summary>
        /// The user configuration check runs before the switch on command type, so any command,
        /// including ones passed to the base class, can first trigger a configuration write. That
        /// write's callback fetches the pending command and calls this method again. Example: a
        /// slope command arrives with changed settings, so the configuration is written. After the
        /// acknowledgement the call repeats, and the throttle now returns false, so
        /// NeedSendSimParams is checked. The acknowledgement also nulled the wind cache, so wind is
        /// written next (unless it was sent under 2 s ago), then slope.
        /// </summary>
        public override bool SendCommand(Command command) {
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null) {
                return false;
            }
            if (NeedSendUserConfigurationParams()) {
                return ProcessBasicCommand(command, characteristic, CreateUserConfigurationParams, SendUserConfigurationParams);
            } else {
                switch (command.Type) {
                    case CommandType.SetTargetPower:
                        return ProcessBasicCommand(command, characteristic, (int power) => new PowerParams(power), SendTargetPower);
                    case CommandType.SetTargetSlope:
                        // Wind parameters are built only from settings, not from the command, so a
                        // slope command carries them to the device when they have changed.
                        if (NeedSendSimParams()) {
                            return ProcessBasicCommand(command, characteristic, () => new WindParams(settings), SendSimParams);
                        } else {
                            return ProcessBasicCommand(command, characteristic, (double slope) => new SlopeParams(slope, settings), SendTargetSlope);
                        }
                    default:
                        // Command types other than power and slope go to the base class, but only
                        // after any pending user configuration has been handled above.
                        return base.SendCommand(command);
                }
            }
        }

        /// <summary>
        /// Only power and slope are mapped to the write characteristic. Every other type gets null,
        /// including power and slope before discovery has set the field.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) {
            switch (type) {
                case CommandType.SetTargetPower:
                case CommandType.SetTargetSlope:
                    return tacxFecWriteCharacteristic;
            }
            return null;
        }

        /// <summary>
        /// Subscribing is asynchronous, while the write characteristic is stored straight away. The
        /// subscription callback therefore checks that the write characteristic was found somewhere
        /// in the same list.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response) {
            response.Data.ForEach(delegate (BleCharacteristicInfo characteristic) {
                if (characteristic.MatchGuid(BleApi.Characteristics.TacxFecRead)) {
                    hwInterface.SubscribeCharacteristic(characteristic, TacxFecReadCharacteristicSubscribed);
                } else if (characteristic.MatchGuid(BleApi.Characteristics.TacxFecWrite)) {
                    tacxFecWriteCharacteristic = characteristic;
                }
            });
        }

        /// <summary>
        /// The service counts as ready only after a capabilities page has been parsed, which sets
        /// this flag.
        /// </summary>
        protected override bool CheckState() {
            return capabilitiesRead;
        }

        #region Sending params
        /// <summary>
        /// If NeedsSendResistance finds no change from the cached power, the command is removed and
        /// succeeds at once with the cached value, and no write is made. Once a write is
        /// acknowledged, the wind and slope caches are cleared because the device is now in power
        /// mode.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams) {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams)) {
                return WriteControlResistance(characteristic, TacxFactory.SetPowerPacket(powerParams), (info, response) => {
                    if (CheckCharacteristicWroteResponse(characteristic, response)) {
                        targetPowerOnDevice = powerParams;
                        windParamsOnDevice = null;
                        targetSlopeOnDevice = null;
                        GetAndRemoveCommand(characteristic, command.Type);
                        command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                    }
                });
            } else {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                return true; // nothing to do
            }
        }

        private UserConfigurationParams CreateUserConfigurationParams() {
            return new UserConfigurationParams(settings);
        }

        /// <summary>
        /// After the acknowledgement, every target cache is nulled, so the next power, wind or
        /// slope command is written again. The pending command is then re-dispatched through
        /// SendCommand.
        /// </summary>
        private bool SendUserConfigurationParams(Command command, BleCharacteristicInfo characteristic, UserConfigurationParams userConfigurationParams) {
            var data = TacxFactory.SetUserConfigurationPacket(userConfigurationParams);
            if (debug) {
                log.Debug($"Sending user configuration:\n{userConfigurationParams.ToLogString()}\n{data.ToHexString()}");
            }
            lastUserConfigurationParamsSend = Clock.Now;
            return hwInterface.WriteCharacteristic(characteristic, data, BleCharacteristicWriteType.WriteWithResponse, (info, response) => {
                if (CheckCharacteristicWroteResponse(characteristic, response)) {
                    userConfigurationOnDevice = userConfigurationParams;
                    targetPowerOnDevice = null;
                    windParamsOnDevice = null;
                    targetSlopeOnDevice = null;
                    SendCommand(GetAndRemoveCommand(characteristic, command.Type)?.Command);
                }
            });
        }

        /// <summary>
        /// On acknowledgement, the power and slope caches are cleared and the wind cache is set.
        /// The slope command that triggered the write is then re-dispatched, so the slope packet
        /// follows the wind packet.
        /// </summary>
        private bool SendSimParams(Command command, BleCharacteristicInfo characteristic, WindParams windParams) {
            var data = TacxFactory.SetWindPacket(windParams);
            if (debug) {
                log.Debug($"Sending simulation params: {data.ToHexString()}");
            }
            lastWindParamsSend = Clock.Now;
            return hwInterface.WriteCharacteristic(characteristic, data, BleCharacteristicWriteType.WriteWithResponse, (info, response) => {
                if (CheckCharacteristicWroteResponse(characteristic, response)) {
                    targetPowerOnDevice = null;
                    targetSlopeOnDevice = null;
                    windParamsOnDevice = windParams;
                    SendCommand(GetAndRemoveCommand(characteristic, command.Type)?.Command);
                }
            });
        }

        /// <summary>
        /// Unlike the power path, an acknowledged slope write leaves the wind cache intact, so wind
        /// and slope can both be current. An unchanged slope succeeds immediately with the cached
        /// value.
        /// </summary>
        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams) {
            if (NeedsSendResistance(targetSlopeOnDevice, slopeParams)) {
                return WriteControlResistance(characteristic, TacxFactory.SetSlopePacket(slopeParams), delegate (BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> response) {
                    if (CheckCharacteristicWroteResponse(characteristic, response)) {
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = slopeParams;
                        GetAndRemoveCommand(characteristic, command.Type);
                        command.InvokeSuccessAction(targetSlopeOnDevice?.Slope);
                    }
                });
            } else {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(targetSlopeOnDevice?.Slope);
                return true; // nothing to do
            }
        }

        private bool NeedSendUserConfigurationParams() {
            // Example: configuration sent at 10.0 s, now 11.5 s, so the gap is 1.5 s, which is
            // under 2 s, and nothing is sent. At 12.1 s, the params built from settings are
            // compared with the last acknowledged ones, and a mismatch means a resend is due.
            if (lastUserConfigurationParamsSend != null && Clock.Now - lastUserConfigurationParamsSend < commandResendMinGap) {
                return false; // don't send too often
            } else {
                return !CreateUserConfigurationParams().Equals(userConfigurationOnDevice);
            }
        }

        /// <summary>
        /// Uses the same throttle and comparison as NeedSendUserConfigurationParams, but for wind
        /// parameters and their own timestamp.
        /// </summary>
        private bool NeedSendSimParams() {
            if (lastWindParamsSend != null && Clock.Now - lastWindParamsSend < commandResendMinGap) {
                return false; // don't send too often
            } else {
                return !new WindParams(settings).Equals(windParamsOnDevice);
            }
        }

        #endregion
        #region Reading data

        /// <summary>
        /// Any failure here sets the service to Failed, and the capabilities request is never made.
        /// The update handler is registered before the request is written, so the capabilities
        /// reply arrives at a handler that is already in place.
        /// </summary>
        private void TacxFecReadCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response) {
            if (!CheckCharacteristicSubscribedResponse(characteristic, response)) {
                State = ServiceState.Failed;
                return;
            }
            if (tacxFecWriteCharacteristic == null) {
                log.Warn($"Tacx does not have Write characteristic, should not happen\n{ServiceInfo.ToLogString()}");
                State = ServiceState.Failed;
                return;
            }
            if (debug) {
                log.Debug($"Tacx read characteristic subscribed\n{ServiceInfo.ToLogString()}");
            }
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, TacxFecReadCharacteristicRead);
            hwInterface.WriteCharacteristic(tacxFecWriteCharacteristic, TacxFactory.RequestPagePacket(TacxFecPages.Capabilities), BleCharacteristicWriteType.WriteWithResponse, delegate (BleCharacteristicInfo characteristicInfo, BleResponse<BleCharacteristicWriteType> bleResponse) {
                if (!CheckCharacteristicWroteResponse(characteristic, bleResponse, false)) {
                    log.Warn($"Tacx ask for capabilities write failed\n{ServiceInfo.ToLogString()}\n{bleResponse.Error}");
                    State = ServiceState.Failed;
                }
            });
        }

        /// <summary>
        /// Bytes that fail to parse are logged and dropped. Every parsed page raises
        /// characteristicChanged before the switch, including ignored and unknown pages.
        /// </summary>
        private void TacxFecReadCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response) {
            var result = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new TacxValue(bleResponse.Data), out TacxValue value);
            if (result != CommandResponseCode.Success) {
                log.Warn($"Tacx response {result}\n{characteristic.ToLogString()}");
                return;
            }
            characteristicChanged.Call(this, value);
            switch (value.Page) {
                case TacxFecPages.Capabilities:
                    // A capabilities page without the flags throws, and capabilitiesRead stays
                    // false, so the service never becomes ready.
                    if (value.Capabilities == null) {
                        throw new ArgumentException($"Response should contain Capabilities flag", nameof(response));
                    }
                    // The flags only ever add supported commands; a later capabilities page never
                    // removes any.
                    if (value.Capabilities.Value.HasFlag(TacxCapabilitiesFlags.TargetPowerSupport)) {
                        SupportedCommands |= CommandType.SetTargetPower;
                    }
                    if (value.Capabilities.Value.HasFlag(TacxCapabilitiesFlags.SimulationModeSupport)) {
                        SupportedCommands |= CommandType.SetTargetSlope;
                    }
                    // The flag must be set before CheckAndSetState runs, because CheckState reads
                    // it.
                    capabilitiesRead = true;
                    CheckAndSetState();
                    break;
                case TacxFecPages.CommandStatusResponse:
                    HandleCommandStatusResponse(value);
                    break;
                case TacxFecPages.GeneralFeData:
                    // Attributes are registered the first time a value for them appears, so a
                    // device that never reports heart rate or speed never exposes them.
                    if (value.HeartRate != null) {
                        if (!SupportsAttribute(SydenorAttribute.HeartRate)) {
                            AddSupportedAttribute(SydenorAttribute.HeartRate);
                        }
                        RecordValue(SydenorAttribute.HeartRate, value.HeartRate.Value);
                    }
                    if (value.Speed != null) {
                        if (!SupportsAttribute(SydenorAttribute.Speed)) {
                            AddSupportedAttribute(SydenorAttribute.Speed);
                        }
                        RecordValue(SydenorAttribute.Speed, value.Speed.Value);
                    }
                    break;
                case TacxFecPages.TrainerSpecificData:
                    if (value.Power != null) {
                        if (!SupportsAttribute(SydenorAttribute.Power)) {
                            AddSupportedAttribute(SydenorAttribute.Power);
                        }
                        RecordValue(SydenorAttribute.Power, value.Power.Value);
                    }
                    if (value.Cadence != null) {
                        if (!SupportsAttribute(SydenorAttribute.Cadence)) {
                            AddSupportedAttribute(SydenorAttribute.Cadence);
                        }
                        RecordValue(SydenorAttribute.Cadence, value.Cadence.Value);
                    }
                    break;
                case TacxFecPages.ManufacturerIdentification:
                case TacxFecPages.ProductInformation:
                    // just ignore
                    break;
                default:
                    if (debug) {
                        log.Debug($"Unknown page: {value.Page}");
                    }
                    break;
            }
        }

        /// <summary>
        /// Statuses other than Pass are ignored. For passed commands, the caches are synced to
        /// values the device reports, so later resends compare against the device's own state. As
        /// in SendTargetSlope, a slope status leaves the wind cache untouched.
        /// </summary>
        private void HandleCommandStatusResponse(TacxValue value) {
            if (value.CommandResponseStatus == CommandStatus.Pass) {
                switch (value.LastCommandId) {
                    case TacxFecPages.Power:
                        targetPowerOnDevice = value.TargetPower;
                        windParamsOnDevice = null;
                        targetSlopeOnDevice = null;
                        break;
                    case TacxFecPages.Wind:
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = null;
                        windParamsOnDevice = value.WindParams;
                        break;
                    case TacxFecPages.Slope:
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = value.TargetSlope;
                        break;
                }
            }
        }

        #endregion
    }

}
