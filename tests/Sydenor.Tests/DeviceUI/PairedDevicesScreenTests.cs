/*
 * Checks the paired devices screen: paired sources show their status, unit and a live reading,
 * unpaired ones offer to connect, and in demo mode the simulated bike's devices are shown and
 * cannot be changed. The readings are found by position in a view's visible label texts, as Texts
 * returns them.
 */
using System;
using System.Linq;
using System.Threading;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The paired devices screen: the bike's sources with their readings, the demo mode's simulated bike.</summary>
    [Collection("IoC")]
    public sealed class PairedDevicesScreenTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();

        public void Dispose() => app.Dispose();

        private static DeviceSourceViewBase View(UIScreen screen, string name) => DeviceScreens.Named<DeviceSourceViewBase>(screen, name);

        /// <summary>The reading shown at the index of the view's texts.</summary>
        private static double Value(DeviceSourceViewBase view, int index = 2) =>
            double.TryParse(DeviceScreens.Texts(view).ElementAtOrDefault(index), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : double.NaN;

        [Fact]
        public void PairedSourcesShowTheirStatusAndReadings_TheOthersOfferToConnect()
        {
            app.BikeManager.SetSource(DeviceSourceType.Power, app.Connect(DeviceScreens.Trainer));
            app.BikeManager.SetSource(DeviceSourceType.HeartRate, app.Connect(DeviceScreens.HeartRateStrap));

            var screen = app.Open(PairedDevicesScreenBase.CreateScreen());
            var power = View(screen, "powerSourceView");
            var heartRate = View(screen, "heartRateSourceView");
            // A view shows five texts only once its reading has appeared.
            Assert.True(DeviceScreens.Wait(() => DeviceScreens.Texts(power).Count == 5 && DeviceScreens.Texts(heartRate).Count == 5), "readings");

            // The reading at index 2 is left out, since its value varies and is checked by range
            // below.
            Assert.Equal(new[] { "Power", "Connected", "W", "Change" }, DeviceScreens.Texts(power).Where((t, i) => i != 2));
            Assert.InRange(Value(power), 100, 200);
            Assert.Equal(new[] { "Heart rate", "Connected", "BPM", "Change" }, DeviceScreens.Texts(heartRate).Where((t, i) => i != 2));
            Assert.InRange(Value(heartRate), 100, 180);
            // Unpaired sources show only their title and a connect button.
            Assert.Equal(new[] { "Cadence", "Connect" }, DeviceScreens.Texts(View(screen, "cadenceSourceView")));
            Assert.Equal(new[] { "Trainer control", "Connect" }, DeviceScreens.Texts(View(screen, "controllableSourceView")));
            Assert.DoesNotContain("Demo mode ON", DeviceScreens.Texts(screen));
        }

        [Fact]
        public void InDemoModeTheSimulatedBikesReadingsAreShown_AndItsDevicesCannotBeChanged()
        {
            // outside xunit's synchronization context, which would wait for the simulated devices' information sequence (async void)
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                // Turning on the simulator creates the simulated devices, so it runs with no
                // synchronization context and the context is restored in finally.
                app.BikeManager.UseSimulator = true;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            var screen = app.Open(PairedDevicesScreenBase.CreateScreen());
            var power = View(screen, "powerSourceView");
            var cadence = View(screen, "cadenceSourceView");
            Assert.True(DeviceScreens.Wait(() => DeviceScreens.Texts(power).Contains("Connected") && DeviceScreens.Texts(cadence).Contains("Connected")
                && Value(power, 3) > 0), "simulated readings");

            Assert.Contains("Demo mode ON", DeviceScreens.Texts(screen));
            Assert.Equal(new[] { "SuperDevice 1", "Power", "Connected", "W", "Change" }, DeviceScreens.Texts(power).Where((t, i) => i != 3));
            Assert.InRange(Value(power, 3), 100, 200);
            Assert.Equal(new[] { "CadenceDevice 1", "Cadence", "Connected", "RPM", "Change" }, DeviceScreens.Texts(cadence).Where((t, i) => i != 3));
            Assert.InRange(Value(cadence, 3), 40, 70);
            Assert.Equal("SuperDevice 1", DeviceScreens.Texts(View(screen, "controllableSourceView"))[0]);
            // In demo mode, opening the scan screen for a source throws instead of allowing a
            // change.
            Assert.Throws<InvalidOperationException>(() => screen.GetComponent<PairedDevicesScreenController>().ShowScanScreen(DeviceSourceType.Power));
        }
    }
}
