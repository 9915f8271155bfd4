/*
 * Renders one row of a scanned-device list: a sensor-type icon, a name, an optional manufacturer
 * line, a round signal-strength badge and a connection-interface icon. Initialize creates the
 * children once, and LayoutChildren places them against the row's current size. The Set methods
 * fill them in for each device. Most setters change a child directly, but SetManufacturer asks for
 * a new layout pass when the manufacturer line appears or disappears, because the name label
 * moves. Selection is shown only by switching the background color.
 */
namespace Sydenor.UI.Device {
    using System;
    using AiUnity.Common.Extensions;
    using PeldaRia.UI;
    using PeldaRia.UI.ListView;
    using Backend.Device;
    using Common;
    using UI;
    using UI.Common;
    using UnityEngine;

    public class ScannedDeviceItemView : UIListViewItem {
        /// <summary>
        /// Each icon file name below is put into this format to build a Resources path, for example
        /// "Images/Icons/sensor-power".
        /// </summary>
        private const String IconsPathFormat = "Images/Icons/{0}";
        private const String SensorPowerIconFile = "sensor-power";
        private const String SensorSpeedIconFile = "sensor-speed";
        private const String SensorHeartRateIconFile = "sensor-heartrate";
        private const String SensorCadenceIconFile = "sensor-cadence";
        private const String SensorControllableIconFile = "sensor-controllable";
        
		private UILabel nameLabel;
        private UILabel manufacturerLabel;
        private UIImageView signalImageView;
        private UIImage interfaceImageView;
        private UIImage IconImage { get; set; }

        protected override void Initialize() {
            base.Initialize();
            
            BackgroundColor = Colors.White;
            
            IconImage = Create<UIImage>(transform, "IconImage");
            IconImage.Color = Colors.Black;
            
            nameLabel = Factories.LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Black;
            nameLabel.Width = 260f;
            nameLabel.Height = 30f;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            
            manufacturerLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            manufacturerLabel.name = "manufacturerLabel";
            manufacturerLabel.Color = Colors.Black;
            manufacturerLabel.Width = 260f;
            manufacturerLabel.Height = 30f;
            manufacturerLabel.Alignment = TextAnchor.MiddleLeft;

            // The signal badge is 44 by 44 with its sprite inset inside it. A corner radius of
            // Single.MaxValue rounds it fully. It starts hidden until SetSignalStrength receives a
            // valid value.
            signalImageView = Create<UIImageView>(transform, "signalImageView");
            signalImageView.Size = new Vector2(44f, 44f);
            signalImageView.Insets = new Insets(10f, 13f, 10f, 12f);
            signalImageView.BackgroundColor = Colors.Black;
            signalImageView.SetCornerRadius(Single.MaxValue);
            signalImageView.Hidden = true;

            interfaceImageView = Create<UIImage>(transform, "interfaceImageView");
            interfaceImageView.Color = Colors.Black;
            
            this.AddComponent<MouseOverPointer>();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            IconImage.Left = 25f;
            IconImage.CenterY = Height * 0.5f;
            
            nameLabel.Left = 89f;

            // With the manufacturer hidden, the name is centered in the row. Otherwise the name
            // sits at 36 and the manufacturer at 65, which puts them in the upper and lower halves
            // of the 99-unit rows that ScannedDevicesDataSource requests.
            if (manufacturerLabel.Hidden) {
                nameLabel.CenterY = Height * 0.5f;
            }
            else {
                nameLabel.CenterY = 36f;    
            }
            
            manufacturerLabel.Left = nameLabel.Left + 2f;
            manufacturerLabel.CenterY = 65f;

            // The badge's right edge stops 75 from the row's right edge, which leaves room for the
            // interface icon centered 40 from that edge.
            signalImageView.Right = Width - 75f;
            signalImageView.CenterY = Height * 0.5f;

            interfaceImageView.CenterX = Width - 40f;
            interfaceImageView.CenterY = Height * 0.5f;
        }

        public void SetName(String value) {
            nameLabel.Text = value ?? "";
        }

        public void SetManufacturer(String value) {
            // The text is stored even when the label ends up hidden.
            manufacturerLabel.Text = value ?? "";

            // update is true only when Hidden actually flips. For example, "X" after null shows
            // the label and requests a layout, while a second null in a row changes nothing and
            // requests no layout.
            bool update;
            if (value.IsNullOrEmpty()) {
                update = !manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = true;
            }
            else {
                update = manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = false;
            }

            if (update) {
                NeedsLayoutChildren = true;
            }
        }

        public void SetSignalStrength(SignalStrength signalStrength) {
            // An invalid strength hides the badge and leaves its previous sprite in place. A valid
            // one shows the badge and picks a sprite for that strength.
            var valid = SignalStrength.IsValid(signalStrength);
            if (!valid) {
                signalImageView.Hidden = true;
                return;
            }
            
            signalImageView.Hidden = false;
            signalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);            
            signalImageView.Image.PreserveAspect = true;
        }

        public void SetSourceType(DeviceSourceType value) {
            // Each supported sensor type maps to one icon file. Any other value throws before
            // IconImage is touched. The size is fixed at 44 by 38 whatever sprite is loaded.
            String icon;
            switch (value) {
                case DeviceSourceType.Power:
                    icon = SensorPowerIconFile;
                    break;
                case DeviceSourceType.Speed:
                    icon = SensorSpeedIconFile;
                    break;
                case DeviceSourceType.HeartRate:
                    icon = SensorHeartRateIconFile;
                    break;
                case DeviceSourceType.Cadence:
                    icon = SensorCadenceIconFile;
                    break;
                case DeviceSourceType.Controllable:
                    icon = SensorControllableIconFile;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }

            IconImage.Sprite = Resources.Load<Sprite>(String.Format(IconsPathFormat, icon));
            IconImage.Size = new Vector2(44f, 38f);
        }

        public void SetInterface(ConnectionInterface? connectionInterface) {
            // Visibility is decided before the switch, so null hides the icon and keeps its
            // previous sprite. Any unlisted value has already changed Hidden by the time it
            // throws.
            interfaceImageView.Hidden = !connectionInterface.HasValue;

            switch (connectionInterface) {
                // Simulator devices get the same bluetooth icon as BLE. In each case Size is read
                // from NativeSize after the sprite is assigned, so it is half the size of the new
                // sprite.
                case ConnectionInterface.Simulator:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(String.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                case ConnectionInterface.BLE:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(String.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                case ConnectionInterface.ANT:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(String.Format(IconsPathFormat, "antplus"));
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(connectionInterface), connectionInterface, null);
            }
        }

        /// <summary>
        /// Called with no argument it marks the row as selected. Selection only swaps the
        /// background between yellow and white.
        /// </summary>
        public void SetSelected(bool selected = true) {
            BackgroundColor = selected ? Colors.Yellow : Colors.White;
        }
    }
}
