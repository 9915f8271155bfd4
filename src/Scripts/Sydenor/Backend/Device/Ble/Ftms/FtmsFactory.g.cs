using PeldaRia.Utils;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class FtmsFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var w = new MemoryStreamWriter();
            w.Write((byte) ControlPointOpCode.TargetPower);
            w.Write(p.ByteData);
            return w.GetBytes();
        }

        public static byte[] SetSlopePacket(SlopeParams p)
        {
            var w = new MemoryStreamWriter();
            w.Write((byte) ControlPointOpCode.IndoorBikeSimulationParameter);
            w.Write(p.ByteData);
            return w.GetBytes();
        }
    }

    
}
