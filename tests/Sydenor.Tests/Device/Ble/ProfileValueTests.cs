/*
 * Unit checks of the BLE profile parsers and control packet builders, each fed literal payloads
 * and compared with values worked out by hand. They cover FTMS indoor bike data, features and
 * control point; cycling power; CSC; heart rate; Tacx FE-C and Wahoo control; and the plugin's
 * text messages. Parsers are expected to throw ArgumentException on short or malformed payloads,
 * and frequencies to be counted across counter wrap-around.
 */
using System;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HeartRate;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Tacx;
using Xunit;
using CscMeasurement = Sydenor.Backend.Device.Ble.Csc.MeasurementValue;
using PowerMeasurement = Sydenor.Backend.Device.Ble.CyclingPower.MeasurementValue;
using Tacx = Sydenor.Backend.Device.Tacx;
using Wahoo = Sydenor.Backend.Device.Ble.Wahoo;

namespace Sydenor.Tests.Device.Ble
{
    /// <summary>The profiles' parsers and packets: flags, offsets, sums over wrap-around, bad or short payloads.</summary>
    public class ProfileValueTests
    {
        [Fact]
        public void IndoorBikeDataReadsEachFieldAfterTheOnesItsFlagsSkip()
        {
            // flags: average speed, cadence, total distance, power, heart rate; speed 36.00 km/h
            var value = new IndoorBikeDataValue(new byte[]
            {
                0x56, 0x02, 0x10, 0x0E, 0xFF, 0xFF, 0xAA, 0x00, 0x01, 0x02, 0x03, 0xFA, 0x00, 0x8C
            });
            // 36 km/h is 10 m/s, so InstantSpeed is given in metres per second.
            Assert.Equal(10.0, value.InstantSpeed.Value, 6);
            Assert.Equal(85, value.InstantCadence);
            Assert.Equal(250, value.InstantPower);
            Assert.Equal(140, value.HeartRate);

            // "more data": no speed, the power comes first
            var noSpeed = new IndoorBikeDataValue(new byte[] { 0x41, 0x00, 0x2C, 0x01 });
            Assert.Null(noSpeed.InstantSpeed);
            Assert.Equal(300, noSpeed.InstantPower);
            Assert.Null(noSpeed.InstantCadence);

            // A single byte is shorter than the 16-bit flags field that the FTMS indoor bike data
            // begins with.
            Assert.Throws<ArgumentException>(() => new IndoorBikeDataValue(new byte[] { 0x44 }));
        }

        [Fact]
        public void CyclingPowerCadenceCountsOverTheCountersWrapAround()
        {
            // flags: crank data; power -5 W (signed); count 65535 at 65000/1024 s, then 1 at 864 (1400 ticks later)
            var last = new PowerMeasurement(new byte[] { 0x20, 0x00, 0xFB, 0xFF, 0xFF, 0xFF, 0xE8, 0xFD });
            var now = new PowerMeasurement(new byte[] { 0x20, 0x00, 0xC8, 0x00, 0x01, 0x00, 0x60, 0x03 });
            Assert.Equal(-5, last.Power);
            Assert.Equal(200, now.Power);
            // Two revolutions across the wrap take 1400/1024 ≈ 1.367 s, giving about 87.8
            // revolutions per minute.
            Assert.Equal(2 / (1400 / 1024.0) * 60, now.CrankFrequency(last) * 60, 6);
            // With no wheel data in either measurement the wheel frequency is NaN rather than
            // zero.
            Assert.True(double.IsNaN(now.WheelFrequency(last)));

            // Three bytes cut the power field short.
            Assert.Throws<ArgumentException>(() => new PowerMeasurement(new byte[] { 0x20, 0x00, 0xC8 }));
        }

        [Fact]
        public void CscSpeedAndCadenceCountOverWrapAroundAndRejectOddLengths()
        {
            // wheel count 4294967294 at 65500, crank 100 at 65000; then wheel 2 (4 later), crank 101 at 24 (560 ticks)
            var last = new CscMeasurement(new byte[] { 0x03, 0xFE, 0xFF, 0xFF, 0xFF, 0xDC, 0xFF, 0x64, 0x00, 0xE8, 0xFD });
            var now = new CscMeasurement(new byte[] { 0x03, 0x02, 0x00, 0x00, 0x00, 0x3C, 0x04, 0x65, 0x00, 0x18, 0x00 });
            // 4 wheel revolutions in 1120/1024 s is about 3.657 Hz; from 65500 the 16-bit event
            // time wraps, since 65500 + 1120 passes 65535.
            Assert.Equal(4 / (1120 / 1024.0), now.WheelFrequency(last), 6);
            // From 65000 to 24 across the wrap is 65536 − 65000 + 24 = 560 ticks, so 1 revolution
            // gives 1024/560 ≈ 1.829 Hz.
            Assert.Equal(1 / (560 / 1024.0), now.CrankFrequency(last), 6);
            // Comparing a measurement with itself shows no new crank event, so the result is NaN.
            Assert.True(double.IsNaN(last.CrankFrequency(last)), "no new event, no frequency");

            // Without wheel data the crank fields follow the flags directly and WheelRevolution
            // stays null.
            var crankOnly = new CscMeasurement(new byte[] { 0x02, 0x65, 0x00, 0x18, 0x00 });
            Assert.Null(crankOnly.WheelRevolution);
            Assert.Equal((ushort)101, crankOnly.CrankRevolution.Value.Count);

            // Six bytes end partway through the fields its flags announce, so the payload is
            // rejected.
            Assert.Throws<ArgumentException>(() => new CscMeasurement(new byte[] { 0x03, 0x01, 0x00, 0x00, 0x00, 0x10 }));
        }

        [Fact]
        public void HeartRateReadsTheShortOrLongFormatItsFlagSays()
        {
            Assert.Equal(140, new HeartRateMeasurementValue(new byte[] { 0x06, 0x8C }).BeatsPerMinute);
            // 300 does not fit in one byte, so only the long format can carry it.
            Assert.Equal(300, new HeartRateMeasurementValue(new byte[] { 0x01, 0x2C, 0x01 }).BeatsPerMinute);
            // The long format with a single value byte is rejected, as is a payload with no value
            // at all.
            Assert.Throws<ArgumentException>(() => new HeartRateMeasurementValue(new byte[] { 0x01, 0x2C }));
            Assert.Throws<ArgumentException>(() => new HeartRateMeasurementValue(new byte[] { 0x00 }));
        }

        [Fact]
        public void FtmsFeatureTakesEightBytesOrSevenPadded()
        {
            // features: cadence, power; targets: power, simulation parameters
            var feature = new FeatureValue(new byte[] { 0x02, 0x40, 0x00, 0x00, 0x08, 0x20, 0x00, 0x00 });
            Assert.True(feature.SupportsCadence && feature.SupportsPower && feature.SupportsTargetPower && feature.SupportsTargetSlope);
            Assert.False(feature.SupportsHeartRate || feature.SupportsCalibration);

            // A seven-byte feature payload is accepted as if padded to eight.
            Assert.True(new FeatureValue(new byte[] { 0x02, 0x40, 0x00, 0x00, 0x08, 0x00, 0x00 }).SupportsTargetPower);
            // Four bytes are too few and throw.
            Assert.Throws<ArgumentException>(() => new FeatureValue(new byte[] { 0x02, 0x40, 0x00, 0x00 }));
        }

        [Fact]
        public void FtmsControlPointPacketsAndResponses()
        {
            // 250 W fits in two little-endian bytes after the opcode.
            Assert.Equal(new byte[] { 0x05, 0xFA, 0x00 }, FtmsFactory.SetPowerPacket(new PowerParams(250)));
            // wind 0, grade 5 % (500 in 0.01 %), crr 0.004 (40), cw 0.51 (51)
            Assert.Equal(new byte[] { 0x11, 0x00, 0x00, 0xF4, 0x01, 0x28, 0x33 },
                FtmsFactory.SetSlopePacket(new SlopeParams(0, 0.05, 0.004, 0.51)));

            // The response names the request it answers and its result.
            var granted = new ControlPointValue(new byte[] { 0x80, 0x00, 0x01 });
            Assert.Equal(ControlPointOpCode.RequestControl, granted.RequestCode);
            Assert.Equal(ControlPointResponseValue.Success, granted.Result);

            // A response to a set-power request carries the power back, read as a signed 16-bit
            // value.
            var power = new ControlPointValue(new byte[] { 0x80, 0x05, 0x01, 0xFA, 0x00 });
            Assert.Equal((short)250, power.Power);

            Assert.Equal(ControlPointResponseValue.Reserved, new ControlPointValue(new byte[] { 0x80, 0x05, 0x09 }).Result);
            Assert.Equal(ControlPointResponseValue.ControlNotPermitted, new ControlPointValue(new byte[] { 0x80, 0x05, 0x05 }).Result);
            // A payload whose leading byte differs from the responses above throws, as does one
            // that ends before the result.
            Assert.Throws<ArgumentException>(() => new ControlPointValue(new byte[] { 0x05, 0x00, 0x01 }));
            Assert.Throws<ArgumentException>(() => new ControlPointValue(new byte[] { 0x80, 0x05 }));
        }

        [Fact]
        public void TacxFecAndWahooControlPacketsAndAnswers()
        {
            // FE-C page 0x31 (target power, 0.25 W units) and 0x33 (grade + 200 % in 0.01 %, crr in 5e-5), XOR checksum last
            Assert.Equal(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03, 0xC2 },
                Tacx.TacxFactory.SetPowerPacket(new Tacx.PowerParams(250)));
            // Built with a 5 % grade and a rolling resistance of 0.004, in the units the comment
            // above gives.
            Assert.Equal(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0x14, 0x50, 0x50, 0xC0 },
                Tacx.TacxFactory.SetSlopePacket(new Tacx.SlopeParams(0.05, 0.004)));
            // trainer page: cadence 90, power 300 in 12 bits under the trainer status nibble; general page: speed 0xFFFF is none, HR 140
            var trainer = new TacxValue(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x19, 0x01, 0x5A, 0x34, 0x12, 0x2C, 0x31, 0x30, 0xAE });
            // The power is taken from 12 bits shared with the status nibble, as the comment above
            // says.
            Assert.Equal(300, trainer.Power);
            Assert.Equal((byte)90, trainer.Cadence);
            var general = new TacxValue(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x10, 0x19, 0x08, 0x00, 0xFF, 0xFF, 0x8C, 0x30, 0x5A });
            Assert.Null(general.Speed);
            Assert.Equal((byte)140, general.HeartRate);
            // This payload differs from the general page above only in its last byte, so the XOR
            // checksum fails and the parser throws.
            Assert.Throws<ArgumentException>(() => new TacxValue(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x10, 0x19, 0x08, 0x00, 0xFF, 0xFF, 0x8C, 0x30, 0x5B }));

            // Wahoo: ERG 250 W; grade 5 % as (grade + 1) * 32768
            Assert.Equal(new byte[] { 0x42, 0xFA, 0x00 }, Wahoo.WahooFactory.SetPowerPacket(new Wahoo.PowerParams(250)));
            // (0.05 + 1) × 32768 = 34406.4 is the encoded grade.
            Assert.Equal(new byte[] { 0x46, 0x66, 0x86 }, Wahoo.WahooFactory.SetSlopePacket(new Wahoo.SlopeParams(0.05)));
            var echoed = new Wahoo.ControlPointValue(new byte[] { 0x01, 0x42, 0x01, 0x00, 0xFA, 0x00 });
            Assert.Equal(Wahoo.ControlPointOpCode.SetErgMode, echoed.RequestCode);
            Assert.Equal((ushort)250, echoed.TargetPower);
            // A payload without the echo's leading byte is not read as a response, so its request
            // code is None.
            Assert.Equal(Wahoo.ControlPointOpCode.None, new Wahoo.ControlPointValue(new byte[] { 0x42, 0xFA, 0x00 }).RequestCode);
            // Two bytes stop before the result and target, so the echo is rejected.
            Assert.Throws<ArgumentException>(() => new Wahoo.ControlPointValue(new byte[] { 0x01, 0x42 }));
        }

        [Fact]
        public void PluginMessagesSplitIntoTypeAndContent()
        {
            // The type comes before the first "~" and each later field becomes one content entry;
            // "|" inside a field is not split.
            var message = BleBaseMessage.ParseStringMessage("CharacteristicWrote~16|id|service~BleMessageStatusSuccess~0");
            Assert.Equal(BleMessageType.CharacteristicWrote, message.Type);
            Assert.Equal(new[] { "16|id|service", "BleMessageStatusSuccess", "0" }, message.Content);

            // The type name in the text need not match the enum name: this one maps to
            // HwInterfaceDeInitialized.
            Assert.Equal(BleMessageType.HwInterfaceDeInitialized, BleBaseMessage.ParseStringMessage("HwInterfaceReleased").Type);
            // An unknown type throws ArgumentOutOfRangeException, and an empty message throws
            // ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => BleBaseMessage.ParseStringMessage("Nonsense~x"));
            Assert.Throws<ArgumentNullException>(() => BleBaseMessage.ParseStringMessage(""));
        }
    }
}
