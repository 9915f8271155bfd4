/*
 * Holds one target power value in watts. It can be built from an integer, clamped to the signed
 * 16-bit range, or from a 2-byte payload, and it writes itself back as a 16-bit value.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class PowerParams : BaseParams
    {
        public short Power { get; }

        public PowerParams(int power)
        {
            // Out-of-range input saturates instead of wrapping. For example, 40000 becomes 32767.
            Power = (short)VTMath.Clamp(power, short.MinValue, short.MaxValue);
        }

        public PowerParams(byte[] data) : base(data, sizeof(ushort))
        {
            Power = BitConvertHelper.ToInt16(data, 0);
        }

        public override int GetHashCode()
        {
            // The hash depends only on Power, so two instances with the same wattage hash alike.
            return Power.GetHashCode();
        }

        override protected byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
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
