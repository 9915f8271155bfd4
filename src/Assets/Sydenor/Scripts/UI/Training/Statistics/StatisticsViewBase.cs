/*
 * Base panel for training statistics. It builds two grids of badge cells, one for route figures
 * (distance, distance to finish, elevation, slope) and one for activity figures (power, TSS/IF,
 * speed, energy, heart rate). It has one setter per cell, which the controller calls on each
 * update. Each setter formats its number with a Units helper that returns value and unit as
 * separate strings. It then passes image path, localized title, value, unit, badge size and an
 * optional second value with two labels to StatisticView.Set. Subclasses set cell geometry,
 * compact sizing and any extra cells and titles.
 */
namespace Sydenor.UI.Training.Statistics
{
    using PeldaRia.UI;
    using PeldaRia.Utils.Units;
    using Sydenor.Backend;
    using UnityEngine;
    using UnityEngine.UI;
    using Sydenor.UI.Factories;
    using Sydenor.Utils;
    
    public abstract class StatisticsViewBase : UIView
    {
        private const string distanceBackgroundImage = "Images/Statistics/statsBackgroundDistance";
        private const string distanceToFinishBackgroundImage = "Images/Statistics/statsBackgroundFinish";
        private const string elevationBackgroundImage = "Images/Statistics/statsBackgroundElevation";
        private const string slopeBackgroundImage = "Images/Statistics/statsBackgroundSlope";
        private const string powerBackgroundImage = "Images/Statistics/statsBackgroundPower";
        private const string tssIfBackgroundImage = "Images/Statistics/statsBackgroundTssIf";
        private const string speedBackgroundImage = "Images/Statistics/statsBackgroundSpeed";
        private const string energyBackgroundImage = "Images/Statistics/statsBackgroundEnergy";
        private const string heartRateBackgroundImage = "Images/Statistics/statsBackgroundHeart";

        /// <summary>
        /// Assigned in Awake by adding the component to this object, which is how
        /// StatisticsController can find this view with GetComponent.
        /// </summary>
        public StatisticsController Controller { get; private set; }

        /// <summary>
        /// The base class never assigns these title labels; subclasses create them through
        /// CreateStatisticsTitle.
        /// </summary>
        protected UILabel routeStatsTitleLabel;
        protected UILabel activityStatsTitleLabel;
        protected UIRect routeStats;
        protected UIRect activityStats;
        private StatisticView distanceStatistic;
        private StatisticView distanceToFinishStatistic;
        private StatisticView elevationStatistic;
        private StatisticView slopeStatistic;
        protected StatisticView tssIfStatistic;
        private StatisticView powerStatistic;
        private StatisticView speedStatistic;
        private StatisticView energyStatistic;
        private StatisticView heartRateStatistic;

        /// <summary>
        /// Called once for each grid in Initialize, before any cell is parented to it, so both
        /// grids get the same cell size and spacing from the subclass.
        /// </summary>
        protected abstract void SetGridLayout(GridLayoutGroup grid);
        /// <summary>
        /// The controller forwards the compact flag that the training screen chose from view mode
        /// and UI scale.
        /// </summary>
        public abstract void SetSize(bool compact);

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<StatisticsController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black70;

            // The GridLayoutGroup places cells in sibling order, so creation order here is display
            // order. Subclasses that add cells must reorder them with SetSiblingIndex.
            routeStats = UIRect.Create<UIRect>(transform);
            SetGridLayout(routeStats.AddComponent<GridLayoutGroup>());
            distanceStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            distanceToFinishStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            elevationStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            slopeStatistic = UIRect.Create<StatisticView>(routeStats.transform);

            activityStats = UIRect.Create<UIRect>(transform);
            SetGridLayout(activityStats.AddComponent<GridLayoutGroup>());
            powerStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            tssIfStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            speedStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            energyStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            heartRateStatistic = UIRect.Create<StatisticView>(activityStats.transform);
        }

        protected UILabel CreateStatisticsTitle(string title, int fontSize)
        {
            var titleLabel = LabelFactory.Create(transform, fontSize, Fonts.WorkSansBlack);
            titleLabel.Text = title;
            titleLabel.Color = Colors.White;
            return titleLabel;
        }

        public void SetDistanceStatistic(double distance, UnitSystem unitSystem)
        {
            // Index 0 of the returned parts is the number and index 1 is the unit. For NaN only
            // the number becomes N/A and the unit still shows. The three trailing nulls leave out
            // the second value and both labels.
            var statistic = Sydenor.Utils.Units.FormatDistanceParts(distance, unitSystem);

            distanceStatistic.Set(distanceBackgroundImage, I18n.Training.Get("statisticsDistanceTitle"),
                double.IsNaN(distance) ? "N/A" : statistic[0], statistic[1], StatisticView.BadgeSize.Normal, null, null, null);
        }

        public void SetDistanceToFinishStatistic(double distanceToFinish, UnitSystem unitSystem)
        {
            var statistic = Sydenor.Utils.Units.FormatDistanceParts(distanceToFinish, unitSystem);

            distanceToFinishStatistic.Set(distanceToFinishBackgroundImage, I18n.Training.Get("statisticsToFinishTitle"),
                double.IsNaN(distanceToFinish) ? "N/A": statistic[0], statistic[1],  StatisticView.BadgeSize.Normal, null, null, null);
        }

        public void SetElevationStatistic(double elevation, UnitSystem unitSystem)
        {
            var statistic = Sydenor.Utils.Units.FormatClimbParts(elevation, unitSystem);

            elevationStatistic.Set(elevationBackgroundImage, I18n.Training.Get("statisticsElevationTitle"),
                double.IsNaN(elevation) ? "N/A" : statistic[0], statistic[1], StatisticView.BadgeSize.Normal, null, null, null);
        }

        /// <summary>
        /// Both values arrive already in percent, because the controller scales them by 100. The
        /// average fills the main slot with its unit, the maximum fills the second slot, and the
        /// Avg and Max labels tag them.
        /// </summary>
        public void SetSlopeStatistic(double averageSlope, double maxSlope)
        {
            var averageSlopeStatistic = Sydenor.Utils.Units.FormatSlopeParts(averageSlope);
            var maxSlopeStatistic = Sydenor.Utils.Units.FormatSlopeParts(maxSlope);

            slopeStatistic.Set(slopeBackgroundImage, I18n.Training.Get("statisticsSlopeTitle"),
                double.IsNaN(averageSlope) ? "N/A" : averageSlopeStatistic[0], averageSlopeStatistic[1],
                StatisticView.BadgeSize.Normal, double.IsNaN(maxSlope) ? "N/A" : maxSlopeStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));            
        }

        public void SetPowerStatistics(double averagePower, double maxPower)
        {
            var averagePowerStatistic = Sydenor.Utils.Units.FormatPowerParts(averagePower);
            var maxPowerStatistic = Sydenor.Utils.Units.FormatPowerParts(maxPower);

            powerStatistic.Set(powerBackgroundImage, I18n.Training.Get("statisticsPowerTitle"),
                double.IsNaN(averagePower) ? "N/A" : averagePowerStatistic[0], averagePowerStatistic[1],
                StatisticView.BadgeSize.Normal, double.IsNaN(maxPower) ? "N/A" : maxPowerStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetTssIfStatistic(double tss, double intensity)
        {
            // TSS is the main value and IF the second one, each with two decimals, so 1.234
            // becomes 1.23. No unit is shown.
            tssIfStatistic.Set(tssIfBackgroundImage, I18n.Training.Get("statisticsTssIfTitle"),
                double.IsNaN(tss) ? "N/A" : tss.ToString("0.00"), null,
                StatisticView.BadgeSize.Normal, double.IsNaN(intensity) ? "N/A" : intensity.ToString("0.00"), I18n.Training.Get("statisticsTssLabel"), I18n.Training.Get("statisticsIfLabel"));
        }

        public void SetSpeedStatistic(double averageSpeed, double maxSpeed, UnitSystem unitSystem)
        {
            var averageSpeedStatistic = Sydenor.Utils.Units.FormatSpeedParts(averageSpeed, unitSystem);
            var maxSpeedStatistic = Sydenor.Utils.Units.FormatSpeedParts(maxSpeed, unitSystem);

            // Speed uses the Wide badge size, as heart rate does, while most other cells use
            // Normal.
            speedStatistic.Set(speedBackgroundImage, I18n.Training.Get("statisticsSpeedTitle"),
                double.IsNaN(averageSpeed) ? "N/A" : averageSpeedStatistic[0], averageSpeedStatistic[1],
                StatisticView.BadgeSize.Wide, double.IsNaN(maxSpeed) ? "N/A" : maxSpeedStatistic[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetEnergyStatistic(double joules)
        {
            var comps = Sydenor.Utils.Units.FormatEnergyParts(joules);
            energyStatistic.Set(energyBackgroundImage, I18n.Training.Get("statisticsEnergyTitle"),
                double.IsNaN(joules) ? "N/A" : comps[0], comps[1],
                StatisticView.BadgeSize.Normal, null, null, null);
        }

        public void SetHeartRateStatistic(double averageHeartRate, double maxHeartRate)
        {
            var assertedAverageHeartRate = Sydenor.Utils.Units.FormatHeartRateParts(averageHeartRate);
            var assertedMaxHeartRate = Sydenor.Utils.Units.FormatHeartRateParts(maxHeartRate);

            // The unit part is upper-cased before display, as cadence is in the desktop view.
            heartRateStatistic.Set(heartRateBackgroundImage, I18n.Training.Get("statisticsHeartRateTitle"),
                double.IsNaN(averageHeartRate) ? "N/A" : assertedAverageHeartRate[0], assertedAverageHeartRate[1].ToUpper(),
                StatisticView.BadgeSize.Wide, double.IsNaN(maxHeartRate) ? "N/A" : assertedMaxHeartRate[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The panel takes its parent's full size on every layout pass; subclasses place the
            // grids and titles inside it.
            Size = ParentRect.Size;
        }
    }
}
