/*
 * One row of a UIDropdown: a white view carrying a Toggle, with the view's own image as the
 * toggle's target graphic, plus a left-aligned label and an optional checkmark. Every toggle
 * change, on or off, is raised again as OnValueChanged carrying the item itself, which UIDropdown
 * listens to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI.Dropdown
{
    public class UIDropdownItem : UIView
    {
        public const float DefaultSpace = 10f;
        public const float DefaultLeftInset = 10f;
        public const float DefaultRightInset = 10f;
        public const float DefaultCheckmarkWidth = 10f;
        public const float DefaultCheckmarkHeight = 10f;

        public Toggle ToggleComponent { get; private set; }

        protected UIView checkmark;
        /// <summary>
        /// Reading this creates the checkmark on first access and makes it the toggle's on-graphic,
        /// so code that must not create one checks the field instead.
        /// </summary>
        public UIView Checkmark
        {
            get
            {
                if (checkmark == null)
                {
                    checkmark = Create<UIView>(transform, "Checkmark");
                    checkmark.BackgroundColor = Color.black;
                    checkmark.Size = new Vector2(DefaultCheckmarkWidth, DefaultCheckmarkHeight);

                    ToggleComponent.graphic = checkmark.ImageComponent;
                }

                return checkmark;
            }
        }

        public DropdownItemEvent OnValueChanged = new DropdownItemEvent();

        public UILabel Label { get; private set; }

        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }

        public float Space { get; set; }
        public float LeftInset { get; set; }
        public float RightInset { get; set; }

        public bool IsOn
        {
            get => ToggleComponent.isOn;
            set => ToggleComponent.isOn = value;
        }

        public ToggleGroup Group
        {
            get => ToggleComponent.group;
            set => ToggleComponent.group = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.white;

            Label = Create<UILabel>(transform, "Label");
            Label.Text = "Item";
            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            ToggleComponent = AddComponent<Toggle>();
            ToggleComponent.targetGraphic = ImageComponent;
            ToggleComponent.onValueChanged.AddListener(OnItemValueChanged);

            Space = DefaultSpace;
            LeftInset = DefaultLeftInset;
            RightInset = DefaultRightInset;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Without a checkmark the label starts at LeftInset; with one it starts Space past the
            // checkmark's right edge, e.g. 10 + 10 + 10 = 30, which leaves Width - 40 for the
            // label.
            var left = LeftInset;
            if (checkmark != null)
            {
                Checkmark.Layout(0, 0.5f, 0, 0.5f, left);
                left = Checkmark.Right + Space;
            }

            Label.TrimSize();
            Label.Width = Width - left - RightInset;
            Label.Layout(0, 0.5f, 0, 0.5f, left);
        }

        /// <summary>
        /// The bool is dropped, and listeners read IsOn from the item.
        /// </summary>
        protected void OnItemValueChanged(bool isOn)
        {
            OnValueChanged.Invoke(this);
        }

        public class DropdownItemEvent : UnityEngine.Events.UnityEvent<UIDropdownItem>
        {
        }
    }
}
