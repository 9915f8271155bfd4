using Caliburn.Micro;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using Sydenor;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Factories;

namespace Assets.Scripts.UI.Device
{
    /// <summary>
    /// Added to the screens that need the devices (autoscan, paired devices, training): while the device adapter
    /// is off or unavailable, a warning stays at the top of the screen; it goes when the adapter is on again or
    /// the screen closes.
    /// </summary>
    public class DeviceAdapterStatusController : MonoBehaviourWithLog
    {
        private BikeManager bikeManager;

        private DeviceAdapterState? state;

        private UIFlashMessage flashMessage;

        protected void Awake()
        {
            bikeManager = IoC.Get<BikeManager>();
        }

        protected void Update()
        {
            if (bikeManager.IsDisposed)
            {
                return;
            }

            var value = bikeManager.DeviceAdapter.State;
            if (value == state)
            {
                return;
            }

            state = value;
            HideMessage();

            string key = GetMessageKey(value);
            if (key != null)
            {
                log.Info($"Device adapter {value}");
                flashMessage = FlashMessageFactory.CreateWarning(I18n.Settings.Get(key), FlashMessageLocation.Top, 0);
                flashMessage.Show();
            }
        }

        protected void OnDestroy()
        {
            HideMessage();
        }

        private static string GetMessageKey(DeviceAdapterState value)
        {
            switch (value)
            {
                case DeviceAdapterState.Off:
                    return "deviceAdapterOffMessage";
                case DeviceAdapterState.Unavailable:
                    return "deviceAdapterUnavailableMessage";
                default:
                    return null;
            }
        }

        private void HideMessage()
        {
            if (flashMessage != null)
            {
                flashMessage.Hide();
                flashMessage = null;
            }
        }
    }
}
