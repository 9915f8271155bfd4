/*
 * Fills the statistics panel from the main rider's route position and sample buffers, turning raw
 * figures into the values each view setter expects. StatisticsViewBase adds this controller in its
 * own Awake, and the controller then finds the view with GetComponent, so both sit on the same
 * object. Unit system and UI scale are read from the user manager on every access, so a changed
 * setting applies on the next update. Desktop views get three extra statistics through a type
 * check.
 */
namespace Sydenor.UI.Training.Statistics
{
    using Sydenor.Backend;
    using Sydenor.Utils;
    using PeldaRia.UI.Controller;

    public class StatisticsController : ViewController
    {
        public float UIScale { get { return userManager.GetSettings().UIScale; } }

        private StatisticsViewBase view;
        private Backend.User.IUserManager userManager;

        private PeldaRia.Utils.Units.UnitSystem unitSystem { get { return userManager.GetUser().UnitSystem; } }
        public bool StatisticsDisplayed { get { return view.Active; } }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<StatisticsViewBase>();
            userManager = Caliburn.Micro.IoC.Get<Backend.User.IUserManager>(null);
        }

        public void ShowStatistics(bool show)
        {
            view.Active = show;
        }

        public void SetSize(bool compact)
        {
            view.SetSize(compact);
        }

        /// <summary>
        /// Every statistic is recomputed and set again on each call. A zero distance gives a NaN
        /// slope, which the view shows as N/A. For example, 50 of climb over 2000 of distance gives
        /// 2.5 percent. MaxSlope is a fraction, so it is also scaled by 100.
        /// </summary>
        public void UpdateStatistics(Backend.Training.Riders.RouteRider mainRider)
        {
            view.SetDistanceStatistic(mainRider.Distance, unitSystem);
            var distanceToFinish = mainRider.Route.Length - mainRider.RouteDistance;
            view.SetDistanceToFinishStatistic(distanceToFinish, unitSystem);

            view.SetElevationStatistic(mainRider.Climb, unitSystem);
            
            var ascend = mainRider.Climb;
            var distance = mainRider.Distance;
            view.SetSlopeStatistic(distance > 0 ? ascend / distance * 100 : double.NaN, mainRider.MaxSlope * 100);

            var powerBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Power);
            view.SetPowerStatistics(powerBuffer.Average, powerBuffer.Maximum);
            view.SetTssIfStatistic(mainRider.TrainingStressScore, mainRider.IntesityFactor);
            
            var speedBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Speed);
            view.SetSpeedStatistic(speedBuffer.Average, speedBuffer.Maximum, unitSystem);
            
            view.SetEnergyStatistic(mainRider.Work);
            
            var heartRateBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.HeartRate);
            // Heart rate may have no buffer, so a null buffer becomes NaN for both values and
            // shows as N/A.
            view.SetHeartRateStatistic(heartRateBuffer == null ? double.NaN : heartRateBuffer.Average, heartRateBuffer == null ? double.NaN : heartRateBuffer.Maximum);

            if(view is StatisticsViewDesktop viewDesktop)
            {
                var cadenceBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Cadence);
                viewDesktop.SetCadenceStatistic(cadenceBuffer == null ? double.NaN : cadenceBuffer.Average, cadenceBuffer == null ? double.NaN : cadenceBuffer.Maximum);
                
                // Example: an average power of 250 at a weight of 75 gives 3.33 per kilo. The same
                // 250 against an Ftp of 200 gives 125 percent on the next line.
                viewDesktop.SetWpkgStatistic(powerBuffer.Average / mainRider.Weight, powerBuffer.Maximum / mainRider.Weight);

                viewDesktop.SetFtpStatistic(powerBuffer.Average / mainRider.Ftp * 100, powerBuffer.Maximum / mainRider.Ftp * 100);
            }
        }
    }
}
