/*
 * Manages one BLE peripheral, driving it from connection through service discovery to a ready
 * device, and routes commands and samples to the most suitable service it found. The constructor
 * resolves the peripheral and starts a connect attempt. A successful connect leads to service
 * discovery, and each known service UUID becomes a BleService wrapper. Cycling power, FTMS and
 * some CycleOps services are held in pendingServices until extra characteristic or PnP ID data
 * decides their concrete type. ServiceStateChanged gathers the state reports of all services and
 * marks the device Connected only once nothing is pending or preparing. A disconnect releases the
 * services and schedules a reconnect after one second.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ble.Battery;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Csc;
using Sydenor.Backend.Device.Ble.CycleOps;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.DeviceInformation;
using Sydenor.Backend.Device.Ble.Elite;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HeartRate;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Tacx;
using Sydenor.Backend.Device.Ble.Wahoo;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

#endregion

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Instance of BLE device. Responsible for keeping track of a BLE service (e.g. HWInterface) and creating a 'service' that works with the device
    /// bluetooth connection. 
    /// 
    /// To create a new BleDevice:
    /// {
    ///     new BleDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, HwInterface).Name(name)
    ///         .Address(address)
    ///         .Manufacturer(manufacturer)
    ///         .Build(),
    ///         Settings.Instance.Device,
    ///         BleHwInterfaceUnityPlugin.GetInstance());
    /// }
    /// 
    /// This device requires an instance of BleDeviceSettings and a IBleHwInterface. Sydenor uses a Unity plugin, BleHwInterfaceUnityPlugin.
    /// </summary>
    public class BleDevice : BaseDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug logging needs both the logger's debug level and the adapter debug switch in
        /// AppConfig, so BLE traces can be turned off on their own.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAdapter;
        
        public BlePeripheralInfo Peripheral { get; }

        /// <summary>
        /// Set when a connect attempt fails with error code 11. This class does not clear it, so
        /// afterwards ConnectToPeripheralIfPossible no longer starts any connect attempt.
        /// </summary>
        public bool OutOfChannelConnectFail { get; private set; }

        /// <summary>
        /// Every service UUID from discovery, kept across disconnects. CreateCycleOpsService uses
        /// it to tell whether a Device Information service exists, even when that service comes
        /// later in the same list.
        /// </summary>
        private readonly HashSet<Guid> allServices = new HashSet<Guid>();

        /// <summary>
        /// Live service wrappers. Commands, attributes and samples are resolved against this set
        /// only, and it is emptied on disconnect.
        /// </summary>
        private readonly HashSet<BleService> services = new HashSet<BleService>();

        /// <summary>
        /// Services whose concrete wrapper is not yet created. While this set is not empty,
        /// ServiceStateChanged will not mark the device Connected.
        /// </summary>
        private readonly HashSet<BleServiceInfo> pendingServices = new HashSet<BleServiceInfo>();

        /// <summary>
        /// Sample events are subscribed only for services whose UUID is in this set.
        /// </summary>
        private readonly HashSet<Guid> listenSamplesServices = new HashSet<Guid>
        {
            BleApi.Services.HeartRate,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower,
            BleApi.Services.FitnessMachine
        };

        /// <summary>
        /// Characteristic events, which fill DeviceHwData, are subscribed only for services whose
        /// UUID is in this set.
        /// </summary>
        private readonly HashSet<Guid> listenCharacteristicsServices = new HashSet<Guid>
        {
            BleApi.Services.DeviceInfo,
            BleApi.Services.Battery,
            BleApi.Services.HeartRate,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower
        };

        private readonly IBleHwInterface hwInterface;

        /// <summary>
        /// Kept so that ProcessPendingServicesIfPossible can read the discovered characteristics
        /// and the PnP ID.
        /// </summary>
        private DeviceInformationService devInfoService;
   
        internal BleDevice([NotNull] DeviceInfo info, [NotNull] IDeviceEnvironment settings, [NotNull] IBleHwInterface hwInterface)
            : base(info, settings)
        {
            // The base constructor has already run with info at this point.
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            try
            {
                // A null peripheral from the plugin and both caught exception types all surface as
                // BleDeviceCreateException, so callers handle a single failure type.
                Peripheral = hwInterface.GetPeripheral(info.Address) ??
                             throw new BleDeviceCreateException(hwInterface, info,
                                 "Unable to instantiate BleDevice." +
                                 "Native plugin does not find peripheral for address " + info.Address + " ");
            }
            catch (ArgumentNullException e)
            {
                throw new BleDeviceCreateException(hwInterface, info, "Unable to instantiate BleDevice from null Address",
                    e);
            }
            catch (BlePeripheralInfoParseException e)
            {
                throw new BleDeviceCreateException(hwInterface, info,
                    "Unable to instantiate BleDevice from " + info.DebugString(), e);
            }

            // Hooks are registered before the first connect attempt, so a BLE state change or a
            // disconnect during that attempt is still seen.
            hwInterface.BluetoothStateChanged += BluetoothStateChanged;
            hwInterface.RegisterPeripheralDisconnectedAction(Peripheral, PeripheralDisconnected);

            ConnectToPeripheralIfPossible();
        }

        protected internal override void Release()
        {
            // The guard depends on ConnectionStatus reading Released after an earlier call, so a
            // second Release does not release the services or the peripheral twice.
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                log.Info($"Duplicate call of release. Calling Release on already release ble device {Peripheral}");
                return;
            }

            base.Release();
            // Services are released before the sets are cleared, because after Clear nothing
            // refers to them any more.
            foreach (var bleService in services)
            {
                bleService.Release();
            }

            allServices.Clear();
            services.Clear();
            pendingServices.Clear();
            devInfoService = null;

            // Callbacks are unregistered before ReleasePeripheral, so no disconnect or state event
            // reaches this released instance.
            hwInterface.UnregisterPeripheralDisconnectedAction(Peripheral);
            hwInterface.BluetoothStateChanged -= BluetoothStateChanged;

            hwInterface.ReleasePeripheral(Peripheral);
        }

        private void Disconnect(PeripheralDisconnectedCallback callback)
        {
            // Skipped when already Disconnected, so the callback is not invoked for a peripheral
            // that is not connected.
            if (ConnectionStatus != DeviceConnectionStatus.Disconnected)
            {
                hwInterface.DisconnectPeripheral(Peripheral, callback);
            }
        }

        public override bool SendCommand(Command command)
        {
            // Get the correct service for command
            var targetService = GetBestServiceForCommand(command.Type);
            // False means that no live service supports this command type.
            if (targetService == null)
            {
                return false;
            }

            // Fix: before we send a SetTargetSlope to a FTMS device, get system weight and send again
            if (command.Type == CommandType.SetTargetSlope && BleApi.Services.FitnessMachine.Equals(targetService.ServiceInfo.Id))
                if (GetBestServiceForCommand(CommandType.SetSystemWeight) is BleService weightService)
                {
                    // The slope command waits until the weight command reports its status. On
                    // failure, the slope command's own action gets the weight response code, so
                    // the caller still receives a result. The return value is the result of
                    // sending the weight command, not the slope.
                    var weightCommand = CommandFactory.SetSystemWeight(status =>
                    {
                        if (status.IsSuccess)
                            targetService.SendCommand(command);
                        else
                            command.InvokeAction(status.ResponseCode);
                    });
                    return weightService.SendCommand(weightCommand);
                }

            // Send command
            return targetService.SendCommand(command);
        }

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // requireValidValue skips services that support the attribute but have no value yet,
            // so a lower-ranked service with data is used. Null means no service has a value.
            return GetBestServiceForAttribute(attribute, requireValidValue: true)?.CurrentValue(attribute);
        }

        /// <summary>
        /// One sample per supported attribute that currently has a value. Attributes without one
        /// are left out, not returned as null.
        /// </summary>
        public override IEnumerable<TrainingSample> CurrentValues =>
            SupportedAttributes.Select(CurrentValue).Where(x => x != null);

        /// <summary>
        /// Combines the flags of all live services with bitwise OR. With no services the result is
        /// CommandType.None.
        /// </summary>
        public override CommandType SupportedCommands =>
            services.Aggregate(CommandType.None, (current, service) => current | service.SupportedCommands);

        private void BluetoothStateChanged(IBleHwInterface sender, BleState state)
        {
            if (Debug)
            {
                log.Debug($"BLE state changed: {state}");
            }

            // Turning BLE on while disconnected starts a connect. Other states are filtered inside
            // ConnectToPeripheralIfPossible.
            ConnectToPeripheralIfPossible();
        }

        private void ConnectToPeripheralIfPossible()
        {
            // Status is set to Connecting before ConnectPeripheral, so further triggers that
            // arrive during the attempt see a status other than Disconnected and do not start a
            // second one.
            if (hwInterface.BleState.Equals(BleState.On) &&
                ConnectionStatus == DeviceConnectionStatus.Disconnected &&
                !OutOfChannelConnectFail)
            {
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                hwInterface.ConnectPeripheral(Peripheral, PeripheralConnectedAction);
            }
        }

        private void PeripheralConnectedAction(BlePeripheralInfo peripheral, BleResponse response)
        {
            if (response.IsSuccess)
            {
                // Status stays Connecting through discovery. Only ServiceStateChanged moves it to
                // Connected.
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                hwInterface.DiscoverServices(Peripheral, ServicesDiscoveredAction);
            }
            else
            {
                // Error code 11 sets OutOfChannelConnectFail, which blocks all further attempts.
                // Any other error returns to Disconnected and retries at once, as long as BLE is
                // on.
                if (response.Error != null && response.Error.Code == 11)
                {
                    OutOfChannelConnectFail = true;
                    log.Warn($"Out of ble channel connect fail on {peripheral.Address}");
                }
                else
                {
                    log.Warn($"Unable to connect device {peripheral.Address}, {response.Error}. Trying again...");
                }

                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                ConnectToPeripheralIfPossible();
            }
        }

        private void PeripheralDisconnected(BlePeripheralInfo sender, BleResponse args)
        {
            if (Debug)
            {
                log.Debug($"PeripheralDisconnected: {args}");
            }

            // Only the live wrappers are released. allServices and pendingServices keep their
            // contents across the reconnect.
            ConnectionStatus = DeviceConnectionStatus.Disconnected;
            foreach (var bleService in services)
            {
                bleService.Release();
            }

            services.Clear();

            // The reconnect runs one second later on the synchronization context that is current
            // when the disconnect is handled.
            Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(task => { ConnectToPeripheralIfPossible(); },
                TaskScheduler.FromCurrentSynchronizationContext());

        }

        private void ServicesDiscoveredAction(BlePeripheralInfo peripheral,
            BleResponse<List<BleServiceInfo>> response)
        {
            // No services, or a failed discovery, counts as unusable. Disconnecting with
            // PeripheralDisconnected as the callback sends the device through the normal release
            // and delayed reconnect path.
            if (!response.IsSuccess || response.Data.Count == 0)
            {
                log.Warn($"Unable to discover services {peripheral.ToLogString()}, {response}");
                Disconnect(PeripheralDisconnected);
                return;
            }

            // Filled before CreateServices runs, so the CycleOps check sees the whole discovered
            // list.
            allServices.UnionWith(response.Data.Select(service => service.Id));

            if (Debug)
            {
                log.Debug($"Services discovered {peripheral.ToLogString()}:\n" +
                          (!response.Data.Any() ? "None" : string.Join("\n", response.Data.Select(info => info.ToString())) ?? ""));
            }

            CreateServices(response);
        }

        private void CreateServices(BleResponse<List<BleServiceInfo>> response)
        {
            // UUIDs that match no branch leave service null, and AddService ignores null. Cycling
            // power and FTMS add their service later, from a callback.
            foreach (var serviceInfo in response.Data)
            {
                BleService service = null;
                if (serviceInfo.MatchGuid(BleApi.Services.DeviceInfo))
                {
                    service = CreateDeviceInformationService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.Battery))
                {
                    service = new BatteryService(serviceInfo, hwInterface, ServiceStateChanged);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.HeartRate))
                {
                    service = new HeartRateService(serviceInfo, hwInterface, ServiceStateChanged);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.Csc))
                {
                    service = new CscService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.CyclingPower))
                {
                    // No wrapper is returned here. The concrete type depends on characteristic
                    // discovery, and the callback adds it.
                    CreateCyclingPowerService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.CycleOps))
                {
                    service = CreateCycleOpsService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.FitnessMachine))
                {
                    CreateFtmsService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.EliteTrainers))
                {
                    service = new EliteService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.TacxFec))
                {
                    service = new TacxFecService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                }

                AddService(service);
            }
        }

        private DeviceInformationService CreateDeviceInformationService(BleServiceInfo serviceInfo)
        {
            // Also stored in devInfoService, so PnP ID data can be read from it later.
            return devInfoService =
                new DeviceInformationService(serviceInfo, hwInterface, ServiceStateChanged);
        }

        private void CreateCyclingPowerService(BleServiceInfo serviceInfo)
        {
            // Added to pending before discovery starts, so the device cannot report Connected
            // before the callback adds the wrapper and removes this entry.
            pendingServices.Add(serviceInfo);
            hwInterface.DiscoverCharacteristic(serviceInfo,
                (info, bleResponse) =>
                {
                    BleService service;
                    // A WahooControlPoint characteristic selects WahooService. Otherwise, or if
                    // characteristic discovery failed, a plain CyclingPowerService is created.
                    if (bleResponse.IsSuccess &&
                        bleResponse.Data.Any(characteristicInfo =>
                            characteristicInfo.MatchGuid(BleApi.Characteristics.WahooControlPoint)))
                    {
                        service = new WahooService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                    }
                    else
                    {
                        service = new Ble.CyclingPower.CyclingPowerService(serviceInfo, Settings, hwInterface,
                            ServiceStateChanged);
                    }

                    AddService(service);
                });
        }

        private BleService CreateCycleOpsService(BleServiceInfo serviceInfo)
        {
            // If the device also advertises Device Information, creation waits for the PnP ID, so
            // the product type can be derived from it. Without that service, the product type is
            // Unknown.
            if (allServices.Contains(BleApi.Services.DeviceInfo))
            {
                pendingServices.Add(serviceInfo);
                return null;
            }

            return new CycleOpsService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ProductType.Unknown);
        }

        private void CreateFtmsService(BleServiceInfo serviceInfo)
        {
            // Works like the cycling power case. The CycleOps system weight characteristic selects
            // CycleOpsFtmsService, and otherwise a plain FtmsService is created.
            pendingServices.Add(serviceInfo);
            hwInterface.DiscoverCharacteristic(serviceInfo,
                (info, bleResponse) =>
                {
                    BleService service;
                    if (bleResponse.IsSuccess &&
                        bleResponse.Data.Any(characteristicInfo =>
                            characteristicInfo.MatchGuid(BleApi.Characteristics.CycleOpsFtmsSystemWeight)))
                    {
                        service = new CycleOpsFtmsService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                    }
                    else
                    {
                        service = new FtmsService(serviceInfo, Settings, hwInterface, ServiceStateChanged);
                    }

                    AddService(service);
                });
        }

        /// <summary>
        /// Registers a wrapper, subscribes its events and clears its pending entry. The removal
        /// matches by BleServiceInfo equality, since services are keyed by ServiceInfo.
        /// </summary>
        private void AddService(BleService service)
        {
            if (service == null)
            {
                return;
            }

            services.Add(service);
            AddListeners(service);
            pendingServices.Remove(service.ServiceInfo);
        }

        private void AddListeners(BleService service)
        {
            // Matching is by service UUID, so WahooService counts as cycling power and
            // CycleOpsFtmsService counts as FTMS. Elite, Tacx and CycleOps wrappers get neither
            // subscription here.
            if (listenCharacteristicsServices.Any(s => service.ServiceInfo.MatchGuid(s)))
                service.CharacteristicChanged += BleServiceCharacteristicChanged;
            if (listenSamplesServices.Any(s => service.ServiceInfo.MatchGuid(s)))
                service.SampleChanged += BleServiceSampleChanged;
        }

        private void BleServiceSampleChanged(object sender, TrainingSample sample)
        {
            // A sample is forwarded only from the top-ranked service with a valid value for that
            // type. Example: when two services both report power, only the one earlier in
            // PowerPriorities reaches sampleChanged.
            if (sender is BleService service && service.MatchGuid(GetBestServiceForAttribute(sample.Type, true)))
            {
                sampleChanged?.Invoke(this, sample);
            }
        }

        private void BleServiceCharacteristicChanged(BleService service, BaseCharacteristicValue value)
        {
            switch (value)
            {
                case SensorLocationValue sensorLocationValue:
                    DeviceHwData.Location = CharacteristicEnumToString.ToString(sensorLocationValue.SensorLocation);
                    break;
                case BodySensorLocationValue bodySensorLocationValue:
                    DeviceHwData.Location = CharacteristicEnumToString.ToString(bodySensorLocationValue.SensorLocation);
                    break;
                case BatteryLevelValue batteryLevelValue:
                    DeviceHwData.Battery = batteryLevelValue.BatteryLevel;
                    break;
                case UTF8StringValue utf8StringValue:
                    if (BleApi.Characteristics.ManufactureNameString.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Manufacturer = utf8StringValue.Value;
                    }
                    else if (BleApi.Characteristics.ModelNumber.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Model = utf8StringValue.Value;
                    }
                    else if (BleApi.Characteristics.SerialNumber.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Serial = utf8StringValue.Value;
                    }
                    else if (BleApi.Characteristics.FirmwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.FwRevision = utf8StringValue.Value;
                    }
                    else if (BleApi.Characteristics.HardwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.HwRevision = utf8StringValue.Value;
                    }
                    else if (BleApi.Characteristics.SoftwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.SwRevision = utf8StringValue.Value;
                    }

                    break;

                // The PnP ID is the signal for creating CycleOps services that wait on it.
                case PnPIdCharacteristicValue pnPIdCharacteristicValue:
                    DeviceHwData.PnPId = pnPIdCharacteristicValue.PnPId;
                    ProcessPendingServicesIfPossible();
                    break;
            }
        }

        /// <summary>
        /// Each service calls this on every state change, so it can run several times. Each run
        /// that gets past the checks rebuilds DeviceInfo and sets Connected again.
        /// </summary>
        private void ServiceStateChanged(BleService service, ServiceState state)
        {
            //If the DeviceInformation service returns a failure, that means that the device does not support it and it is not compatible with Sydenor, so we ignore all others pending services.
            if (state == ServiceState.Failed && service.ServiceInfo.MatchGuid(BleApi.Services.DeviceInfo))
            {
                // Clearing the set also drops pending CycleOps entries, so they are never created.
                pendingServices.Clear();
            }

            // Waits while any wrapper is still unresolved. AddService, or a later PnP ID, triggers
            // this check again.
            if (pendingServices.Count > 0)
            {
                return;
            }

            //If the FTMS service returns a failure, that means that it doesn't work with Sydenor, so we remove it from the available services.
            //Then, if this FTMS was the right candidate for a command/attribute, the next best candidate will be chosen
            if (state == ServiceState.Failed && service.ServiceInfo.MatchGuid(BleApi.Services.FitnessMachine))
            {
                // After removal, GetBestServiceForCommand and GetBestServiceForAttribute fall back
                // to the next candidate.
                services.Remove(service);
            }

            // Every live service must have left Preparing before capabilities are computed.
            if (services.Any(s => s.State.Equals(ServiceState.Preparing)))
            {
                return;
            }

            if (DeviceInfo.Manufacturer != null && DeviceInfo.Manufacturer.Equals("elite", StringComparison.OrdinalIgnoreCase))
            {
                // Only a wrapper of type FtmsService gets the flag. The manufacturer comparison
                // ignores case.
                if (services.FirstOrDefault(s => s.ServiceInfo.MatchGuid(BleApi.Services.FitnessMachine)) is FtmsService ftmsService)
                    ftmsService.RequiresStartTrainingSession = true;
            }

            // The query is lazy, so it is evaluated against the services set when the builder
            // enumerates it.
            var supportedAttributes = EnumUtils<SydenorAttribute>.GetValues().Where(attribute =>
                GetBestServiceForAttribute(attribute, false) != null);

            // Controllable services are ranked by ControllablePriorities, and services whose UUID
            // is not in that list are dropped.
            var bestControllableService =
                OrderServicesByPriorities(services, BleApiPriorities.ControllablePriorities).FirstOrDefault();

            var resistanceControl = false;
            if (bestControllableService != null)
            {
                // Resistance control is worked out this way: a cycling power service controls
                // resistance only when it is WahooService; CycleOps only for DirectDriveTrainer,
                // PowerBeam or Phantom; any other top-ranked controllable service does; no
                // controllable service means false.
                if (bestControllableService.ServiceInfo.MatchGuid(BleApi.Services.CyclingPower))
                {
                    resistanceControl = bestControllableService is WahooService;
                }
                else if (bestControllableService is CycleOpsService cycleOps)
                {
                    resistanceControl = cycleOps.ProductType == ProductType.DirectDriveTrainer ||
                                        cycleOps.ProductType == ProductType.PowerBeam ||
                                        cycleOps.ProductType == ProductType.Phantom;
                }
                else
                {
                    resistanceControl = true;
                }
            }

            // Rebuilt from the peripheral rather than changed in place. Name and manufacturer are
            // carried over, and resistance control and attributes are recalculated.
            DeviceInfo = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, Peripheral)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceInfo.Manufacturer)
                .ResistanceControl(resistanceControl)
                .AddAttributes(supportedAttributes)
                .Build();

            ConnectionStatus = DeviceConnectionStatus.Connected;
        }


        private BleService GetBestServiceForCommand(CommandType command)
        {
            // Only services reporting support for this command type are candidates.
            var available = services
                .Where(service => service.SupportsCommands(command))
                .ToArray();

            switch (command)
            {
                case CommandType.RequestFtmsControl:
                case CommandType.GetResistanceControlType:
                case CommandType.SetResistanceControlType:
                case CommandType.GetCurrentGear:
                case CommandType.SetTargetGear:
                case CommandType.SupportGearing:
                case CommandType.SetCircumference:
                case CommandType.GetSimModeParameters:
                case CommandType.SetTargetSlope:
                {
                    // For these control commands, ranking by ControllablePriorities also drops
                    // services outside that list. Other commands take the first match in HashSet
                    // order, which is not defined.
                    available = OrderServicesByPriorities(available, BleApiPriorities.ControllablePriorities);
                    break;
                }
            }

            return available.FirstOrDefault();
        }

        private BleService GetBestServiceForAttribute(SydenorAttribute attribute, bool requireValidValue)
        {
            // With requireValidValue set, each remaining service's CurrentValue is queried during
            // filtering.
            var available = services.Where(service => service.SupportsAttribute(attribute));
            if (requireValidValue)
            {
                available = available.Where(s => s.CurrentValue(attribute) != null);
            }

            // HeartRate, Cadence, Speed and Power are ranked by their own list. Any other
            // attribute takes the first supporting service in set order.
            switch (attribute)
            {
                case SydenorAttribute.HeartRate:
                    available = OrderServicesByPriorities(available, BleApiPriorities.HeartRatePriorities);
                    break;
                case SydenorAttribute.Cadence:
                    available = OrderServicesByPriorities(available, BleApiPriorities.CadencePriorities);
                    break;
                case SydenorAttribute.Speed:
                    available = OrderServicesByPriorities(available, BleApiPriorities.SpeedPriorities);
                    break;
                case SydenorAttribute.Power:
                    available = OrderServicesByPriorities(available, BleApiPriorities.PowerPriorities);
                    break;
            }

            return available.FirstOrDefault();
        }

        private static BleService[] OrderServicesByPriorities(IEnumerable<BleService> availableServices,
            Guid[] priorities)
        {
            // Keeps only services whose UUID is in priorities, ordered by list position. Example:
            // priorities [A, B, C] and services with UUIDs C, A and D give [A-service, C-service],
            // and D is dropped.
            return availableServices.Where(service => priorities.Contains(service.ServiceInfo.Id))
                .OrderBy(service => priorities.IndexOf(service.ServiceInfo.Id))
                .ToArray();
        }

        private void ProcessPendingServicesIfPossible()
        {
            if (pendingServices.Count == 0)
            {
                return;
            }

            // New wrappers are collected first, because AddService removes entries from
            // pendingServices. Removing them while iterating that set would throw.
            var pendingCycleOpsServices = new List<BleService>();
            // Only CycleOps entries are handled, and only after the Device Information
            // characteristics are known.
            foreach (var serviceInfo in pendingServices.Where(info =>
                info.MatchGuid(BleApi.Services.CycleOps) && devInfoService.Characteristics != null))
            {
                // If the PnP ID characteristic exists but its value has not arrived, the entry
                // stays pending. If the characteristic does not exist, the product type is
                // Unknown.
                if (devInfoService.Characteristics.Any(ch => ch.MatchGuid(BleApi.Characteristics.PnPId)))
                {
                    if (devInfoService.PnPId != null)
                    {
                        var cycleOps = new CycleOpsService(serviceInfo, Settings, hwInterface, ServiceStateChanged,
                            CycleOpsProductTypeHelper.CreateFromProductPnpId(devInfoService.PnPId.Value));
                        pendingCycleOpsServices.Add(cycleOps);
                    }
                }
                else
                {
                    var cycleOps = new CycleOpsService(serviceInfo, Settings, hwInterface, ServiceStateChanged,
                        ProductType.Unknown);
                    pendingCycleOpsServices.Add(cycleOps);
                }
            }

            pendingCycleOpsServices.ForEach(service =>
            {
                AddService(service);
                pendingServices.Remove(service.ServiceInfo);
            });
        }
    }
}
