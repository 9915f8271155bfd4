/*
 * Extends the FTMS service with a CycleOps system-weight characteristic. Discovery looks for that
 * characteristic, subscribes to it, and registers an indication handler once the subscription
 * succeeds. A SetSystemWeight command builds weight parameters from settings and writes them only
 * when they differ from the last weight the device confirmed. The indication handler then
 * completes the pending command and records the confirmed weight. Readiness requires the base
 * checks plus the discovered characteristic.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class CycleOpsFtmsService : FtmsService
    {
        private BleCharacteristicInfo setWeightCharacteristic;
        /// <summary>
        /// Stays null until a successful indication, so the first weight command always differs and
        /// is written.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;

        // Constructor should only be called from service factory class
        internal CycleOpsFtmsService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, BleService.ServiceStateChanged serviceStateChanged) : base(service, settings, hwInterface, serviceStateChanged)
        {
        }

        protected override bool CheckState()
        {
            // Without the weight characteristic the service never passes its state check, even
            // when the base FTMS checks succeed.
            return base.CheckState()
                   && setWeightCharacteristic != null;
        }
        
        public override bool SendCommand(Command command)
        {
            // Only SetSystemWeight is intercepted here; every other command type goes through the
            // base FTMS handling.
            if (command.Type == CommandType.SetSystemWeight)
            {
                // A null result means the command cannot be sent now, and false is returned
                // without any further processing.
                var info = CheckServiceCanSendCommand(command);
                if (info == null)
                {
                    return false;
                }

                // Weight parameters are rebuilt from the current settings on every call, then
                // passed on to SendSetWeight.
                return ProcessBasicCommand(command, info, 
                                           () => new SystemWeightParams(settings), SendSetWeight);
            }

            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            if (type == CommandType.SetSystemWeight)
            {
                return setWeightCharacteristic;
            }

            return base.GetCharacteristicForCommandType(type);
        }

        protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
        {
            // The base handler runs first, then the same characteristic list is scanned for the
            // CycleOps weight characteristic.
            base.CharacteristicsDiscovered(service, response);
            
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.CycleOpsFtmsSystemWeight))
                {
                    // SetSystemWeight is advertised as supported only when the characteristic is
                    // present.
                    SupportedCommands |= CommandType.SetSystemWeight;
                    setWeightCharacteristic = characteristic;
                    hwInterface.SubscribeCharacteristic(characteristic, SetWeightCharacteristicSubscribed);
                }
            });
            
            // State is re-evaluated here and again after the subscription callback, since the
            // subscription finishes asynchronously.
            CheckAndSetState();
        }

        private bool SendSetWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams weightParams)
        {
            if (NeedsSendWeight(systemWeightOnDevice, weightParams))
            {
                // The write callback only checks the write response. Success is reported from
                // SetWeightCharacteristicIndicate, which takes the pending command and records the
                // weight.
                return WriteControlResistance(characteristic, CycleOpsFactory.SetSystemWeightPacket(weightParams), 
                                              delegate(BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> response)
                                              {
                                                  CheckCharacteristicWroteResponse(characteristic, response, true);
                                              });
            }
            else
            {
                // The weight already matches, so the pending entry is removed and success is
                // reported at once without writing.
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(null);
                return true;
            }
        }

        private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue)
        {
            // object.Equals handles a null cached value, giving true for needs-send when nothing
            // is confirmed yet.
            return !Equals(actual, newValue);
        }

        private void SetWeightCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!BleService.CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                // A failed subscription marks the whole service as failed, not only the weight
                // feature.
                State = ServiceState.Failed;
                return;
            }
            
            // The indication handler is registered only after the subscription is confirmed.
            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, SetWeightCharacteristicIndicate);
            CheckAndSetState();
        }

        private void SetWeightCharacteristicIndicate(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var responseCode = BleService.CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new SystemWeightValue(bleResponse.Data), out var value);
            
            // The pending command is removed before its type is checked, so a mismatched command
            // is failed rather than left waiting.
            var commandWrapper = GetAndRemoveCommand(characteristic);
            if (commandWrapper?.Command is not { } command)
            {
                // An indication with no pending command is ignored, and the cached weight is not
                // updated.
                return;
            }
            if (command.Type != CommandType.SetSystemWeight)
            {
                BleService.InvokeError(commandWrapper, CommandResponseCode.TypeMismatch);
                return;
            }

            if (responseCode == CommandResponseCode.Success)
            {
                // The confirmed weight is cached only on success, so a failed write is sent again
                // on the next command.
                systemWeightOnDevice = (SystemWeightParams)commandWrapper.Params;
                command.InvokeSuccessAction(null);
            }
            else
            {
                BleService.InvokeError(commandWrapper, responseCode);
            }
        }
    }
}
