/*
 * When a dropdown node is added, each of its items is registered with the same navigation as its
 * own node.
 */
using PeldaRia.UI.Dropdown;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdown : UINavigationContainerDefault
    {
        public override void InitSubItems(UINavigation.Node node)
        {
            var dropdown = (UIDropdown)node.Rect;
            for (var i = 0; i < dropdown.ItemCount; i++)
            {
                GetNavigation().Add(dropdown.GetItem(i).ToggleComponent);
            }
        }
    }
}
