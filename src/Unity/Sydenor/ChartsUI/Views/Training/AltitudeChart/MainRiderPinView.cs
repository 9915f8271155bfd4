/*
 * Draws the main rider's pin as a blue, larger version of the shared rider pin. It lays a
 * transparent button over the pin so the pin can be selected. Initialize adds the button after the
 * base class has set up the sprite and icon. Each layout pass then resizes the button to match the
 * pin.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinView : RiderPinViewBase
    {
        protected const int width = 39;
        protected const int height = 45;

        private const int iconWidth = 19;
        private const int iconHeight = 20;

        private const int iconInset = 3;

        public UIButton Button;

        protected override void Initialize()
        {
            base.Initialize();

            SetColor(Colors.Blue);
            
            Button = Create<UIButton>(transform);
            Button.BackgroundColor = Colors.Clear;
            Sydenor.UI.Factories.ButtonFactory.SetStyle(Button, Sydenor.UI.Factories.ButtonSize.Plain);
            // Uses the same bottom-centre pivot that the base class gives the pin, so the button
            // stays aligned with the pin it covers.
            Button.RectTransform.pivot = new Vector2(.5f, .0f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Button.Size = Size;
            Button.Layout(0,0,0,0,0,0,0,0);
        }

        protected override Vector2 GetSize()
        {
            return new Vector2(width, height);
        }

        protected override Vector2 GetIconSize()
        {
            return new Vector2(iconWidth, iconHeight);
        }

        protected override int GetIconInset() { return iconInset; }
    }
}
