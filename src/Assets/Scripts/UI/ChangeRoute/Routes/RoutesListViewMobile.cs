/*
 * Mobile route list: builds RouteViewMobile cards at 200 by 150 and derives its column count from
 * its width.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RoutesListViewMobile : RoutesListViewBase
    {
        public override int RouteViewWidth { get; } = 200;
        public override int RouteViewHeight { get; } = 150;
        
        protected override RouteViewBase GetRouteView()
        {
            return UIRect.Create<RouteViewMobile>();
        }

        public override int GetColumnCount()
        {
            // Each column needs the card width plus 24. For example, Width 500 gives 500/224,
            // which is 2, and any width below 224 still gives 1 column.
            return Mathf.Max((int) (Width / (RouteViewWidth + 24)), 1);
        }
    }
}
