/*
 * Feeds a DetailAltitudeChartView. SetData gives it the route and a precomputed list of point
 * indices where the slope changes, then draws the chart at distance 0. UpdateChart then redraws
 * around the main rider on every call and moves the other riders' pins.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartController : AltitudeChartController
    {
        private List<RouteGeometryPointData> geometry;
        
        protected override void Awake()
        {
            view = GetComponent<DetailAltitudeChartView>();
        }

        public override void SetData(RouteDetailData data, UnitSystem unitSystem, bool timeTrial = false)
        {
            UnitSystem = unitSystem;
            geometry = data.Geometry;
            
            // The order is route, then slope changes, then the draw, because UpdateChart reads
            // both the geometry and the slope-change list.
            view.SetRoute(data);
            ((DetailAltitudeChartView) view).SetSlopeChanges(CalculateSlopeChanges());
            ((DetailAltitudeChartView) view).UpdateChart(0);
        }

        public void UpdateChart(List<IRouteRider> allRiders, RouteRider mainRider)
        {
            if (!view.Active)
                return;
            
            ((DetailAltitudeChartView) view).UpdateChart(mainRider.RouteDistance);
            ((DetailAltitudeChartView) view).CheckRemoveRiders(allRiders);

            foreach (IRouteRider rider in allRiders)
            {
                // The main rider is skipped because its pin stays fixed at the chart's
                // current-distance column.
                if (rider.Id == mainRider.Id)
                    continue;
                
                ((DetailAltitudeChartView) view).PositionRider(rider);
            }
        }

        private List<int> CalculateSlopeChanges()
        {
            List<int> slopeChanges = new List<int>();
            double slopeAt0 = RouteUtils.GetSlopeAtSegment(geometry, 0);
            // we don't count the last segment here
            for (int i = 1; i < geometry.Count - 1; i++)
            {
                double slopeAt = RouteUtils.GetSlopeAtSegment(geometry, i);
                // A change is recorded when the slope differs from the last recorded one by at
                // least 0.1 percentage point. The reference moves only when a change is recorded,
                // so slow drift still counts: 2.00% → 2.06% → 2.12% records at the second step.
                if (Math.Abs(slopeAt0 - slopeAt) * 100 >= 0.1)
                {
                    slopeChanges.Add(i);
                    slopeAt0 = slopeAt;
                }
            }

            return slopeChanges;
        }
    }
}
