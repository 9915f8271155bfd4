/*
 * Tests the BLE device and its trainer services against a fake driver that implements
 * IBleHwInterface. The driver records every write and every characteristic-update callback, and
 * queues each asynchronous reply (connect, discovery, read, write, subscribe) instead of calling
 * it. Nothing answers until a test calls Answer. Each test sets the driver's services,
 * characteristics and read data, builds a device or a single service, calls Answer to play back
 * the chain of replies, and then sends notifications by calling a stored update callback directly.
 * The constructor points IoC at a resolver that returns one EventAggregator and null for any other
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.CycleOps;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.DeviceSet;
using Xunit;
using BleApi = Sydenor.Backend.Device.Ble.BleApi;

namespace Sydenor.Tests.Device.Ble
{
    /// <summary>
    /// The BLE device and its services on devices the simulated plugin doesn't have: a Bluetooth driver that answers
    /// each call as the test set it up, when the test runs the answers.
    /// </summary>
    [Collection("IoC")]
    public class BleDeviceTests
    {
        /// <summary>
        /// Its address "CAFE" is the one the device is built with, and GetPeripheral returns this
        /// same peripheral for any address.
        /// </summary>
        private class Peripheral : BlePeripheralInfo { public Peripheral() : base("CAFE", "Trainer") { } }
        private class Service : BleServiceInfo { public Service(Guid id, BlePeripheralInfo p) : base(id, p) { } }
        private class Characteristic : BleCharacteristicInfo
        {
            /// <summary>
            /// Every fake characteristic offers both Write and Notify, whatever its id.
            /// </summary>
            public Characteristic(Guid id, BleServiceInfo s) : base(id, s, BleCharacteristicProperties.Write | BleCharacteristicProperties.Notify) { }
        }

        private class Driver : IBleHwInterface
        {
            public readonly Peripheral Peripheral = new Peripheral();
            public readonly List<Guid> Services = new List<Guid>();
            public readonly Dictionary<Guid, Guid[]> Characteristics = new Dictionary<Guid, Guid[]>(); // none: discovery fails
            /// <summary>
            /// Keyed by characteristic id. An id left out means its read is never answered at all,
            /// not that it fails.
            /// </summary>
            public readonly Dictionary<Guid, byte[]> Reads = new Dictionary<Guid, byte[]>();
            public readonly List<byte[]> Written = new List<byte[]>();
            public readonly Dictionary<BleCharacteristicInfo, CharacteristicUpdatedCallback> Updated =
                new Dictionary<BleCharacteristicInfo, CharacteristicUpdatedCallback>();
            private readonly Queue<Action> answers = new Queue<Action>();

            /// <summary>
            /// The count is checked again after each reply. Replies queued by callbacks during the
            /// loop also run, so one call plays back a whole chain such as connect, then service
            /// discovery, then characteristic discovery.
            /// </summary>
            public void Answer()
            {
                while (answers.Count > 0) answers.Dequeue()();
            }

            public BleState BleState => BleState.On;
            public bool IsDisposed => false;
            public event TEventHandler<IBleHwInterface, BleState> BluetoothStateChanged { add { } remove { } }
            public event TEventHandler<IBleHwInterface, BleHwInterfaceError> HwInterfaceError { add { } remove { } }
            public void ScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback) { }
            public void StopScan() { }
            public BlePeripheralInfo GetPeripheral(string address) => Peripheral;

            /// <summary>
            /// Connecting always succeeds.
            /// </summary>
            public void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback) =>
                answers.Enqueue(() => callback(peripheral, new BleResponse { IsSuccess = true }));

            public void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback) { }
            public void ReleasePeripheral(BlePeripheralInfo peripheral) { }

            /// <summary>
            /// Returns one service for each id in Services, in that order.
            /// </summary>
            public void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback) =>
                answers.Enqueue(() => callback(peripheral, new BleResponse<List<BleServiceInfo>>
                    { IsSuccess = true, Data = Services.Select(id => (BleServiceInfo)new Service(id, peripheral)).ToList() }));

            /// <summary>
            /// A service with no entry in Characteristics gets an error response instead of a list.
            /// </summary>
            public void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback) =>
                answers.Enqueue(() => callback(service, Characteristics.TryGetValue(service.Id, out var ids)
                    ? new BleResponse<List<BleCharacteristicInfo>>
                        { IsSuccess = true, Data = ids.Select(id => (BleCharacteristicInfo)new Characteristic(id, service)).ToList() }
                    : new BleResponse<List<BleCharacteristicInfo>> { Error = new BleHwInterfaceError("discovery failed") }));

            public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
            {
                if (Reads.TryGetValue(characteristic.Id, out var data))
                    answers.Enqueue(() => callback(characteristic, new BleResponse<byte[]> { IsSuccess = true, Data = data }));
            }

            public bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
                CharacteristicWroteCallback callback)
            {
                // The bytes are recorded when the write is made, before Answer. The method returns
                // true and the success reply is queued.
                Written.Add(data);
                answers.Enqueue(() => callback(characteristic, new BleResponse<BleCharacteristicWriteType> { IsSuccess = true, Data = writeType }));
                return true;
            }

            public void SubscribeCharacteristic(BleCharacteristicInfo characteristicInfo, CharacteristicNotificationEnabledCallback callback) =>
                answers.Enqueue(() => callback(characteristicInfo, new BleResponse { IsSuccess = true }));

            public void RegisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback action) { }
            public void UnregisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral) { }
            /// <summary>
            /// A later registration for the same characteristic replaces the earlier one. The tests
            /// call Updated.Single(), so they need exactly one registration.
            /// </summary>
            public void RegisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic, CharacteristicUpdatedCallback action) =>
                Updated[characteristic] = action;
            public void UnregisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic) { }
            public void Dispose() { }
        }

        private readonly Driver driver = new Driver();

        public BleDeviceTests()
        {
            var messenger = new EventAggregator();
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
        }

        [Fact]
        public void ADeviceWhoseDeviceInformationFails_ConnectsWithoutTheTrainerServiceWaitingForIt()
        {
            // Neither service has characteristics set up, so discovery fails for both. The device
            // must still reach Connected.
            driver.Services.AddRange(new[] { BleApi.Services.DeviceInfo, BleApi.Services.CycleOps });
            var device = new BleDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, "CAFE").Build(),
                DeviceEnvironment.GetInstance(), driver);
            driver.Answer();

            Assert.Equal(DeviceConnectionStatus.Connected, device.ConnectionStatus);
        }

        [Fact]
        public void APhantomSetsAndReportsItsGearRatio()
        {
            var serviceInfo = new Service(BleApi.Services.CycleOps, driver.Peripheral);
            // The control point is this service's only characteristic, so it is the only update
            // callback that gets registered.
            driver.Characteristics[serviceInfo.Id] = new[] { BleApi.Characteristics.CycleOpsControlPoint };
            var service = new CycleOpsService(serviceInfo, DeviceEnvironment.GetInstance(), driver, (s, state) => { }, ProductType.Phantom);
            // Plays back the discovery and the subscription that the constructor queued.
            driver.Answer();

            object gear = null;
            Assert.True(service.SendCommand(new Command(CommandType.SetTargetGear, new GearData { Front = 50, Rear = 25 },
                (status, data) => gear = status.IsSuccess ? data : status.ResponseCode)));
            driver.Answer();
            // Single() also checks that the command caused exactly one write.
            Assert.Equal(new byte[] { 0x02, 0x10, 200, 0 }, driver.Written.Single().Take(4));

            // A notification whose bytes 2 to 5 repeat the written command. It has to complete
            // both the pending command and CurrentGear.
            driver.Updated.Single().Value(driver.Updated.Single().Key, new BleResponse<byte[]>
                { IsSuccess = true, Data = new byte[] { 1, 0, 0x02, 0x10, 200, 0, 0, 0, 0, 0 } });
            Assert.Equal(2.0, gear);
            Assert.Equal(2.0, service.CurrentGear);
        }

        [Fact]
        public void AnEliteTrainersControlPointAnswerThatFailsToRead_FailsTheCommandWaitingForIt()
        {
            var serviceInfo = new Service(BleApi.Services.FitnessMachine, driver.Peripheral);
            driver.Characteristics[serviceInfo.Id] = new[] { BleApi.Characteristics.FitnessMachineFeature, BleApi.Characteristics.FitnessMachineControlPoint };
            driver.Reads[BleApi.Characteristics.FitnessMachineFeature] = new byte[] { 0, 0, 0, 0, 1 << 3, 0, 0, 0 }; // target power
            var service = new FtmsService(serviceInfo, DeviceEnvironment.GetInstance(), driver, (s, state) => { }) { RequiresStartTrainingSession = true };
            // Plays back the discovery, the feature read and the subscription.
            driver.Answer();

            CommandResponseStatus answer = null;
            Assert.True(service.SendCommand(CommandFactory.RequestFtmsControl(status => answer = status)));
            driver.Answer();
            // The notification carries only an error and no data. answer must already be set when
            // this call returns, or the next line throws on null.
            driver.Updated.Single().Value(driver.Updated.Single().Key, new BleResponse<byte[]> { Error = new BleHwInterfaceError("read failed") });
            Assert.False(answer.IsSuccess);
        }
    }
}
