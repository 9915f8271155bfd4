/*
 * Lists measurement units grouped by kind (ratio, time, length, mass, power, energy, speed, rate,
 * temperature, data size).
 */
namespace PeldaRia.Utils.Units
{
    public enum Unit
    {        
        /// <summary>
        /// Only None has an explicit value; the rest count up in declaration order, so One is 1,
        /// Percent is 2 and Gigabyte is 35, and inserting a member shifts every later value.
        /// </summary>
        None = 0,

        One,
        Percent,

        Nanosecond,
        Microsecond,
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,

        Millimeter,
        Centimeter,
        Meter,
        Kilometer,

        Inch,
        Feet,
        Mile,

        Kilogram,
        Pound,

        Watt,
        Kilowatt,

        WattPerKg,

        Joule,
        Kilojoule,
        Megajoule,

        MetersPerSecond,
        KilometersPerHour,
        MilesPerHour,

        BeatsPerMinute,
        RevolutionsPerMinute,

        Celcius,
        Fahrenheit,
        
        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte
    }
}
