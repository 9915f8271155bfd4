/*
 * Maps a connection interface to a priority number: BLE and Simulator 0, ANT 1, and any other
 * value throws.
 */
using System;

namespace Sydenor.Backend.Device
{
	public static class ConnectionInterfaceExtension
	{
		public static int Priority(this ConnectionInterface i) => i switch
		{
			ConnectionInterface.BLE or ConnectionInterface.Simulator => 0,
			ConnectionInterface.ANT => 1,
			_ => throw new ArgumentOutOfRangeException(nameof(i), i, null)
		};
	}
}
