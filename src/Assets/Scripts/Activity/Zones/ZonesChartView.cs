/*
 * Desktop zone chart: after the base layout, places the title at offset 27 on its 0.5, 0 anchor,
 * against 10 on mobile.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia;
using Sydenor.Utils;
using Sydenor.Backend;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewDesktop : ZonesChartViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Layout(0.5f, 0, 0.5f, 0, 0, 27, 0, 0);
        }
    }
}
