/*
 * Base for rider pins. It loads the pin sprite and a child rider icon from Resources, taking their
 * sizes from the subclass's abstract methods during Initialize. SetColor tints the pin image. Each
 * layout pass centres the icon, applying the subclass inset.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public abstract class RiderPinViewBase : UIImage
    {
        private const string pinResourcePath = "Images/AltitudeChart/pin-rider";
        private const string riderIconPath = "Images/AltitudeChart/icon-rider";

        private UIImage icon;

        protected abstract Vector2 GetSize();

        protected abstract Vector2 GetIconSize();

        protected abstract int GetIconInset();

        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(pinResourcePath);

            Size = GetSize();

            icon = Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(riderIconPath);
            icon.Size = GetIconSize();

            // With a bottom-centre pivot, a pin's Position refers to the middle of its lower edge.
            RectTransform.pivot = new Vector2(.5f, 0f);
        }

        public void SetColor(Color color)
        {
            Color = color;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            icon.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, GetIconInset());
        }
    }
}
