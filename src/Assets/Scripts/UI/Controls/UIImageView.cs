/*
 * Shows one image inside a view, inset from the view's edges. Colour, sprite, image type, aspect
 * and tint all pass straight through to the child image. LayoutChildren stretches the image to the
 * view's size minus Insets. TrimSize and SetNativeSize work the other way: they size the image
 * first, then grow the view to wrap it plus Insets.
 */
using System;
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIImageView : UIView
    {
        public UIImage Image { get; private set; }

        public new Color Color
        {
            get
            {
                return Image.Color;
            }
            set
            {
                Image.Color = value;
            }
        }

        public void SetColorAnimated(Color color, float duration = 0.3f, Action completed = null)
        {
            Image.SetColorAnimated(color, duration, completed);
        }

        public new Sprite Sprite
        {
            get
            {
                return Image.Sprite;
            }
            set
            {
                Image.Sprite = value;
            }
        }

        public Image.Type ImageType
        {
            get
            {
                return Image.ImageType;
            }
            set
            {
                Image.ImageType = value;
            }
        }

        public bool PreserveAspect
        {
            get
            {
                return Image.PreserveAspect;
            }
            set
            {
                Image.PreserveAspect = value;
            }
        }

        public bool Tinted
        {
            get
            {
                return Image.Tinted;
            }
            set
            {
                Image.Tinted = value;
            }
        }

        /// <summary>
        /// Assigning Insets does not flag layout here; the new value is used by the next
        /// LayoutChildren run or by TrimSize and SetNativeSize.
        /// </summary>
        public Insets Insets { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform);
            Image.PreserveAspect = true;
            Insets = Insets.zero;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Example: Width 100 with Insets.leftRight 20 gives an image 80 wide, placed at
            // Insets.left.
            Image.Width = Width - Insets.leftRight;
            Image.Height = Height - Insets.topBottom;
            Image.Position = new Vector2(Insets.left, Insets.top);
        }

        public void TrimSize()
        {
            Image.TrimSize();
            // Reverses LayoutChildren: the view's size becomes the trimmed image size plus Insets
            // on each axis.
            Width = Image.Width + Insets.leftRight;
            Height = Image.Height + Insets.topBottom;
        }

        public void SetNativeSize()
        {
            Image.SetNativeSize();
            Width = Image.Width + Insets.leftRight;
            Height = Image.Height + Insets.topBottom;
        }
    }
}
