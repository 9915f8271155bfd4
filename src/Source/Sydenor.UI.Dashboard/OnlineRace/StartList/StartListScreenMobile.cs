/*
 * Mobile start list, with mobile title and model views, a 35-unit bottom margin instead of 88, and
 * the model moved after layout.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class StartListScreenMobile : StartListScreenBase
    {
        protected override int BottomMargin => 35;

        protected override UserProfileModelViewBase CreateModelView()
        {
            return UIRect.Create<UserProfileModelViewMobile>(RightColumnRect.transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Must follow base.LayoutChildren, which sets the model position to (60, 50); this
            // overrides it.
            ModelView.Position = new Vector2(110, -38);
        }
    }
}
