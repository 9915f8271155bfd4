/*
 * These tests check unit formatting, time formatting styles and unit conversion, each against
 * fixed example values and the expected strings or numbers.
 */
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Xunit;

namespace Sydenor.Tests.Utils
{
    public class FormatterTests
    {
        [Fact]
        public void UnitFormatterRoundsAndKeepsDecimalPlaces()
        {
            // With one fixed decimal, 12 becomes "12.0" and 12.35 becomes "12.4". A tiny negative
            // value shows as "0.0" with no minus sign, and NaN shows as "-". Style1 puts a space
            // before the unit.
            var fixedKmh = new UnitFormatter(Unit.KilometersPerHour, 1, DecimalPlacesFormat.Fixed);
            Assert.Equal(new[] { "12.0", "km/h" }, fixedKmh.FormatParts(12));
            Assert.Equal("12.4 km/h", fixedKmh.Format(12.35, UnitFormat.Style1));
            Assert.Equal("0.0", fixedKmh.FormatValue(-0.01));
            Assert.Equal("-", fixedKmh.FormatValue(double.NaN));

            // Floating places drop trailing zeros, so 50 shows as "50" and 12.5 as "12.5". Style2
            // writes the unit with no space.
            var floating = new UnitFormatter(Unit.Percent, 2, DecimalPlacesFormat.Floating);
            Assert.Equal("50%", floating.Format(50, UnitFormat.Style2));
            Assert.Equal("12.5%", floating.Format(12.5, UnitFormat.Style2));
            // With Unit.One the joined result is the value alone.
            Assert.Equal("Z3", UnitFormatter.Format(new[] { "Z3", UnitFormatter.FormatUnit(Unit.One) }, UnitFormat.Style1));
        }

        [Theory]
        [InlineData(3723.9, TimeFormat.Style1, "1:02:03")]
        [InlineData(59.9, TimeFormat.Style1, "0:00:59")]
        [InlineData(-75, TimeFormat.Style1, "-0:01:15")]
        [InlineData(75.9, TimeFormat.Style4, "75")]
        [InlineData(12, TimeFormat.Style12, "+0:12")]
        [InlineData(3723, TimeFormat.Style12, "+1:02:03")]
        [InlineData(123.45, TimeFormat.Style13, "2:03.4")]
        [InlineData(3723.5, TimeFormat.Style13, "1:02:03.5")]
        [InlineData(3723, TimeFormat.Style14, "01:02:03")]
        [InlineData(2 * 86400 + 3723, TimeFormat.Style14, "2d 01:02:03")]
        public void TimeFormatterStyles(double seconds, TimeFormat format, string expected)
        {
            // Style1 is h:mm:ss with seconds cut down (59.9 → 0:00:59) and a leading minus for
            // negative times. Style4 is whole seconds. Style12 adds a plus sign and leaves out
            // zero hours. Style13 adds tenths. Style14 pads hours to two digits and puts whole
            // days first, as in "2d".
            Assert.Equal(expected, TimeFormatter.Format(seconds, format));
        }

        [Fact]
        public void UnitConverterConvertsBothWaysAndRejectsOtherQuantities()
        {
            // 36 km/h ÷ 3.6 = 10 m/s, and 1.609344 km/h is exactly 1 mph.
            Assert.Equal(10, UnitConverter.ConvertSpeed(36, Unit.KilometersPerHour, Unit.MetersPerSecond), 9);
            Assert.Equal(1, UnitConverter.ConvertSpeed(1.609344, Unit.KilometersPerHour, Unit.MilesPerHour), 9);
            Assert.Equal(3.28084, UnitConverter.ConvertLength(1, Unit.Meter, Unit.Feet), 5);
            Assert.Equal(220.462, UnitConverter.ConvertMass(100, Unit.Kilogram, Unit.Pound), 3);
            Assert.Equal(2.5, UnitConverter.ConvertEnergy(2500, Unit.Joule, Unit.Kilojoule), 9);
            // A kilobyte is 1024 bytes here: 1536/1024 = 1.5.
            Assert.Equal(1.5, UnitConverter.ConvertInformation(1536, Unit.Byte, Unit.Kilobyte), 9);
            // Metres cannot become kilograms, so the length conversion throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => UnitConverter.ConvertLength(1, Unit.Meter, Unit.Kilogram));
        }
    }
}
