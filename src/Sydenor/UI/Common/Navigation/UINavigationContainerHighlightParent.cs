/*
 * Highlights the UserView that encloses the selected rect rather than the rect itself.
 */
using Sydenor.UI.Dashboard.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerHighlightParent : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            return GetNavigation().Selected?.Rect.GetComponentInParent<UserView>();
        }
    }
}
