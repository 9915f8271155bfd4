/*
 * Desktop zones card, 186 pixels tall, whose pages are desktop zone charts created without a
 * parent.
 */
using Sydenor.UI.Activity.Zones;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewDesktop : ActivityZonesViewBase
    {
        protected override int ViewHeight => 186;

        protected override ZonesChartViewBase CreateZonesChartView()
        {
            return UIRect.Create<ZonesChartViewDesktop>();
        }
    }
}
