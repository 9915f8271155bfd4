/*
 * One row of the nearby-riders panel, showing avatar, name, distance gap to the main rider, and a
 * power value with a unit icon. NearbyRidersViewBase sets the identity once through SetRiderItems.
 * On each update it calls UpdateOrder to slide the row's float order toward its target slot. It
 * calls UpdateValues only after UpdateValuesTimestamp is more than half a second old. The parent's
 * layout reads the public order field to place and scale the row, so that field is state shared by
 * the two classes.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class RiderView : UIView
    {
        private const int width = 200;
        private const int height = 44;
        private const string IconFtpPath = "Images/Icons/icon-ftp";
        private const string IconWkgPath = "Images/Icons/icon-wpkg";

        private static readonly Color lightBackground = Colors.Black25;
        private static readonly Color darkBackground = Colors.Black50;

        public TimeSpan UpdateValuesTimestamp { get; private set; }

        /// <summary>
        /// float.MinValue marks a row that has never been placed, so the first UpdateOrder snaps
        /// instead of animating.
        /// </summary>
        public float order = float.MinValue;

        private AvatarView avatar;
        private UILabel riderNameLabel;
        private UILabel riderPowerValueLabel;
        private UIImage riderPowerValueIcon;
        private UILabel riderDistanceDifferenceLabel;
        private UILabel riderDistanceDifferenceUnitsLabel;

        /// <summary>
        /// Loaded in Awake and swapped onto the icon when the power unit changes.
        /// </summary>
        private Sprite iconFtp;
        private Sprite iconWkg;

        protected override void Awake()
        {
            base.Awake();

            iconFtp = Resources.Load<Sprite>(IconFtpPath);
            iconWkg = Resources.Load<Sprite>(IconWkgPath);
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);

            riderNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Alignment = TextAnchor.MiddleLeft;
            riderNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            riderNameLabel.Size = new Vector2(150, 22);

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.MouseOver = false;
            avatar.Sizes(34, 2);

            riderDistanceDifferenceLabel = LabelFactory.Create(transform, null, 19, FontTypeFace.Monospaced);
            riderDistanceDifferenceLabel.Color = Colors.White;
            riderDistanceDifferenceLabel.Alignment = TextAnchor.MiddleRight;
            riderDistanceDifferenceLabel.Size = new Vector2(65, 23);

            riderDistanceDifferenceUnitsLabel = LabelFactory.Create(riderDistanceDifferenceLabel.transform, 14, FontTypeFace.Proportional);
            riderDistanceDifferenceUnitsLabel.Color = Colors.White;
            riderDistanceDifferenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            riderDistanceDifferenceUnitsLabel.Size = new Vector2(25, 23);

            riderPowerValueLabel = LabelFactory.Create(transform, null, 19, FontTypeFace.Monospaced);
            riderPowerValueLabel.Color = Colors.LightGray;

            // The power label's width follows its text, which lets LayoutChildren place the icon
            // just after the number.
            ContentSizeFitter sizeFitter = riderPowerValueLabel.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

            riderPowerValueLabel.Height = 22;
            riderPowerValueLabel.Alignment = TextAnchor.MiddleLeft;

            riderPowerValueIcon = UIRect.Create<UIImage>(riderPowerValueLabel.transform);
            riderPowerValueIcon.Sprite = iconFtp;
            riderPowerValueIcon.Color = Colors.LightGray;
            riderPowerValueIcon.Size = riderPowerValueIcon.NativeSize / 2;
            riderPowerValueIcon.RectTransform.Rotate(0, 0, 270);
        }

        public void SetRiderItems(string avatarUrl, Color riderColor, string riderName)
        {
            avatar.Url = avatarUrl;
            avatar.BaseBorderColor = riderColor;
            avatar.BackgroundColor = riderColor;
            riderNameLabel.Text = riderName;
        }

        public void UpdateOrder(int order)
        {
            if (this.order == float.MinValue)
            {
                this.order = order;
                return;
            }

            // Speed scales with the distance still to go, never below a factor of one.
            float orderDifference = Mathf.Max(1, Mathf.Abs(order - this.order));
            // Jumps of three rows or more snap straight to the target.
            if (orderDifference >= 3)
            {
                this.order = order;
                return;
            }

            // Moves toward the target at 5 × difference rows per second without overshooting. For
            // example, going from 2 toward 4 with a 0.02 s frame is a step of 0.2, which gives
            // 2.2.
            this.order = Mathf.Clamp(order, this.order - Time.deltaTime * 5 * orderDifference, this.order + Time.deltaTime * 5 * orderDifference);
        }

        public void UpdateValues(double distanceDifference, double powerValue, UnitSystem unitSystem, PowerUnit powerUnit, bool mainRider)
        {
            // The main rider's own row shows no distance gap.
            riderDistanceDifferenceLabel.Active = !mainRider;
            riderDistanceDifferenceUnitsLabel.Active = !mainRider;
            if (!mainRider)
            {
                // Element 0 is the number and element 1 the unit text.
                string[] distanceDifferenceParts = distanceDifference.FormatDistanceParts(unitSystem);
                riderDistanceDifferenceLabel.Text = distanceDifferenceParts[0];
                riderDistanceDifferenceUnitsLabel.Text = distanceDifferenceParts[1];
            }

            // The sprite is only reassigned when the unit really changed; other units keep the
            // current icon.
            if (powerUnit == PowerUnit.Ftp && riderPowerValueIcon.Sprite != iconFtp)
            {
                riderPowerValueIcon.Sprite = iconFtp;
            }
            else if (powerUnit == PowerUnit.WattPerKg && riderPowerValueIcon.Sprite != iconWkg)
            {
                riderPowerValueIcon.Sprite = iconWkg;
            }

            // Whole numbers for FTP percent, one decimal for every other unit.
            string powerValueText = powerValue.ToString(powerUnit == PowerUnit.Ftp ? "0" : "0.0");

            // Text and size are only touched when the formatted value changed.
            if (!riderPowerValueLabel.Text.Equals(powerValueText))
            {
                riderPowerValueLabel.Text = powerValueText;
                riderPowerValueLabel.TrimSize();
            }

            NeedsLayoutChildren = true;
            // Other rows alternate shading by order parity. While order is fractional
            // mid-animation the remainder is non-zero, so the row takes the dark background.
            BackgroundColor = mainRider ? Colors.Blue : (order % 2 == 0 ? lightBackground : darkBackground);
            // Read by the parent view to throttle the next call.
            UpdateValuesTimestamp = Clock.Now;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            riderNameLabel.Layout(0, 0, 0, 0, 40, 0, 0, 0);
            avatar.Layout(0, 0, 0, 0, 2, 4, 0, 0);
            riderDistanceDifferenceLabel.Layout(0, 0, 0, 0, 113, 21, 0, 0);
            riderDistanceDifferenceUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 2, 0, 0, 0);
            riderPowerValueLabel.Layout(0, 0, 0, 0, 39, 22, 0, 0);
            // The icon sits 8 units past the power label's right edge, so it follows the label's
            // content-fitted width.
            riderPowerValueIcon.Position = new Vector2(riderPowerValueLabel.Position.x + riderPowerValueLabel.Width + 8, (riderPowerValueIcon.Height / 8) - 2);
        }
    }
}
