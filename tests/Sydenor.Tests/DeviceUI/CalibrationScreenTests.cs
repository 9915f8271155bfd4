/*
 * Checks the calibration screen: reached from the trainer-control scan screen, it reports that the
 * trainer has no calibration, and with a released device it closes itself as soon as it opens.
 * Each test gets its own DeviceScreens environment.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The calibration screen, opened from the trainer control's scan screen.</summary>
    [Collection("IoC")]
    public sealed class CalibrationScreenTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();

        public void Dispose() => app.Dispose();

        [Fact]
        public void TheTrainersCalibrationTellsThatTheTrainerHasNone()
        {
            // the selected device view offers it for a trainer not yet paired (its calibration button hides for a paired one)
            var paired = app.Open(PairedDevicesScreenBase.CreateScreen());
            // The trainer-control view's button opens the scan screen, whose controller is used to
            // navigate.
            DeviceScreens.Named<DeviceSourceViewBase>(paired, "controllableSourceView").ChangeButton.OnClick.Invoke();
            var scan = Assert.IsAssignableFrom<ScanDevicesScreenBase>(app.Screens.Top);
            var trainer = app.Connect(DeviceScreens.Trainer);

            scan.Controller.NavigateToCalibrationScreen(trainer);
            var calibration = Assert.IsType<CalibrationScreen>(app.Screens.Top);
            // Only runs frames for 0.2 s and ignores the result, giving the screen time to close
            // if it were going to.
            DeviceScreens.Wait(() => false, 0.2);

            Assert.Same(calibration, app.Screens.Top);
            // The two spaces in the expected text are part of the string as the screen shows it.
            Assert.Equal(new[] { "Calibration", "Calibration  not supported" }, DeviceScreens.Texts(calibration));
        }

        [Fact]
        public void WithoutAConnectedDeviceTheScreenCloses()
        {
            var trainer = app.Connect(DeviceScreens.Trainer);
            // Releasing the device before the screen opens leaves it without a connected device.
            app.Adapter.ReleaseDevice(trainer);
            var screen = UIRect.Create<CalibrationScreen>();
            screen.Controller.SetDevice(trainer);
            app.Open(screen);

            // The screen removes itself while it is being opened.
            Assert.DoesNotContain(screen, app.Screens.Screens);
        }
    }
}
