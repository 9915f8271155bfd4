/*
 * Adds each item of a toggle bar node to the navigation as its own target, so focus moves between
 * the toggles.
 */
using PeldaRia.UI.ToggleBar;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerToggleBar : UINavigationContainerDefault
    {
        public override void InitSubItems(UINavigation.Node node)
        {
            // The node must hold a UIToggleBar, or the cast throws.
            var toggleBar = (UIToggleBar)node.Rect;
            for (var i = 0; i < toggleBar.ItemCount; i++)
            {
                GetNavigation().Add(toggleBar.GetItem(i).ToggleComponent);
            }
        }
    }
}
