/*
 * Drives a cycling speed and cadence service: after discovery it reads the feature characteristic,
 * subscribes to measurements and reads the sensor location. Readiness needs both a successful
 * feature read and a successful measurement subscription, and a failure of either sets Failed.
 * Each measurement notification is compared with the previous one to record speed (wheel
 * revolutions per second times the configured wheel circumference) and cadence (crank revolutions
 * per minute). Each successfully parsed value is passed on to characteristicChanged listeners.
 */
using System;
using AiUnity.NLog.Core;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Csc
{
	
	public class CscService : BleService
	{
		/// <summary>
		/// Null until the sensor location read succeeds; that read plays no part in CheckState.
		/// </summary>
		public SensorLocation? SensorLocation;
		private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

		private bool cscFeatureCharacteristicRead;
		private bool cscMeasurementCharacteristicSubscribed;

		/// <summary>
		/// Previous successfully parsed measurement, used as the baseline for the next speed and
		/// cadence deltas; null until the first one arrives.
		/// </summary>
		private MeasurementValue lastValue;

		internal CscService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged) :
			base(service, settings, hwInterface, serviceStateChanged)
		{
		}

		protected override bool CheckState()
		{
			return cscFeatureCharacteristicRead && cscMeasurementCharacteristicSubscribed;
		}

		protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
		{
			response.Data.ForEach(characteristic =>
			{
				if (characteristic.MatchGuid(BleApi.Characteristics.CscFeature))
				{
					hwInterface.ReadCharacteristic(characteristic, CscFeatureCharacteristicRead);
				}
				else if (characteristic.MatchGuid(BleApi.Characteristics.CscMeasurement))
				{
					hwInterface.SubscribeCharacteristic(characteristic, CscMeasurementCharacteristicSubscribed);
				}
                else if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
                {
                    hwInterface.ReadCharacteristic(characteristic, SensorLocationCharacteristicRead);
                }
            });
		}

		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
		{
			// No command type maps to a characteristic of this service.
			return null;
		}

		private void CscMeasurementCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
		{
			if (!CheckCharacteristicSubscribedResponse(characteristic, response))
			{
				State = ServiceState.Failed;
				return;
			}

			// The update handler is registered only after a successful subscription; notifications
			// then arrive in CscMeasurementCharacteristicRead.
			hwInterface.RegisterCharacteristicUpdatedAction(characteristic, CscMeasurementCharacteristicRead);
			cscMeasurementCharacteristicSubscribed = true;

			CheckAndSetState();
		}

		private void CscFeatureCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			if (CheckCharacteristicResponse(characteristic, response, 
			                                (info, bleResponse) => { return new FeatureValue(response.Data); }, out FeatureValue value) != CommandResponseCode.Success)
			{
				State = ServiceState.Failed;
				return;
			}

			if (value.SupportsSpeed)
			{
				AddSupportedAttribute(SydenorAttribute.Speed);
			}

			if (value.SupportsCadence)
			{
				AddSupportedAttribute(SydenorAttribute.Cadence);
			}

			characteristicChanged.Call(this, value);

			cscFeatureCharacteristicRead = true;
			CheckAndSetState();
		}

		private void CscMeasurementCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			if (CheckCharacteristicResponse(characteristic, response, 
			                                (info, bleResponse) => { return new MeasurementValue(response.Data); }, out MeasurementValue value) != CommandResponseCode.Success ||
			    value == null)
			{
				return;
			}

			if (value.Flags.HasFlag(MeasurementFlags.CrankRevolution))
			{
				CheckAndAddSupportedAttribute(SydenorAttribute.Cadence);
			}

			if (value.Flags.HasFlag(MeasurementFlags.WheelRevolution))
			{
				CheckAndAddSupportedAttribute(SydenorAttribute.Speed);
			}

			if (SupportsAttribute(SydenorAttribute.Speed))
			{
				// Speed is recorded only when the wheel event time changed, so a notification with
				// no new revolution records nothing. The first notification has no previous time,
				// so it records NaN from WheelFrequency.
				int? oldTime = lastValue?.WheelRevolution?.Time;
				int? newTime = value.WheelRevolution?.Time;
				if (oldTime != newTime)
				{
					// Example: 2 wheel revolutions over 1024 ticks is 2 per second, and a
					// circumference of 2.1 then records 4.2.
					RecordValue(SydenorAttribute.Speed, value.WheelFrequency(lastValue) * settings.WheelCircumference);
				}
			}

			if (SupportsAttribute(SydenorAttribute.Cadence))
			{
				int? oldTime = lastValue?.CrankRevolution?.Time;
				int? newTime = value.CrankRevolution?.Time;
				if (oldTime != newTime)
				{
					// CrankFrequency is per second, so multiplying by 60 gives revolutions per
					// minute: 1.5 per second records 90.
					RecordValue(SydenorAttribute.Cadence, value.CrankFrequency(lastValue) * 60);
				}
			}

			characteristicChanged.Call(this, value);
			// Stored even when a time was unchanged, so the next delta is taken from this sample.
			lastValue = value;
		}
		
		private void SensorLocationCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			if (CheckCharacteristicResponse(characteristic, response, 
			                                (info, bleResponse) => { return new SensorLocationValue(response.Data); }, out SensorLocationValue value) != CommandResponseCode.Success)
			{
				return;
			}

			SensorLocation = value.SensorLocation;
			characteristicChanged.Call(this, value);
		}
	}
}
