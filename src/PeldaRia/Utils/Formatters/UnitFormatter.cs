/*
 * Turns a number and a Unit into display text. The constructor fixes a .NET custom number format
 * once, FormatValue rounds and renders the number, and FormatUnit maps the unit to its symbol. The
 * static Format joins the two parts in the chosen style, while FormatParts keeps them apart for
 * callers that lay them out separately.
 */
using System;
using System.Globalization;
using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats a value of one unit with a number of decimal places: as parts { value, unit symbol },
    /// as the value alone, or joined in a UnitFormat (Style1 "12.5 km/h", Style2 "12.5km/h").
    /// Values use the invariant culture; NaN and infinities become "-".
    /// </summary>
    public class UnitFormatter
    {
        public const string InvalidValue = "-";

        private readonly Unit unit;
        private readonly int decimalPlaces;
        private readonly string numberFormat;

        /// <param name="decimalPlaces">Fixed: always that many decimals; Floating: at most that many.</param>
        public UnitFormatter(Unit unit, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat)
        {
            if (decimalPlaces < 0)
                throw new ArgumentOutOfRangeException(nameof(decimalPlaces));

            this.unit = unit;
            char digit = decimalPlacesFormat == DecimalPlacesFormat.Fixed ? '0' : '#';
            // With 2 places, Fixed gives "0.00", so 1.5 becomes "1.50". Floating gives "0.##", so
            // 1.5 becomes "1.5" and 2 becomes "2". Zero places gives "0", with no decimal point.
            numberFormat = decimalPlaces == 0 ? "0" : "0." + new string(digit, decimalPlaces);
            this.decimalPlaces = decimalPlaces;
        }

        public string FormatValue(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return InvalidValue;

            // Rounding first sets the rule for halves before the format string renders the number:
            // with 0 places, 2.5 and -2.5 become "3" and "-3".
            double rounded = Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
            // A small negative value such as -0.004 with 2 places rounds to -0, which compares
            // equal to 0. Assigning a plain 0 drops the sign, so the text is "0.00" rather than
            // "-0.00".
            if (rounded == 0)
                rounded = 0; // no "-0"
            return rounded.ToString(numberFormat, CultureInfo.InvariantCulture);
        }

        public string[] FormatParts(double value)
        {
            return new[] { FormatValue(value), FormatUnit(unit) };
        }

        public string Format(double value, UnitFormat format)
        {
            return Format(FormatParts(value), format);
        }

        /// <summary>Joins parts { value, unit }; a missing or empty unit leaves the value alone.</summary>
        public static string Format(string[] parts, UnitFormat format)
        {
            // Null or empty parts give null rather than text. A single part, or an empty unit such
            // as Unit.None or Unit.One gives, returns the value without a separator, so no
            // trailing space appears.
            if (parts == null || parts.Length == 0)
                return null;
            if (parts.Length == 1 || string.IsNullOrEmpty(parts[1]))
                return parts[0];

            switch (format)
            {
                case UnitFormat.Style1: return parts[0] + " " + parts[1];
                case UnitFormat.Style2: return parts[0] + parts[1];
                // The style is checked only when there is a unit to join, so an unknown style with
                // a unitless value still returns the value.
                default: throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        public static string FormatUnit(Unit unit)
        {
            switch (unit)
            {
                case Unit.None:
                case Unit.One: return "";
                case Unit.Percent: return "%";
                case Unit.Nanosecond: return "ns";
                case Unit.Microsecond: return "µs";
                case Unit.Millisecond: return "ms";
                case Unit.Second: return "s";
                case Unit.Minute: return "min";
                case Unit.Hour: return "h";
                case Unit.Day: return "d";
                case Unit.Millimeter: return "mm";
                case Unit.Centimeter: return "cm";
                case Unit.Meter: return "m";
                case Unit.Kilometer: return "km";
                case Unit.Inch: return "in";
                case Unit.Feet: return "ft";
                case Unit.Mile: return "mi";
                case Unit.Kilogram: return "kg";
                case Unit.Pound: return "lb";
                case Unit.Watt: return "W";
                case Unit.Kilowatt: return "kW";
                case Unit.WattPerKg: return "W/kg";
                case Unit.Joule: return "J";
                case Unit.Kilojoule: return "kJ";
                case Unit.Megajoule: return "MJ";
                case Unit.MetersPerSecond: return "m/s";
                case Unit.KilometersPerHour: return "km/h";
                case Unit.MilesPerHour: return "mph";
                case Unit.BeatsPerMinute: return "bpm";
                case Unit.RevolutionsPerMinute: return "rpm";
                case Unit.Celcius: return "°C";
                case Unit.Fahrenheit: return "°F";
                case Unit.Byte: return "B";
                case Unit.Kilobyte: return "KB";
                case Unit.Megabyte: return "MB";
                case Unit.Gigabyte: return "GB";
                // Any Unit not listed throws, so a member added to the enum needs a symbol here
                // before it can be formatted.
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
    }
}
