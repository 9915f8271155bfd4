using Sydenor.Backend.Training.Sample;
using Xunit;

namespace Sydenor.Tests.Activities
{
    /// <summary>The statistics an activity's detail shows, from the per-second samples of the ride.</summary>
    public class ActivityStatisticsTests
    {
        [Fact]
        public void AverageMinimumAndMaximumLeaveOutMissingSamples()
        {
            var buffer = new ActivityValuesBuffer(2);
            buffer.Add(100);
            buffer.Add(double.NaN);
            buffer.Add(300);

            Assert.Equal((5, 2), (buffer.Count, buffer.ValidCount));
            Assert.Equal((200.0, 100.0, 300.0), (buffer.Average, buffer.Minimum, buffer.Maximum));
        }

        [Fact]
        public void AnHourAtFtpIsATrainingStressScoreOf100AndItsWorkIsPowerTimesTime()
        {
            var power = new ActivityPowerBuffer();
            for (int second = 0; second < 3600; second++)
                power.Add(250);

            Assert.Equal(250, power.GetNormalizedPower(), 6);
            Assert.Equal(1, power.GetIntesityFactor(250), 6);
            Assert.Equal(100, power.GetTrainingStressScore(250), 6);
            Assert.Equal(900000, power.GetWork());
        }

        [Fact]
        public void NormalizedPowerWeighsHardEffortsAboveTheAverage()
        {
            var power = new ActivityPowerBuffer();
            for (int second = 0; second < 120; second++)
                power.Add(second < 60 ? 100 : 300);

            Assert.Equal(200, power.Average);
            Assert.InRange(power.GetNormalizedPower(), 220, 300);
        }
    }
}
