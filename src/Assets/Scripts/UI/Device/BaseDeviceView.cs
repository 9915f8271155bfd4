/*
 * Base view for one device row that builds a type icon, name label, type label, signal badge and
 * connection-status label. Initialize creates every child, and the setters only change their text,
 * sprite or visibility. SetSourceType picks the icon and type text from a DeviceSourceType, and it
 * marks the layout as dirty so that subclasses can place the children again. Clear resets the
 * name, status and signal, but it leaves the type icon and type label as they are.
 */
using System;
using AiUnity.Common.Log;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Subclasses place the children; this class creates and fills them but never positions them.
    /// </summary>
    public abstract class BaseDeviceView : UIView
    {
        /// <summary>
        /// Resource path under a Resources folder; the placeholder takes one of the icon file names
        /// below.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private const string SensorPowerIconFile = "sensor-power";

        private const string SensorSpeedIconFile = "sensor-speed";

        private const string SensorHeartRateIconFile = "sensor-heartrate";

        private const string SensorCadenceIconFile = "sensor-cadence";

        private const string SensorControllableIconFile = "sensor-controllable";

        protected UILabel NameLabel;
        
        protected UILabel TypeLabel;
        
        protected UIImage IconImage;
        
        protected UIImageView SignalImageView;

        protected UILabel ConnectionStatusLabel;

        /// <summary>
        /// Last value given to SetSourceType; exposed so subclasses can read it.
        /// </summary>
        protected DeviceSourceType Type;

        /// <summary>
        /// Set by SetSignalStrength even when the value is invalid, so it may hold a value the
        /// badge does not show.
        /// </summary>
        protected SignalStrength SignalStrength { get; private set; }

        /// <summary>
        /// Builds every child once; the setters below assume these fields are already assigned.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            IconImage = UIRect.Create<UIImage>(transform, "IconImage");
            IconImage.Color = Colors.Black25;
            
            NameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            NameLabel.name = "NameLabel";
            NameLabel.Color = Colors.Black;
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            
            TypeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            TypeLabel.name = "TypeLabel";
            TypeLabel.Color = Colors.Black;
            TypeLabel.Alignment = TextAnchor.MiddleLeft;

            SignalImageView = UIRect.Create<UIImageView>(transform, "SignalImageView");
            SignalImageView.name = "SignalImageView";
            // A 44 by 44 badge; the insets keep the sprite inside its filled background.
            SignalImageView.Size = new Vector2(44, 44);
            SignalImageView.Insets = new Insets(10, 13, 10, 12);
            SignalImageView.BackgroundColor = Colors.Black;
            SignalImageView.Color = Colors.White;
            SignalImageView.SetCornerRadius(float.MaxValue);
            // Stays hidden until SetSignalStrength gets a valid value.
            SignalImageView.Hidden = true;

            ConnectionStatusLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            ConnectionStatusLabel.name = "ConnectionStatusLabel";
            ConnectionStatusLabel.Color = Colors.Black;
            ConnectionStatusLabel.Alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Passing null to each setter gives an empty name, empty status text and a hidden signal
        /// badge.
        /// </summary>
        public virtual void Clear()
        {
            SetName(null);
            SetConnectionStatus(null);
            SetSignalStrength(null);
        }

        public virtual void SetName(string value)
        {
            // A null name shows as an empty label.
            NameLabel.Text = value ?? "";
        }

        /// <summary>
        /// Null or any status not listed falls to the default case and clears the text.
        /// </summary>
        public virtual void SetConnectionStatus(DeviceConnectionStatus? value)
        {
            switch (value)
            {
                case DeviceConnectionStatus.Connected:
                    ConnectionStatusLabel.Text = I18n.Settings.Get("devicesConnected");
                    break;
                case DeviceConnectionStatus.Connecting:
                    ConnectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting");
                    break;
                case DeviceConnectionStatus.Disconnected:
                    ConnectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected");
                    break;
                default:
                    ConnectionStatusLabel.Text = "";
                    break;
            }
        }

        /// <summary>
        /// The badge appears only when SignalStrength.IsValid accepts the value; otherwise it is
        /// hidden and keeps its old sprite.
        /// </summary>
        public void SetSignalStrength(SignalStrength signalStrength)
        {
            SignalStrength = signalStrength;

            if (!SignalStrength.IsValid(signalStrength))
            {
                SignalImageView.Hidden = true;
            }
            else
            {
                SignalImageView.Hidden = false;
                SignalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
            }
        }

        /// <summary>
        /// Every supported type maps to one icon file; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual void SetSourceType(DeviceSourceType value)
        {
            Type = value;
            var iconName = string.Empty;
            // The display name is read before the switch and shown only after the icon has been
            // chosen.
            var typeName = value.DisplayName();

            switch (value)
            {
                case DeviceSourceType.Power:
                    iconName = SensorPowerIconFile;
                    break;
                case DeviceSourceType.Speed:
                    iconName = SensorSpeedIconFile;
                    break;
                case DeviceSourceType.HeartRate:
                    iconName = SensorHeartRateIconFile;
                    break;                
                case DeviceSourceType.Cadence:
                    iconName = SensorCadenceIconFile;
                    break;
                case DeviceSourceType.Controllable:
                    iconName = SensorControllableIconFile;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }

            // For Power the path becomes "Images/Icons/sensor-power".
            IconImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, iconName));
            // Draws the icon at half its native pixel size; for example, a 48 by 48 sprite shows
            // at 24 by 24.
            IconImage.Size = IconImage.NativeSize / 2;
            TypeLabel.Text = typeName;
            // The type label text has changed, so the layout is marked to run again.
            NeedsLayoutChildren = true;
        }
    }
}
