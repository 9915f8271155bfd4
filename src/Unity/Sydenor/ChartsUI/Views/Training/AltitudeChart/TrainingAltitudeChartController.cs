/*
 * Keeps the chart view's rider pins in step with the current list of riders. First it removes pins
 * for riders that have left, then it asks the view to position every rider, recording the ids
 * whose pins were newly added. It also holds the race-mode flag, the route length and the callback
 * the view and dragger use to report a new main rider distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartController: AltitudeChartController
    {
        private readonly List<int> addedRidersIds = new List<int>();
        public Action<double> MainRiderPositionChangedAction { get; set; }

        public bool RaceMode { get; set; }

        public double RouteLength { get; set; }

        protected override void Awake()
        {
            view = GetComponent<TrainingAltitudeChartView>();
            Settings =
                Caliburn.Micro.IoC.Get<Backend.User.IUserManager>().GetSettings();
        }

        public void UpdateChart(List<IRouteRider> allRiders, RouteRider mainRider)
        {
            // An inactive chart is not updated at all, so riders that leave meanwhile are only
            // removed on the next active update.
            if (!view.Active)
                return;

            CheckRemoveRiders(allRiders);

            foreach (IRouteRider rider in allRiders)
            {
                // Only ids for which PositionRider returns true are recorded, which happens when
                // it has just created the pin.
                if ((view as TrainingAltitudeChartView).PositionRider(rider, rider.Id == mainRider.Id))
                {
                    addedRidersIds.Add(rider.Id);
                }
            }
        }

        private void CheckRemoveRiders(List<IRouteRider> allRiders)
        {
            // The stale ids are copied to a list before the loop, because removing them while
            // enumerating the query would alter the list being read.
            var riders = addedRidersIds.Where(i => !allRiders.Any(r => r.Id == i)).ToList();
            foreach (int i in riders)
            {
                addedRidersIds.Remove(i);
                (view as TrainingAltitudeChartView).RemoveRider(i);
            }
        }
    }
}
