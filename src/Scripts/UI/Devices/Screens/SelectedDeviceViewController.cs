/*
 * Feeds a SelectedDeviceViewBase from the device bound to one DeviceSourceType. Each frame, Update
 * picks up the current device, with a pending connection device taking precedence over the one
 * BikeManager holds. It pushes name, connection, signal and device info to the view, and about
 * every half second refreshes up to four live sample values. The source type must be set before
 * Start. View buttons call the public methods to remove the device, handle crank length, and open
 * calibration, debug or all-sensors screens through owner-supplied actions and an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.UI.Device.Extensions;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewController : ViewController, Caliburn.Micro.IHandle<DeviceConnectionStatusChangedMessage>
    {
        private BikeManager bikeManager;
        private SelectedDeviceViewBase view;
        private DeviceSourceType type;
        private UnitSystem userUnitSystem;
        private DeviceInfoFormatter infoFormatter;
        /// <summary>
        /// Either a BaseDevice, a ResistanceController wrapping one, or null; any other type is
        /// logged and skipped in Update.
        /// </summary>
        private object device;
        private BaseDevice pendingConnectionDevice;
        private TimeSpan updateValuesTimestamp;

        public Action<BaseDevice> ShowCalibrationScreenAction { private get; set; }
        public Action<BaseDevice> ShowDebugScreenAction { private get; set; }

        public event Action OnDisplayAllSensorsClick;

        #region Engine callbacks

        protected override void Awake()
        {
            base.Awake();

            SubscribeEvents();

            bikeManager = Caliburn.Micro.IoC.Get<BikeManager>();

            var userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            var user = userManager.GetUser();
            // The unit system is read once here, so a later change to the user's setting is not
            // seen by this controller.
            userUnitSystem = user.UnitSystem;
        }

        protected override void Start()
        {
            base.Start();

            view = GetComponent<SelectedDeviceViewBase>();
            // SetSourceType must have been called before this point, since it throws once view is
            // assigned.
            view.SetSourceType(type);
            
            // try initialize device in case device was changed just before the view was open
            InitDeviceIfChanged();
        }
        
        private void Update()
        {
            InitDeviceIfChanged();
            
            var baseDevice = device;
            // A null device shows the empty state and returns before any info or values are
            // touched.
            switch (baseDevice)
            {
                case null:
                    view.ShowEmpty(true);
                    return;
                case BaseDevice d:
                    UpdateBaseDeviceCommonInfo(d);
                    // Calibration is offered only for Trainerroad or Controllable sources with a
                    // connected device. Crank length also needs a Trainerroad source and a device
                    // that supports SetCrankLength.
                    view.ShowCalibration = (type == DeviceSourceType.Trainerroad || type == DeviceSourceType.Controllable) && d.IsConnected;
                    view.ShowCrank = type == DeviceSourceType.Trainerroad && d.IsConnected && d.SupportsCommands(CommandType.SetCrankLength);
                    view.ShowDebugSupportsGearing = false;
                    view.ShowDebugButton(d.IsConnected && d.DeviceInfo.SupportsResistanceControl);
                    view.ShowEmpty(false);
                    break;
                // A ResistanceController is shown through its wrapped device, with calibration and
                // crank hidden and the debug button depending only on connection.
                case ResistanceController rc:
                    UpdateBaseDeviceCommonInfo(rc.Device);
                    view.ShowCalibration = false;
                    view.ShowCrank = false;
                    view.ShowDebugSupportsGearing = false;
                    view.SetDebugSupportsGearing(false, null);
                    view.ShowDebugButton(rc.Device.IsConnected);
                    view.ShowEmpty(false);
                    break;
                default:
                    log.Warn($"Unknown device {nameof(device)} of {device.GetType()}");
                    return;
            }
            
            UpdateInfo();

            // Throttles the value refresh so it runs only once more than 0.5 s have passed since
            // the last one.
            if (Clock.SecondsSince(updateValuesTimestamp) > 0.5)
            {
                UpdateValues();
                updateValuesTimestamp = Clock.Now;
            }
        }

        #endregion

        public void SetPendingConnectionDevice(BaseDevice pendingDevice)
        {
            pendingConnectionDevice = pendingDevice;
        }
        
        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            // Reacts only when the message concerns the displayed BaseDevice, compared by address,
            // by re-requesting crank length and logging the new state.
            if (message.Device.Address.Equals((device as BaseDevice)?.Address))
            {
                GetCrankLength();
                LogDevice();
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            if (view != null)
            {
                throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
            }
            
            type = value;
        }
        
        public void DisplayAllSensors()
        {
            OnDisplayAllSensorsClick?.Invoke();
        }
        
        public void RemoveDevice()
        {
            // Trainerroad and sensor sources are cleared through SetSource and the controllable
            // source through SetControllable; any other type throws. Both paths then release
            // removed devices.
            switch (type)
            {
                case DeviceSourceType.Trainerroad:
                case DeviceSourceType.Power:
                case DeviceSourceType.Cadence:
                case DeviceSourceType.HeartRate:
                    bikeManager.SetSource(type, null);
                    bikeManager.ReleaseRemovedDevices();
                    break;
                case DeviceSourceType.Controllable:
                    bikeManager.SetControllable(null);
                    bikeManager.ReleaseRemovedDevices();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetCrankLength(string text)
        {
            // Does nothing unless the device is a connected BaseDevice that supports
            // SetCrankLength; a ResistanceController is not unwrapped here.
            if (!(device is BaseDevice baseDevice && baseDevice.IsConnected && baseDevice.SupportsCommands(CommandType.SetCrankLength)))
            {
                return;
            }
            
            try
            {
                view.SetSetCrankRunning(true);
                    
                // double.Parse follows the current culture and throws on text that is not a
                // number; the catch below logs that case.
                var length = double.Parse(text);
                // The running state is cleared either by the response callback or, when
                // SendCommand returns false, right below.
                if (!baseDevice.SendCommand(CommandFactory.SetCrankLength(length, response =>
                {
                    view.SetSetCrankRunning(false);
                                        
                    if (!response.IsSuccess)
                    {
                        log.Warn("Set crank length failed");
                    }
                })))
                {
                    view.SetSetCrankRunning(false);
                    log.Warn("Sending crank length failed");
                }
            }
            catch (Exception e)
            {
                log.Warn(e, $"Unable to parse {text} to crank length");
            }
        }
        
        public void GetCrankLength()
        {
            if (!(device is BaseDevice baseDevice && baseDevice.IsConnected && baseDevice.SupportsCommands(CommandType.RequestCrankLength)))
            {
                return;
            }
            
            // Only marks the crank request as running on the view; this method sends no command.
            view.SetRequestCrankRunning(true);
        }
        
        public void NavigateToCalibrationScreen()
        {
            // Unwraps a ResistanceController to its device, or otherwise uses the device itself
            // when it is a BaseDevice. Calibration then needs only a connected device.
            BaseDevice baseDevice = ((device as ResistanceController)?.Device) ?? device as BaseDevice;
            if (baseDevice?.IsConnected == true)
            {
                ShowCalibrationScreenAction?.Invoke(baseDevice);
                return;
            }
            log.Warn($"Trying to navigate to calibration screen with {device} that does not support calibration");
        }
        
        public void NavigateToDebugScreen()
        {
            BaseDevice baseDevice = ((device as ResistanceController)?.Device) ?? device as BaseDevice;
            // Unlike calibration, the debug screen checks for resistance-control support and not
            // for connection.
            if (baseDevice?.DeviceInfo.SupportsResistanceControl == true)
            {
                ShowDebugScreenAction?.Invoke(baseDevice);
            }
            else
            {
                log.Warn($"Trying to navigate to debug screen with {device} that does not support resistance control");
            }
        }

        #region Private methods

        private void InitDeviceIfChanged()
        {
            // A pending device takes precedence: if it is set and already shown, nothing changes.
            // If it is not set, the BikeManager device for this type is compared instead.
            if (pendingConnectionDevice != null)
            {
                if (pendingConnectionDevice == device)
                {
                    return;
                }
            }
            else if (device == bikeManager.GetDevice(type))
            {
                return;
            }
            
            // Example: with no pending device and BikeManager now returning a different sensor,
            // device switches to that sensor and a new formatter is built for it.
            device = pendingConnectionDevice ?? bikeManager.GetDevice(type);
            // Exceptions while building the formatter, requesting crank length or logging are
            // swallowed, so the new device stays assigned even when setup stops partway.
            try
            {
                switch (device)
                {
                    case BaseDevice d:
                        infoFormatter = new DeviceInfoFormatter(d);
                        GetCrankLength();
                        LogDevice();
                        break;
                    case ResistanceController rc:
                        infoFormatter = new DeviceInfoFormatter(rc.Device);
                        break;
                }
            }
            catch
            {
                // ignored
            }

            // The view fills four value slots, so a source offering more than four attributes gets
            // a debug log entry.
            if (device is ISampleSource sampleSource)
            {
                var attributes =  sampleSource.SupportedAttributes.ToArray();
                if (attributes.Length > 4)
                {
                    log.Debug($"More then 4 attributes for device {device} {type}: {string.Join(", ", attributes)}");
                }
            }
        }
        
        private void UpdateBaseDeviceCommonInfo(BaseDevice baseDevice)
        {
            view.SetName(baseDevice.Name);
            view.SetConnectionStatus(baseDevice.ConnectionStatus);
            view.SetSignalStrength(baseDevice.SignalStrength);
        }

        private void UpdateInfo()
        {
            // Stays null until a BaseDevice or ResistanceController has been picked up; until then
            // device info is left untouched.
            if (infoFormatter != null)
            {
                view.SetBattery(infoFormatter.GetBatteryStatus());
                view.SetManufacturer(infoFormatter.GetManufacturer());
                view.SetFwRevision(infoFormatter.GetFwRevision());
                view.SetSwRevision(infoFormatter.GetSwRevision());
                view.SetHwRevision(infoFormatter.GetHwRevision());
                view.SetSerial(infoFormatter.GetSerial());
                view.SetModel(infoFormatter.GetModel());
                view.SetLocation(infoFormatter.GetLocation());
            }
        }
        
        private void UpdateValues()
        {
            if (device is ISampleSource sampleSource)
            {
                var attributes =  FilterAndSortAttributes(sampleSource).ToArray();
                // Fills exactly four slots. Past the end of the list, ElementAtOrDefault yields
                // the enum's default value, and a null sample for that value clears the slot.
                // Example: two attributes with values fill slots 0 and 1 from the sorted list,
                // while slots 2 and 3 depend on what CurrentValue returns for the default.
                for (int i = 0; i < 4; i++)
                {
                    var attribute = attributes.ElementAtOrDefault(i);
                    var sample = sampleSource.CurrentValue(attribute);
                    if (sample == null)
                    {
                        view.SetValueUnits(i, null, null);
                    }
                    else if (!sample.IsValid())
                    {
                        view.SetValueUnits(i, "N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                    }
                    else
                    {
                        view.SetValueUnits(i, attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                    }
                }
            }
        }
        
        private void LogDevice()
        {
            var baseDevice = device as BaseDevice;
            var sampleSource = device as ISampleSource;
            // The cast to the non-generic IEnumerable lets ?? fall back to an empty string array
            // when the device is not a sample source.
            log.Debug($"Device source type: {type} (supports show calibration: {type == DeviceSourceType.Trainerroad || type == DeviceSourceType.Controllable}, " +
                      $"connection status: {baseDevice?.ConnectionStatus}, supported attributes: {string.Join(", ", (System.Collections.IEnumerable)sampleSource?.SupportedAttributes ?? new string[0])})");
        }
        
        private IEnumerable<SydenorAttribute> FilterAndSortAttributes(ISampleSource sampleSource)
        {
            // Keeps only attributes that have a current value and sorts them by Order(), except
            // that the source type's required attribute gets key 1. Ties keep source order because
            // OrderBy is stable.
            return sampleSource.SupportedAttributes
                .Where(attribute => sampleSource.CurrentValue(attribute) != null)
                .OrderBy(attribute => type.RequiredAttribute() == attribute ? 1 : attribute.Order());
        }
        
        #endregion
    }
}
