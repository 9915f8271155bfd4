/*
 * Parses one 13-byte Tacx FE-C read notification into typed, nullable values. The constructor
 * checks length, sync byte and checksum, cuts out the 8-byte page payload and, based on the page
 * number, runs one reader that fills only the fields that page carries. Each public property
 * returns null unless the current page is one whose reader sets that field, so callers never see
 * default values from a different page. Command status responses decode the echoed power, wind or
 * slope settings only when the reported status is Pass.
 */
#region

using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Tacx;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;

#endregion

namespace Sydenor.Backend.Device.Ble.Tacx {
    public class TacxValue : SuccessOnlyCharacteristicValue {
        private const int SyncByte = 0xA4;
        private const byte FirstFeDataPage = 0x03;
        private const byte LastFeDataPage = 0x2F;
        private const byte FirstManufacturerSpecificDataPage = 0xF0;
        private const byte LastManufacturerSpecificDataPage = 0xFF;
        /// <summary>
        /// Scale for the raw 16-bit speed value; for example, raw 8345 times 0.001 gives 8.345.
        /// </summary>
        private const double SpeedResolution = 0.001;

        private FeGeneralCapabilitiesBits? generalCapabilitiesBits;
        private FeGeneralStatusBits? generalStatusBits;
        private FeTrainerFlagsBits? trainerFlagsBits;
        private FeDeviceType? deviceType;
        private double? elapsedTimeSeconds;
        private byte? distanceTraveledMeters;
        private double? speed;
        private byte? heartRate;
        /// <summary>
        /// The readonly fields are assigned only in the constructor's Capabilities case and stay
        /// null for every other page.
        /// </summary>
        private readonly TacxCapabilitiesFlags? capabilities;
        private readonly ushort? maxResistanceNewtons;
        private PowerParams targetPower;
        private SlopeParams targetSlope;
        private WindParams windParams;


        private TacxFecPages lastCommandId;
        private CommandStatus commandStatus;
        private byte? cadence;
        private int? power;
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;


        public TacxValue(byte[] data) : base(BleApi.Characteristics.TacxFecRead, data) {
            // A valid frame is exactly 13 bytes: the sync byte at index 0 through the checksum at
            // index 12. Anything else throws before any field is read.
            if (data == null || data.Length != 13 || data[0] != SyncByte) {
                throw new System.ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.",
                    nameof(data));
            }

            // The checksum is computed over the first 12 bytes and must equal the final byte.
            if (data[12] != TacxFactory.CheckSum(data.Take(12).ToArray())) {
                throw new System.ArgumentException($"Invalid checksum for {Id.ToLogString()} {data.ToHexString()}.",
                    nameof(data));
            }

            // Bytes 4 to 11 form the page payload. PageData[0] is the page number, so every reader
            // offset below is counted from that byte.
            PageData = data.Skip(4).Take(8).ToArray();
            Page = (TacxFecPages)PageData[0];

            // Pages not handled here leave all fields unset, so every page-specific property
            // returns null.
            switch (Page) {
                case TacxFecPages.GeneralFeData:
                    ReadGeneralData();
                    break;
                case TacxFecPages.TrainerSpecificData:
                    ReadTrainerSpecificData();
                    break;
                case TacxFecPages.Capabilities:
                    // System.BitConverter reads payload bytes 5 and 6 in the machine's byte order.
                    maxResistanceNewtons = System.BitConverter.ToUInt16(PageData, 5);
                    capabilities = (TacxCapabilitiesFlags)PageData[7];
                    break;
                case TacxFecPages.CommandStatusResponse:
                    ReadCommandStatusData();
                    break;
            }
        }

        public TacxFecPages Page { get; }

        public byte[] PageData { get; }

        public TacxCapabilitiesFlags? Capabilities {
            get {
                if (Page != TacxFecPages.Capabilities) {
                    return null;
                }

                return capabilities;
            }
        }

        public int? MaxResistanceNewtons {
            get {
                if (Page != TacxFecPages.Capabilities) {
                    return null;
                }

                return maxResistanceNewtons;
            }
        }


        public TacxFecPages? LastCommandId {
            get {
                if (Page != TacxFecPages.CommandStatusResponse) {
                    return null;
                }

                return lastCommandId;
            }
        }

        public CommandStatus? CommandResponseStatus {
            get {
                if (Page != TacxFecPages.CommandStatusResponse) {
                    return null;
                }

                return commandStatus;
            }
        }

        public PowerParams TargetPower {
            get {
                if (Page != TacxFecPages.CommandStatusResponse) {
                    return null;
                }

                return targetPower;
            }
        }
        public WindParams WindParams {
            get {
                if (Page != TacxFecPages.CommandStatusResponse) {
                    return null;
                }

                return windParams;
            }
        }

        public SlopeParams TargetSlope {
            get {
                if (Page != TacxFecPages.CommandStatusResponse) {
                    return null;
                }

                return targetSlope;
            }
        }


        public FeGeneralCapabilitiesBits? GeneralCapabilitiesBits {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return generalCapabilitiesBits;
            }
        }

        public bool IsDataPage() {
            return VTMath.InBounds((byte)Page, FirstFeDataPage, LastFeDataPage);
        }

        public bool IsManufacturerSpecificPage() {
            return VTMath.InBounds((byte)Page, FirstManufacturerSpecificDataPage, LastManufacturerSpecificDataPage);
        }


        /// <summary>
        /// Both the general and the trainer-specific readers set generalStatusBits, so this
        /// property is gated on the whole data-page range rather than on one page.
        /// </summary>
        public FeGeneralStatusBits? GeneralStatusBits {
            get {
                if (!IsDataPage()) {
                    return null;
                }

                return generalStatusBits;
            }
        }

        public FeGeneralStatus? GeneralStatus {
            get {
                if (!IsDataPage() || generalStatusBits == null) {
                    return null;
                }

                // Only the low three bits of the status nibble form the state. For example, status
                // bits 0xB give state 3.
                return (FeGeneralStatus)((byte)generalStatusBits.Value & 0x7);
            }
        }

        public FeTrainerFlagsBits? TrainerFlagsBits {
            get {
                if (Page != TacxFecPages.TrainerSpecificData) {
                    return null;
                }

                return trainerFlagsBits;
            }
        }

        public FeDeviceType? DeviceType {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return deviceType;
            }
        }

        public double? ElapsedTimeSeconds {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return elapsedTimeSeconds;
            }
        }

        public byte? DistanceTraveledMeters {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return distanceTraveledMeters;
            }
        }

        public double? Speed {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return speed;
            }
        }

        public bool? IsVirtualSpeed {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                // On the general page generalCapabilitiesBits is always set, so this returns a
                // real flag test there.
                return generalCapabilitiesBits?.HasFlag(FeGeneralCapabilitiesBits.VirtualSpeed);
            }
        }

        public byte? HeartRate {
            get {
                if (Page != TacxFecPages.GeneralFeData) {
                    return null;
                }

                return heartRate;
            }
        }

        public byte? Cadence {
            get {
                if (Page != TacxFecPages.TrainerSpecificData) {
                    return null;
                }

                return cadence;
            }
        }

        public int? Power {
            get {
                if (Page != TacxFecPages.TrainerSpecificData) {
                    return null;
                }

                return power;
            }
        }


        private void ReadGeneralData() {
            // Payload byte 7 packs two nibbles. For example, 0x34 gives capabilities 0x4 from the
            // low nibble and status 0x3 from the high nibble.
            var generalCapabilitiesAndTypeBits = PageData.ToUInt8(7);
            var cap = generalCapabilitiesAndTypeBits & 0xf;
            var status = (generalCapabilitiesAndTypeBits & 0xf0) >> 4;
            generalCapabilitiesBits = (FeGeneralCapabilitiesBits)(byte)cap;
            generalStatusBits = (FeGeneralStatusBits)(byte)status;

            deviceType = (FeDeviceType)PageData.ToUInt8(1);
            // Elapsed time comes in quarter seconds; for example, raw 10 gives 2.5 s.
            elapsedTimeSeconds = PageData.ToUInt8(2) / 4.0;

            // Distance is read only when the capability flag is set. Otherwise
            // DistanceTraveledMeters stays null even on the general page.
            if (generalCapabilitiesBits.Value.HasFlag(FeGeneralCapabilitiesBits.DistanceTraveledEnabled)) {
                distanceTraveledMeters = PageData.ToUInt8(3);
            }

            var speedRaw = PageData.ToUInt16(4);

            // Raw 0xFFFF marks speed as unavailable and becomes null. The rounding digit count
            // comes from the resolution: Log10(0.001) is -3, its ceiling is -3, negated it is 3,
            // so values keep three decimals.
            speed = speedRaw != ushort.MaxValue
                ? (double?)System.Math.Round(speedRaw * SpeedResolution,
                    -1 * (int)System.Math.Ceiling(System.Math.Log10(SpeedResolution)))
                : null;

            var hrRaw = PageData.ToUInt8(6);


            // A raw heart rate of 0xFF marks it as unavailable and becomes null.
            heartRate = hrRaw != byte.MaxValue ? (byte?)hrRaw : null;
        }


        private void ReadCommandStatusData() {
            // Byte 1 echoes the page id of the last command and byte 3 holds its status.
            // LastCommandId is decoded even when the command did not pass.
            lastCommandId = (TacxFecPages)PageData.ToUInt8(1);
            commandStatus = (CommandStatus)PageData.ToUInt8(3);
            // When the status is anything but Pass, TargetPower, WindParams and TargetSlope all
            // stay null.
            if (commandStatus != CommandStatus.Pass) {
                return;
            }

            ReadStatus(lastCommandId);
        }

        /// <summary>
        /// The parameter constructors get the payload without the page-number byte, 7 bytes
        /// starting at index 1, and decode it themselves. Command ids other than Power, Wind and
        /// Slope decode nothing.
        /// </summary>
        private void ReadStatus(TacxFecPages pages) {
            switch (pages) {
                case TacxFecPages.Power:
                    targetPower = new PowerParams(PageData.Skip(1).ToArray());
                    break;
                case TacxFecPages.Wind:
                    windParams = new WindParams(PageData.Skip(1).ToArray());
                    break;
                case TacxFecPages.Slope:
                    targetSlope = new SlopeParams(PageData.Skip(1).ToArray());
                    break;
            }
        }


        private void ReadTrainerSpecificData() {
            var cadenceRaw = PageData.ToUInt8(2);

            // A raw cadence of 0xFF marks it as unavailable and becomes null.
            cadence = cadenceRaw != byte.MaxValue ? (byte?)cadenceRaw : null;

            var powerRawLower = PageData.ToUInt8(5);
            var powerRawMsn = PageData.ToUInt8(6);
            // Power is a 12-bit value. Byte 5 supplies the low 8 bits and the low nibble of byte 6
            // supplies the top 4; the high nibble of byte 6 is ignored. For example, 0x2C with
            // 0x31 gives 0x12C, which is 300.
            var powerRawUpper = powerRawMsn & 0xF;

            var powerRaw = powerRawLower + (powerRawUpper << 8);

            // The all-ones 12-bit value 0xFFF marks power as unavailable and becomes null.
            power = powerRaw != 0xFFF ? (int?)powerRaw : null;

            // Byte 7 holds trainer flags in the low nibble and general status in the high nibble.
            // Storing the status here lets GeneralStatus work for this page too.
            var trainerFlags = PageData.ToUInt8(7);
            var fstatus = trainerFlags & 0xf;
            var flags = (trainerFlags & 0xf0) >> 4;
            trainerFlagsBits = (FeTrainerFlagsBits)(byte)fstatus;
            generalStatusBits = (FeGeneralStatusBits)(byte)flags;
        }
    }
}
