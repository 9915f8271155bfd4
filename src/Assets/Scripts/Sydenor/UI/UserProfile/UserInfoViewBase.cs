/*
 * Builds the shared profile panel: the username with an optional premium icon, the email, an
 * avatar, and four validated inputs for bike weight, rider weight, height and FTP. Initialize
 * creates the widgets and their listeners. Set fills the widgets and stores the unit system that
 * the listeners use for ranges and for conversion to metric. LayoutChildren stacks the rows using
 * two overridable spacing values and then resizes the view. Subclasses reach the labels and the
 * avatar through protected fields, and they adjust sizes or positions after the base steps have
 * run.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserInfoViewBase : UIView
    {
        public UIErrorHighlightedInputField WeightInput { get; private set; }
        public UIErrorHighlightedInputField HeightInput { get; private set; }
        public UIErrorHighlightedInputField FtpInput { get; private set; }
        public UIErrorHighlightedInputField BikeWeightInput { get; private set; }

        /// <summary>
        /// Raised from the input listeners. Weight, height and FTP receive null on rejected text;
        /// bike weight is raised only with an accepted value, already in kilograms.
        /// </summary>
        public Action<float?> WeightChangedAction { get; set; }
        public Action<float> BikeWeightChangedAction { get; set; }
        public Action<int?> HeightChangedAction { get; set; }
        public Action<int?> FtpChangedAction { get; set; }

        /// <summary>
        /// Protected so that subclasses can resize or move these widgets after Initialize and
        /// LayoutChildren have run.
        /// </summary>
        protected UIImageLabel UsernameLabel;
        protected UILabel EmailLabel;
        protected Common.Avatar.AvatarWithCareerView Avatar;
        protected UILabel WeightLabel;
        protected UILabel HeightLabel;
        protected UILabel FtpLabel;
        protected UILabel BikeWeightLabel;

        /// <summary>
        /// Written only by Set and read by the listeners and by GetInputRangeValues, so validation
        /// before the first Set uses the enum's default value.
        /// </summary>
        private UnitSystem unitSystem;

        protected override void Initialize()
        {
            base.Initialize();

            UsernameLabel = UIRect.Create<UIImageLabel>(transform);
            // The username gets a fixed 320 by 36 size rather than being trimmed to its text, and
            // the text area itself is limited to 269 units wide.
            UsernameLabel.Size = new Vector2(320, 36);
            UsernameLabel.Label.Font = Fonts.WorkSansBlack;
            UsernameLabel.Label.FontSize = 28;
            UsernameLabel.Label.Color = Colors.White;
            UsernameLabel.Label.Size = new Vector2(269, 36);
            UsernameLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;

            EmailLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            EmailLabel.Size = new Vector2(318, 20);
            EmailLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            Avatar = UIRect.Create<Common.Avatar.AvatarWithCareerView>(transform);
            Avatar.Sizes(94, 4);

            BikeWeightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            BikeWeightLabel.Size = new Vector2(200, 22);
            BikeWeightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            BikeWeightInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            BikeWeightInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            BikeWeightInput.OnValueChanged.AddListener(s => {
                // Recomputed on each change so the bounds match the unit system from the latest
                // Set; in English mode the kilogram limits become pounds.
                GetInputRangeValues(Backend.DeviceSet.BikeData.MmdWeight, out int min, out int max, UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound);
                if(float.TryParse(s, out var bikeWeight) && bikeWeight >= min && bikeWeight <= max)
                {
                    BikeWeightInput.SetError(false, null);
                    // Accepted English input is converted from pounds back to kilograms; for
                    // example, 22 lb is passed on as about 9.98 kg.
                    BikeWeightChangedAction?.Invoke(unitSystem == UnitSystem.Metric ? bikeWeight : (float)UnitConverter.ConvertMass(bikeWeight, Unit.Pound, Unit.Kilogram));
                }
                else
                {
                    // Rejected text only flags the field and raises no callback, so the last
                    // accepted bike weight stands. The message shows the same integer bounds that
                    // were checked.
                    BikeWeightInput.SetError(true, string.Format(I18n.Other.Get("userProfileBikeWeightErrorMessageFormat"), min, max));
                }
            });
            BikeWeightInput.Size = new Vector2(80, 44);

            WeightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            WeightLabel.Size = new Vector2(200, 22);
            WeightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            WeightInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            WeightInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            WeightInput.OnValueChanged.AddListener(s => {
                GetInputRangeValues(Backend.User.UserData.MmdWeight, out int min, out int max, UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound);
                if (float.TryParse(s, out var weight) && weight >= min && weight <= max)
                {
                    WeightInput.SetError(false, null);
                    WeightChangedAction?.Invoke(unitSystem == UnitSystem.Metric ? weight : (float)UnitConverter.ConvertMass(weight, Unit.Pound, Unit.Kilogram));
                }
                else
                {
                    // Rejected rider weight is reported as null, so the receiver knows the current
                    // text is unusable.
                    WeightChangedAction?.Invoke(null);
                    WeightInput.SetError(true, string.Format(I18n.Other.Get("userProfileWeightErrorMessageFormat"), min, max));
                }
            });
            WeightInput.Size = new Vector2(80, 44);

            HeightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            HeightLabel.Size = new Vector2(200, 22);
            HeightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            HeightInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            HeightInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            HeightInput.OnValueChanged.AddListener(s => {
                GetInputRangeValues(Backend.User.UserData.MmdHeight, out int min, out int max, UnitConverter.ConvertLength, Unit.Centimeter, Unit.Inch);
                if(float.TryParse(s, out var height) && height >= min && height <= max)
                {
                    HeightInput.SetError(false, null);
                    // English input is in inches: 70 in becomes 177.8 cm, and the int cast below
                    // truncates it to 177.
                    height = unitSystem == UnitSystem.Metric ? height : (float)UnitConverter.ConvertLength(height, Unit.Inch, Unit.Centimeter);
                    HeightChangedAction?.Invoke((int)height);
                }
                else
                {
                    HeightChangedAction?.Invoke(null);
                    HeightInput.SetError(true, string.Format(I18n.Other.Get("userProfileHeightErrorMessageFormat"), min, max));
                }
            });
            HeightInput.Size = new Vector2(80, 44);

            FtpLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            FtpLabel.Size = new Vector2(200, 22);
            FtpLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            FtpInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            FtpInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            FtpInput.OnValueChanged.AddListener(s => {
                // FTP uses the backend bounds directly with no unit conversion, and only whole
                // numbers parse.
                if (int.TryParse(s, out var ftp) && ftp >= Backend.User.UserData.MmdFtp.Min && ftp <= Backend.User.UserData.MmdFtp.Max)
                {
                    FtpInput.SetError(false, null);
                    FtpChangedAction?.Invoke(ftp);
                }
                else
                {
                    FtpChangedAction?.Invoke(null);
                    FtpInput.SetError(true, string.Format(I18n.Other.Get("userProfileFtpErrorMessageFormat"), Backend.User.UserData.MmdFtp.Min, Backend.User.UserData.MmdFtp.Max));
                }
            });
            FtpInput.Size = new Vector2(80, 44);
        }

        /// <summary>
        /// Truncates both ends to int, then in English mode converts and truncates again; for
        /// example, 40.7 and 200 kg give 40 and 200, then 88 and 440 lb.
        /// </summary>
        private void GetInputRangeValues(Backend.Utils.MinMaxDefault<float> mmd, out int min, out int max, Func<double, Unit, Unit, double> convertFunction, Unit fromUnit, Unit toUnit)
        {
            min = (int)mmd.Min;
            max = (int)mmd.Max;
            if (unitSystem == UnitSystem.English)
            {
                min = (int)convertFunction(min, fromUnit, toUnit);
                max = (int)convertFunction(max, fromUnit, toUnit);
            }
        }

        /// <summary>
        /// Integer variant of the same steps, used for height; in English mode, 150 and 210 cm
        /// become 59 and 82 in.
        /// </summary>
        private void GetInputRangeValues(Backend.Utils.MinMaxDefault<int> mmd, out int min, out int max, Func<double, Unit, Unit, double> convertFunction, Unit fromUnit, Unit toUnit)
        {
            min = mmd.Min;
            max = mmd.Max;
            if (unitSystem == UnitSystem.English)
            {
                min = (int)convertFunction(min, fromUnit, toUnit);
                max = (int)convertFunction(max, fromUnit, toUnit);
            }
        }

        /// <summary>
        /// Refreshes every widget in one call. Height is divided by 100 before formatting, matching
        /// the centimetre value that the height callback emits, and the unit system given here
        /// drives both the display and later validation.
        /// </summary>
        public void Set(string username, bool premium, string email, string avatarUrl, Color userColor, string careerLogoUrl, float weight, int height, int ftp, UnitSystem unitSystem, float bikeWeight)
        {
            // Stored before the inputs are filled, so any validation triggered during the fill
            // uses the new system.
            this.unitSystem = unitSystem;
            if (premium)
            {
                UsernameLabel.Image.Size = new Vector2(24, 16);
                UsernameLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-premium");
                UsernameLabel.Image.Color = Colors.Yellow;
                UsernameLabel.Image.Active = true;
            }
            else
            {
                // Clearing the sprite as well as hiding it means that a view reused for a
                // non-premium user does not keep the premium icon from an earlier call.
                UsernameLabel.Image.Sprite = null;
                UsernameLabel.Image.Active = false;
            }

            UsernameLabel.Label.Text = username;
            EmailLabel.Text = email;
            Avatar.Url = avatarUrl;
            Avatar.ShowCareerLevel = true;
            Avatar.MouseOver = false;
            Avatar.BaseBorderColor = userColor;
            Avatar.CareerLogoUrl = careerLogoUrl;

            // Each formatter returns a pair: the second element fills the label's format string
            // and the first becomes the editable text.
            var bikeWeightParts = Utils.Units.FormatWeightParts(bikeWeight, unitSystem);
            BikeWeightLabel.Text = string.Format(I18n.Other.Get("userProfileBikeWeightLabel"), bikeWeightParts[1]);
            BikeWeightInput.Text = bikeWeightParts[0];

            var weightParts = Utils.Units.FormatWeightParts(weight, unitSystem);
            WeightLabel.Text = string.Format(I18n.Other.Get("userProfileWeightFormat"), weightParts[1]);
            WeightInput.Text = weightParts[0];

            // Dividing by 100 turns 180 into 1.8 before formatting.
            var heightParts = Utils.Units.FormatHeightParts(height / 100d, unitSystem);
            HeightLabel.Text = string.Format(I18n.Other.Get("userProfileHeightFormat"), heightParts[1]);
            HeightInput.Text = heightParts[0];

            var ftpParts = Utils.Units.FormatPowerParts(ftp);
            FtpLabel.Text = string.Format(I18n.Other.Get("userProfileFtpFormat"), ftpParts[1]);
            FtpInput.Text = ftpParts[0];
        }

        public void UpdateAvatarBackground(Color color)
        {
            Avatar.BaseBorderColor = color;
        }

        /// <summary>
        /// The top inset of the first input row, and the offset from each input's top down to its
        /// label; the mobile subclass overrides both.
        /// </summary>
        protected virtual float InputFieldsTop { get; } = 158;
        protected virtual float InputFieldsVerticalSpace { get; } = 15;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Avatar.Layout();
            UsernameLabel.Layout(0, 0, leftInset: Avatar.Width + 33, topInset: 22);
            EmailLabel.Layout(0, 0, leftInset: Avatar.Width + 35, topInset: 67);

            // The inputs are chained, each placed 64 below the one above it, starting at
            // InputFieldsTop. With the desktop values this gives 158, 222, 286 and 350, with
            // labels 15 lower; the mobile values give 90, 154, 218 and 282, with labels 8 lower.
            BikeWeightInput.Layout(1, 0, 1, 0, 0, InputFieldsTop);
            BikeWeightLabel.Layout(0, 0, 0, 0, 0, BikeWeightInput.Top + InputFieldsVerticalSpace);
            WeightInput.Layout(1, 0, 1, 0, 0, BikeWeightInput.Top + 64);
            WeightLabel.Layout(0, 0, 0, 0, 0, WeightInput.Top + InputFieldsVerticalSpace);
            HeightInput.Layout(1, 0, 1, 0, 0, WeightInput.Top + 64);
            HeightLabel.Layout(0, 0, 0, 0, 0, HeightInput.Top + InputFieldsVerticalSpace);
            FtpInput.Layout(1, 0, 1, 0, 0, HeightInput.Top + 64);
            FtpLabel.Layout(0, 0, 0, 0, 0, FtpInput.Top + InputFieldsVerticalSpace);

            // Run last because the height depends on where the avatar and FtpInput have ended up.
            UpdateHeight();
        }

        /// <summary>
        /// Sets the view height to the span from the avatar's top to the bottom of the FTP input.
        /// It must be called again whenever either of them moves after this, as the mobile layout
        /// does.
        /// </summary>
        public void UpdateHeight()
        {
            Height = FtpInput.Bottom - Avatar.Top;
        }
    }
}
