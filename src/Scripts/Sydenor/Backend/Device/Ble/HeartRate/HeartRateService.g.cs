using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public class HeartRateService : BleService
    {
        private BleCharacteristicInfo heartRateCharacteristic;
        public BodySensorLocation? BodySensorLocation { get; private set; }

        internal HeartRateService(BleServiceInfo service, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged) : base(
            service, null, hwInterface, serviceStateChanged)
        {
        }

        public override void Release()
        {
            if (heartRateCharacteristic != null)
            {
                hwInterface.UnregisterCharacteristicUpdatedAction(heartRateCharacteristic);
            }
        }

        protected override void CharacteristicsDiscovered(BleServiceInfo service,
            BleResponse<List<BleCharacteristicInfo>> response)
        {
            foreach (var c in response.Data)
            {
                if (c.MatchGuid(BleApi.Characteristics.Hrm))
                {
                    heartRateCharacteristic = c;
                    hwInterface.SubscribeCharacteristic(c, HrmCharacteristicSubscribed);
                }

                if (c.MatchGuid(BleApi.Characteristics.BodySensorLocation))
                {
                    hwInterface.ReadCharacteristic(c, BodySensorLocationCharacteristicRead);
                }
            }
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            return null;
        }

        private void HrmCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!CheckCharacteristicSubscribedResponse(characteristic, response))
            {
                State = ServiceState.Failed;
                return;
            }

            AddSupportedAttribute(SydenorAttribute.HeartRate);

            hwInterface.RegisterCharacteristicUpdatedAction(characteristic, HrmCharacteristicRead);
            State = ServiceState.Ready;
        }

        private void BodySensorLocationCharacteristicRead(BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response,
                    (info, bleResponse) => new BodySensorLocationValue(bleResponse.Data),
                    out var v) !=
                CommandResponseCode.Success) return;

            BodySensorLocation = v.SensorLocation;
            characteristicChanged.Call(this, v);
        }

        private void HrmCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response,
                    (info, bleResponse) => new HeartRateMeasurementValue(bleResponse.Data),
                    out var v) !=
                CommandResponseCode.Success) return;

            characteristicChanged.Call(this, v);
            RecordValue(SydenorAttribute.HeartRate, v.BeatsPerMinute);
        }
    }
}
