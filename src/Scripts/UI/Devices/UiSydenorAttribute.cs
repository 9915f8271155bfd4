/*
 * Maps backend SydenorAttribute values to UI attributes and formats UI attribute values for
 * display: as split parts, as a single string, or as just a unit. Speed units are chosen from the
 * given unit system. The three format methods cover the same cases, so a new UiSydenorAttribute
 * member needs a case in each of them or it throws.
 */
using System;
using Sydenor.Backend;
using Sydenor.Utils;
using PeldaRia.Maths;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Device
{
    public static class UiSydenorAttributeExtension
    {
        /// <summary>
        /// Only None, HeartRate, Cadence, Speed and Power have counterparts; every other backend
        /// attribute falls through to None.
        /// </summary>
        public static UiSydenorAttribute ToUiAttribute(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.None:           return UiSydenorAttribute.None;
                case SydenorAttribute.HeartRate:      return UiSydenorAttribute.HeartRate;
                case SydenorAttribute.Cadence:        return UiSydenorAttribute.Cadence;
                case SydenorAttribute.Speed:          return UiSydenorAttribute.Speed;
                case SydenorAttribute.Power:          return UiSydenorAttribute.Power;
            }
            return UiSydenorAttribute.None;
        }

        public static string[] FormatAttributeParts(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                // None yields a two-element array of nulls rather than null.
                case UiSydenorAttribute.None:         return new string[2];
                case UiSydenorAttribute.HeartRate:    return Units.FormatHeartRateParts(value);
                case UiSydenorAttribute.Cadence:      return Units.FormatCadenceParts(value);
                case UiSydenorAttribute.Speed:        return Units.FormatSpeedParts(value, unitSystem);
                case UiSydenorAttribute.Power:        return Units.FormatPowerParts(value);
                case UiSydenorAttribute.PowerZone:
                // Zones are truncated to int before formatting, so 3.7 is formatted as zone 3, and
                // a negative fraction truncates toward zero.
                case UiSydenorAttribute.HeartRateZone: return Units.FormatZoneParts((int)value);
                case UiSydenorAttribute.Ftp:          return Units.FormatFtpParts(value);
                case UiSydenorAttribute.WKG:          return Units.FormatWkgParts(value);
                // Any value outside the listed members throws ArgumentOutOfRangeException naming
                // the attribute.
                default:                            throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        public static string FormatAttributeValue(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                // None yields null here, whereas FormatAttributeParts returns an array for it.
                case UiSydenorAttribute.None:          return null;
                case UiSydenorAttribute.HeartRate:     return Units.FormatHeartRateValue(value);
                case UiSydenorAttribute.Cadence:       return Units.FormatCadenceValue(value);
                case UiSydenorAttribute.Speed:         return Units.FormatSpeedValue(value, unitSystem);
                case UiSydenorAttribute.Power:         return Units.FormatPowerValue(value);
                case UiSydenorAttribute.PowerZone:
                // Same truncation to int as in FormatAttributeParts.
                case UiSydenorAttribute.HeartRateZone: return Units.FormatZone((int)value);
                case UiSydenorAttribute.Ftp:           return Units.FormatFtpValue(value);
                case UiSydenorAttribute.WKG:           return Units.FormatWkgValue(value);
                default:                             throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
        
        public static string FormatAttributeUnit(this UiSydenorAttribute attribute, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:         return null;
                case UiSydenorAttribute.HeartRate:    return UnitFormatter.FormatUnit(Unit.BeatsPerMinute);
                case UiSydenorAttribute.Cadence:      return UnitFormatter.FormatUnit(Unit.RevolutionsPerMinute);
                // Metric gives kilometres per hour; any other unit system gives miles per hour.
                case UiSydenorAttribute.Speed:        return UnitFormatter.FormatUnit(unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour : Unit.MilesPerHour);
                case UiSydenorAttribute.Power:        return UnitFormatter.FormatUnit(Unit.Watt);
                case UiSydenorAttribute.PowerZone:
                // Zones are formatted with Unit.One.
                case UiSydenorAttribute.HeartRateZone: return UnitFormatter.FormatUnit(Unit.One);
                // Ftp values carry a percent unit.
                case UiSydenorAttribute.Ftp:           return UnitFormatter.FormatUnit(Unit.Percent);
                case UiSydenorAttribute.WKG:           return UnitFormatter.FormatUnit(Unit.WattPerKg);
                default:                            throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
