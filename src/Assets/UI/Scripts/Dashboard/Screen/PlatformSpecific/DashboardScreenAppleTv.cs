/*
 * Builds the Apple TV variant of the desktop dashboard. It turns NavigateToHome on and uses the
 * Apple TV online-races view, both when creating it under Content and when looking it up there.
 */
using Sydenor.UI.Dashboard.OnlineRace;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenAppleTv : DashboardScreenDesktop
    {
        public override bool NavigateToHome => true;

        protected override OnlineRacesDashboardViewBase GetOnlineRacesDashboardView()
        {
            return this.Content.GetComponentInChildren<OnlineRacesDashboardViewAppleTv>();
        }

        protected override OnlineRacesDashboardViewBase CreateOnlineRacesDashboardView()
        {
            return UIRect.Create<OnlineRacesDashboardViewAppleTv>(this.Content.transform);
        }

        public override void ShowStartProgress(bool starting)
        {
            base.ShowStartProgress(starting);
        }

    }
}
