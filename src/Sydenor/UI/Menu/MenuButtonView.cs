/*
 * A menu tile made of a large round white button with an icon, and a caption below it. The owning
 * screen sets the icon, caption and click action after the view is created. LayoutChildren fixes
 * the tile at 90 by 145 and fits the caption into the space left under the button.
 */
using PeldaRia.UI;
using System;
using UnityEngine;
namespace Sydenor.UI.Menu
{
    public class MenuButtonView : UIView
    {
        private const int LabelOffset = 15;

        /// <summary>
        /// Read on every click rather than captured once, so it can be assigned or replaced after
        /// Initialize. A null action makes the click do nothing.
        /// </summary>
        public Action ButtonClickAction { get; set; }

        public UIButton Button { get; private set; }

        private UILabel Label;

        #region UIComponent

        protected override void Initialize()
        {
            base.Initialize();

            Button = Factories.ButtonFactory.CreateWhite(transform, null, null, Factories.ButtonSize.Large, Factories.ButtonStyle.Round);
            Button.OnClick.AddListener(() =>
            {
                ButtonClickAction?.Invoke();
            });

            Label = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            Label.name = "Label";
            Label.Color = Colors.LightGray;
            Label.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed tile size; the parent row layouts do not control child size, so this value
            // decides how much room each tile takes.
            Size = new Vector2(90, 145);

            Button.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
            Button.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            Label.Width = Button.Width;
            // The caption gets the height left after the button and the 15-unit gap. For example,
            // with a 100-high button, the caption is 145 - 100 - 15 = 30 high.
            Label.Height = Height - Button.Height - LabelOffset;

            Vector2 buttonPosition = Label.Position;
            // Places the caption one LabelOffset past the button's far edge on y, aligned with the
            // button on x.
            buttonPosition.y = Button.Position.y + Button.Height + LabelOffset;
            buttonPosition.x = Button.Position.x;
            Label.Position = buttonPosition;
        }

        #endregion UIComponent

        public void SetButtonIcon(Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            // Draws the icon at half its sprite's native size, so a 64 by 64 sprite appears at 32
            // by 32. The icon is tinted black against the white button.
            Button.Image.Size = Button.Image.NativeSize / 2;
        }

        public void SetButtonLabel(string label)
        {
            Label.Text = label;
        }
    }
}
