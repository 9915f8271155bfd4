/*
 * Desktop variant of the paired devices screen, building its device source view as a
 * DeviceSourceViewDesktop.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class PairedDevicesScreenDesktop : PairedDevicesScreenBase
    {
        public override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewDesktop>(transform, "powerSourceView");
        }
    }
}
