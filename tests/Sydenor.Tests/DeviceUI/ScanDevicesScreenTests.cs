/*
 * Checks the scan screen opened from a source's button on the paired devices screen: it lists
 * devices of that source type, can show all devices, pairs a chosen device and shows its details,
 * unpairs it through Disconnect, and refuses a device that lacks the source's reading. Scan opens
 * both screens and keeps the paired screen in a field, which later steps use to read the source
 * views again.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The scan screen opened from the paired devices screen: scanning, pairing and unpairing a source.</summary>
    [Collection("IoC")]
    public sealed class ScanDevicesScreenTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();
        private UIScreen paired;

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Each listed device becomes its visible texts joined with " | ", so an item with only a
        /// name compares as that name.
        /// </summary>
        private static string[] Items(UIScreen scan) => scan.GetComponentsInChildren<ScannedDeviceItemView>()
            .Select(i => string.Join(" | ", DeviceScreens.Texts(i))).ToArray();

        /// <summary>Opens the paired devices screen, clicks the source's connect button and waits for the scan's first devices.</summary>
        private ScanDevicesScreenBase Scan(string sourceView, int devices)
        {
            // Kept in the field, so a test can check the paired screen again after the scan screen
            // closes.
            paired = app.Open(PairedDevicesScreenBase.CreateScreen());
            DeviceScreens.Named<DeviceSourceViewBase>(paired, sourceView).ChangeButton.OnClick.Invoke();
            var scan = Assert.IsAssignableFrom<ScanDevicesScreenBase>(app.Screens.Top);
            // Waits for at least that many items, since more may still arrive.
            Assert.True(DeviceScreens.Wait(() => Items(scan).Length >= devices), "devices found");
            return scan;
        }

        /// <summary>Clicks the listed device.</summary>
        private static void Choose(ScanDevicesScreenBase scan, string name)
        {
            // Clicks the only item whose texts include the name. The pointer event data is null.
            scan.GetComponentsInChildren<ScannedDeviceItemView>().Single(i => DeviceScreens.Texts(i).Contains(name)).OnPointerClick(null);
        }

        [Fact]
        public void TheScanListsTheDevicesOfTheSourceType_DisplayAllAddsTheOthers()
        {
            var scan = Scan("cadenceSourceView", 2);
            var selected = DeviceScreens.Named<SelectedDeviceViewBase>(scan, "SelectedDeviceView");

            // For the cadence source, the list holds the trainer and the speed/cadence sensor but
            // not the heart-rate monitor.
            Assert.Equal(new[] { "Sydenor Sim Trainer", "Sydenor Sim Speed Cadence" }, Items(scan));
            Assert.Equal(new[] { "No device selected", "Showing Cadence devices", "Display all" }, DeviceScreens.Texts(selected));

            DeviceScreens.Named<UIButton>(selected, "displayAllButton").OnClick.Invoke();
            Assert.True(DeviceScreens.Wait(() => Items(scan).Length == 3), "all devices");
            Assert.Equal("Sydenor Sim HRM", Items(scan)[2]);
            // After Display all, the selected view keeps only its "No device selected" text.
            Assert.Equal(new[] { "No device selected" }, DeviceScreens.Texts(selected));
        }

        [Fact]
        public void AChosenDeviceIsPairedWithItsInformationAndReadings_DisconnectUnpairsIt()
        {
            var scan = Scan("cadenceSourceView", 2);
            var selected = DeviceScreens.Named<SelectedDeviceViewBase>(scan, "SelectedDeviceView");

            Choose(scan, "Sydenor Sim Speed Cadence");
            // Waits for the pairing, the sensor-location text and a numeric reading at index 5,
            // which appear at different times.
            Assert.True(DeviceScreens.Wait(() => app.BikeManager.DeviceSet.CadenceSource != null && DeviceScreens.Texts(selected).Contains("Rear wheel")
                && double.TryParse(DeviceScreens.Texts(selected)[5], out _)), "paired, its information and readings");

            Assert.Equal(DeviceScreens.SpeedCadenceSensor, ((BaseDevice)app.BikeManager.DeviceSet.CadenceSource).Address);
            var texts = DeviceScreens.Texts(selected);
            // The first five texts are name, source, status, battery label and battery level,
            // followed by the reading at index 5 and its unit.
            Assert.Equal(new[] { "Sydenor Sim Speed Cadence", "Cadence", "Connected", "Battery", "80%" }, texts.Take(5));
            Assert.InRange(double.Parse(texts[5]), 75, 100);
            Assert.Equal(new[] { "RPM" }, texts.Skip(6).Take(1));
            // Everything from Disconnect on is the button followed by pairs of device information
            // labels and their values.
            Assert.Equal(new[] { "Disconnect", "Manufacturer", "Sydenor", "Software revision", "1.2", "Firmware revision", "1.2.0",
                "Hardware revision", "A1", "Serial number", "C-0003", "Model number", "SIM-C1", "Sensor location", "Rear wheel" }, texts.SkipWhile(t => t != "Disconnect"));

            // Disconnect unpairs the source and returns to the paired devices screen.
            DeviceScreens.Named<UIButton>(selected, "DisconnectButton").OnClick.Invoke();
            var cadence = DeviceScreens.Named<DeviceSourceViewBase>(paired, "cadenceSourceView");
            Assert.True(DeviceScreens.Wait(() => DeviceScreens.Texts(cadence).SequenceEqual(new[] { "Cadence", "Connect" })), "unpaired on the paired devices screen");

            Assert.Null(app.BikeManager.DeviceSet.CadenceSource);
            Assert.Same(paired, app.Screens.Top);
        }

        [Fact]
        public void ADeviceWithoutTheSourcesReadingIsNotPaired_AWarningSaysSo()
        {
            var scan = Scan("cadenceSourceView", 2);
            // The display-all button is looked up anywhere in the scan screen.
            DeviceScreens.Named<UIButton>(scan, "displayAllButton").OnClick.Invoke();
            Assert.True(DeviceScreens.Wait(() => Items(scan).Length == 3), "all devices");

            Choose(scan, "Sydenor Sim HRM");
            // the device's release may first bring "could not be connected", hidden at once by this one
            Assert.True(DeviceScreens.Wait(() => app.FlashTexts().SequenceEqual(new[] { "This device cannot be used as the Cadence source" })), "refused");
            Assert.Null(app.BikeManager.DeviceSet.CadenceSource);
        }
    }
}
