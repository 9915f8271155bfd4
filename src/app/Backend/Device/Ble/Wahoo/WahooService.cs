/*
 * Extends a cycling power service so that target power and target slope commands are sent to a
 * trainer's control point characteristic. When characteristics are discovered, the control point
 * is found by GUID and subscribed to. A successful subscription adds both command types to
 * SupportedCommands, registers the notification handler and sets subscribed, which CheckState
 * requires. SendCommand routes the two commands through ProcessBasicCommand to per-type senders,
 * and each sender writes only when NeedsSendResistance asks for it. Control point notifications
 * complete the pending command and update the cached power, slope and simulation values; a
 * simulation reply re-sends the slope command so that the grade follows.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public class WahooService : CyclingPower.CyclingPowerService
    {
        internal WahooService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged)
            : base(service, settings, hwInterface, serviceStateChanged)
        {
        }

        public override bool SendCommand(Command command)
        {
            // A null characteristic means this service cannot send the command, so false is
            // returned and nothing is written.
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null) return false;

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand<int, PowerParams>(
                        command, characteristic,
                        power => new PowerParams(power),
                        SendTargetPower);

                case CommandType.SetTargetSlope:
                    // Simulation parameters built from settings are compared with those the device
                    // last confirmed. If they differ, they are written first, and the reply
                    // handler re-sends the slope command. Once the confirmed parameters match, the
                    // slope branch is taken.
                    if (NeedSendSimParams())
                        return ProcessBasicCommand<SimParams>(
                            command, characteristic,
                            () => new SimParams(settings),
                            SendSimParams);
                    else
                        return ProcessBasicCommand<double, SlopeParams>(
                            command, characteristic,
                            slope => new SlopeParams(slope),
                            SendTargetSlope);
            }
            // Command types other than these two are left to the cycling power base class.
            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetTargetSlope:
                    // Both commands use the control point characteristic, which stays null until
                    // CharacteristicsDiscovered finds it.
                    return kickrCharacteristic;
            }
            return base.GetCharacteristicForCommandType(type);
        }

        protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<System.Collections.Generic.List<BleCharacteristicInfo>> response)
        {
            // The base class handles the cycling power characteristics first; only the control
            // point is added here.
            base.CharacteristicsDiscovered(service, response);
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.WahooControlPoint))
                {
                    kickrCharacteristic = characteristic;
                    // Every characteristic whose GUID matches is subscribed to, and the field
                    // keeps the last match. The outcome arrives in
                    // ControlPointCharacteristicSubscribed.
                    hwInterface.SubscribeCharacteristic(kickrCharacteristic, ControlPointCharacteristicSubscribed);
                }
            });
        }

        private void ControlPointCharacteristicWrote(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response)
        {
            // Only the write outcome is checked here. The command itself is completed later by
            // ControlPointCharacteristicRead, when the device notifies its reply.
            CheckCharacteristicWroteResponse(characteristic, response, true);
        }

        private void ControlPointCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!BleService.CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                // On failure the service is marked Failed, subscribed stays false and the two
                // commands are never added as supported.
                State = ServiceState.Failed;
                return;
            }
            SupportedCommands |= CommandType.SetTargetPower | CommandType.SetTargetSlope;
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, ControlPointCharacteristicRead);
            subscribed = true;
            // State is re-evaluated now that subscribed is true, since CheckState below requires
            // it.
            CheckAndSetState();
        }

        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            // When no write is needed, no notification will follow. The pending command is
            // therefore removed here and completed at once with the cached power, which may be
            // null.
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
                return WriteControlResistance(characteristic, WahooFactory.SetPowerPacket(powerParams), ControlPointCharacteristicWrote);
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetPowerOnDevice?.Power);
            return true;
        }

        private bool SendSimParams(Command command, BleCharacteristicInfo characteristic, SimParams simParams)
        {
            byte[] bytes = WahooFactory.SetSimPacket(simParams);
            if (debug) log.Debug("Sending simulation params: " + bytes.ToHexString());
            // No skip check is made here, because NeedSendSimParams has already decided that these
            // parameters differ from the device's.
            return hwInterface.WriteCharacteristic(characteristic, bytes, BleCharacteristicWriteType.WriteWithResponse, ControlPointCharacteristicWrote);
        }

        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (NeedsSendResistance(targetSlopeOnDevice, slopeParams))
                return WriteControlResistance(characteristic, WahooFactory.SetSlopePacket(slopeParams), ControlPointCharacteristicWrote);
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetSlopeOnDevice?.Slope);
            return true;
        }

        private bool NeedSendSimParams()
        {
            SimParams simParams = new SimParams(settings);
            // The cast selects the BaseParams overload of Equals. simParamsOnDevice is null before
            // any simulation reply and after an ERG reply, and the comparison is then made against
            // null.
            return !simParams.Equals((BaseParams)simParamsOnDevice);
        }

        private void ControlPointCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The pending command is taken first so that the error paths can report it. It may be
            // null when the device notifies on its own.
            CommandWrapper commandWrapper = GetAndRemoveCommand(characteristic);
            ControlPointValue controlPointValue;
            CommandResponseCode result = CheckCharacteristicResponse(characteristic, response,
                (info, bleResponse) => new ControlPointValue(bleResponse.Data), out controlPointValue);
            if (result != CommandResponseCode.Success)
            {
                InvokeError(commandWrapper, result);
                return;
            }
            // Listeners receive every successfully parsed value, including values that arrive with
            // no pending command.
            characteristicChanged.Call(this, controlPointValue);

            var command = commandWrapper?.Command;
            if (command == null) return;

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    if (controlPointValue.RequestCode == ControlPointOpCode.SetErgMode)
                    {
                        if (controlPointValue.PowerParams != null)
                            targetPowerOnDevice = controlPointValue.PowerParams;
                        else if (commandWrapper.Params is PowerParams powerParams)
                            targetPowerOnDevice = powerParams;
                        else
                            log.Warn("Command returned with no value");
                        // Entering ERG mode invalidates the simulation and slope caches, so a
                        // later slope command resends the simulation parameters.
                        simParamsOnDevice = null;
                        targetSlopeOnDevice = null;
                        command.InvokeAction(CommandResponseCode.Success, targetPowerOnDevice?.Power);
                        return;
                    }
                    break;

                case CommandType.SetTargetSlope:
                    if (controlPointValue.RequestCode == ControlPointOpCode.SetSimMode)
                    {
                        if (commandWrapper.Params is SimParams simParams)
                            simParamsOnDevice = simParams;
                        else
                            log.Warn("Command returned with no value");
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = null;
                        if (debug)
                        {
                            log.Debug("Simulation params response: " + controlPointValue.RawData.ToHexString() + "\n" + ServiceInfo.ToLogString());
                        }
                        // The simulation parameters are now cached, so this second pass goes
                        // through the slope branch and sends the grade itself.
                        SendCommand(command);
                        return;
                    }
                    if (controlPointValue.RequestCode == ControlPointOpCode.SetGrade)
                    {
                        if (controlPointValue.PowerParams != null)
                            targetSlopeOnDevice = controlPointValue.SlopeParams;
                        else if (commandWrapper.Params is SlopeParams slopeParams)
                            targetSlopeOnDevice = slopeParams;
                        else
                            log.Warn("Command returned with no value");
                        // A grade reply clears the cached power, so the next power command is
                        // compared against null rather than a stale target.
                        targetPowerOnDevice = null;
                        command.InvokeAction(CommandResponseCode.Success, controlPointValue.TargetSlope);
                        return;
                    }
                    break;
            }
            // A reply whose op code does not match the pending command's type ends that command
            // with UnexpectedResult.
            log.Warn($"{characteristic.ToLogString()} unexpected command type: {command.Type} " +
                     $"and request code: {controlPointValue.RequestCode}");
            InvokeError(commandWrapper, CommandResponseCode.UnexpectedResult);
        }

        protected override bool CheckState()
        {
            // The service is ready only after the control point subscription has succeeded and the
            // base conditions also hold.
            return subscribed && base.CheckState();
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once, when the type initialises, so later changes to the log level or config
        /// do not affect it.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;
        private BleCharacteristicInfo kickrCharacteristic;
        private bool subscribed;
        /// <summary>
        /// The last values confirmed by the device in each mode, used to decide whether a write is
        /// needed. They are null when no value is known or when another mode has cleared them.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SimParams simParamsOnDevice;
        private SlopeParams targetSlopeOnDevice;
    }
}
