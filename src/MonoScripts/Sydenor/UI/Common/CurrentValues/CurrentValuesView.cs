/*
 * A black, rounded panel showing live ride readings. A large power value sits beside its zone and
 * a relative power figure. Below them is a row for heart rate with its zone, cadence and speed,
 * each with an icon. Each label is registered in a dictionary keyed by attribute, so UpdateValue
 * can send a reading to its label. The CurrentValuesViewController added in Awake pushes these
 * readings. The whole panel is a button that invokes ConnectTrainerAction. An overlay holding a
 * non-interactive button covers it when ShowConnectButton is called with true. SetUnits and
 * SetPowerUnit swap the speed icon and the relative power icon only when their value changes.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesView : UIButton
    {
        public CurrentValuesViewController Controller { get; set; }
        public UIButton ConnectTrainerButton { get; private set; }

        /// <summary>
        /// The getter is private, so only the click listener reads it.
        /// </summary>
        public Action ConnectTrainerAction { private get; set; }

        private const int ViewWidth = 200;
        private const int ViewHeight = 80;
        private const string AssetsPathFormat = "Images/Icons/{0}";
        private const string PowerIcon = "icon-power";
        private const string FtpIcon = "icon-ftp";
        private const string WpKgIcon = "icon-wpkg";
        private const string HeartIcon = "icon-heart";
        private const string CadenceIcon = "icon-cadence";
        private const string KmhIcon = "icon-kmh";
        private const string MihIcon = "icon-mih";

        /// <summary>
        /// Ftp and WKG both map to powerUnitLabel, so whichever is written last is shown. A missing
        /// attribute yields null, and UpdateValue ignores it.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, UILabel> deviceSourceViews = new Dictionary<UiSydenorAttribute, UILabel>();
        
        private UILabel powerLabel;
        private UILabel heartRateLabel;
        private UILabel cadenceLabel;
        private UILabel speedLabel;
        private UILabel powerUnitLabel;
        private UILabel powerZoneLabel;
        private UILabel heartRateZoneLabel;
        
        private UIImage heartRateIcon;
        private UIImage powerIcon;
        private UIImage cadenceIcon;
        private UIImage speedIcon;
        private UIImage ftpIcon;
        private UIView connectTrainerOverlay;

        /// <summary>
        /// Starts as Ftp to match the FTP sprite that Initialize loads into ftpIcon. SetPowerUnit
        /// reloads the sprite only on a change, so these two must agree.
        /// </summary>
        private PowerUnit powerUnit = PowerUnit.Ftp;
        /// <summary>
        /// Starts at the enum's default value. Initialize picks the speed icon from it, and
        /// SetUnits replaces it only when a different value arrives.
        /// </summary>
        private UnitSystem units ;
        
        protected override void Awake()
        {
            base.Awake();
            // The controller's Start later finds this view with GetComponent.
            Controller = AddComponent<CurrentValuesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16f);

            // The listener reads the property when clicked, so an action assigned after Initialize
            // still runs. A null action does nothing.
            OnClick.AddListener(() => ConnectTrainerAction?.Invoke());
            
            // Power

            powerLabel = LabelFactory.Create(transform, null, 40, FontTypeFace.Monospaced);
            powerLabel.name = "powerLabel";
            // Best fit shrinks long values to the 88-wide box, never above size 40.
            powerLabel.TextComponent.resizeTextForBestFit = true;
            powerLabel.TextComponent.resizeTextMaxSize = 40;
            powerLabel.Color = Colors.White;
            powerLabel.Size = new Vector2(88, 40);
            powerLabel.Alignment = TextAnchor.MiddleRight;
            // Dictionary.Add throws on a repeated key, so the registrations in Initialize must run
            // only once per instance.
            deviceSourceViews.Add(UiSydenorAttribute.Power, powerLabel);
            
            powerZoneLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            powerZoneLabel.name = "powerZoneLabel";
            powerZoneLabel.Color = Colors.White;
            powerZoneLabel.Size = new Vector2(18, 12);
            deviceSourceViews.Add(UiSydenorAttribute.PowerZone, powerZoneLabel);
            
            powerIcon = UIRect.Create<UIImage>(transform, "powerIcon");
            powerIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, PowerIcon));
            powerIcon.Color = Colors.LightGray;
            // Drawn at half the sprite's native pixel size.
            powerIcon.Size = powerIcon.NativeSize / 2;
            
            powerUnitLabel = LabelFactory.Create(transform, null, 40, FontTypeFace.Monospaced);
            powerUnitLabel.name = "powerUnitLabel";
            powerUnitLabel.Color = Colors.White;
            powerUnitLabel.Size = new Vector2(76, 40);
            powerUnitLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Ftp, powerUnitLabel);
            // The same label serves both power display modes; the controller updates only the one
            // matching the user's setting.
            deviceSourceViews.Add(UiSydenorAttribute.WKG, powerUnitLabel);

            ftpIcon = UIRect.Create<UIImage>(transform, "ftpIcon");
            ftpIcon.Size = new Vector2(6, 25);
            ftpIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, FtpIcon));
            ftpIcon.Color = Colors.LightGray;

            // HR

            heartRateLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            heartRateLabel.name = "heartRateLabel";
            heartRateLabel.Color = Colors.White;
            heartRateLabel.Size = new Vector2(35, 22);
            heartRateLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
            
            heartRateZoneLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            heartRateZoneLabel.name = "heartRateZoneLabel";
            heartRateZoneLabel.Color = Colors.White;
            heartRateZoneLabel.Size = new Vector2(18, 12);
            deviceSourceViews.Add(UiSydenorAttribute.HeartRateZone, heartRateZoneLabel);
            
            heartRateIcon = UIRect.Create<UIImage>(transform, "heartRateIcon");
            heartRateIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, HeartIcon));
            heartRateIcon.Color = Colors.LightGray;
            heartRateIcon.Size = heartRateIcon.NativeSize / 2;

            // Cadence

            cadenceLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Color = Colors.White;
            cadenceLabel.Size = new Vector2(35, 22);
            cadenceLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Cadence, cadenceLabel);
            
            cadenceIcon = UIRect.Create<UIImage>(transform, "cadenceIcon");
            cadenceIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, CadenceIcon));
            cadenceIcon.Color = Colors.LightGray;
            cadenceIcon.Size = cadenceIcon.NativeSize / 2;
            
            // Speed

            speedLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            speedLabel.name = "speedLabel";
            speedLabel.Color = Colors.White;
            speedLabel.Size = new Vector2(40, 22);
            speedLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Speed, speedLabel);
            
            speedIcon = UIRect.Create<UIImage>(transform, "speedIcon");
            speedIcon.Color = Colors.LightGray;
            // A fixed size is used because the sprite changes with the unit system.
            speedIcon.Size = new Vector2(33, 30)/2;

            // Loads the speed sprite for the starting units; afterwards only SetUnits changes it.
            SetSpeedIcon();
            
            // Connect Trainer

            connectTrainerOverlay = UIRect.Create<UIView>(transform, "connectTrainerOverlay");
            // Copies the panel size at creation, which is 200 by 80.
            connectTrainerOverlay.Size = Size;
            connectTrainerOverlay.BackgroundColor = Colors.Black80;
            connectTrainerOverlay.SetCornerRadius(16f);
            // Hidden until the controller reports that no power device is present.
            ShowConnectButton(false);

            ConnectTrainerButton = ButtonFactory.CreateOrange(
                connectTrainerOverlay.transform,
                I18n.Other.Get("connectTrainerButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain);
            ConnectTrainerButton.name = "ConnectTrainerButton";
            // The button is neither interactable nor a raycast target. It serves as a label, and
            // clicks reach the panel, whose OnClick invokes ConnectTrainerAction.
            ConnectTrainerButton.ButtonComponent.interactable = false;
            ConnectTrainerButton.RaycastTarget = false;

            this.AddComponent<MouseOverPointer>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Each child except the button gets the same first four values and differs only in the
            // fifth and sixth. The sixth value puts the power readings at 15 to 33, above the
            // heart rate, cadence and speed row at 53 to 58.
            powerLabel.Layout(0, 0, 0, 0, 0, 15, 0, 0);
            powerZoneLabel.Layout(0, 0, 0, 0, 92, 33, 0, 0);
            powerIcon.Layout(0, 0, 0, 0, 94, 19,  0, 0);
            powerUnitLabel.Layout(0, 0, 0, 0, 106, 15 , 0, 0);
            ftpIcon.Layout(0, 0, 0, 0, 185, 21, 0, 0);
            heartRateLabel.Layout(0, 0, 0, 0, 12, 53, 0, 0);
            heartRateZoneLabel.Layout(0, 0, 0, 0, 48, 58, 0, 0);
            heartRateIcon.Layout(0, 0, 0, 0, 67, 58, 0, 0);
            cadenceLabel.Layout(0, 0, 0, 0, 81, 53, 0, 0);
            cadenceIcon.Layout(0, 0, 0, 0, 117, 58, 0, 0);
            speedLabel.Layout(0, 0, 0, 0, 131, 53, 0, 0);
            speedIcon.Layout(0, 0, 0, 0, 174, 55, 0, 0);
            // Unlike the readings, the button uses 0.5 for its first four values.
            ConnectTrainerButton.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        public void SetUnits(UnitSystem value)
        {
            // The controller calls this every half second, so the early return avoids reloading
            // the sprite each time.
            if (units == value)
                return;
            units = value;
            SetSpeedIcon();
        }

        public void SetPowerUnit(PowerUnit value)
        {
            // Same guard as SetUnits. The icon sprite loads only when the mode actually changes.
            if (powerUnit == value)
                return;
            
            powerUnit = value;
            SetPowerIcon();
        }
        
        public void ShowConnectButton(bool visible = true)
        {
            connectTrainerOverlay.Hidden = !visible;
        }

        public void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            // An attribute without a registered label is ignored.
            var deviceSourceLabel = GetDeviceSourceView(attribute);
            if (deviceSourceLabel == null)
                return;
            
            // Only the zone, speed and cadence attributes toggle icons, each by its support flag.
            // PowerZone toggles the power icon and HeartRateZone toggles the heart icon. Power and
            // HeartRate leave icons alone.
            if (attribute == UiSydenorAttribute.HeartRateZone)
                heartRateIcon.Active = support;
            else if (attribute == UiSydenorAttribute.PowerZone)
                powerIcon.Active = support;
            else if (attribute == UiSydenorAttribute.Speed)
                speedIcon.Active = support;
            else if (attribute == UiSydenorAttribute.Cadence)
                cadenceIcon.Active = support;

            // A zone label is shown whenever its value is a number, whatever the support flag.
            // Every other label follows support. For example, a HeartRateZone of NaN hides its
            // label even though its text becomes N/A.
            if (attribute == UiSydenorAttribute.HeartRateZone)
                deviceSourceLabel.Active = !double.IsNaN(value);
            else if (attribute == UiSydenorAttribute.PowerZone)
                deviceSourceLabel.Active = !double.IsNaN(value);
            else
                deviceSourceLabel.Active = support;
            
            // NaN becomes N/A. Otherwise the attribute's own formatter is applied with the current
            // units.
            deviceSourceLabel.Text = double.IsNaN(value)
                ? "N/A"
                : attribute.FormatAttributeValue(value, units);
        }
        
        private UILabel GetDeviceSourceView(UiSydenorAttribute attribute)
        {
            return deviceSourceViews.GetValueOrDefault(attribute);
        }
        
        private void SetSpeedIcon()
        {
            // Metric selects the km/h icon, and any other unit system selects the mi/h icon.
            speedIcon.Sprite = Resources.Load<Sprite>(
                string.Format(AssetsPathFormat, units == UnitSystem.Metric ? KmhIcon : MihIcon));
        }
        
        private void SetPowerIcon()
        {
            // Ftp selects the FTP icon, and any other power unit selects the W/kg icon.
            ftpIcon.Sprite = Resources.Load<Sprite>(
                string.Format(AssetsPathFormat, powerUnit == PowerUnit.Ftp ? FtpIcon : WpKgIcon));
        }
    }
}
