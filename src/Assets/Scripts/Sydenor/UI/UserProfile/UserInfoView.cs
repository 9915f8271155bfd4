/*
 * Builds a profile panel with the username and an optional premium icon, the email, an avatar, and
 * four editable rows for bike weight, rider weight, height and FTP. Initialize creates the widgets
 * and attaches a validation listener to each input. Set fills the widgets and stores the unit
 * system that those listeners read. LayoutChildren places everything at fixed offsets. Each
 * listener parses the text, checks it against backend ranges converted to the shown unit, switches
 * the field's error state, and reports accepted values in metric units through the public actions,
 * so receivers never get pounds or inches.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserInfoView : UIView
    {
        public Common.UIErrorHighlightedInputField WeightInput { get; private set; }
        public Common.UIErrorHighlightedInputField HeightInput { get; private set; }
        public Common.UIErrorHighlightedInputField FtpInput { get; private set; }
        public Common.UIErrorHighlightedInputField BikeWeightInput { get; private set; }

        /// <summary>
        /// Raised from the input listeners. Weight, height and FTP receive null when the text is
        /// rejected. The bike weight callback takes a plain float and is raised only for accepted
        /// text.
        /// </summary>
        public Action<float?> WeightChangedAction { get; set; }
        public Action<float> BikeWeightChangedAction { get; set; }
        public Action<int?> HeightChangedAction { get; set; }
        public Action<int?> FtpChangedAction { get; set; }

        UIImageLabel usernameLabel;
        UILabel emailLabel;
        Common.Avatar.AvatarWithCareerView avatar;
        UILabel weightLabel;
        UILabel heightLabel;
        UILabel ftpLabel;
        UILabel bikeWeightLabel;

        /// <summary>
        /// Written only by Set and read by every listener and by GetInputRangeValues, so any
        /// validation that runs before the first Set uses the enum's default value.
        /// </summary>
        UnitSystem unitSystem;

        protected override void Initialize()
        {
            base.Initialize();

            usernameLabel = UIRect.Create<UIImageLabel>(transform);
            usernameLabel.HorizontalAlignment = HorizontalAlignment.Left;
            usernameLabel.Label.Font = Fonts.WorkSansBlack;
            usernameLabel.Label.FontSize = 28;
            usernameLabel.Label.Color = Colors.White;
            usernameLabel.Label.Alignment = TextAnchor.MiddleLeft;

            emailLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            emailLabel.Size = new Vector2(318, 20);
            emailLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            avatar = UIRect.Create<Common.Avatar.AvatarWithCareerView>(transform);
            avatar.Sizes(94, 4);

            bikeWeightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            bikeWeightLabel.Size = new Vector2(200, 22);
            bikeWeightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            BikeWeightInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            BikeWeightInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            BikeWeightInput.OnValueChanged.AddListener(s => {
                // The range is recomputed on each change, so it follows the unit system stored by
                // the latest Set. In English mode the kilogram bounds are turned into pounds
                // before the comparison.
                GetInputRangeValues(Backend.DeviceSet.BikeData.MmdWeight, out int min, out int max, UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound);
                if(float.TryParse(s, out var bikeWeight) && bikeWeight >= min && bikeWeight <= max)
                {
                    BikeWeightInput.SetError(false, null);
                    // Accepted text is in the shown unit, so in English mode it is converted from
                    // pounds back to kilograms; for example, 22 lb reaches the callback as about
                    // 9.98 kg.
                    BikeWeightChangedAction?.Invoke(unitSystem == UnitSystem.Metric ? bikeWeight : (float)UnitConverter.ConvertMass(bikeWeight, Unit.Pound, Unit.Kilogram));
                }
                else
                {
                    // Rejected or unparsable text only marks the field and raises no callback, so
                    // the last accepted bike weight stands. The message shows the same integer
                    // bounds that were used for the check.
                    BikeWeightInput.SetError(true, string.Format(I18n.Other.Get("userProfileBikeWeightErrorMessageFormat"), min, max));
                }
            });
            BikeWeightInput.Size = new Vector2(80, 44);

            weightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            weightLabel.Size = new Vector2(200, 22);
            weightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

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
                    // Rejected rider weight is reported as null, so the receiver can tell that the
                    // current text is unusable.
                    WeightChangedAction?.Invoke(null);
                    WeightInput.SetError(true, string.Format(I18n.Other.Get("userProfileWeightErrorMessageFormat"), min, max));
                }
            });
            WeightInput.Size = new Vector2(80, 44);

            heightLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            heightLabel.Size = new Vector2(200, 22);
            heightLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            HeightInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            HeightInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            HeightInput.OnValueChanged.AddListener(s => {
                GetInputRangeValues(Backend.User.UserData.MmdHeight, out int min, out int max, UnitConverter.ConvertLength, Unit.Centimeter, Unit.Inch);
                if(float.TryParse(s, out var height) && height >= min && height <= max)
                {
                    HeightInput.SetError(false, null);
                    // In English mode the value is in inches: 70 in becomes 177.8 cm, and the int
                    // cast below truncates it to 177 rather than rounding.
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

            ftpLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            ftpLabel.Size = new Vector2(200, 22);
            ftpLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            FtpInput = Factories.InputFieldFactory.CreateErrorHighlighted(transform, Factories.InputFieldSize.Plain);
            FtpInput.ErrorLabelLocation = Common.UIErrorHighlightedInputField.ErrorLocation.Left;
            FtpInput.OnValueChanged.AddListener(s => {
                // FTP bounds come straight from the backend with no unit conversion, and the text
                // must parse as a whole number, so 250.5 is rejected.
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
        /// Reads a float range and truncates both ends to int; in English mode it then converts
        /// each truncated end and truncates again. For example, bounds of 40.7 and 200 kg become 40
        /// and 200, then 88 and 440 lb. The upper bound can therefore fall slightly below the exact
        /// converted maximum.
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
        /// Does the same for integer ranges such as height; in English mode, 150 and 210 cm become
        /// 59 and 82 in after truncation.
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
        /// Refreshes every widget in one call. Height is divided by 100 before formatting, so it is
        /// expected in the centimetre units that the height callback emits. The unit system passed
        /// here governs both the displayed text and later validation.
        /// </summary>
        public void Set(string username, bool premium, string email, string avatarUrl, Color userColor, string careerLogoUrl, float weight, int height, int ftp, UnitSystem unitSystem, float bikeWeight)
        {
            // Stored before the inputs are filled, so that any validation triggered while they are
            // filled uses the new system's ranges and conversions.
            this.unitSystem = unitSystem;
            if (premium)
            {
                usernameLabel.Image.Size = new Vector2(24, 16);
                usernameLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-premium");
                usernameLabel.Image.Color = Colors.Yellow;
            }
            // The sprite and tint are assigned only for premium users; for other users the icon is
            // just hidden and keeps whatever sprite it had.
            usernameLabel.Image.Active = premium;
            usernameLabel.Label.Text = username;
            usernameLabel.NeedsLayoutChildren = true;
            emailLabel.Text = email;
            avatar.Url = avatarUrl;
            avatar.ShowCareerLevel = true;
            avatar.MouseOver = false;
            avatar.BaseBorderColor = userColor;
            avatar.CareerLogoUrl = careerLogoUrl;

            // Each formatter returns a pair: the second element fills the label's format string
            // and the first becomes the editable text.
            var bikeWeightParts = Utils.Units.FormatWeightParts(bikeWeight, unitSystem);
            bikeWeightLabel.Text = string.Format(I18n.Other.Get("userProfileBikeWeightLabel"), bikeWeightParts[1]);
            BikeWeightInput.Text = bikeWeightParts[0];

            var weightParts = Utils.Units.FormatWeightParts(weight, unitSystem);
            weightLabel.Text = string.Format(I18n.Other.Get("userProfileWeightFormat"), weightParts[1]);
            WeightInput.Text = weightParts[0];

            // Dividing by 100 turns 180 into 1.8 before formatting.
            var heightParts = Utils.Units.FormatHeightParts(height / 100d, unitSystem);
            heightLabel.Text = string.Format(I18n.Other.Get("userProfileHeightFormat"), heightParts[1]);
            HeightInput.Text = heightParts[0];

            var ftpParts = Utils.Units.FormatPowerParts(ftp);
            ftpLabel.Text = string.Format(I18n.Other.Get("userProfileFtpFormat"), ftpParts[1]);
            FtpInput.Text = ftpParts[0];
        }

        public void UpdateAvatarBackground(Color color)
        {
            avatar.BaseBorderColor = color;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout();
            // The username is trimmed to its content and then placed 33 units to the right of the
            // avatar, and the email 35 units to the right; both shift if the avatar width changes.
            usernameLabel.TrimSize();
            usernameLabel.Layout(0, 0, leftInset: avatar.Width + 33, topInset: 22);
            emailLabel.Layout(0, 0, leftInset: avatar.Width + 35, topInset: 67);

            // Rows use fixed offsets: inputs at 158, 222, 286 and 350, 64 apart, with each label
            // 15 below its input's top. Inserting a row means shifting every later offset by hand.
            bikeWeightLabel.Layout(0, 0, 0, 0, topInset: 173);
            BikeWeightInput.Layout(1, 0, 1, 0, 0, topInset: 158);
            weightLabel.Layout(0, 0, 0, 0, topInset: 237);
            WeightInput.Layout(1, 0, 1, 0, 0, topInset: 222);
            heightLabel.Layout(0, 0, 0, 0, topInset: 301);
            HeightInput.Layout(1, 0, 1, 0, 0, topInset: 286);
            ftpLabel.Layout(0, 0, 0, 0, topInset: 365);
            FtpInput.Layout(1, 0, 1, 0, 0, topInset: 350);
        }
    }
}
