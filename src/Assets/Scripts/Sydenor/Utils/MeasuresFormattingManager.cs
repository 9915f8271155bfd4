/*
 * Turns raw measurements held in base units (meters, joules, meters per second, kilograms, watts,
 * bytes, beats and revolutions per minute, percentages) into display text through shared
 * UnitFormatter instances, each fixed to one unit and one count of decimal places. Most measures
 * come in up to three forms: a Parts method that picks a formatter, converting with UnitConverter
 * where needed, and returns the pieces from FormatParts; a plain method that joins those pieces
 * with UnitFormat.Style1; and sometimes a Value method that returns only the number text. Methods
 * that take a UnitSystem choose metric or imperial output, and distance, energy and memory also
 * step up to a larger unit once the magnitude reaches a bound. Formatters and bounds are static
 * readonly fields, so every call shares them and the class keeps no other state.
 */
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Utils
{
    public static class Units
    {
        public const string NA = "N/A";

        /// <summary>
        /// Whole-number percent; slope and FTP use their own percent formatters, with one and zero
        /// decimals.
        /// </summary>
        public static readonly UnitFormatter PercentFormatter = new UnitFormatter(Unit.Percent, 0, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Centimetres with no decimals, used for SI heights after FormatHeightParts converts from
        /// meters.
        /// </summary>
        public static readonly UnitFormatter CentiMetersFormatter = new UnitFormatter(Unit.Centimeter, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter, 0, DecimalPlacesFormat.Fixed);
        /// <summary>
        /// Kilometres get two fixed decimals, so 1500 m shows as 1.50 km, while shorter distances
        /// stay in whole meters.
        /// </summary>
        public static readonly UnitFormatter KilometresFormatter = new UnitFormatter(Unit.Kilometer, 2, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Meters in one kilometre, the SI switch point for FormatDistanceParts, obtained from
        /// UnitConverter so it agrees with the conversion used below.
        /// </summary>
        private static readonly double MetersBound = UnitConverter.ConvertLength(1, Unit.Kilometer, Unit.Meter);

        /// <summary>
        /// Extension on a meter value: SI stays in meters below one kilometre and uses kilometres
        /// from there on, while English converts to feet and switches to miles at 1000 feet. The
        /// test uses the absolute value, so -1200 m formats as -1.20 km just like +1200 m.
        /// </summary>
        public static string[] FormatDistanceParts(this double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    if (System.Math.Abs(meters) < MetersBound)
                    {
                        return MetersFormatter.FormatParts(meters);
                    }
                    else
                    {
                        double kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);

                        return KilometresFormatter.FormatParts(kilometers);
                    }
                }

                case UnitSystem.English:
                {
                    var feet = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                    // Compared in feet, not meters: 200 m is about 656 ft and stays in feet, while
                    // 500 m is about 1640 ft and goes to miles.
                    if (System.Math.Abs(feet) < FeetsBound)
                    {
                        return FeetsFormatter.FormatParts(feet);
                    }
                    else
                    {
                        // Converts from the original meters rather than from the feet value,
                        // giving about 0.31 mi for 500 m.
                        var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);

                        return MilesFormatter.FormatParts(miles);
                    }
                }
            }

            // Reached only for a UnitSystem other than Si or English, so callers get null parts.
            return null;
        }

        public static string FormatDistance(this double meters, UnitSystem unitSystem)
        {
            // The parts, null included, go straight to UnitFormatter.Format with Style1.
            return UnitFormatter.Format(FormatDistanceParts(meters, unitSystem), UnitFormat.Style1);
        }

        public static readonly UnitFormatter InchFormatter = new UnitFormatter(Unit.Inch, 0, DecimalPlacesFormat.Fixed);

        public static readonly UnitFormatter FeetsFormatter = new UnitFormatter(Unit.Feet, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter MilesFormatter = new UnitFormatter(Unit.Mile, 2, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// A plain literal of 1000, unlike MetersBound, checked against the converted feet value in
        /// FormatDistanceParts.
        /// </summary>
        private static readonly double FeetsBound = 1000;

        public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter KilojoulesFormatter = new UnitFormatter(Unit.Kilojoule, 0, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Joules in one kilojoule; from there on energy is shown in kilojoules with zero decimals,
        /// so 1499 J becomes 1.499 kJ before formatting.
        /// </summary>
        private static readonly double JoulesBound = UnitConverter.ConvertEnergy(1, Unit.Kilojoule, Unit.Joule);

        public static string[] FormatEnergyParts(double joules)
        {
            if (System.Math.Abs(joules) < JoulesBound)
            {
                return JoulesFormatter.FormatParts(joules);
            }
            else
            {
                double kilojoules = UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);

                return KilojoulesFormatter.FormatParts(kilojoules);
            }
        }

        public static string FormatEnergy(double joules)
        {
            return UnitFormatter.Format(FormatEnergyParts(joules), UnitFormat.Style1);
        }

        /// <summary>
        /// Climb never switches to kilometres or miles: SI stays in whole meters and English in
        /// whole feet, so 2500 m stays in meters. Any other UnitSystem returns null.
        /// </summary>
        public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    return MetersFormatter.FormatParts(meters);
                }

                case UnitSystem.English:
                {
                    var feet = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                    return FeetsFormatter.FormatParts(feet);
                }
            }

            return null;
        }

        public static string FormatClimb(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatClimbParts(meters, unitSystem), UnitFormat.Style1);
        }

        public static readonly UnitFormatter KilometersPerHourFormatter = new UnitFormatter(Unit.KilometersPerHour, 1, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter MilesPerHourFormatter = new UnitFormatter(Unit.MilesPerHour, 1, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Both systems use one decimal: 10 m/s converts to 36.0 km/h or about 22.4 mph. Returns
        /// null for any other UnitSystem.
        /// </summary>
        public static string[] FormatSpeedParts(this double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                    return KilometersPerHourFormatter.FormatParts(kilometersPerHour);
                }

                case UnitSystem.English:
                {
                    var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                    return MilesPerHourFormatter.FormatParts(milesPerHour);
                }
            }

            return null;
        }

        /// <summary>
        /// Same conversion as FormatSpeedParts, but only the number text from FormatValue comes
        /// back, without the unit part.
        /// </summary>
        public static string FormatSpeedValue(double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                    return KilometersPerHourFormatter.FormatValue(kilometersPerHour);
                }

                case UnitSystem.English:
                {
                    var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                    return MilesPerHourFormatter.FormatValue(milesPerHour);
                }
            }

            return null;
        }

        public static string FormatSpeed(this double metersPerSecond, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatSpeedParts(metersPerSecond, unitSystem), UnitFormat.Style1);
        }

        public static readonly UnitFormatter KilogramsFormatter = new UnitFormatter(Unit.Kilogram, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter PoundsFormatter = new UnitFormatter(Unit.Pound, 0, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Input is kilograms; English converts to pounds, so 70 kg becomes about 154.3 lb and is
        /// shown with zero decimals.
        /// </summary>
        public static string[] FormatWeightParts(double weightKg, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    return KilogramsFormatter.FormatParts(weightKg);
                }

                case UnitSystem.English:
                {
                    var lb = UnitConverter.ConvertMass(weightKg, Unit.Kilogram, Unit.Pound);

                    return PoundsFormatter.FormatParts(lb);
                }
            }

            return null;
        }

        public static string FormatWeight(double weightKg, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatWeightParts(weightKg, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Meters in, centimetres or inches out, both with zero decimals: 1.80 m gives 180 cm or
        /// about 70.9 in before formatting.
        /// </summary>
        public static string[] FormatHeightParts(double heightM, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Si:
                {
                    var heightCm = UnitConverter.ConvertLength(heightM, Unit.Meter, Unit.Centimeter);

                    return CentiMetersFormatter.FormatParts(heightCm);
                }

                case UnitSystem.English:
                {
                    var heightIn = UnitConverter.ConvertLength(heightM, Unit.Meter, Unit.Inch);

                    return InchFormatter.FormatParts(heightIn);
                }
            }

            return null;
        }

        public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt, 0, DecimalPlacesFormat.Fixed);

        public static string[] FormatPowerParts(double watts)
        {
            return WattsFormatter.FormatParts(watts);
        }

        public static string FormatPowerValue(double watts)
        {
            return WattsFormatter.FormatValue(watts);
        }

        public static string FormatPower(double watts)
        {
            return UnitFormatter.Format(FormatPowerParts(watts), UnitFormat.Style1);
        }

        /// <summary>
        /// Watts per kilogram with one decimal; the zero-decimal variant below is chosen only by
        /// FormatWkgValue.
        /// </summary>
        public static readonly UnitFormatter WattKgFormatter = new UnitFormatter(Unit.WattPerKg, 1, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter WattKgAbove10Formatter = new UnitFormatter(Unit.WattPerKg, 0, DecimalPlacesFormat.Fixed);

        public static string[] FormatWkgParts(double wkgValue)
        {
            return WattKgFormatter.FormatParts(wkgValue);
        }

        public static string FormatWkgValue(double wkgValue)
        {
            // Drops the decimal from 10 upward: 4.25 is formatted with one decimal, 12.3 with
            // none. FormatWkgParts and FormatWkg always keep one decimal.
            return wkgValue >= 10 ? WattKgAbove10Formatter.FormatValue(wkgValue) : WattKgFormatter.FormatValue(wkgValue);
        }

        public static string FormatWkg(double wkgValue)
        {
            return UnitFormatter.Format(FormatWkgParts(wkgValue), UnitFormat.Style1);
        }

        /// <summary>
        /// SlopeFormatter is declared further down; as a static field it is already set before any
        /// method runs.
        /// </summary>
        public static string[] FormatSlopeParts(double slope)
        {
            return SlopeFormatter.FormatParts(slope);
        }

        public static string FormatSlope(double slope)
        {
            return UnitFormatter.Format(FormatSlopeParts(slope), UnitFormat.Style1);
        }

        public static readonly UnitFormatter BeatsPerMinuteFormatter = new UnitFormatter(Unit.BeatsPerMinute, 0, DecimalPlacesFormat.Fixed);

        public static string[] FormatHeartRateParts(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
        }

        public static string FormatHeartRateValue(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatValue(beatsPerMinute);
        }

        public static string FormatHeartRate(double beatsPerMinute)
        {
            return UnitFormatter.Format(FormatHeartRateParts(beatsPerMinute), UnitFormat.Style1);
        }

        public static readonly UnitFormatter RevolutionsPerMinuteFormatter = new UnitFormatter(Unit.RevolutionsPerMinute, 0, DecimalPlacesFormat.Fixed);

        public static string[] FormatCadenceParts(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
        }

        public static string FormatCadenceValue(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatValue(revolutionsPerMinute);
        }

        public static string FormatCadence(double revolutionsPerMinute)
        {
            return UnitFormatter.Format(FormatCadenceParts(revolutionsPerMinute), UnitFormat.Style1);
        }

        /// <summary>
        /// Slope as a percent with one decimal, for example 7.5 %.
        /// </summary>
        public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1, DecimalPlacesFormat.Fixed);

        public static readonly UnitFormatter BytesFormatter = new UnitFormatter(Unit.Byte, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter KilobytesFormatter = new UnitFormatter(Unit.Kilobyte, 0, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter MegabytesFormatter = new UnitFormatter(Unit.Megabyte, 1, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter GigabytesFormatter = new UnitFormatter(Unit.Gigabyte, 2, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Each bound is the byte count of the next larger unit as UnitConverter defines it, giving
        /// the ladder bytes, kilobytes, megabytes, gigabytes.
        /// </summary>
        private static readonly double BytesBound = UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte);
        private static readonly double KilobytesBound = UnitConverter.ConvertInformation(1, Unit.Megabyte, Unit.Byte);
        private static readonly double MegabytesBound = UnitConverter.ConvertInformation(1, Unit.Gigabyte, Unit.Byte);

        /// <summary>
        /// Tests from smallest to largest unit and takes the first bound the absolute byte count is
        /// still under; anything at or above one gigabyte, however large, is shown in gigabytes.
        /// Decimals grow with the unit: none for bytes and kilobytes, one for megabytes, two for
        /// gigabytes.
        /// </summary>
        public static string[] FormatMemoryParts(double bytes)
        {
            if (System.Math.Abs(bytes) < BytesBound)
            {
                return BytesFormatter.FormatParts(bytes);
            }
            else if (System.Math.Abs(bytes) < KilobytesBound)
            {
                double kilobytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);

                return KilobytesFormatter.FormatParts(kilobytes);
            }
            else if (System.Math.Abs(bytes) < MegabytesBound)
            {
                double megabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);

                return MegabytesFormatter.FormatParts(megabytes);
            }
            else
            {
                double gigabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);

                return GigabytesFormatter.FormatParts(gigabytes);
            }
        }

        public static string FormatMemory(double bytes)
        {
            return UnitFormatter.Format(FormatMemoryParts(bytes), UnitFormat.Style1);
        }

        public static string[] FormatZoneParts(int zoneIndex)
        {
            // Builds the parts by hand: the zone label first, then the unit text for Unit.One.
            return new string[] { FormatZone(zoneIndex), UnitFormatter.FormatUnit(Unit.One) };
        }

        public static string FormatZone(int zoneIndex)
        {
            // Zone indexes are zero-based: index 0 prints Z1, index 4 prints Z5.
            return string.Format("Z{0}", zoneIndex + 1);
        }

        /// <summary>
        /// Whole-number percent of FTP, configured like PercentFormatter but kept as its own field.
        /// </summary>
        public static readonly UnitFormatter FtpFormatter = new UnitFormatter(Unit.Percent, 0, DecimalPlacesFormat.Fixed);

        public static string[] FormatFtpParts(double ftpPercent)
        {
            return FtpFormatter.FormatParts(ftpPercent);
        }

        public static string FormatFtpValue(double ftpPercent)
        {
            return FtpFormatter.FormatValue(ftpPercent);
        }

        public static string FormatFtp(double ftpPercent)
        {
            return UnitFormatter.Format(FormatFtpParts(ftpPercent), UnitFormat.Style1);
        }
    }
}
