/*
 * Desktop variant that fills the route list slot with desktop-style route tiles.
 */
using Sydenor.UI.ChangeRoute.Routes;
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute
{
    public class ChangeRouteScreenDesktop : ChangeRouteScreenBase
    {
        protected override RoutesListViewBase GetRouteListView()
        {
            return UIRect.Create<RoutesListViewDesktop>(transform, "RouteListView");
        }
    }
}
