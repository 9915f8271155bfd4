/*
 * Checks that subtracting two wheel or crank revolution readings wraps both the count and the
 * event time around their maximums.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Xunit;

namespace Sydenor.Tests.Device
{
    public class RevolutionTests
    {
        [Fact]
        public void WheelDifferenceWrapsAroundCountAndTime()
        {
            // The test expects the count to wrap from MaxCount to 0: MaxCount-1 → MaxCount → 0 → 1
            // → 2 → 3 gives 5 steps. The time gives 100 up to MaxTime, plus 1 to 0, plus 924,
            // which is 1025.
            var last = new WheelRevolution { Count = WheelRevolution.MaxCount - 1, Time = WheelRevolution.MaxTime - 100 };
            var now = new WheelRevolution { Count = 3, Time = 924 };
            var delta = now - last;
            Assert.Equal(5u, delta.Count);
            Assert.Equal((ushort)1025, delta.Time);
        }

        [Fact]
        public void CrankDifferenceWrapsAroundCountAndTime()
        {
            // From the maximums, count MaxCount → 0 → 1 gives 2, and time 1 + 1023 gives 1024.
            var last = new CrankRevolution { Count = CrankRevolution.MaxCount, Time = CrankRevolution.MaxTime };
            var now = new CrankRevolution { Count = 1, Time = 1023 };
            var delta = now - last;
            Assert.Equal((ushort)2, delta.Count);
            Assert.Equal((ushort)1024, delta.Time);
        }
    }
}
