/*
 * Mobile variant of the paired devices screen, building a DeviceSourceViewMobile as its device
 * source view.
 */
namespace Sydenor.UI.Device.PlatformSpecific
{
    public class PairedDevicesScreenMobile : PairedDevicesScreenBase
    {
        public override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return PeldaRia.UI.UIRect.Create<DeviceSourceViewMobile>(transform, "powerSourceView");
        }
    }
}
