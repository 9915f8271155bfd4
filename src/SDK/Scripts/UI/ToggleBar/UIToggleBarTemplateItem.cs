/*
 * A toggle bar item holding a centred image whose sprite is set through Template, with TrimSize
 * sizing the item to that image.
 */
using UnityEngine;

namespace PeldaRia.UI.ToggleBar
{
    // An item showing a template image: a sprite tinted with the label colours of the bar.
    public class UIToggleBarTemplateItem : UIToggleBarItem
    {
        public UIImage Image { get; private set; }

        public Sprite Template
        {
            get { return Image.Sprite; }
            set
            {
                Image.Sprite = value;
                // Sizes the image to the sprite's own pixel size, which TrimSize then copies onto
                // the item.
                Image.SetNativeSize();
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "Image");
            Image.PreserveAspect = true;
            Image.Tinted = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Image.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }

        public override void TrimSize()
        {
            Size = Image.Size;
        }
    }
}
