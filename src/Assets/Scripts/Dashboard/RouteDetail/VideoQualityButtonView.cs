/*
 * Builds one quality option: a large round white button holding a big abbreviation and a smaller
 * quality label, with a caption below it. The owning screen fills the texts through the setters,
 * and clicks are forwarded to ButtonClickAction.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class VideoQualityButtonView : UIView
    {
        /// <summary>
        /// Gap between the button and the caption below it. The same 15 is also subtracted from the
        /// caption's height.
        /// </summary>
        private const int LabelOffset = 15;
        
        private UILabel label; // Below icon
        private UILabel AbbreviationLabel; // In icon
        private UILabel quality;

        public Action ButtonClickAction { get; set; }
        public UIButton Button { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            Button = ButtonFactory.CreateWhite(transform, null, null, ButtonSize.Large, ButtonStyle.Round);
            Button.OnClick.AddListener(() => ButtonClickAction?.Invoke());
            
            label = LabelFactory.Create(transform, 16);
            label.name = "label";
            label.Color = Colors.LightGray;
            label.Alignment = TextAnchor.UpperCenter;
            
            AbbreviationLabel = LabelFactory.Create(Button.transform, 16);
            AbbreviationLabel.name = "AbbreviationLabel";
            AbbreviationLabel.Color = Colors.Black;
            AbbreviationLabel.Alignment = TextAnchor.UpperCenter;
            // Overrides the size 16 passed at creation. AbbreviationFontSize can change it again.
            AbbreviationLabel.FontSize = 30;
            
            quality = LabelFactory.Create(Button.transform, 16);
            quality.name = "quality";
            quality.Color = Colors.Black;
            quality.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed 90 by 145 size. The caption gets what remains under the button: 145 minus the
            // button height minus 15.
            Size = new Vector2(90, 145);
            Button.Layout(.5f, 0, .5f, 0, 0, 0, 0,0);
            label.Width = Button.Width;
            label.Height = Height - Button.Height - LabelOffset;
            var point = label.Position;
            // The caption starts 15 units past the button's edge and shares the button's x and
            // width, so it lines up under it.
            point.y = Button.Position.y + Button.Height + (float) LabelOffset;
            point.x = Button.Position.x;
            label.Position = point;
            AbbreviationLabel.Width = Button.Width;
            quality.Width = Button.Width;
            
            AbbreviationLabel.Layout(.5f, 0.65f, .5f, 1, 0, 0, 0, 0);
            quality.Layout(.5f, 0.6f, .5f, 0, 0, 0, 0, 0);
        }
        
        public void SetButtonIcon(Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            // Draws the icon at half its sprite's native size, so a 64 by 64 sprite shows at 32 by
            // 32.
            Button.Image.Size = Button.Image.NativeSize / 2;
        }
        
        /// <summary>
        /// Both setters trim the label after the change, so it is resized whenever its text or font
        /// size changes.
        /// </summary>
        public string Abbreviation
        {
            get { return AbbreviationLabel.Text; }
            set
            {
                AbbreviationLabel.Text = value;
                AbbreviationLabel.TrimSize();
            }
        }
        
        public int AbbreviationFontSize
        {
            get { return AbbreviationLabel.FontSize; }
            set
            {
                AbbreviationLabel.FontSize = value;
                AbbreviationLabel.TrimSize();
            }
        }
        
        public void SetQuality(string name)
        {
            quality.Text = name;
            quality.TrimSize();
        }
        
        /// <summary>
        /// No trim here: the caption keeps the button width that layout gives it.
        /// </summary>
        public void SetButtonLabel(string label)
        {
            this.label.Text = label;
        }
    }
}
