/*
 * Drives the trainer's test screen through a per-test DeviceScreens instance, which Dispose
 * releases. Each test connects a trainer, hands it to a DebugScreen controller before Open, and
 * then works on the opened screen. The first test clicks the power buttons and polls the labels
 * until the reported power settles near the target. The second releases the trainer first and
 * checks that the screen is not kept among the open screens.
 */
using System;
using System.Globalization;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The trainer's test screen (the selected device's "Test trainer"): a target power set and read back.</summary>
    [Collection("IoC")]
    public sealed class TrainerControlTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Strips the " W" suffix and parses with the invariant culture, so "150 W" gives 150. Text
        /// that won't parse gives NaN, and every tolerance check against NaN is false, so Wait
        /// keeps polling instead of throwing.
        /// </summary>
        private static double Watts(UIScreen screen, string label) =>
            double.TryParse(DeviceScreens.Named<UILabel>(screen, label).Text.Replace(" W", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : double.NaN;

        [Fact]
        public void ATargetPowerSetOnTheTrainerIsReadBack()
        {
            var trainer = app.Connect(DeviceScreens.Trainer);
            var screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(trainer);
            app.Open(screen);

            // The asserted targets imply 10 W per click: five plus clicks reach 150, and eight
            // minus clicks from there give 150 - 80 = 70. The current power is polled until it is
            // within 3 W of the target.
            for (int i = 0; i < 5; i++)
                DeviceScreens.Named<UIButton>(screen, "powerPlusButton").OnClick.Invoke();
            Assert.True(DeviceScreens.Wait(() => Math.Abs(Watts(screen, "currentPowerLabel") - 150) <= 3, 10), "the trainer rides at the target power");

            Assert.Equal("150 W", DeviceScreens.Named<UILabel>(screen, "targetPowerLabel").Text);
            Assert.Equal("0%", DeviceScreens.Named<UILabel>(screen, "targetSlopeLabel").Text);

            for (int i = 0; i < 8; i++)
                DeviceScreens.Named<UIButton>(screen, "powerMinusButton").OnClick.Invoke();
            Assert.True(DeviceScreens.Wait(() => Math.Abs(Watts(screen, "currentPowerLabel") - 70) <= 3, 10), "and at the lower one");
        }

        [Fact]
        public void WithoutAConnectedDeviceTheScreenCloses()
        {
            var trainer = app.Connect(DeviceScreens.Trainer);
            // The trainer is released before the screen gets it, so the controller is handed a
            // device that is no longer connected.
            app.Adapter.ReleaseDevice(trainer);
            var screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(trainer);
            app.Open(screen);

            Assert.DoesNotContain(screen, app.Screens.Screens);
        }
    }
}
