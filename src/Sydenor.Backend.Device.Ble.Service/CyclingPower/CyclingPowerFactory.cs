/*
 * Builds outgoing cycling power control point packets: a one-byte request opcode, followed for the
 * set command by the crank length parameter's encoded bytes.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
	public static class CyclingPowerFactory
	{
		public static byte[] RequestCrankLengthPacket()
		{
			var packetWriter = new MemoryStreamWriter(1);
			packetWriter.Write((byte)ControlPointOpCodes.RequestCrankLength);
			return packetWriter.GetBytes();
		}

		public static byte[] SetCrankLengthPacket(CrankLengthParams parameters)
		{
			var stream = new MemoryStreamWriter(3);
			stream.Write((byte)ControlPointOpCodes.SetCrankLength);
			stream.Write(parameters.ByteData);
			return stream.GetBytes();
		}
	}
}
