/*
 * Checks how the device screens react when Bluetooth state messages arrive: a top flash warning
 * and a dimmed icon while Bluetooth is off or unsupported, and both cleared when it is back on.
 * The state is fed through the receiver object's message handler, the same path the native
 * plugin's messages take.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Device.Ble.HwInterface.Osx;
using Sydenor.UI;
using Sydenor.UI.Device;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>The device screens while Bluetooth goes off and on (the native plugin's state messages).</summary>
    [Collection("IoC")]
    public sealed class DeviceAdapterStatusTests : IDisposable
    {
        private readonly DeviceScreens app = new DeviceScreens();

        public void Dispose() => app.Dispose();

        private static void BluetoothState(string state) =>
            GameObject.Find("BluetoothLEReceiver").GetComponent<BleOsxHwInterface>().OnBluetoothMessage("ManagerStateUpdated~" + state);

        [Fact]
        public void WhileBluetoothIsOffAWarningStaysAtTheTop_AndTheBluetoothIconIsDimmed()
        {
            var screen = app.Open(PairedDevicesScreenBase.CreateScreen());
            var bluetooth = DeviceScreens.Named<UIImage>(screen, "bleImage");
            Assert.Empty(app.FlashTexts());
            Assert.Equal(Colors.White, bluetooth.Color);

            BluetoothState("BLEStatePowerOff");
            // Runs frames for half a second so the adapter state and the flash messages can
            // update.
            DeviceScreens.Wait(() => false, 0.5);

            var warning = Assert.Single(app.FlashMessages.GetComponentsInChildren<UIFlashMessage>());
            Assert.Equal("Bluetooth is off: turn it on to connect your devices", warning.Text);
            Assert.Equal(FlashMessageLocation.Top, warning.Location);
            Assert.Equal(Colors.White25, bluetooth.Color);

            BluetoothState("BLEStateNotSupported");
            DeviceScreens.Wait(() => false, 0.5);
            // Only the new warning remains, so the off warning is replaced rather than stacked.
            Assert.Equal(new[] { "Bluetooth is not available on this computer" }, app.FlashTexts());

            BluetoothState("BLEStatePowerOn");
            DeviceScreens.Wait(() => false, 0.5);
            // Power on removes the warning and gives the icon back its full white.
            Assert.Empty(app.FlashTexts());
            Assert.Equal(Colors.White, bluetooth.Color);
        }
    }
}
