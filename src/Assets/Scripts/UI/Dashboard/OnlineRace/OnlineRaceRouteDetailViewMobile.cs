/*
 * Mobile route details for online races: removes the length and climb element, places a 60-high
 * info block near the top-left and routeVideo at the bottom-left, with 20 insets.
 */
using Sydenor.UI.Common.Dashboard;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRaceRouteDetailViewMobile : RouteDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            Destroy(routeLengthClimb.gameObject);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            routeInfo.Height = 60;
            routeInfo.Layout(leftInset: 20, topInset: 16);
            routeVideo.Layout(0, 1, 0, 1, leftInset: 20, bottomInset: 20);
        }
    }
}
