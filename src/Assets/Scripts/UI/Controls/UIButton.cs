/*
 * A button that lays an optional image and a label side by side on the view's own ImageComponent,
 * which is also the Button's target graphic. Setting Text or Icon marks the layout dirty.
 * LayoutChildren then centres the present elements between LeftInset and RightInset, and
 * SetPreferredWidth sizes the width from the same content measure. An element counts as present
 * only when it is not hidden and has a sprite or non-empty text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIButton : UIView
    {
        public const float DefaultSpace = 10f;
        public const float DefaultInset = 10f;

        public Button ButtonComponent { get; private set; }

        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        public string Text
        {
            get
            {
                return Label.Text;
            }
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public Sprite Icon
        {
            get
            {
                return Image.Sprite;
            }
            set
            {
                Image.Sprite = value;
                NeedsLayoutChildren = true;
            }
        }

        public Button.ButtonClickedEvent OnClick
        {
            get
            {
                return ButtonComponent.onClick;
            }
            set
            {
                ButtonComponent.onClick = value;
            }
        }

        public bool Interactable
        {
            get
            {
                return ButtonComponent.interactable;
            }
            set
            {
                ButtonComponent.interactable = value;
            }
        }

        // Space between the image and the label.
        public float Space { get; set; }

        public float LeftInset { get; set; }

        public float RightInset { get; set; }

        // The least width SetPreferredWidth gives.
        public float MinWidth { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Color.white;

            Image = Create<UIImage>(transform, "Image");
            Image.PreserveAspect = true;

            Label = Create<UILabel>(transform, "Label");
            Label.Text = string.Empty;
            // With Overflow the label's text is not wrapped to its rect's width.
            Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            ButtonComponent = AddComponent<Button>();
            ButtonComponent.targetGraphic = ImageComponent;

            Space = DefaultSpace;
            LeftInset = DefaultInset;
            RightInset = DefaultInset;
        }

        // Lays the image and the label out side by side, centred between the insets.
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float contentWidth = GetContentWidth();
            // px is where the content starts. For example, with Width 200, both insets 10 and
            // content 80, px = 10 + 0.5*(200-20-80) = 60, which leaves 60 free on each side.
            float px = LeftInset + 0.5f * (Width - (LeftInset + RightInset) - contentWidth);

            if (HasImage)
            {
                Image.Layout(0f, 0.5f, 0f, 0.5f, px, 0f);
                // With no image present, the label starts at px itself.
                px = Image.Right + Space;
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
                return (!Image.Hidden && Image.Sprite != null);
            }
        }

        protected bool HasLabel
        {
            get
            {
                return (!Label.Hidden && !string.IsNullOrEmpty(Label.Text));
            }
        }

        /// <summary>
        /// Adds up the widths of the present elements and adds Space only when both are present.
        /// For example, an image of 24 and a label of 56 give 24+56+10 = 90.
        /// </summary>
        protected virtual float GetContentWidth()
        {
            float width = 0f;
            if (HasImage)
            {
                width += Image.Width;
            }
            if (HasLabel)
            {
                width += Label.Width;
            }
            if (HasImage && HasLabel)
            {
                width += Space;
            }
            return width;
        }

        // Sizes the button to its content and insets, at least MinWidth wide.
        public void SetPreferredWidth()
        {
            // With content 90 and the default insets this gives 110, unless MinWidth is larger.
            Width = Mathf.Max(MinWidth, LeftInset + GetContentWidth() + RightInset);
        }
    }
}
