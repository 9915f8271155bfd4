/*
 * Builds outgoing CycleOps packets. The control-and-target packets write a two-byte op code, a
 * one-byte control type and then the parameter bytes into a writer backed by a 10-byte buffer,
 * matching the 16-bit op code layout read back by ControlPointValue. The weight packet writes a
 * fixed lead byte followed by the weight parameter bytes.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public static class CycleOpsFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var stream = new MemoryStreamWriter(new byte[10]);
            // The op code is written as a short so it occupies the same two bytes that
            // ControlPointValue reads as a 16-bit value.
            stream.Write((short)ControlPointOpCode.SetControlAndTarget);
            stream.Write((byte)ControlType.ManualPower);
            stream.Write(p.ByteData);
            return stream.GetBytes();
        }

        public static byte[] SetSlopePacket(SlopeParams p)
        {
            var stream = new MemoryStreamWriter(new byte[10]);
            stream.Write((short)ControlPointOpCode.SetControlAndTarget);
            stream.Write((byte)ControlType.ManualSlope);
            stream.Write(p.ByteData);
            return stream.GetBytes();
        }

        public static byte[] SetSystemWeightPacket(SystemWeightParams p)
        {
            // This writer has no preset buffer, unlike the control-and-target packets.
            var stream = new MemoryStreamWriter();
            stream.Write((byte)0x01);
            stream.Write(p.ByteData);
            return stream.GetBytes();
        }
    }
}
