/*
 * Runs a Bluetooth LE Fitness Machine Service on an indoor bike: it finds the service's
 * characteristics, reads the feature flags, subscribes to bike data, status and control point, and
 * turns power, slope and circumference commands into control point writes. Setup is a chain of
 * asynchronous callbacks, with each step starting the next, while CheckState decides readiness
 * from the flags they set. Replies arrive as control point indications and are matched to the
 * pending command. The last target power or slope known to be on the device is tracked, so
 * repeated targets are answered without a write, and status notifications keep that tracking in
 * step.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class FtmsService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once when the type is initialised, so changing the log level later does not
        /// change this flag.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        /// <summary>
        /// Stays null when the device exposes no control point. CheckState then does not wait for
        /// its subscription, and GetCharacteristicForCommandType returns null, so control commands
        /// are refused.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;
        private BleCharacteristicInfo statusCharacteristic;

        /// <summary>
        /// These flags are set by the setup callbacks and combined in CheckState; each one gates
        /// readiness.
        /// </summary>
        private bool featureRead;
        private bool indoorBikeDataSubscribed;
        private bool controlPointSubscribed;
        private bool statusSubscribed;
        private bool supportsCalibration;
        private bool supportsResistanceControl;
        /// <summary>
        /// While false, SendCommand sends a control request in place of the command itself. It is
        /// cleared again when the device reports lost control permission.
        /// </summary>
        private bool resistanceControlGranted;
        /// <summary>
        /// Only matters when RequiresStartTrainingSession is set. It is reset when control
        /// permission is lost, so the next slope command starts the session again.
        /// </summary>
        private bool trainingSessionStarted;

        /// <summary>
        /// Power and slope targets are exclusive: whenever one is set from a reply or a status
        /// change, the other is set to null.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SlopeParams targetSlopeOnDevice;

        protected override bool CheckState()
        {
            // Example: a bike with no status characteristic and no target power support is ready
            // once the features are read and bike data is subscribed. If target power is
            // supported, the service also waits for the control grant.
            return featureRead && indoorBikeDataSubscribed && (statusCharacteristic == null || statusSubscribed)
                    && (controlPointCharacteristic == null || controlPointSubscribed) && (!supportsResistanceControl || resistanceControlGranted);
        }

        /// <summary>
        /// When set, the first slope command writes StartOrResume and is re-sent once the device
        /// confirms it.
        /// </summary>
        internal bool RequiresStartTrainingSession { get; set; }

        internal FtmsService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged)
            : base(service, settings, hwInterface, serviceStateChanged)
        {
        }

        public override bool SendCommand(Command command)
        {
            // Any command, not only resistance ones, first triggers a RequestControl write while
            // control is not granted. The original command is queued with that write, so
            // CheckControlGrantedResponse can re-send it once control is granted.
            if (!resistanceControlGranted || command.Type == CommandType.RequestFtmsControl)
            {
                var targetCharacteristic = GetCharacteristicForCommandType(CommandType.RequestFtmsControl);
                return targetCharacteristic != null && ProcessBasicCommand(command, targetCharacteristic, SendRequestControl);
            }

            // Returns null when this service cannot send the command, and false is then reported
            // to the caller.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
                return false;

            switch(command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand(command, characteristic, (int power) => new PowerParams(power), SendTargetPower);
                case CommandType.SetTargetSlope:
                    // The slope command is queued with a StartOrResume write.
                    // ControlPointCharacteristicRead marks the session started and sends the slope
                    // command again.
                    if (RequiresStartTrainingSession && !trainingSessionStarted)
                        return ProcessBasicCommand(command, characteristic, SendStartOrResume);

                    return ProcessBasicCommand(command, characteristic, (double slope) => new SlopeParams(slope, settings), SendTargetSlope);
            }

            // Command types not handled above are left to the base class.
            return base.SendCommand(command);
        }

        /// <summary>
        /// Writes the single opcode byte with response. The device's reply comes back as a control
        /// point indication, not through the write callback.
        /// </summary>
        private bool SendStartOrResume(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.StartOrResume);
            return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(),
                         BleCharacteristicWriteType.WriteWithResponse, ControlPointCharacteristicWrote);
        }

        /// <summary>
        /// All control-point commands share one characteristic. A null return means the command
        /// cannot be sent, either for other types or when no control point was found.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetSlope:
                case CommandType.SetTargetPower:
                case CommandType.SetCircumference:
                case CommandType.RequestFtmsControl:
                    return controlPointCharacteristic;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The control point is only remembered here. Its subscription waits until the feature read
        /// in FeatureCharacteristicRead, because supportsResistanceControl must be known before
        /// control is requested.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineFeature))
                    hwInterface.ReadCharacteristic(characteristic, FeatureCharacteristicRead);
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineControlPoint))
                    // Assume that the the one found is the one correct one we want.
                    controlPointCharacteristic = characteristic;
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineStatus))
                {
                    statusCharacteristic = characteristic;
                    hwInterface.SubscribeCharacteristic(characteristic, StatusCharacteristicSubscribed);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.IndoorBikeData))
                    hwInterface.SubscribeCharacteristic(characteristic, IndoorBikeDataCharacteristicSubscribed);
            });

            // The reads and subscriptions started above finish asynchronously, so their flags are
            // normally still false at this point.
            CheckAndSetState();
        }

        /// <summary>
        /// Same one-byte write as SendStartOrResume, using the RequestControl opcode. The grant or
        /// refusal is handled in CheckControlGrantedResponse.
        /// </summary>
        private bool SendRequestControl(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.RequestControl);
            return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(),
                         BleCharacteristicWriteType.WriteWithResponse, ControlPointCharacteristicWrote);

        }

        /// <summary>
        /// If NeedsSendResistance says the device already holds this target, no write happens: the
        /// pending command is removed and success is reported with the tracked power.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic,
                    FtmsFactory.SetPowerPacket(powerParams),
                    ControlPointCharacteristicWrote);
            }

            // Same power, just remove it and lets report success.
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetPowerOnDevice?.Power);
            return true;
        }
        
        /// <summary>
        /// Mirrors SendTargetPower for slope, comparing against the tracked slope target.
        /// </summary>
        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (NeedsSendResistance(targetSlopeOnDevice, slopeParams))
            {
                return WriteControlResistance(characteristic,
                    FtmsFactory.SetSlopePacket(slopeParams),
                    ControlPointCharacteristicWrote);
            }

            // Same slope, just remove it and lets report success.
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetSlopeOnDevice?.Slope);
            return true;
        }

        /// <summary>
        /// Only the write's transport result is checked here. The command's outcome arrives later
        /// as an indication, handled in ControlPointCharacteristicRead.
        /// </summary>
        private void ControlPointCharacteristicWrote(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response)
        {
            CheckCharacteristicWroteResponse(characteristic, response, true);
        }

        private void ControlPointCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            // A failed subscription puts the whole service in Failed, since CheckState could never
            // become true.
            if (!BleService.CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                State = ServiceState.Failed;
                return;
            }

            // The update handler is registered before the flag is set, so no indication arriving
            // after readiness is missed.
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, ControlPointCharacteristicRead);
            controlPointSubscribed = true;
            CheckAndSetState();

            // Control is requested only after subscribing, because the grant reply arrives as an
            // indication on this characteristic.
            if (supportsResistanceControl)
                SendCommand(CommandFactory.RequestFtmsControl());
        }

        private void StatusCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!BleService.CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                State = ServiceState.Failed;
                return;
            }

            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, StatusCharacteristicRead);
            statusSubscribed = true;
            CheckAndSetState();
        }

        private void IndoorBikeDataCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!BleService.CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                State = ServiceState.Failed;
                return;
            }

            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, BikeDataCharacteristicRead);
            indoorBikeDataSubscribed = true;
            CheckAndSetState();
        }

        /// <summary>
        /// Speed is always added as supported. Power, cadence and heart rate are added only when
        /// the feature flags report them.
        /// </summary>
        private void FeatureCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            FeatureValue value;
            var responseType = CheckCharacteristicResponse<FeatureValue>(characteristic, response,
                (info, bleResponse) => new FeatureValue(response.Data, characteristic), out value);

            if (responseType != CommandResponseCode.Success)
            {
                State = ServiceState.Failed;
                return;
            }

            AddSupportedAttribute(SydenorAttribute.Speed);

            if (value.SupportsPower)
                AddSupportedAttribute(SydenorAttribute.Power);
            if (value.SupportsCadence)
                AddSupportedAttribute(SydenorAttribute.Cadence);
            if (value.SupportsHeartRate)
                AddSupportedAttribute(SydenorAttribute.HeartRate);

            // Resistance control is taken to mean target power support only; slope support alone
            // does not make the service wait for a control grant.
            supportsResistanceControl = value.SupportsTargetPower;
            supportsCalibration = value.SupportsCalibration;

            if (value.SupportsSetWheelCircumference)
                SupportedCommands |= CommandType.SetCircumference;
            if (value.SupportsTargetPower)
                SupportedCommands |= CommandType.SetTargetPower;
            if (value.SupportsTargetSlope)
                SupportedCommands |= CommandType.SetTargetSlope;

            // Listeners get the parsed feature value before readiness is checked.
            characteristicChanged.Call(this, value);
            featureRead = true;

            // Checks the state and maybe subscribes to other chars.
            if (controlPointCharacteristic != null)
                hwInterface.SubscribeCharacteristic(controlPointCharacteristic, ControlPointCharacteristicSubscribed);

            CheckAndSetState();
        }

        /// <summary>
        /// A bad packet is dropped without failing the service. Each field present in the packet is
        /// recorded, and attributes the feature flags did not report are added when they first
        /// appear.
        /// </summary>
        private void BikeDataCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            IndoorBikeDataValue value;
            var responseType = CheckCharacteristicResponse<IndoorBikeDataValue>(characteristic, response,
                          (info, bleResponse) => new IndoorBikeDataValue(bleResponse.Data, Unit.MetersPerSecond),
                          out value);

            if (responseType != CommandResponseCode.Success)
                return;

            if (value.InstantPower.HasValue)
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.Power);
                RecordValue(SydenorAttribute.Power, value.InstantPower.Value);
            }

            if(value.InstantSpeed.HasValue)
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.Speed);
                RecordValue(SydenorAttribute.Speed, value.InstantSpeed.Value);
            }

            if (value.InstantCadence.HasValue)
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.Cadence);
                RecordValue(SydenorAttribute.Cadence, value.InstantCadence.Value);
            }

            if (value.HeartRate.HasValue)
            {
                CheckAndAddSupportedAttribute(SydenorAttribute.HeartRate);
                RecordValue(SydenorAttribute.HeartRate, value.HeartRate.Value);
            }

            characteristicChanged.Call(this, value);
        }

        private void ControlPointCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Each indication is paired with the pending command on the control point. If none is
            // pending, the indication is ignored and not even parsed.
            var commandWrapper = GetAndRemoveCommand(characteristic);
            var command = commandWrapper?.Command;
            if (command == null)
                return;

            ControlPointValue value;
            var responseType = CheckCharacteristicResponse<ControlPointValue>(characteristic, response,
                (info, bleResponse) => new ControlPointValue(bleResponse.Data), out value);

            // Replies to a RequestControl write are handled there in full, whatever command was
            // queued with them.
            if (CheckControlGrantedResponse(command, responseType, value))
                return;

            if (debug)
                log.Debug($"Control point response {value?.RequestCode} - Timestamp : {Clock.Now}");

            if (responseType != CommandResponseCode.Success)
            {
                // A failed StartOrResume still marks the session started. The slope command gets
                // the error, and later slope commands skip the start step.
                if (RequiresStartTrainingSession && value?.RequestCode == ControlPointOpCode.StartOrResume)
                    trainingSessionStarted = true;

                InvokeError(commandWrapper, responseType);
                return;
            }
                
            switch(command.Type)
            {
                case CommandType.SetTargetPower:
                    // The target echoed by the device is preferred; otherwise the parameters the
                    // command was queued with are used.
                    if (value.PowerParams != null)
                        targetPowerOnDevice = value.PowerParams;
                    else if (commandWrapper.Params is PowerParams)
                        targetPowerOnDevice = commandWrapper.Params as PowerParams;
                    else
                        log.Warn("Command returned with no value");

                    // Power mode replaces slope mode, so a later slope command of the old value is
                    // written again and not skipped.
                    targetSlopeOnDevice = null;

                    if (targetPowerOnDevice == null)
                    {
                        log.Warn("Null targetPowerOnDevice");
                        return;
                    }

                    command.InvokeSuccessAction(targetPowerOnDevice.Power);
                    break;
                case CommandType.SetTargetSlope:
                {
                    // The indication answers the StartOrResume write queued with this slope
                    // command. Sending the command again now reaches SendTargetSlope.
                    if (value.RequestCode == ControlPointOpCode.StartOrResume)
                    {
                        trainingSessionStarted = true;
                        SendCommand(command);
                        break;
                    }
                    else if (value.RequestCode == ControlPointOpCode.IndoorBikeSimulationParameter)
                    {
                        if (value.SlopeParams != null)
                            targetSlopeOnDevice = value.SlopeParams;
                        else if (commandWrapper.Params is SlopeParams)
                            targetSlopeOnDevice = commandWrapper.Params as SlopeParams;
                        else
                            log.Warn("Command returned with no value");

                        targetPowerOnDevice = null;

                        if (targetSlopeOnDevice == null)
                        {
                            log.Warn("Null targetSlopeOnDevice");
                            return;
                        }

                         command.InvokeSuccessAction(targetSlopeOnDevice.Slope);
                    }
                    // A reply with any other request code completes this slope command without
                    // calling its success action.
                    break;
                }
                case CommandType.SetCircumference:
                    // Circumference is reported straight from the reply, with no tracked state.
                    command.InvokeSuccessAction(value.Circumference);
                    break;
            }
        }

        /// <summary>
        /// Returns true when the indication answers RequestControl, whether control was granted or
        /// refused, so the caller stops. Example: SetTargetPower without control queues a
        /// RequestControl write, the device grants it, and the power command is sent again through
        /// the normal switch.
        /// </summary>
        private bool CheckControlGrantedResponse(Command command, CommandResponseCode responseType, ControlPointValue value)
        {
            if (responseType == CommandResponseCode.Success && value.RequestCode == ControlPointOpCode.RequestControl)
            {
                if (value.Result == ControlPointResponseValue.Success)
                {
                    if (debug)
                        log.Debug($"{ServiceInfo.ToLogString()} Control granted");

                    resistanceControlGranted = true;
                    if (command != null)
                    {
                        if (command.Type != CommandType.RequestFtmsControl)
                            SendCommand(command);
                        else
                            command.InvokeAction(CommandResponseCode.Success);
                    }
                }
                else
                {
                    // Controllable but no more control. Check FTMS spec...
                    log.Warn($"{ServiceInfo.ToLogString()} Resistance control not granted, removing controllable flag");
                    // Clearing this flag stops CheckState from waiting for a grant. The queued
                    // command gets no callback on this path.
                    supportsResistanceControl = false;
                }

                // Either should opens channel from start.
                CheckAndSetState();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the tracked targets in step with changes the device reports, including ones made
        /// by another controller, so SendTargetPower and SendTargetSlope compare against the
        /// current device state.
        /// </summary>
        private void StatusCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            StatusValue value;
            var responseType = CheckCharacteristicResponse<StatusValue>(characteristic, response, (info, bleResponse) => new StatusValue(bleResponse.Data), out value);
            if (responseType != CommandResponseCode.Success)
            {
                log.Warn($"{characteristic.ToLogString()} read failed, response type: {responseType}.");
                return;
            }

            if (debug)
                log.Debug($"Status Changes {value.StatusCode} - Timestamp : {Clock.Now}");

            switch (value.StatusCode)
            {
                case StatusOpCode.TargetPowerChanged:
                    // A status without parameters leaves the tracked targets unchanged.
                    if (value.PowerParams == null)
                        break;

                    targetPowerOnDevice = value.PowerParams;
                    targetSlopeOnDevice = null;
                    break;
                case StatusOpCode.IndoorBikeSimulationParametersChanged:
                    if (value.SlopeParams == null)
                        break;

                    targetPowerOnDevice = null;
                    targetSlopeOnDevice = value.SlopeParams;
                    break;
                // Control is requested again at once. Because the session flag is cleared, a later
                // slope command will also send StartOrResume again.
                case StatusOpCode.ControlPermissionLost:
                    log.Error($"{ServiceInfo.ToLogString()} Control permission lost!");
                    resistanceControlGranted = false;
                    trainingSessionStarted = false;
                    SendCommand(CommandFactory.RequestFtmsControl());
                    break;
            }
        }
    }
}
