/*
 * Pill-shaped text button for the route filter bar, showing white when not selected and yellow
 * when selected.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Filter
{
    public class FilterButton : UIButton
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Colors.Clear;
            
            LabelFactory.SetStyle(Label, 19, FontTypeFace.Proportional);
            this.AddComponent<MouseOverPointer>();

            // The button starts unselected, so label and image begin white.
            SetSelected(false);
        }
        
        public void SetLabel(string label)
        {
            Label.Text = label;
            Label.TrimSize();
        }

        public void SetSelected(bool selected)
        {
            // Label and image are tinted together, so an icon stays the same colour as its text.
            Label.Color = selected? Colors.Yellow : Colors.White;
            Image.Color = selected? Colors.Yellow : Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // A radius of half the shorter side rounds the ends fully; for example, 120 by 40
            // gives a radius of 20 on every corner.
            CornerRadius = Vector4.one * Math.Min(Width, Height) * 0.5f;
        }
    }
}
