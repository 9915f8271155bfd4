/*
 * Sets the focus highlight's corner radius from the toggle bar that contains the target item, with
 * a negative expansion.
 */
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    // Highlights an item inside its toggle bar, rounded as the bar is.
    public class UINavigationContainerToggleBarTextItem : UINavigationContainerDefault
    {
        public override float Expansion { get; } = -2f;

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            var toggleBar = TargetUIItem()?.GetComponentInParent<UIToggleBar>();
            if (toggleBar == null)
                return base.GetCornerRadius(item);
            // The radius is at most half the bar's shorter side: with a 200 by 40 bar, corner 30
            // and scale 1, it is 20, then 20 - 2 = 18.
            var radius = Mathf.Min(toggleBar.CornerRadius.x, Mathf.Min(toggleBar.Width, toggleBar.Height) / 2);
            return Vector4.one * (radius * toggleBar.Scale.x + Expansion);
        }
    }
}
