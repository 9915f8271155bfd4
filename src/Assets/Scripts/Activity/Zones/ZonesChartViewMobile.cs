/*
 * Mobile zone chart: after the base layout, places the title at offset 10 instead of 27.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewMobile : ZonesChartViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
        }
    }
}
