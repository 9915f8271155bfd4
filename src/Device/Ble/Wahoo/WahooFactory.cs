/*
 * Builds control-point command packets from one opcode byte (SetErgMode, SetSimMode or SetGrade)
 * followed by the ByteData of the matching params object. A power target, for instance, becomes
 * the erg opcode byte followed by the two power bytes. ControlPointValue later reads the same
 * opcode back from byte 1 of a response.
 */
using PeldaRia.Maths;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public static class WahooFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.SetErgMode);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }

        public static byte[] SetSimPacket(SimParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.SetSimMode);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }

        public static byte[] SetSlopePacket(SlopeParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.SetGrade);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }
    }
}
