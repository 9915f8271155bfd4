/*
 * Draws a horizontal bar in which a dark fill view covers the fraction Value of the grey
 * background, starting from the left edge.
 */
using UnityEngine;

namespace PeldaRia.UI
{
    public class UIProgressBar : UIView
    {
        public UIView FillView { get; private set; }

        private float value;
        public float Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                // Flags layout so that the fill width is recomputed on the next layout pass.
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = new Color(0.68f, 0.68f, 0.68f);

            FillView = Create<UIView>(transform, "FillView");
            FillView.BackgroundColor = new Color(0.1f, 0.1f, 0.1f);

            Size = new Vector2(160f, 20f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Value is used as given; 0.25 on a bar 160 wide gives a fill 40 wide.
            FillView.Width = Value * Width;
            FillView.Height = Height;
            // Pins the fill's left edge to the bar's left and centres it vertically.
            FillView.Layout(0f, 0.5f, 0f, 0.5f);
        }
    }
}
