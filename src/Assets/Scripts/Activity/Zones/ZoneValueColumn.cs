/*
 * One bar of the zone chart: a percentage, a time and a coloured bar labelled with the zone name,
 * stacked by a vertical layout group. The bar height scales the percentage between the chart's
 * smallest and largest values, and LayoutChildren sizes the column to fit its parts.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.Zones
{
    public class ZoneValueColumn : UIView
    {
        const int minBarHeight = 30;
        const int maxBarHeight = 70;
        const int barCornerRadius = 6;

        UILabel percentInZoneLabel;
        UILabel timeInZoneLabel;
        UILabel zoneNameLabel;
        UIView bar;

        VerticalLayoutGroup layout;

        protected override void Initialize()
        {
            base.Initialize();

            layout = this.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 3;
            layout.childForceExpandHeight = false;
            // The group positions the children but leaves their heights alone, so the bar keeps
            // the height that Set computes.
            layout.childControlHeight = false;

            percentInZoneLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            percentInZoneLabel.Color = Colors.White;

            timeInZoneLabel = LabelFactory.Create(transform, 12, Fonts.WorkSansBlack);
            timeInZoneLabel.Color = Colors.White;

            bar = UIRect.Create<UIView>(transform);
            bar.SetCornerRadius(barCornerRadius);
            bar.MaskChildren = true;

            // The zone name is a child of the bar, so it is drawn inside the bar rather than in
            // the stacked column.
            zoneNameLabel = LabelFactory.Create(bar.transform, 16, Fonts.WorkSansBlack);
            zoneNameLabel.Color = Colors.Black;
        }
        
        public void Set(double percentInZone, double timeInZone, string zoneName, Color zoneColor, double min, double max)
        {
            // One decimal place, so 12.36 shows as 12.4%.
            percentInZoneLabel.Text = percentInZone.ToString("0.0") + "%";
            percentInZoneLabel.TrimSize();
            
            timeInZoneLabel.Text = TimeFormatter.Format(timeInZone, TimeFormat.Style1);
            timeInZoneLabel.TrimSize();

            bar.BackgroundColor = zoneColor;
            bar.Height = (float)GetBarHeight(percentInZone, min, max);

            zoneNameLabel.Text = zoneName;
            LayoutChildren();
        }

        /// <summary>
        /// Maps the min to max range linearly onto 30 to 70 pixels. With min 10, max 50 and value
        /// 30, the normalized value is 0.5, giving 40 * 0.5 + 30 = 50. When all zones share one
        /// value the range is 0, and every bar gets the minimum of 30.
        /// </summary>
        double GetBarHeight(double value, double min, double max)
        {
            var range = max - min;
            if (range <= 0)
            {
                return minBarHeight;
            }
            var normalizedValue = (value - min) / range;
            return (maxBarHeight - minBarHeight) * normalizedValue + minBarHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The column height adds the two label heights, the bar height and 6 extra pixels.
            Height = percentInZoneLabel.Height + timeInZoneLabel.Height + bar.Height + barCornerRadius;

            zoneNameLabel.Size = new Vector2(Width, 22);
            zoneNameLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, barCornerRadius);
        }
    }
}
