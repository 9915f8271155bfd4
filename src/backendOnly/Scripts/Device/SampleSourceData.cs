/*
 * Saves and restores sample sources. SampleSourceData records a source's type and its devices'
 * data, and SampleSourceFactory rebuilds a live source from that data through a device adapter. A
 * simple device is recreated from its first stored device. A bike device set is rebuilt by
 * recursively restoring its power, heart-rate and cadence sources and its resistance controller.
 * Restoration returns null rather than throwing when data is missing, the adapter is unavailable
 * or the type is not handled.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;

#endregion

namespace Sydenor.Backend.Device
{
    [Serializable]
    public class SampleSourceData
    {
        public List<DeviceInfoData> Devices;

        public SampleSourceType Type;

        public static SampleSourceData From(ISampleSource source)
        {
            return new SampleSourceData
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type
            };
        }
    }

    public static class SampleSourceFactory
    {
        private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();
        /// <summary>
        /// Resolved from the IoC container once, when the class is first used; callers can pass
        /// their own adapter instead.
        /// </summary>
        private static readonly IDeviceAdapter DeviceAdapter = IoC.Get<IDeviceAdapter>();

        public static ISampleSource CreateSource(SampleSourceData data, IDeviceAdapter deviceAdapter = null)
        {
            if (data == null)
            {
                return null;
            }

            deviceAdapter = deviceAdapter ?? DeviceAdapter;
            // A disposed adapter would throw on CreateDevice, so restoration gives up with null.
            if (deviceAdapter == null || deviceAdapter.IsDisposed)
            {
                return null;
            }
            SampleSourceType type = data.Type;
            switch (type)
            {
                case SampleSourceType.SimpleDevice:
                    // Only the first stored device is used; an empty or null list yields null.
                    DeviceInfoData deviceData = data.Devices?.FirstOrDefault();
                    if (deviceData != null)
                    {
                        return deviceAdapter.CreateDevice(new DeviceInfo.DeviceInfoBuilder(deviceData).Build());
                    }
                    return null;
                case SampleSourceType.BikeDeviceSet:
                    // The type tag alone is not enough: the data object must actually be a
                    // BikeDeviceSetData, otherwise it is logged and null is returned.
                    if (data is BikeDeviceSetData bikeDeviceSetData)
                    {
                        var source = new BikeDeviceSet
                        {
                            PowerSource = (ISampleSourceSerializable) CreateSource(bikeDeviceSetData.PowerSource, deviceAdapter),
                            ResistanceController = ResistanceControllerFromData(bikeDeviceSetData.ResistanceControlDevice, deviceAdapter),
                            HeartRateSource = (ISampleSourceSerializable) CreateSource(bikeDeviceSetData.HeartRateSource, deviceAdapter),
                            CadenceSource = (ISampleSourceSerializable) CreateSource(bikeDeviceSetData.CadenceSource, deviceAdapter)
                        };
                        return source;
                    }
                    log.Warn($"Inconsistent {SampleSourceType.BikeDeviceSet} data:\n{JSON.ToJSON(data)}");
                    return null;
                default:
                    log.Warn($"Unknown {nameof(SampleSourceType)}: {data.Type}, data:\n{JSON.ToJSON(data)}");
                    return null;
            }
        }

        /// <summary>
        /// Recreates the stored device and wraps it in a ResistanceController. wasCreated is read
        /// before CreateDevice, so that if the controller cannot be built, only a device first
        /// created by this call is released; a device the adapter already held stays in place.
        /// Returns null when there is no data, no device, or the device fails the controller's
        /// checks.
        /// </summary>
        private static ResistanceController ResistanceControllerFromData(DeviceInfoData data, IDeviceAdapter deviceAdapter)
        {
            if (data == null)
            {
                return null;
            }

            DeviceInfo deviceInfo = new DeviceInfo.DeviceInfoBuilder(data).Build();
            var wasCreated = deviceAdapter.IsDeviceCreated(deviceInfo);
            BaseDevice device = deviceAdapter.CreateDevice(deviceInfo);;

            if (device == null)
            {
                return null;
            }

            ResistanceController controller = null;

            try
            {
                controller = new ResistanceController(device);
            }
            catch (Exception e)
            {
                log.Warn(e, $"Device [{device}] created from device info [{data}] does not match requirements for resistance control");
            }
            finally
            {
                if (controller == null && !wasCreated)
                {
                    deviceAdapter.ReleaseDevice(device);
                }
            }

            return controller;
        }
    }
}
