/*
 * Lays out an image and a text label side by side on one row inside a view, centring both
 * vertically. Initialize builds the two children. LayoutChildren measures their combined width
 * with GetContentSize, places the row by HorizontalAlignment, then puts the label after the image
 * with Space between them. A child counts as absent when it is hidden or empty, so a lone image or
 * a lone label takes the row without a gap. TrimSize shrinks the children first and then fits the
 * view around them.
 */
using UnityEngine;

namespace PeldaRia.UI
{
    public class UIImageLabel : UIView
    {
        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        /// <summary>
        /// Hides a same-named base member; reads and writes go straight to the child image.
        /// </summary>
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

        public new string Text
        {
            get
            {
                return Label.Text;
            }
            set
            {
                Label.Text = value;
            }
        }

        public float Space { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public const float DefaultSpace = 10f;

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform);
            Image.PreserveAspect = true;
            Label = Create<UILabel>(transform);
            // The label wraps long text and cuts off extra lines, so it stays within its own rect.
            Label.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            Label.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;
            Space = DefaultSpace;
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fraction of the free width placed before the row; any HorizontalAlignment value not
            // listed below keeps 0.5, the centred position.
            float wa = 0.5f;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    wa = 0f;
                    break;
                case HorizontalAlignment.Center:
                    wa = 0.5f;
                    break;
                case HorizontalAlignment.Right:
                    wa = 1f;
                    break;
            }

            // Start x of the row. Example: Width 200 and content 120 give 0.5 * 80 = 40 for
            // Center, 0 for Left and 80 for Right.
            float px = wa * (Width - GetContentSize().x);

            if (HasImage)
            {
                // Anchor and pivot at the left-middle make px the child's left edge and centre it
                // on the view's height.
                Image.Layout(0f, 0.5f, 0f, 0.5f, px, 0f);
                // The label continues from the image's right edge; with px 40 and an image 30
                // wide, the label starts at 70 plus Space.
                px = Image.Right;
            }

            if (HasImage && HasLabel)
            {
                px += Space;
            }

            if (HasLabel)
            {
                Label.Layout(0f, 0.5f, 0f, 0.5f, px, 0f);
            }
        }

        protected bool HasImage
        {
            get
            {
                // An image with no sprite still counts when it has an explicit non-zero size, so
                // it keeps its slot in the row.
                return (!Image.Hidden && (Image.Sprite != null || Image.Size != Vector2.zero));
            }
        }

        protected bool HasLabel
        {
            get
            {
                return (!Label.Hidden && (!string.IsNullOrWhiteSpace(Label.Text) || Label.Size != Vector2.zero));
            }
        }

        private Vector2 GetContentSize()
        {
            float size_x = 0f;
            float size_y = 0f;

            if (HasImage)
            {
                size_x += Image.Width; 
                size_y = Mathf.Max(size_y, Image.Height);
            }

            if (HasLabel)
            {
                size_x += Label.Width; 
                size_y = Mathf.Max(size_y, Label.Height);
            }

            // Space is counted only between two present children, matching LayoutChildren.
            if (HasImage && HasLabel)
            {
                size_x += Space;
            }

            return new Vector2(size_x, size_y);
        }

        public void TrimSize()
        {
            // The children are trimmed first so that GetContentSize measures their new sizes.
            Label.TrimSize();
            Image.TrimSize();
            Vector2 size = GetContentSize();
            Size = new Vector2(size.x, size.y);
        }
    }
}
