/*
 * Exposes the battery level characteristic as a BLE service. After discovery it keeps the battery
 * level characteristic, marks the service Ready and sends a GetBatteryLevel command at once.
 * SendCommand queues the command against the characteristic and starts a read. The read callback
 * removes the queued command, parses the value, updates Battery, notifies listeners and completes
 * the command with the response code.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Battery
{
	public class BatteryService : BleService
	{
		private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

		public int? Battery { get; private set; }

		private BleCharacteristicInfo batteryLevelCharacteristic;

		internal BatteryService(BleServiceInfo service, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged) :
			base(service, null, hwInterface, serviceStateChanged)
		{
		}

		protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
		{
			response.Data.ForEach(characteristic =>
			{
				if (characteristic.MatchGuid(BleApi.Characteristics.BatteryLevel))
				{
					batteryLevelCharacteristic = characteristic;
					SupportedCommands |= CommandType.GetBatteryLevel;
				}
			});

			// Ready is set whether or not the battery level characteristic was found; if it was
			// not found, GetCharacteristicForCommandType returns null for the command sent below.
			State = ServiceState.Ready;

			SendCommand(CommandFactory.GetBatteryLevel());
		}

		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
		{
			if (type == CommandType.GetBatteryLevel)
			{
				return batteryLevelCharacteristic;
			}

			return null;
		}

		public override bool SendCommand(Command command)
		{
			BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
			if (characteristic == null)
			{
				return false;
			}

			CommandType type = command.Type;
			if (type == CommandType.GetBatteryLevel)
			{
				// Queued before the read starts so that the callback can find the command by
				// characteristic and type.
				AddCommand(characteristic, command);
				hwInterface.ReadCharacteristic(characteristic, BatteryLevelCharacteristicRead);
				return true;
			}

			return base.SendCommand(command);
		}

		private void BatteryLevelCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			CommandWrapper wrapper = GetAndRemoveCommand(characteristic, CommandType.GetBatteryLevel);

			CommandResponseCode responseCode = CheckCharacteristicResponse(characteristic, response, 
			                                                                (info, bleResponse) => { return new BatteryLevelValue(response.Data); }, out BatteryLevelValue value);

			if (responseCode == CommandResponseCode.Success)
			{
				Battery = value.BatteryLevel;
				characteristicChanged.Call(this, value);
			}

			// Also runs on failure; value?.BatteryLevel is null when no value was produced, and
			// completion is skipped when no queued command was found.
			wrapper?.Command.InvokeAction(responseCode, value?.BatteryLevel);
		}
	}
}
