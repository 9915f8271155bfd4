/*
 * Shows a clock icon, a title and a formatted duration in a black rounded pill of 186 by 31
 * pixels; both setters lay out again at once.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class DurationView : UIView
    {
        const int width = 186;
        const int height = 31;

        const string iconPath = "Images/Icons/icon-clock";

        UIImage icon;
        UILabel titleLabel;
        UILabel valueLabel;

        /// <summary>
        /// Write-only; it changes only the text, and the title's 60 pixel width stays as set in
        /// Initialize.
        /// </summary>
        public string Title
        {
            set
            {
                titleLabel.Text = value;
                LayoutChildren();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16f);

            icon = UIRect.Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(iconPath);
            icon.Color = Colors.White;
            icon.Size = icon.NativeSize / 2;

            titleLabel = LabelFactory.Create(transform, 12, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White50;
            titleLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            // The height matches the pill so MiddleLeft alignment centres the text vertically.
            titleLabel.Size = new Vector2(60, height);

            valueLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            valueLabel.Color = Colors.White;
            valueLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            valueLabel.Size = new Vector2(90, height);
        }

        public void Set(double value)
        {
            valueLabel.Text = TimeFormatter.Format(value, TimeFormat.Style1);
            LayoutChildren();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            icon.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            // Anchored right with offset 90, the 60 wide title ends at x 96 of the 186 width,
            // exactly where the value label starts, so the two do not overlap; the icon sits at x
            // 10.
            titleLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, 90, 0);
            valueLabel.Layout(0, 0.5f, 0, 0.5f, 96, 0, 0, 0);
        }
    }
}
