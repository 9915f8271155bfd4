/*
 * Shared base for both split panels. It sets up a 368×95 card with rounded corners, takes its
 * colour from the subclass, and adds a 22-high title label along the card width. Subclasses fill
 * the title through SetSplitPanelTitle.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public abstract class SplitPanelViewBase : UIView
    {
        public const int width = 368;
        private const int height = 95;
        private const int titleHeight = 22;

        private UILabel panelTitle;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);
            SetCornerRadius(16);
            // This is called during base Initialize, before the subclass's own Initialize body
            // runs. Overrides must not rely on subclass fields set there.
            BackgroundColor = SetBackgroundColor();

            panelTitle = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            panelTitle.Color = Colors.White;
            panelTitle.Size = new Vector2(width, titleHeight);
            panelTitle.Alignment = TextAnchor.LowerCenter;
        }

        protected void SetSplitPanelTitle(string title)
        {
            panelTitle.Text = title;
        }

        protected abstract Color SetBackgroundColor();
    }
}
