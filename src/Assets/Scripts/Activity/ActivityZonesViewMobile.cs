/*
 * Mobile zones card, 140 pixels tall, whose pages are mobile zone charts created without a parent
 * transform.
 */
using Sydenor.UI.Activity.Zones;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewMobile : ActivityZonesViewBase
    {
        protected override int ViewHeight => 140;

        protected override ZonesChartViewBase CreateZonesChartView()
        {
            return UIRect.Create<ZonesChartViewMobile>();
        }
    }
}
