/*
 * Converts a value between two units of the same quantity by going through a base unit. Each
 * public method hands the shared Convert helper a lookup that gives a unit's size in metres,
 * kilograms, metres per second, joules or bytes. Convert multiplies by the source unit's size and
 * divides by the target's, so any pair within one table works without a table of pairs. A unit
 * missing from the chosen table makes its lookup throw an ArgumentException built by
 * NotOfQuantity.
 */
using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// Converts values between units of one quantity (length, mass, speed, energy, information).
    /// Each method throws ArgumentException for a unit of another quantity.
    /// </summary>
    public static class UnitConverter
    {
        public static double ConvertLength(double value, Unit from, Unit to)
        {
            return Convert(value, from, to, LengthInMeters);
        }

        public static double ConvertMass(double value, Unit from, Unit to)
        {
            return Convert(value, from, to, MassInKilograms);
        }

        public static double ConvertSpeed(double value, Unit from, Unit to)
        {
            return Convert(value, from, to, SpeedInMetersPerSecond);
        }

        public static double ConvertEnergy(double value, Unit from, Unit to)
        {
            return Convert(value, from, to, EnergyInJoules);
        }

        /// <summary>Binary multiples: 1 kilobyte is 1024 bytes.</summary>
        public static double ConvertInformation(double value, Unit from, Unit to)
        {
            return Convert(value, from, to, InformationInBytes);
        }

        private static double Convert(double value, Unit from, Unit to, Func<Unit, double> baseFactor)
        {
            // Equal units return the value as it is without calling the lookup, so a same-unit
            // pair is never checked against the quantity.
            if (from == to)
                return value;
            // The source factor is looked up first, so when both units are foreign the exception
            // names the source. Example: 5 Kilometer to Mile is 5 * 1000 / 1609.344, about 3.107.
            return value * baseFactor(from) / baseFactor(to);
        }

        private static double LengthInMeters(Unit unit)
        {
            switch (unit)
            {
                case Unit.Millimeter: return 0.001;
                case Unit.Centimeter: return 0.01;
                case Unit.Meter: return 1;
                case Unit.Kilometer: return 1000;
                case Unit.Inch: return 0.0254;
                case Unit.Feet: return 0.3048;
                case Unit.Mile: return 1609.344;
                default: throw NotOfQuantity(unit, "length");
            }
        }

        private static double MassInKilograms(Unit unit)
        {
            switch (unit)
            {
                case Unit.Kilogram: return 1;
                case Unit.Pound: return 0.45359237;
                default: throw NotOfQuantity(unit, "mass");
            }
        }

        private static double SpeedInMetersPerSecond(Unit unit)
        {
            switch (unit)
            {
                case Unit.MetersPerSecond: return 1;
                // Example: 36 km/h times 1000/3600 gives 10 m/s.
                case Unit.KilometersPerHour: return 1000.0 / 3600.0;
                case Unit.MilesPerHour: return 1609.344 / 3600.0;
                default: throw NotOfQuantity(unit, "speed");
            }
        }

        private static double EnergyInJoules(Unit unit)
        {
            switch (unit)
            {
                case Unit.Joule: return 1;
                case Unit.Kilojoule: return 1e3;
                case Unit.Megajoule: return 1e6;
                default: throw NotOfQuantity(unit, "energy");
            }
        }

        private static double InformationInBytes(Unit unit)
        {
            switch (unit)
            {
                case Unit.Byte: return 1;
                case Unit.Kilobyte: return 1024;
                // Example: 2 Gigabyte to Megabyte is 2 * 1073741824 / 1048576 = 2048.
                case Unit.Megabyte: return 1024.0 * 1024;
                case Unit.Gigabyte: return 1024.0 * 1024 * 1024;
                default: throw NotOfQuantity(unit, "information");
            }
        }

        /// <summary>
        /// Returns rather than throws, so each lookup's default case can throw it; the parameter
        /// name is reported as "unit".
        /// </summary>
        private static ArgumentException NotOfQuantity(Unit unit, string quantity)
        {
            return new ArgumentException($"{unit} is not a unit of {quantity}", nameof(unit));
        }
    }
}
