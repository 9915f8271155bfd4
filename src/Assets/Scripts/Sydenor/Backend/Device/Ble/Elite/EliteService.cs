/*
 * Sets rider and bike weight on an Elite trainer. Discovery stores the weight characteristic and
 * advertises SetSystemWeight. SendCommand then passes that command to the base
 * ProcessBasicCommand, with params built from the settings. A write is sent only when those params
 * differ from the last ones the device acknowledged; otherwise success is reported at once.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class EliteService : BleService
    {
        /// <summary>
        /// Null until discovery finds the weight characteristic; CheckState and command routing
        /// both depend on it.
        /// </summary>
        private BleCharacteristicInfo eliteSystemWeightCharacteristic;

        /// <summary>
        /// Last params whose write was acknowledged for the matching pending command; null at
        /// first, so the first send always counts as a change.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;

        public EliteService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged)
        {
        }

        public override bool SendCommand(Command command)
        {
            // A null result means the base check refused the command, so false is returned without
            // sending anything.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
                return false;

            switch (command.Type)
            {
                case CommandType.SetSystemWeight:
                    // The lambda reads the weights from the settings when it is invoked, so each
                    // command picks up the current values.
                    return ProcessBasicCommand(command, characteristic,
                        () => new SystemWeightParams(settings),
                        SendSetSystemWeight);
            }

            // Every command type other than SetSystemWeight is left to the base implementation.
            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // SetSystemWeight is the only type with a characteristic here, and it still maps to
            // null before discovery.
            switch (type)
            {
                case CommandType.SetSystemWeight:
                    return eliteSystemWeightCharacteristic;
                default:
                    return null;
            }
        }

        protected override void CharacteristicsDiscovered(BleServiceInfo service,
            BleResponse<List<BleCharacteristicInfo>> response)
        {
            // A matching characteristic sets the command flag and is stored; a later match would
            // replace the stored one.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.EliteSystemWeight))
                {
                    SupportedCommands |= CommandType.SetSystemWeight;
                    eliteSystemWeightCharacteristic = characteristic;
                }
            });
            // Runs after the loop so the state check can see a characteristic found in this batch.
            CheckAndSetState();
        }

        protected override bool CheckState()
        {
            return eliteSystemWeightCharacteristic != null;
        }

        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic,
            SystemWeightParams systemWeightParams)
        {
            // Equality is decided by Equals on SystemWeightParams.
            if (NeedsSendWeight(systemWeightOnDevice, systemWeightParams))
            {
                // On this path the method returns the write's result. The stored weight and the
                // success callback are set only inside the write callback.
                return WriteControlResistance(characteristic, EliteFactory.SetSystemWeightPacket(systemWeightParams),
                    (info, response) =>
                    {
                        if (CheckCharacteristicWroteResponse(characteristic, response, true))
                        {
                            // Pops the pending command for the characteristic; if it is a
                            // different command, nothing is recorded or reported.
                            if (command != GetAndRemoveCommand(characteristic)?.Command)
                                return;
                            systemWeightOnDevice = systemWeightParams;
                            command?.InvokeSuccessAction(null);
                        }
                    });
            }

            // Unchanged weight: the pending command is dropped and success is reported with no
            // write. For example, a second identical 75 kg / 9 kg request sends nothing once the
            // first has been acknowledged.
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(null);
            return true;
        }

        private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue)
        {
            // Static object.Equals: true when both are null, false when only one is, otherwise the
            // first argument's Equals decides.
            return !Equals(actual, newValue);
        }
    }
}
