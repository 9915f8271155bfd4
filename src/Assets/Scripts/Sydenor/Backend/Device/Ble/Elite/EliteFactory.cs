/*
 * Returns the system weight packet for the Elite weight characteristic, which is simply the
 * params' own ByteData.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public static class EliteFactory
    {
        public static byte[] SetSystemWeightPacket(SystemWeightParams p)
        {
            return p.ByteData;
        }
    }
}
