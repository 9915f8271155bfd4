/*
 * Builds a checkbox from a white Background square holding a black Checkmark, with a Label to its
 * right, all driven by Unity's Toggle component. TrimSize sizes the control to fit its parts, and
 * LayoutChildren places them left-aligned and vertically centred. IsOn, OnValueChanged and Text
 * pass through to the Toggle and the Label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIToggle : UIRect
    {
        public const float DefaultSpace = 10;
        public const float DefaultBackgroundWidth = 30;
        public const float DefaultBackgroundHeight = 30;
        public const float DefaultCheckmarkWidth = 20;
        public const float DefaultCheckmarkHeight = 20;

        public Toggle ToggleComponent { get; private set; }
        public UIView Background { get; private set; }
        public UIView Checkmark { get; private set; }
        public UILabel Label { get; private set; }

        public bool IsOn
        {
            get { return ToggleComponent.isOn; }
            set { ToggleComponent.isOn = value; }
        }

        public Toggle.ToggleEvent OnValueChanged
        {
            get { return ToggleComponent.onValueChanged; }
            set { ToggleComponent.onValueChanged = value; }
        }

        public string Text
        {
            get { return Label.Text; }
            set { Label.Text = value; }
        }

        public float Space { get; set; }


        protected override void Initialize()
        {
            base.Initialize();

            Background = Create<UIView>(transform, "Background");
            Background.BackgroundColor = Color.white;
            Background.Size = new Vector2(DefaultBackgroundWidth, DefaultBackgroundHeight);

            Checkmark = Create<UIView>(Background.transform, "Checkmark");
            Checkmark.BackgroundColor = Color.black;
            Checkmark.Size = new Vector2(DefaultCheckmarkWidth, DefaultCheckmarkHeight);

            Label = Create<UILabel>(transform, "Label");
            Label.Text = "Toggle";
            Label.Alignment = TextAnchor.MiddleLeft;

            ToggleComponent = AddComponent<Toggle>();
            ToggleComponent.targetGraphic = Background.ImageComponent;
            // The Toggle shows or hides the Checkmark's image to show its state.
            ToggleComponent.graphic = Checkmark.ImageComponent;

            Space = DefaultSpace;

            // Sizes the control to the default "Toggle" label as soon as it is built.
            TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Background.Layout(0, .5f, 0, .5f, 0, 0, 0, 0);
            Checkmark.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
            // The label gets whatever width is left after the background and the gap.
            Label.Width = Width - (Background.Right + Space);
            Label.Layout(0, .5f, 0, .5f, Background.Right + Space, 0, 0, 0);
        }


        /// <summary>
        /// Trims the label first, then sizes the control. Example: Background 30, Space 10 and a
        /// 60-wide label give a width of 100 and a height of max(30, label height).
        /// </summary>
        public void TrimSize()
        {
            Label.TrimSize();
            var width = Background.Width + Space + Label.Width;
            var height = Mathf.Max(Background.Height, Label.Height);
            Size = new Vector2(width, height);
            // Sets the layout flag so the label is placed against the new size.
            NeedsLayoutChildren = true;
        }
    }
}
