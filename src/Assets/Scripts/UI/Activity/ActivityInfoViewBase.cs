/*
 * Builds and fills a fixed-width activity summary card with several parts: a date and time header,
 * three circular badges for difficulty, TSS and IF, a row of four average metrics with units, two
 * duration views and four icon-labelled totals. Initialize creates every child once with fixed
 * sizes, fonts and colours, and it must run before Set, because Set writes straight into those
 * fields. Set formats each value, turns NaN into a dash through IsValid, and then calls
 * LayoutChildren so the positions follow the new text. Subclasses supply ViewHeight, which
 * Initialize reads to size the card, and may lay out extra children after the base.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Factories;
using System;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityInfoViewBase : UIView
    {
        private const int width = 447;

        private const int iconWidh = 98;

        private const int iconHeight = 63;

        private const string iconPath = "Images/Icons/bigicon-activity";

        private const string iconRider = "Images/Icons/icon-racer";

        private const string iconDistance = "Images/Icons/icon-dist";

        private const string iconMaxAltitude = "Images/Icons/icon-slope-max";

        private const string iconClimb = "Images/Icons/icon-slope-gain";

        private const string iconWork = "Images/Icons/icon-work";

        private UIImage activityImage;

        private UILabel dateLabel;

        private UILabel timeLabel;

        private UIView difficultyBackground;

        private UILabel difficultyLabel;

        private UILabel difficultyValueLabel;

        private UIView tssBackground;

        private UILabel tssLabel;

        private UILabel tssValueLabel;

        private UIView ifBackground;

        private UILabel ifLabel;

        private UILabel ifValueLabel;

        private UIImageLabel metricsLabel;

        private UILabel heartRateLabel;

        private UILabel heartRateUnitsLabel;

        private UILabel cadenceUnitsLabel;

        private UILabel cadenceLabel;

        private UILabel powerLabel;

        private UILabel powerUnitsLabel;

        private UILabel speedLabel;

        private UILabel speedUnitsLabel;

        private DurationView totalDuration;

        private DurationView movingDuration;

        private UIImageLabel distanceLabel;

        private UIImageLabel climbLabel;

        private UIImageLabel maxAltitudeLabel;

        private UIImageLabel workLabel;

        /// <summary>
        /// Read inside Initialize before any subclass field is assigned, so an override must return
        /// a value that needs no setup of its own. The desktop and mobile subclasses return the
        /// constants 391 and 476.
        /// </summary>
        protected abstract int ViewHeight { get; }

        protected override void Initialize()
        {
            base.Initialize();
            // Width is the same 447 for every subclass; only the height comes from the subclass.
            Size = new Vector2(447f, ViewHeight);
            SetCornerRadius(16f);
            BackgroundColor = Colors.Yellow;
            activityImage = UIRect.Create<UIImage>(base.transform);
            activityImage.Size = new Vector2(98f, 63f);
            activityImage.Sprite = Resources.Load<Sprite>("Images/Icons/bigicon-activity");
            activityImage.Color = Colors.Black50;
            dateLabel = LabelFactory.Create(base.transform, 25, Fonts.WorkSansBlack);
            dateLabel.Color = Colors.Black;
            dateLabel.Alignment = TextAnchor.MiddleLeft;
            dateLabel.Size = new Vector2(258f, 32f);
            timeLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            timeLabel.Color = Colors.Black;
            timeLabel.Alignment = TextAnchor.MiddleLeft;
            timeLabel.Size = new Vector2(70f, 22f);
            // Each badge is a 44x44 view with a corner radius of half its side. Its value label is
            // parented to the badge rather than the card and is given the badge's size.
            difficultyBackground = UIRect.Create<UIView>(base.transform);
            difficultyBackground.Size = new Vector2(44f, 44f);
            difficultyBackground.SetCornerRadius(22f);
            difficultyBackground.BackgroundColor = Colors.Black;
            difficultyValueLabel = LabelFactory.Create(difficultyBackground.transform, 21, Fonts.WorkSansBlack);
            difficultyValueLabel.Color = Colors.White;
            difficultyValueLabel.Size = difficultyBackground.Size;
            difficultyLabel = LabelFactory.Create(base.transform, 19, Fonts.WorkSansBlack);
            difficultyLabel.Color = Colors.Black;
            difficultyLabel.Alignment = TextAnchor.MiddleLeft;
            difficultyLabel.Text = I18n.Other.Get("activityDetailDifficultyLabel");
            difficultyLabel.Size = new Vector2(100f, 25f);
            tssBackground = UIRect.Create<UIView>(base.transform);
            tssBackground.Size = new Vector2(44f, 44f);
            tssBackground.SetCornerRadius(22f);
            tssBackground.BackgroundColor = Colors.Black;
            tssValueLabel = LabelFactory.Create(tssBackground.transform, 16, Fonts.WorkSansBlack);
            tssValueLabel.Color = Colors.White;
            tssValueLabel.Size = tssBackground.Size;
            tssLabel = LabelFactory.Create(base.transform, 19, Fonts.WorkSansBlack);
            tssLabel.Color = Colors.Black;
            tssLabel.Alignment = TextAnchor.MiddleLeft;
            tssLabel.Text = I18n.Other.Get("activityDetailTSSLabel");
            tssLabel.Size = new Vector2(40f, 25f);
            ifBackground = UIRect.Create<UIView>(base.transform);
            ifBackground.Size = new Vector2(44f, 44f);
            ifBackground.SetCornerRadius(22f);
            ifBackground.BackgroundColor = Colors.Black;
            ifValueLabel = LabelFactory.Create(ifBackground.transform, 16, Fonts.WorkSansBlack);
            ifValueLabel.Color = Colors.White;
            ifValueLabel.Size = ifBackground.Size;
            ifLabel = LabelFactory.Create(base.transform, 19, Fonts.WorkSansBlack);
            ifLabel.Color = Colors.Black;
            ifLabel.Alignment = TextAnchor.MiddleLeft;
            ifLabel.Text = I18n.Other.Get("activityDetailIFLabel");
            ifLabel.Size = new Vector2(20f, 25f);
            // The inner label is trimmed after its text is set, and the whole image label is
            // trimmed after the icon is set, so the outer trim runs on the final label and icon.
            metricsLabel = ImageLabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            metricsLabel.Label.Color = Colors.Black;
            metricsLabel.Label.Text = I18n.Other.Get("activityDetailYourMetricsLabel");
            metricsLabel.Label.TrimSize();
            metricsLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-racer");
            metricsLabel.Image.Size = new Vector2(15f, 15f);
            metricsLabel.Image.Color = Colors.Black;
            metricsLabel.TrimSize();
            // The four averages share one pattern: a 36-point value label paired with a 16-point
            // units label. Both texts are filled only by Set.
            heartRateLabel = LabelFactory.Create(base.transform, 36, Fonts.WorkSansBlack);
            heartRateLabel.Color = Colors.Black;
            heartRateLabel.Alignment = TextAnchor.MiddleLeft;
            heartRateLabel.Size = new Vector2(80f, 33f);
            heartRateUnitsLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            heartRateUnitsLabel.Color = Colors.Black;
            heartRateUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            heartRateUnitsLabel.Size = new Vector2(40f, 22f);
            cadenceLabel = LabelFactory.Create(base.transform, 36, Fonts.WorkSansBlack);
            cadenceLabel.Color = Colors.Black;
            cadenceLabel.Alignment = TextAnchor.MiddleLeft;
            cadenceLabel.Size = new Vector2(80f, 33f);
            cadenceUnitsLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            cadenceUnitsLabel.Color = Colors.Black;
            cadenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            cadenceUnitsLabel.Size = new Vector2(40f, 22f);
            powerLabel = LabelFactory.Create(base.transform, 36, Fonts.WorkSansBlack);
            powerLabel.Color = Colors.Black;
            powerLabel.Alignment = TextAnchor.MiddleLeft;
            powerLabel.Size = new Vector2(80f, 33f);
            powerUnitsLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            powerUnitsLabel.Color = Colors.Black;
            powerUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            powerUnitsLabel.Size = new Vector2(18f, 22f);
            speedLabel = LabelFactory.Create(base.transform, 36, Fonts.WorkSansBlack);
            speedLabel.Color = Colors.Black;
            speedLabel.Alignment = TextAnchor.MiddleLeft;
            speedLabel.Size = new Vector2(90f, 33f);
            speedUnitsLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            speedUnitsLabel.Color = Colors.Black;
            speedUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            speedUnitsLabel.Size = new Vector2(50f, 22f);
            // Duration views get only their localized titles here; their times arrive through Set.
            totalDuration = UIRect.Create<DurationView>(base.transform);
            totalDuration.Title = I18n.Other.Get("activityDetailTotalLabel");
            movingDuration = UIRect.Create<DurationView>(base.transform);
            movingDuration.Title = I18n.Other.Get("activityDetailMovingLabel");
            // Each of the four totals draws its icon at half the sprite's native size beside a
            // 70-wide label in a 90x22 container. For example, a 30x30 sprite is drawn at 15x15.
            distanceLabel = ImageLabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            distanceLabel.Size = new Vector2(90f, 22f);
            distanceLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-dist");
            distanceLabel.Image.Size = distanceLabel.Image.NativeSize / 2f;
            distanceLabel.Image.Color = Colors.Black;
            distanceLabel.Label.Color = Colors.Black;
            distanceLabel.Label.Size = new Vector2(70f, 22f);
            distanceLabel.Label.Alignment = TextAnchor.MiddleLeft;
            maxAltitudeLabel = ImageLabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            maxAltitudeLabel.Size = new Vector2(90f, 22f);
            maxAltitudeLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-slope-max");
            maxAltitudeLabel.Image.Size = maxAltitudeLabel.Image.NativeSize / 2f;
            maxAltitudeLabel.Image.Color = Colors.Black;
            maxAltitudeLabel.Label.Color = Colors.Black;
            maxAltitudeLabel.Label.Size = new Vector2(70f, 22f);
            maxAltitudeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            climbLabel = ImageLabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            climbLabel.Size = new Vector2(90f, 22f);
            climbLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-slope-gain");
            climbLabel.Image.Size = climbLabel.Image.NativeSize / 2f;
            climbLabel.Image.Color = Colors.Black;
            climbLabel.Label.Color = Colors.Black;
            climbLabel.Label.Size = new Vector2(70f, 22f);
            climbLabel.Label.Alignment = TextAnchor.MiddleLeft;
            workLabel = ImageLabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            workLabel.Size = new Vector2(90f, 22f);
            workLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-work");
            workLabel.Image.Size = workLabel.Image.NativeSize / 2f;
            workLabel.Image.Color = Colors.Black;
            workLabel.Label.Color = Colors.Black;
            workLabel.Label.Size = new Vector2(70f, 22f);
            workLabel.Label.Alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Any double here counts as missing when it is NaN. The date uses the current culture's
        /// short date and short time patterns, so the header text depends on the device locale.
        /// </summary>
        public void Set(DateTime date, double difficulty, double tss, double intensity, double avgHeartRate, double avgCadence, double avgPower, double avgSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            dateLabel.Text = date.ToShortDateString();
            timeLabel.Text = date.ToShortTimeString();
            // Difficulty uses default double formatting with no IsValid check. For example, under
            // a dot-separator culture, 3 shows as "3" and 2.5 as "2.5".
            difficultyValueLabel.Text = difficulty.ToString();
            // TSS keeps one decimal and IF keeps two, with culture-dependent separators. For
            // example, tss 85.27 gives "85.3" and intensity 0.834 gives "0.83"; NaN gives "-".
            tssValueLabel.Text = ((!IsValid(tss)) ? "-" : tss.ToString("0.0"));
            ifValueLabel.Text = ((!IsValid(intensity)) ? "-" : intensity.ToString("0.00"));
            // Each Format...Parts result is used with the value at index 0 and the unit at index
            // 1. The unit label is written, uppercased, even when the value is NaN, so a missing
            // metric still shows its unit beside the dash.
            string[] array = Units.FormatHeartRateParts(avgHeartRate);
            heartRateLabel.Text = (IsValid(avgHeartRate) ? array[0] : "-");
            heartRateUnitsLabel.Text = array[1].ToUpper();
            string[] array2 = Units.FormatCadenceParts(avgCadence);
            cadenceLabel.Text = ((!IsValid(avgCadence)) ? "-" : array2[0]);
            cadenceUnitsLabel.Text = array2[1].ToUpper();
            string[] array3 = Units.FormatPowerParts(avgPower);
            powerLabel.Text = ((!IsValid(avgPower)) ? "-" : array3[0]);
            powerUnitsLabel.Text = array3[1].ToUpper();
            // Speed is the only average formatted with unitSystem, so its unit text can change
            // with the chosen system.
            string[] array4 = Units.FormatSpeedParts(avgSpeed, unitSystem);
            speedLabel.Text = (IsValid(avgSpeed) ? array4[0] : "-");
            speedUnitsLabel.Text = array4[1].ToUpper();
            totalDuration.Set(totalTime);
            movingDuration.Set(movingTime);
            // Distance and climb are formatted without an IsValid check, while max altitude and
            // work fall back to "-". Max altitude reuses the climb formatter.
            distanceLabel.Text = Units.FormatDistance(distance, unitSystem);
            maxAltitudeLabel.Text = (IsValid(maxAltitude) ? Units.FormatClimb(maxAltitude, unitSystem) : "-");
            climbLabel.Text = Units.FormatClimb(climb, unitSystem);
            workLabel.Text = (IsValid(work) ? Units.FormatEnergy(work) : "-");
            // Reapplies positions after every text change. Subclasses extend LayoutChildren, so
            // this call also places their extra children.
            LayoutChildren();
        }

        /// <summary>
        /// Every child gets fixed offsets inside the card. The sixth argument grows row by row (30,
        /// 42, 78, 123, 190, 221, 259, 294, 345), and items in the same row share it.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            activityImage.Layout(0f, 0f, 0f, 0f, 30f, 30f, 0f, 0f);
            dateLabel.Layout(0f, 0f, 0f, 0f, 167f, 42f, 0f, 0f);
            timeLabel.Layout(0f, 0f, 0f, 0f, 169f, 78f, 0f, 0f);
            difficultyBackground.Layout(0f, 0f, 0f, 0f, 25f, 123f, 0f, 0f);
            // The value label is laid out inside its badge parent, not the card, so it moves with
            // the badge.
            difficultyValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            // The caption is first placed with a zero sixth argument and then vertically aligned
            // to its badge through CenterY. This needs the badge laid out on the line above first.
            difficultyLabel.Layout(0f, 0f, 0f, 0f, 84f, 0f, 0f, 0f);
            difficultyLabel.CenterY = difficultyBackground.CenterY;
            tssBackground.Layout(0f, 0f, 0f, 0f, 202f, 123f, 0f, 0f);
            tssValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            tssLabel.Layout(0f, 0f, 0f, 0f, 261f, 0f, 0f, 0f);
            tssLabel.CenterY = tssBackground.CenterY;
            ifBackground.Layout(0f, 0f, 0f, 0f, 346f, 123f, 0f, 0f);
            ifValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            ifLabel.Layout(0f, 0f, 0f, 0f, 405f, 0f, 0f, 0f);
            ifLabel.CenterY = ifBackground.CenterY;
            metricsLabel.Layout(0f, 0f, 0f, 0f, 25f, 190f, 0f, 0f);
            heartRateLabel.Layout(0f, 0f, 0f, 0f, 25f, 221f, 0f, 0f);
            heartRateUnitsLabel.Layout(0f, 0f, 0f, 0f, 26f, 259f, 0f, 0f);
            cadenceLabel.Layout(0f, 0f, 0f, 0f, 111f, 221f, 0f, 0f);
            cadenceUnitsLabel.Layout(0f, 0f, 0f, 0f, 111f, 259f, 0f, 0f);
            powerLabel.Layout(0f, 0f, 0f, 0f, 197f, 221f, 0f, 0f);
            powerUnitsLabel.Layout(0f, 0f, 0f, 0f, 195f, 259f, 0f, 0f);
            speedLabel.Layout(0f, 0f, 0f, 0f, 301f, 221f, 0f, 0f);
            speedUnitsLabel.Layout(0f, 0f, 0f, 0f, 300f, 259f, 0f, 0f);
            totalDuration.Layout(0f, 0f, 0f, 0f, 25f, 294f, 0f, 0f);
            movingDuration.Layout(0f, 0f, 0f, 0f, 236f, 294f, 0f, 0f);
            distanceLabel.Layout(0f, 0f, 0f, 0f, 25f, 345f, 0f, 0f);
            maxAltitudeLabel.Layout(0f, 0f, 0f, 0f, 128f, 345f, 0f, 0f);
            climbLabel.Layout(0f, 0f, 0f, 0f, 237f, 345f, 0f, 0f);
            workLabel.Layout(0f, 0f, 0f, 0f, 344f, 345f, 0f, 0f);
        }

        /// <summary>
        /// NaN is the only value treated as missing; infinities and negative numbers go on to the
        /// formatters.
        /// </summary>
        private bool IsValid(double value) => ! double.IsNaN(value);
    }
}
