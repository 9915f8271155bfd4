/*
 * Extends the altitude chart with rider pins, the route name and, for time trials, split markers.
 * The controller calls PositionRider on every update. Pins are created lazily per rider id, and
 * the main rider gets the distance pin, which outside race mode also gets the mouse dragger. A
 * pin's x is its share of the route length times Width, and its height comes from the normalized
 * altitude at that distance. Keyboard edits on the main pin come back through
 * MainRiderPinDistanceChangeAction and go out through the controller's position callback.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartView : AltitudeChartView, ITrainingAltitudeChart
    {
        private List<RouteDetailSplitData> routeSplits;
        private UIRect splitsRect;
        private UILabel routeNameLabel;
        private readonly Dictionary<int, RiderPinViewBase> riderPins = new Dictionary<int, RiderPinViewBase>();
        /// <summary>
        /// The main rider's last distance from PositionRider, used as the base for keyboard
        /// offsets.
        /// </summary>
        private double mainRiderDistance;

        public bool MainRiderDragging { get; set; }

        public MainRiderPinWithDistanceInfoView MainRiderPin { get; private set; }

        public bool MainRiderAtFinish { get; set; }

        public double RouteLength
        {
            get { return routeLength; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            splitsRect = Create<UIRect>(transform);

            routeNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            routeNameLabel.Size = new Vector2(800f, 22f);
            routeNameLabel.Color = Colors.Black;

            // Moving the base labels to the end of the sibling order draws them above the splits
            // rect and route name label created here.
            routeLengthLabel.transform.SetAsLastSibling();
            minAltitudeLabel.transform.SetAsLastSibling();
            maxAltitudeLabel.transform.SetAsLastSibling();
            minMaxDelimiterImage.transform.SetAsLastSibling();
        }

        public override IAltitudeChartController CreateController()
        {
            return AddComponent<TrainingAltitudeChartController>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            splitsRect.Size = Size;
            routeNameLabel.Layout(.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 5f);
            // Re-places the split markers whenever the chart size changes.
            UpdateSplits();
        }

        public bool PositionRider(IRouteRider rider, bool mainRider)
        {
            var addedToList = false;
            if (!riderPins.ContainsKey(rider.Id))
            {
                AddRider(rider.Id, rider.UserColor, mainRider);
                addedToList = true;
            }

            var uiPin = riderPins[rider.Id];

            // Example: a distance of 5000 on a 20000 route with Width 800 gives x = 200. A
            // normalized altitude of 0.75 with Height 100 gives y = 25.
            var position = rider.RouteDistance / routeLength;
            var altitude = NormalizedAltitude(rider.RouteDistance);

            // While the main pin is being dragged it is left to the dragger, and false is returned
            // even if the pin was just created.
            if (uiPin is MainRiderPinView && MainRiderDragging)
                return false;

            uiPin.Position = new Vector2((float)(position * Width), (float)(Height * (1 - altitude)));


            // Update Main Rider extra information
            var mainRiderView =
                uiPin as MainRiderPinWithDistanceInfoView;
            if (mainRiderView != null && !MainRiderDragging)
            {
                mainRiderDistance = rider.RouteDistance;
                mainRiderView.UpdateDistance(mainRiderDistance);

                // This is where the finish state is refreshed, which the dragger and keyboard
                // edits check.
                MainRiderAtFinish = rider.IsAtFinish;
            }

            return addedToList;
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial)
        {
            // The base is always given false; this class draws the split markers itself when
            // timeTrial is true.
            base.SetRoute(route, false);
            routeNameLabel.Text = route.RouteInfo.Name;
            if (timeTrial)
                StartCoroutine(ShowSplitMarkers(route.Splits));
        }

        private IEnumerator ShowSplitMarkers(List<RouteDetailSplitData> splits)
        {
            // Waits one frame; until then routeSplits is null and UpdateSplits does nothing.
            yield return null;
            routeSplits = splits;
            UpdateSplits();
        }

        private void UpdateSplits()
        {
            if (routeSplits == null)
                return;

            for (var i = 0; i < routeSplits.Count; i++)
            {
                // Reuses existing marker children by index and creates markers only for splits
                // beyond the current child count.
                var marker = i < splitsRect.transform.childCount
                    ? splitsRect.transform.GetChild(i).GetComponent<AltitudeChartSplitMarker>()
                    : Create<AltitudeChartSplitMarker>(splitsRect.transform);
                marker.transform.localPosition = new Vector3(
                    (float)(routeSplits[i].Distance / routeLength * Width),
                    (float)(Height * NormalizedAltitude(routeSplits[i].Distance) - Height),
                    0f);
            }
        }

        private void AddRider(int riderId, Color riderColor, bool mainRider = false)
        {
            if (!mainRider)
                riderPins.Add(riderId, CreateRiderPin(riderId, riderColor));
            else
            {
                MainRiderPin = Create<MainRiderPinWithDistanceInfoView>(transform);
                MainRiderPin.GetComponent<MainRiderPinController>().PerformDistanceChangeAction =
                    MainRiderPinDistanceChangeAction;
                // In race mode the main pin gets no mouse dragger; keyboard edits are refused
                // later in MainRiderPinDistanceChangeAction.
                if (!((TrainingAltitudeChartController) Controller).RaceMode)
                    MainRiderPin.AddComponent<MainRiderPositionDragger>().AltitudeChart = this;
                riderPins.Add(riderId, MainRiderPin);
            }
        }

        public void MainRiderPinDistanceChangeAction(float routeDistanceDelta)
        {
            TrainingAltitudeChartController ctl = Controller as TrainingAltitudeChartController;
            if (ctl == null)
                return;

            if (!ctl.RaceMode && !MainRiderAtFinish)
            {
                // The delta is a fraction of the controller's route length. Example: 5000 + 20000
                // × 0.004 = 5080.
                ctl.MainRiderPositionChangedAction?.Invoke(
                    mainRiderDistance + ctl.RouteLength * routeDistanceDelta);
            }
        }

        public RiderPinViewBase CreateRiderPin(int riderId, Color riderColor)
        {
            var pin = Create<RiderPinView>(transform);
            pin.SetColor(riderColor);
            return pin;
        }

        public double PositionToDistance(double position)
        {
            // Inverse of the pin x mapping. Example: position 400 on an 800 Width with route
            // length 20000 gives 10000.
            return routeLength * position / Width;
        }

        public void RemoveRider(int riderId)
        {
            // Ids without a pin are ignored.
            if (riderPins.ContainsKey(riderId))
            {
                Destroy(riderPins[riderId].gameObject);
                riderPins.Remove(riderId);
            }
        }
    }
}
