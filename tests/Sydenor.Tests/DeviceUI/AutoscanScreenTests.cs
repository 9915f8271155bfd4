/*
 * Checks the autoscan screen on a bike with no paired devices: it pairs what it finds and then
 * either starts training through the controller's action or gives way to the paired devices
 * screen. Each test gets its own DeviceScreens environment and disposes it.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The autoscan screen, as the dashboard opens it for a bike without devices.</summary>
    [Collection("IoC")]
    public sealed class AutoscanScreenTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Gives null when no source of that type is paired or when it is not a BaseDevice.
        /// </summary>
        private BaseDevice Source(DeviceSourceType type) => app.BikeManager.GetDevice(type) as BaseDevice;

        [Fact]
        public void AutoscanPairsTheFoundDevicesAsTheBikesSources_AndStartsTheTraining()
        {
            var started = 0;
            var screen = UIRect.Create<AutoscanScreen>();
            // Counts calls, so the test can check that the training is started exactly once.
            screen.GetController<AutoscanScreenController>().StartTrainingAction = () => started++;
            app.Open(screen);

            // Up to 15 s, since autoscan connects several peripherals.
            Assert.True(DeviceScreens.Wait(() => started > 0, 15), "training started");

            Assert.Equal(1, started);
            Assert.Equal(DeviceScreens.Trainer, Source(DeviceSourceType.Power).Address);
            // The trainer is both the power source and the resistance controller.
            Assert.Equal(DeviceScreens.Trainer, app.BikeManager.DeviceSet.ResistanceController.Device.Address);
            Assert.Equal(DeviceScreens.HeartRateStrap, Source(DeviceSourceType.HeartRate).Address);
            Assert.NotNull(Source(DeviceSourceType.Cadence));
            // Once training starts, the autoscan screen is no longer on the screen stack.
            Assert.DoesNotContain(screen, app.Screens.Screens);
        }

        [Fact]
        public void WithoutATrainingToStartAutoscanEndsOnThePairedDevicesScreen()
        {
            var screen = app.Open(UIRect.Create<AutoscanScreen>());

            // Without a start action, the screen ends by putting the paired devices screen on top.
            Assert.True(DeviceScreens.Wait(() => app.Screens.Top is PairedDevicesScreenBase, 15), "paired devices screen");

            Assert.DoesNotContain(screen, app.Screens.Screens);
            Assert.Equal(DeviceScreens.Trainer, Source(DeviceSourceType.Power).Address);
        }
    }
}
