/*
 * Holds wind settings: a coefficient (Cw), a signed wind speed (Ws) and a third factor (Df). Each
 * can be unset and travels as 0xFF in a 7-byte packet, at bytes 4, 5 and 6. The constructors clamp
 * given values or decode a packet, and GenerateBytes writes the same layout back.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;
using System;

namespace Sydenor.Backend.Device.Tacx
{
    public class WindParams : BaseParams
    {
        #region Constants
        private const double CwMin = 0.0;
        private const double CwMax = 1.86;
        private const double CwResolution = 0.01;
        private const int WsMin = -127;
        private const int WsMax = 127;
        private const int WsOffset = 127;
        private const double DfMin = 0.0;
        private const double DfMax = 1.0;
        private const double DfResolution = 0.01;
        /// <summary>
        /// The shared "not set" marker for every byte; the clamp ranges keep encoded values below
        /// it (Cw at most 186, Df at most 100, Ws at most 254).
        /// </summary>
        private const int TacxDefaultValue = 0xFF;
        #endregion

        public double? Cw { get; private set; }
        public int? Ws { get; private set; }
        public double? Df { get; private set; }

        public WindParams(IDeviceEnvironment deviceEnvironment) : base(deviceEnvironment)
        {
            // Only the coefficient comes from the environment, so Ws and Df stay null and are sent
            // as 0xFF.
            this.Init(deviceEnvironment.WindResistanceCoefficient);
        }

        public WindParams(double? cw,
                          int? ws = null,
                          double? df = null)
        {
            this.Init(cw, ws, df);
        }

        public WindParams(byte[] data)
            : base(data, 7)
        {
            byte value = BitConvertHelper.ToUInt8(data, 0x04); // First 4 bytes are not used
            if (value != TacxDefaultValue)
            {
                this.Cw = value * CwResolution;
            }
            value = BitConvertHelper.ToUInt8(data, 0x05);
            if (value != TacxDefaultValue)
            {
                // Wind speed is stored with an offset of 127: byte 117 decodes to -10, and byte 0
                // decodes to -127.
                this.Ws = value - WsOffset;
            }
            value = BitConvertHelper.ToUInt8(data, 0x06);
            if (value != TacxDefaultValue)
            {
                this.Df = value * DfResolution;
            }
        }

        public override int GetHashCode()
        {
            return ((this.Cw.GetHashCode() * 397
                   ^ this.Ws.GetHashCode()) * 397
                   ^ this.Df.GetHashCode());
        }

        protected override byte[] GenerateBytes()
        {
            // Unlike the integer casts in the user-configuration encoding, these values are
            // rounded, so 0.51 / 0.01 becomes exactly 51.
            double cwByteValue = this.Cw != null ? Math.Round(this.Cw.Value / CwResolution) : TacxDefaultValue;
            int? wsByteValue = this.Ws != null ? this.Ws + WsOffset : TacxDefaultValue;
            double dfByteValue = this.Df != null ? Math.Round(this.Df.Value / DfResolution) : TacxDefaultValue;

            MemoryStreamWriter stream = new MemoryStreamWriter();
            // The first four bytes are padding, written as the marker and skipped by the decoding
            // constructor.
            stream.Write((byte)TacxDefaultValue);
            stream.Write((byte)TacxDefaultValue);
            stream.Write((byte)TacxDefaultValue);
            stream.Write((byte)TacxDefaultValue);
            stream.Write((byte)cwByteValue);
            stream.Write((byte)wsByteValue.Value);
            stream.Write((byte)dfByteValue);
            return stream.GetBytes();
        }

        private void Init(double? cw,
                          int? ws = null,
                          double? df = null)
        {
            if (cw != null)
            {
                this.Cw = VTMath.Clamp(cw.Value, CwMin, CwMax);
            }
            if (ws != null)
            {
                this.Ws = VTMath.Clamp(ws.Value, WsMin, WsMax);
            }
            if (df != null)
            {
                this.Df = VTMath.Clamp(df.Value, DfMin, DfMax);
            }
        }
    }

    public static class WindParamsExtension
    {
        public static string ToLogString(this WindParams param)
        {
            return $"{param.GetType()} [cw: {param.Cw}, ws: {param.Ws}, df: {param.Df}]";
        }
    }
}
