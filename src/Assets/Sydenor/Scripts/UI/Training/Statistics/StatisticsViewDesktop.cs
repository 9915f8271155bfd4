/*
 * Desktop form of the statistics panel. It adds W/kg, FTP percent and cadence cells to the
 * activity grid, fixes cell and grid sizes, and stacks two titles and the two grids down the
 * panel. In compact mode the three extra cells are hidden and the activity grid is widened, so the
 * remaining five cells sit on one row. A vertical offset chosen from the controller's UI scale
 * moves every element up together at larger scales.
 */
namespace Sydenor.UI.Training.Statistics
{
    using Sydenor.Utils;
    using PeldaRia.UI;
    using PeldaRia.Utils.Units;
    using Sydenor.Backend;
    using Sydenor.UI.Factories;
    using UnityEngine;
    using UnityEngine.UI;

    public class StatisticsViewDesktop : StatisticsViewBase
    {
        private const string wpkgBackgroundImage = "Images/Statistics/statsBackgroundWpkg";
        private const string ftpBackgroundImage = "Images/Statistics/statsBackgroundFtp";
        private const string cadenceBackgroundImage = "Images/Statistics/statsBackgroundCadence";

        private StatisticView ftpStatistic;
        private StatisticView wpkgStatistic;
        private StatisticView cadenceStatistic;

        /// <summary>
        /// The three desktop-only cells are hidden before the resize, so the grid lays out five
        /// cells. Since 5 × 139 + 4 × 4 = 711, they fill exactly one row.
        /// </summary>
        public override void SetSize(bool compact)
        {
            ftpStatistic.Active = !compact;
            wpkgStatistic.Active = !compact;
            cadenceStatistic.Active = !compact;
            SetActivityStatisticsWidth(compact);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // With 139-wide cells and spacing of 4, a width of 570 holds four cells per row (4 ×
            // 139 + 3 × 4 = 568). The route grid is one row of 132, and the activity grid is two
            // rows (2 × 132 + 5 = 269) holding eight cells.
            routeStats.Size = new Vector2(570, 132);
            activityStats.Size = new Vector2(570, 269);

            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 24);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 24);

            wpkgStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            ftpStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            cadenceStatistic = UIRect.Create<StatisticView>(activityStats.transform);

            // The three new cells are appended after the five base cells. Moving W/kg to index 1
            // and FTP to index 2 gives the order power, W/kg, FTP, TSS/IF, speed, energy, heart
            // rate, cadence.
            wpkgStatistic.transform.SetSiblingIndex(1);
            ftpStatistic.transform.SetSiblingIndex(2);
        }

        public void SetWpkgStatistic(double averageWpkg, double maxWpkg)
        {
            var averageSpeedStatistic = Sydenor.Utils.Units.FormatPowerParts(averageWpkg);
            var maxSpeedStatistic = Sydenor.Utils.Units.FormatPowerParts(maxWpkg);

            // No unit is passed, so only the numbers appear; the per-kilo values go through the
            // power formatter.
            wpkgStatistic.Set(wpkgBackgroundImage, I18n.Training.Get("statisticsWpkgTitle"),
                double.IsNaN(averageWpkg) ? "N/A" : averageSpeedStatistic[0], null,
                StatisticView.BadgeSize.Normal, double.IsNaN(maxWpkg) ? "N/A" : maxSpeedStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetFtpStatistic(double averageFtp, double maxFtp)
        {
            var averageFtpStatistic = Sydenor.Utils.Units.FormatFtpParts(averageFtp);
            var maxFtpStatistic = Sydenor.Utils.Units.FormatFtpParts(maxFtp);

            ftpStatistic.Set(ftpBackgroundImage, I18n.Training.Get("statisticsFtpTitle"),
                double.IsNaN(averageFtp) ? "N/A" : averageFtpStatistic[0], averageFtpStatistic[1],
                StatisticView.BadgeSize.Normal, double.IsNaN(maxFtp) ? "N/A" : maxFtpStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetCadenceStatistic(double averageCadence, double maxCadence)
        {
            var averageCadenceStatistic = Sydenor.Utils.Units.FormatCadenceParts(averageCadence);
            var maxCadenceStatistic = Sydenor.Utils.Units.FormatCadenceParts(maxCadence);

            cadenceStatistic.Set(cadenceBackgroundImage, I18n.Training.Get("statisticsCadenceTitle"),
                double.IsNaN(averageCadence) ? "N/A" : averageCadenceStatistic[0], averageCadenceStatistic[1].ToUpper(),
                StatisticView.BadgeSize.Wide, double.IsNaN(maxCadence) ? "N/A" : maxCadenceStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = new Vector2(139, 132);
            grid.spacing = new Vector2(4, 5);
        }

        private float GetTopOffset()
        {
            var scale = Controller.UIScale;

            // Scales are matched exactly, so only 1.0 to 1.5 in steps of 0.1 are recognised. For
            // example, 1.4 gives 40, and any other value such as 1.25 falls back to 0.
            if (1f.Equals(scale)) return 0f;
            else if (1.1f.Equals(scale) ||
                     1.2f.Equals(scale) ||
                     1.3f.Equals(scale)) return 30f;
            else if (1.4f.Equals(scale)) return 40f;
            else if (1.5f.Equals(scale)) return 50f;
            else return 0f;
        }

        private void SetActivityStatisticsWidth(bool compact)
        {
            activityStats.Size = new Vector2(compact ? 711 : 570, 269);
            // Changing the size alone does not reposition anything; setting NeedsLayoutChildren
            // asks for another layout pass.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeStatsTitleLabel.Size = new Vector2(Width, 30);
            activityStatsTitleLabel.Size = new Vector2(Width, 30);

            // Each grid sits 58 below its title. The same offset is subtracted from all four
            // positions so they move as one block; at scale 1.5 the route title goes from 110.5 to
            // 60.5.
            routeStatsTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 110.5f - GetTopOffset());
            routeStats.Layout(0.5f, 0, 0.5f, 0, 0, 168.5f - GetTopOffset());
            activityStatsTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 330.5f - GetTopOffset());
            activityStats.Layout(0.5f, 0, 0.5f, 0, 0, 388.5f - GetTopOffset());
        }
    }
}
