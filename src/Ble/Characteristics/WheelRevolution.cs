/*
 * Holds a cumulative wheel revolution count and the last event time. Subtraction wraps in
 * unchecked context, so a rollover gives the forward difference: time 10 − 65530 gives 16.
 */
namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public struct WheelRevolution
	{
		public const uint MaxCount = 4294967295;
		
		public const ushort MaxTime = 65535;

		public uint Count;
		public ushort Time;

		public static WheelRevolution operator -(WheelRevolution obj1, WheelRevolution obj2)
		{
			return new WheelRevolution { Count = obj1.Count - obj2.Count, Time = (ushort) (obj1.Time - obj2.Time) };
		}
	}
}
