/*
 * Holds the target power for the erg-mode command and converts it to and from its two-byte form.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public class PowerParams : BaseParams
    {
        public PowerParams(int power)
        {
            // Out-of-range input is clamped rather than rejected: -5 becomes 0 and 70000 becomes
            // 65535.
            Power = (ushort)VTMath.Clamp(power, 0, ushort.MaxValue);
        }

        public ushort Power { get; }

        public PowerParams(byte[] data) : base(data, 2)
        {
            // Reads the power as an unsigned 16-bit value from the first two bytes of a response
            // payload.
            Power = data.ToUInt16(0);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new Utils.IO.MemoryStreamWriter();
            writer.Write(Power);
            return writer.GetBytes();
        }
    }

    public static class PowerParamsExtension
    {
        public static string ToLogString(this PowerParams param)
        {
            return $"{param.GetType()} [power: {param.Power}]";
        }
    }
}
