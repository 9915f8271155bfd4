/*
 * Mobile variant with mobile route tiles and a 15-unit vertical gap instead of the base 36.
 */
using Sydenor.UI.ChangeRoute.Routes;
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute
{
    public class ChangeRouteScreenMobile : ChangeRouteScreenBase
    {
        protected override int VerticalSpace => 15;

        protected override RoutesListViewBase GetRouteListView()
        {
            return UIRect.Create<RoutesListViewMobile>(transform, "RouteListView");
        }
    }
}
