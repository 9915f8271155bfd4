/*
 * Encodes and decodes a target-power request as seven payload bytes: five 0xFF bytes followed by a
 * 16-bit power in 0.25 W units. TacxFactory prefixes a page byte to form the eight data bytes of a
 * packet.
 */
#region

using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;

#endregion

namespace Sydenor.Backend.Device.Tacx
{
    public class PowerParams : BaseParams
    {
        private const int PowerMin = 0;
        private const int PowerMax = 4000;
        private const double PowerResolution = 0.25;

        public short Power { get; }

        public PowerParams(int power)
        {
            // Clamps to 0–4000 W before storing, so out-of-range requests are sent at the nearest
            // limit.
            Power = (short)power.Clamp(PowerMin, PowerMax);
        }

        public PowerParams(byte[] data) : base(data, 7)
        {
            // Reads the 16-bit value at offset 5 and scales it by 0.25, e.g. a raw 1000 becomes
            // 250 W.
            Power = (short) (BitConvertHelper.ToInt16(data, 5) * PowerResolution);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            // Power is stored in watts and sent in quarter-watts: 250 W is written as 1000, and
            // the 4000 W maximum gives 16000, which fits a short.
            mw.Write((short) (Power / PowerResolution));

            return mw.GetBytes();
        }
    }

    public static class PowerParamsExtension
    {
        public static string ToLogString(this PowerParams param)
        {
            return string.Format("{0} [power: {1}]", param.GetType(), param.Power);
        }
    }
}
