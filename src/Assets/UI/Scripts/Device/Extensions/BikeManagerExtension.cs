/*
 * Gives UI code extension methods for reading a BikeManager's device set. GetDevice maps a source
 * slot to the configured device object, and returns null when the set or the source is missing.
 * GetCurrentValue turns validated live samples into displayed numbers, deriving zones, FTP
 * percentage and power per weight from user data. Each derived value falls back to NaN when the
 * sample or the user figure it needs is unusable.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;

namespace Sydenor.UI.Device.Extensions
{
    public static class BikeManagerExtension
    {
        public static object GetDevice(this BikeManager manager, DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.Power:
                    // One PowerSource serves both the Power and the Speed slots. IsPowerFromSpeed
                    // decides which slot reports it, and the other slot gets null.
                    if (manager.DeviceSet?.PowerSource == null)
                    {
                        return null;
                    }
                    return !manager.DeviceSet.IsPowerFromSpeed ? manager.DeviceSet.PowerSource : null;
                case DeviceSourceType.Speed:
                    if (manager.DeviceSet?.PowerSource == null)
                    {
                        return null;
                    }
                    return manager.DeviceSet.IsPowerFromSpeed ? manager.DeviceSet.PowerSource : null;
                case DeviceSourceType.HeartRate:
                    // These slots return null when there is no device set.
                    return manager.DeviceSet?.HeartRateSource;
                case DeviceSourceType.Cadence:
                    return manager.DeviceSet?.CadenceSource;
                case DeviceSourceType.Controllable:
                    return manager.DeviceSet?.ResistanceController;
                default:
                    // An enum value that has no case throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static double GetCurrentValue(this BikeManager manager, UiSydenorAttribute attribute, out bool support, UserData userData = null)
        {
            // Cases that do not call GetSampleValueWithValidation leave support false.
            support = false;
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                case UiSydenorAttribute.HeartRateZone:
                    if (userData == null) throw new ArgumentNullException($"{nameof(userData)} should not be null for attribute");
                    {
                        double curHr = manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                        // A missing heart rate sample or a missing zone table gives NaN instead of
                        // a zone.
                        if (double.IsNaN(curHr) || userData.HrZones == null) return double.NaN;
                        return userData.HrZones.GetZone(curHr);
                    }
                case UiSydenorAttribute.Cadence:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Cadence, out support);
                case UiSydenorAttribute.Speed:
                    // Speed is always reported as unsupported and NaN, whatever devices are
                    // connected.
                    support = false;
                    return double.NaN;
                case UiSydenorAttribute.Power:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                case UiSydenorAttribute.PowerZone: 
                    if (userData == null) throw new ArgumentNullException($"{nameof(userData)} should not be null for attribute");
                    {
                        double curPower = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                        if (double.IsNaN(curPower) || userData.PowerZones == null) return double.NaN;
                        return userData.PowerZones.GetZone(curPower);
                    }
                case UiSydenorAttribute.Ftp:
                    if (userData == null) throw new ArgumentNullException($"{nameof(userData)} should not be null for attribute");
                    {
                        double curPower = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                        if (double.IsNaN(curPower) || userData.Ftp <= 0) return double.NaN;
                        // The result is power as a percentage of FTP: 250 W with an FTP of 200
                        // gives 125.0. An FTP of 0 or less gives NaN instead of a division by
                        // zero.
                        return 100.0 * curPower / userData.Ftp;
                    }
                case UiSydenorAttribute.WKG:
                    if (userData == null) throw new ArgumentNullException($"{nameof(userData)} should not be null for attribute");
                    {
                        double curPower = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                        if (double.IsNaN(curPower) || userData.Weight <= 0) return double.NaN;
                        // For example, 280 / 70 gives 4.0. A weight of 0 or less gives NaN.
                        return curPower / (double)userData.Weight;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

    }
}
