/*
 * Mobile version of the statistics screen. It fixes the sizes of the route and activity groups and
 * of the grid cells. It stacks each group under its title at fixed vertical offsets, moved up by
 * an amount chosen from the UI scale. SetSize switches a compact mode that hides one statistic and
 * the activity title, relabels the route title, and packs both groups against the bottom of the
 * view; leaving compact mode recentres the activity group and re-runs the normal layout.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewMobile : StatisticsViewBase
    {
        public override void SetSize(bool compact)
        {
            tssIfStatistic.Active = !compact;
            activityStatsTitleLabel.Active = !compact;

            // In compact mode the title uses the literal "Statistics" rather than the localized
            // route title.
            routeStatsTitleLabel.Text = compact ? "Statistics" : I18n.Training.Get("statisticsRouteStatisticsTitle");

            if (compact)
            {
                // Compact layout packs upward from Height with 10-unit gaps. With Height 600 and
                // both groups 156 high, activity Bottom is 590, route Bottom is 424, and the title
                // Bottom is 258.
                activityStats.Left = routeStats.Left;
                activityStats.Bottom = Height - 10;
                routeStats.Bottom = Height - 10 - activityStats.Height - 10;
                routeStatsTitleLabel.Bottom = (Height - 10 - activityStats.Height - 10 - routeStats.Height - 10);
            }
            else
            {
                activityStats.CenterX = routeStats.CenterX;

                // Re-running the full layout restores the normal title and group offsets that
                // compact mode overwrote.
                LayoutChildren();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The route group is 684 wide and the activity group 855. Each is 156 high, the same
            // height as one grid cell from SetGridLayout.
            routeStats.Size = new Vector2(684, 156);
            activityStats.Size = new Vector2(855, 156);
            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 36);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 36);
        }

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
                grid.cellSize = new Vector2(167, 156); 
                grid.spacing = new Vector2(5, 6);
        }

        /// <summary>
        /// Float Equals matches the scale exactly. 1.0 and 1.1 give 50, 1.2 and 1.3 give 80, and
        /// any other value, even one very close to these, gives 0.
        /// </summary>
        private float GetTopOffset()
        {
            var scale = Controller.UIScale;
            if (1.0f.Equals(scale))
            {
                return 50;
            }            
            else if (1.1f.Equals(scale))
            {
                return 50;
            }
            else if (1.2f.Equals(scale) || 1.3f.Equals(scale))
            {
                return 80;
            }

            return 0;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeStatsTitleLabel.Size = new Vector2(Width, 40);
            activityStatsTitleLabel.Size = new Vector2(Width, 40);
            // Each element sits at a fixed top offset minus GetTopOffset. At scale 1.2 the route
            // title moves from 110.5 to 30.5 and the activity group from 388.5 to 308.5.
            routeStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 110.5f - GetTopOffset(), 0, 0);
            routeStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 168.5f - GetTopOffset(), 0, 0);

            activityStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 330.5f - GetTopOffset(), 0, 0);
            activityStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 388.5f - GetTopOffset(), 0, 0);

        }
    }
}
