/*
 * Checks two screen analytics classes through the events they record on
 * UnityEngine.Analytics.Analytics. Each test fills counters or values, calls Send and reads the
 * parameters of the newest event with that screen's name. LastEvent takes the last match because
 * the recorded list may still hold events from earlier sends.
 */
using System.Linq;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests.Analytics
{
    /// <summary>The screens' analytics events, recorded by the engine stand-in's Analytics.</summary>
    public class ScreenAnalyticsTests
    {
        private static UnityEngine.Analytics.Analytics.RecordedEvent LastEvent(string name) =>
            UnityEngine.Analytics.Analytics.Events.Last(e => e.Name == name);

        [Fact]
        public void SendRecordsTheScreensClickCountsAndTimeOnScreen_ThenStartsAfresh()
        {
            var analytics = new MenuScreenAnalytics();
            analytics.AboutCount();
            analytics.AboutCount();
            analytics.LogoutCount();

            analytics.Send();
            var sent = LastEvent("MenuScreen").Parameters;
            Assert.Equal(2, sent["AboutCount"]);
            Assert.Equal(1, sent["LogoutCount"]);
            // Time on screen is sent even without clicks, and here it is expected as 0.
            Assert.Equal(0, sent["time"]);

            // After a send the counters start from nothing, so the second event carries only the
            // time key.
            analytics.Send();
            Assert.Equal(new[] { "time" }, LastEvent("MenuScreen").Parameters.Keys);
        }

        [Fact]
        public void AValueSetTwiceIsSentWithItsLastValue()
        {
            var analytics = new SettingsScreenAnalytics();
            analytics.UpdatePowerUnit(PowerUnit.Ftp);
            analytics.UpdatePowerUnit(PowerUnit.WattPerKg);

            analytics.Send();

            // Only the last UpdatePowerUnit call counts, so WattPerKg is sent and Ftp is not.
            Assert.Equal(PowerUnit.WattPerKg, LastEvent("SettingsScreen").Parameters["PowerUnit"]);
        }
    }
}
