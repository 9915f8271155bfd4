/*
 * BikeManager helpers that read current samples from the manager's DeviceSet and publish the names
 * of the source devices as crash-report metadata.
 */
using System.Linq;

using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Extensions
{
    public static class BikeManagerExtension
    {
        public static double GetSampleValueWithValidation(this Backend.DeviceSet.BikeManager manager, SydenorAttribute attribute, out bool support)
        {
            TrainingSample sample = manager.DeviceSet?.CurrentValue(attribute);
            
            // support is true whenever a sample exists, even an invalid one. NaN is returned for
            // both missing and invalid samples, so only support tells the two apart.
            support = sample != null;
            
            if (support && sample.IsValid())
            {
                return sample.Value;
            }

            return double.NaN;
        }

        public static TrainingSample GetSample(this Backend.DeviceSet.BikeManager manager, SydenorAttribute attribute)
        {
            return manager.DeviceSet?.CurrentValue(attribute);
        }

        private static string GetDevicesString(ISampleSource devices)
        {
            // A null set, null device list or empty list all give "NO". Otherwise the device names
            // are joined with commas and no spaces.
            BaseDevice[] array = devices?.SourceDevices?.ToArray();

            if (array == null || array.Length == 0)
            {
                return "NO";
            }

            return string.Join(",", array.Select(device => device.Name));
        }

        public static void UpdateCrashReports(this Backend.DeviceSet.BikeManager manager)
        {
            // DeviceSet is dereferenced without a null check here. The trainer entry uses the
            // resistance controller's device name, or "NO" when there is none.
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("cadence", GetDevicesString(manager.DeviceSet.CadenceSource));
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("heart", GetDevicesString(manager.DeviceSet.HeartRateSource));
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("power", GetDevicesString(manager.DeviceSet.PowerSource));
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("trainer", manager.DeviceSet.ResistanceController?.Device?.Name ?? "NO");
        }
    }
}
