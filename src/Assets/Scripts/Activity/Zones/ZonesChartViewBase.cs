/*
 * Draws one zone chart: an icon title chosen by attribute and a row of ZoneValueColumn bars, one
 * for each percent value. SetZones sets the title first, then scales each bar against the smallest
 * and largest percent in the set. The lowest zone gets the 30 pixel minimum and the highest the 70
 * pixel maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewBase : UIView
    {
        const int ChartSpacing = 3;
        const int ChartHeight = 120;

        const string PowerIcon = "Images/Icons/icon-power";
        const string HeartRateIcon = "Images/Icons/icon-heart";

        protected UIImageLabel title;

        UIRect chart;
        HorizontalLayoutGroup barChartLayout;

        protected override void Initialize()
        {
            base.Initialize();

            chart = UIRect.Create<UIRect>(transform);
            barChartLayout = chart.AddComponent<HorizontalLayoutGroup>();
            barChartLayout.spacing = ChartSpacing;
            // Lower-left alignment lines up bars of different heights along their bottoms.
            barChartLayout.childAlignment = TextAnchor.LowerLeft;
            barChartLayout.childForceExpandHeight = false;
            barChartLayout.childControlHeight = false;

            title = ImageLabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            title.Image.Size = new Vector2(22, 22);
            title.Label.Color = Colors.White;
        }

        public void SetZones(SydenorAttribute zoneType, List<double> timeInZones, List<double> percentInZones)
        {
            SetTitle(zoneType);

            // Min and Max throw on an empty list, and timeInZones must have at least as many
            // entries as percentInZones.
            var minPercent = percentInZones.Min();
            var maxPercent = percentInZones.Max();
            for (int i = 0; i < percentInZones.Count; i++)
            {
                var valueColumn = UIRect.Create<ZoneValueColumn>(chart.transform);
                // Names run Z1, Z2 and so on. Colours cycle through Colors.ZoneColors by index
                // modulo its length, so zones past the palette size reuse its colours from the
                // start.
                valueColumn.Set(percentInZones[i], timeInZones[i], String.Format("Z{0}", i + 1),
                    Colors.ZoneColors[i % Colors.ZoneColors.Length], minPercent, maxPercent);
            }
        }

        void SetTitle(SydenorAttribute zoneType)
        {
            if (zoneType == SydenorAttribute.Power)
            {
                title.Image.Sprite = Resources.Load<Sprite>(PowerIcon);
                title.Image.Color = Colors.Yellow;
                title.Label.Text = I18n.Other.Get("activityDetailPowerZonesLabel");
            }
            else if (zoneType == SydenorAttribute.HeartRate)
            {
                title.Image.Sprite = Resources.Load<Sprite>(HeartRateIcon);
                title.Image.Color = Colors.Pink;
                title.Label.Text = I18n.Other.Get("activityDetailHeartRateZonesLabel");
            }
            else
            {
                // Thrown before any column is created, so an unsupported attribute adds no bars.
                throw new NotImplementedException(string.Format("Invalid zone type {0}", zoneType));
            }

            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Width = 447;
            title.TrimSize();
            
            // The width is fixed at 447, but the height follows the parent, so the chart fills
            // whatever page holds it.
            Height = ParentSize.y;

            chart.Width = Width;
            chart.Height = ChartHeight;
            chart.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
        }
    }
}
