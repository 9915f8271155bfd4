/*
 * A toggle bar item showing centred text in a label that fills the item. TrimSize fits the label
 * to its text and then the item to the label.
 */
using UnityEngine;

namespace PeldaRia.UI.ToggleBar
{
    public class UIToggleBarTextItem : UIToggleBarItem
    {
        public UILabel Label { get; private set; }

        public string Text
        {
            get { return Label.Text; }
            set
            {
                Label.Text = value;
                // Only marks the layout; the item keeps its size until TrimSize is called.
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Label = Create<UILabel>(transform, "Label");
            Label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Label.Size = Size;
            Label.Position = Vector2.zero;
        }

        public override void TrimSize()
        {
            Label.TrimSize();
            Size = Label.Size;
        }
    }
}
