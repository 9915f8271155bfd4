/*
 * Extension methods on DeviceSourceType that give each type a localized label, a colour and the
 * attribute it must supply. Unknown values give null from DisplayName but throw
 * ArgumentOutOfRangeException from Color and RequiredAttribute.
 */
using Sydenor.Backend;
using Sydenor.Backend.Device;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class DeviceSourceTypeExtension
    {
        /// <summary>
        /// Each known type maps to its own localization key; any other value returns null.
        /// </summary>
        public static string DisplayName(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.Cadence:
                    return I18n.Settings.Get("devicesCadenceSourceLabel");
                case DeviceSourceType.HeartRate:
                    return I18n.Settings.Get("devicesHeartRateSourceLabel");
                case DeviceSourceType.Power:
                    return I18n.Settings.Get("devicesPowerSourceLabel");
                case DeviceSourceType.Speed:
                    return I18n.Settings.Get("devicesSpeedSourceLabel");
                case DeviceSourceType.Controllable:
                    return I18n.Settings.Get("devicesControllableSourceLabel");
                default:
                    return null;
            }
        }

        /// <summary>
        /// All five known types share the same orange; any other value throws.
        /// </summary>
        public static Color Color(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.Cadence:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.Power:
                case DeviceSourceType.Speed:
                case DeviceSourceType.Controllable:
                    return Colors.Orange;
            }

            throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
        }

        /// <summary>
        /// Each measuring type maps to the attribute of the same name. Controllable maps to None,
        /// so it requires no measured attribute.
        /// </summary>
        public static SydenorAttribute RequiredAttribute(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.Power:
                    return SydenorAttribute.Power;
                case DeviceSourceType.Speed:
                    return SydenorAttribute.Speed;
                case DeviceSourceType.HeartRate:
                    return SydenorAttribute.HeartRate;
                case DeviceSourceType.Cadence:
                    return SydenorAttribute.Cadence;
                case DeviceSourceType.Controllable:
                    return SydenorAttribute.None;
            }

            throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
