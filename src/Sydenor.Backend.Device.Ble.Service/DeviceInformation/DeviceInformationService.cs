/*
 * Reads the device information characteristics after discovery and keeps their values as
 * properties. For each recognized characteristic, discovery issues an asynchronous read. The read
 * callback decodes the PnP ID with its own parser and every other characteristic as a UTF-8
 * string. It stores the value and raises characteristicChanged. The service accepts no commands.
 * It is marked Ready as soon as the reads are issued, so its properties can still be null while
 * Ready.
 */
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.HwInterface;
using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Characteristic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
	public class DeviceInformationService : BleService
	{
		public string Manufacturer { get; private set; }
		public string Model { get; private set; }
		public string Serial { get; private set; }
		public string FwRevision { get; private set; }
		public string HwRevision { get; private set; }
		public string SwRevision { get; private set; }
		public PnPId? PnPId { get; private set; }

        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once per process, so changing the config flag later has no effect on logging
        /// here.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        internal DeviceInformationService(BleServiceInfo service, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged) : base(service, null, hwInterface, serviceStateChanged)
		{
		}


		protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
		{
			// Characteristics that match none of the known ids are neither read nor stored.
			response.Data.ForEach(delegate (BleCharacteristicInfo characteristic)
			{
				if (characteristic.MatchGuid(BleApi.Characteristics.ManufactureNameString))
				{
					AddAndReadCharacteristic(characteristic);
				}
				if (characteristic.MatchGuid(BleApi.Characteristics.FirmwareRevision))
				{
					AddAndReadCharacteristic(characteristic);
				}
				if (characteristic.MatchGuid(BleApi.Characteristics.HardwareRevision))
				{
					AddAndReadCharacteristic(characteristic);
				}
				if (characteristic.MatchGuid(BleApi.Characteristics.SoftwareRevision))
				{
					AddAndReadCharacteristic(characteristic);
				}
				if (characteristic.MatchGuid(BleApi.Characteristics.ModelNumber))
				{
					AddAndReadCharacteristic(characteristic);
				}
				if (characteristic.MatchGuid(BleApi.Characteristics.SerialNumber))
				{
					AddAndReadCharacteristic(characteristic);
				}
                if (characteristic.MatchGuid(BleApi.Characteristics.PnPId))
                {
                    AddAndReadCharacteristic(characteristic);
                }
            });
            // Set right after the reads are issued, before any CharacteristicRead callback has
            // run.
            State = ServiceState.Ready;
		}


		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
		{
			// No command maps to a characteristic in this service.
			return null;
		}

		private void AddAndReadCharacteristic(BleCharacteristicInfo characteristic)
		{
			// Only issues the read; the value arrives later through CharacteristicRead.
			hwInterface.ReadCharacteristic(characteristic, new CharacteristicReadCallback(CharacteristicRead));
		}

        private void CharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The PnP ID is binary, so it is handled before the UTF-8 path and never reaches it.
            if(characteristic.MatchGuid(BleApi.Characteristics.PnPId))
            {
                var code = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new PnPIdCharacteristicValue(bleResponse.Data), out var pnpidCharacteristic);
                if (code != CommandResponseCode.Success)
                {
                    // On a failed check the previous PnPId value is kept and no change event is
                    // raised.
                    return;
                }

                PnPId = pnpidCharacteristic.PnPId;
                characteristicChanged.Call(this, pnpidCharacteristic);
                return;
            }

           
            // Every other characteristic read here is decoded as a UTF-8 string, whichever id it
            // has.
            var utf8Code = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new UTF8StringValue(characteristic.Id, bleResponse.Data), out var utf8Characteristic);
            if (utf8Code != CommandResponseCode.Success)
            {
                return;
            }

            if (characteristic.MatchGuid(BleApi.Characteristics.ManufactureNameString))
            {
                Manufacturer = utf8Characteristic.Value;
            }
            else if (characteristic.MatchGuid(BleApi.Characteristics.FirmwareRevision))
            {
                FwRevision = utf8Characteristic.Value;
            }
            else if (characteristic.MatchGuid(BleApi.Characteristics.HardwareRevision))
            {
                HwRevision = utf8Characteristic.Value;
            }
            else if (characteristic.MatchGuid(BleApi.Characteristics.SoftwareRevision))
            {
                SwRevision = utf8Characteristic.Value;
            }
            else if (characteristic.MatchGuid(BleApi.Characteristics.ModelNumber))
            {
                Model = utf8Characteristic.Value;
            }
            else if (characteristic.MatchGuid(BleApi.Characteristics.SerialNumber))
            {
                Serial = utf8Characteristic.Value;
            }
            else if (debug)
            {
                log.Debug($"Unknown characteristic updated: {characteristic}");
            }

            characteristicChanged.Call(this, utf8Characteristic);
		}
	}
}
