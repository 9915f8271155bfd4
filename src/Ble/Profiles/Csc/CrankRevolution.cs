/*
 * Holds a cumulative crank revolution count and event time, both ushort. Subtraction casts back to
 * ushort, so a rollover gives the forward difference: count 3 − 65534 gives 5.
 */
namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public struct CrankRevolution
	{
		public const ushort MaxCount = 65535;

		public const ushort MaxTime = 65535;

		public ushort Count;
		public ushort Time;

		public static CrankRevolution operator -(CrankRevolution obj1, CrankRevolution obj2)
		{
			return new CrankRevolution { Count = (ushort) (obj1.Count - obj2.Count), Time = (ushort) (obj1.Time - obj2.Time) };
		}
	}
}
