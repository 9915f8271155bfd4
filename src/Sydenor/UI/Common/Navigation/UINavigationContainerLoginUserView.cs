using Sydenor.UI.Login.User;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Navigation
{
    // Highlights a known user's round avatar rather than the whole user view (name included).
    public class UINavigationContainerLoginUserView : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            var rect = GetNavigation().Selected?.Rect;
            var userView = rect as UserView;
            return userView != null ? userView.Avatar : rect;
        }
    }
}
