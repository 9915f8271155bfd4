/*
 * Shows one device source as a rounded card. The card holds a reading split into a value and an
 * upper-cased unit, the type, name and connection-status labels inherited from BaseDeviceView, and
 * a change button. Initialize creates and sizes the extra labels and the button, and
 * LayoutChildren places every element at fixed offsets from the card's edges. The owner assigns
 * ChangeDeviceAction, and a click on the button calls it with the card's Type. SetConnectButton
 * shows or hides the button, and SetConnectionStatus recolours the card and the button.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
    public class DeviceSourceViewBase : BaseDeviceView
    {
        protected UILabel valueLabel;
        protected UILabel unitLabel;

        public UIButton ChangeButton { get; private set; }

        /// <summary>
        /// Write-only from outside. The click handler reads it at click time, so it can be assigned
        /// after Initialize, and while it is null a click does nothing.
        /// </summary>
        public Action<DeviceSourceType> ChangeDeviceAction { private get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);

            TypeLabel.FontSize = 25;
            TypeLabel.Width = 260;
            TypeLabel.Height = 30;

            NameLabel.Width = 260;
            NameLabel.Height = 30;

            ConnectionStatusLabel.Width = 160;
            ConnectionStatusLabel.Height = 30;

            valueLabel = LabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.Black;
            valueLabel.Width = 144;
            valueLabel.Height = 30;
            valueLabel.Alignment = TextAnchor.MiddleLeft;

            unitLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            unitLabel.name = nameof(unitLabel);
            unitLabel.Color = Colors.Black;
            unitLabel.Width = 144;
            unitLabel.Height = 30;
            unitLabel.Alignment = TextAnchor.MiddleLeft;

            ChangeButton = ButtonFactory.CreateBlack25(transform, null, null, ButtonSize.Plain);

            ChangeButton.name = nameof(ChangeButton);
            ChangeButton.MinWidth = 148;
            ChangeButton.Height = 44;
            ChangeButton.OnClick.AddListener(() => ChangeDeviceAction?.Invoke(Type));
            // The button stays hidden until SetConnectButton receives non-empty text.
            ChangeButton.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            IconImage.Left = 25;
            IconImage.CenterY = Height * 0.5f;

            valueLabel.Left = 25;
            valueLabel.CenterY = 50;

            unitLabel.Left = 25;
            unitLabel.CenterY = 80;

            TypeLabel.Left = 168;
            TypeLabel.CenterY = 50;

            NameLabel.Left = 170;
            NameLabel.CenterY = 80;

            SignalImageView.Left = 25;
            SignalImageView.Bottom = Height - 20;

            // Relies on SignalImageView having been placed just above, so the status label sits 15
            // units right of the icon and on its centre line.
            ConnectionStatusLabel.Left = SignalImageView.Right + 15;
            ConnectionStatusLabel.CenterY = SignalImageView.CenterY;

            // The button and the signal icon share a bottom edge 20 units above the card's bottom,
            // on opposite sides of the card.
            ChangeButton.Right = Width - 25;
            ChangeButton.Bottom = Height - 20;
        }

        public override void Clear()
        {
            base.Clear();
            SetValueUnits((string) null, null);
            // After Clear the button is shown again with the localized connect text, unless that
            // text is null or empty.
            SetConnectButton(I18n.Settings.Get("devicesConnectButton"));
        }

        public override void SetConnectionStatus(DeviceConnectionStatus? value)
        {
            base.SetConnectionStatus(value);

            // A null status falls to the default branch. Null gives a dark grey card with a green
            // button, while Connected gives a yellow card with a black button.
            switch (value)
            {
                case DeviceConnectionStatus.Connected:
                    BackgroundColor = Colors.Yellow;
                    ChangeButton.BackgroundColor = Colors.Black;
                    break;
                case DeviceConnectionStatus.Connecting:
                case DeviceConnectionStatus.Disconnected:
                    BackgroundColor = Colors.LightGray;
                    ChangeButton.BackgroundColor = Colors.Black;
                    break;
                default:
                    BackgroundColor = Colors.DarkGray;
                    ChangeButton.BackgroundColor = Colors.Green;
                    break;
            }
        }

        public void SetValueUnits(string[] valueUnit)
        {
            // Index 0 is the value and index 1 the units; a null array clears both labels.
            var value = valueUnit?[0];
            var units = valueUnit?[1];

            SetValueUnits(value, units);
        }

        public virtual void SetValueUnits(string value, string units)
        {
            valueLabel.Text = value ?? "";
            // Units are shown in upper case, so "rpm" becomes "RPM", and null becomes empty text.
            unitLabel.Text = units?.ToUpper() ?? "";
        }

        public void SetConnectButton(string value)
        {
            // Null or empty text only hides the button and leaves its previous text in place.
            if (string.IsNullOrEmpty(value))
            {
                ChangeButton.Hidden = true;
                return;
            }

            ChangeButton.Hidden = false;
            ChangeButton.Text = value;
            // Trimming the label and flagging a child layout let the button's contents follow the
            // length of the new text.
            ChangeButton.Label.TrimSize();
            ChangeButton.NeedsLayoutChildren = true;
        }
    }
}
