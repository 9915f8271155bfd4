/*
 * Draws a scrolling altitude profile of the 300 m of route around a given distance, with that
 * distance at x = 81. UpdateChart refreshes the slope badge, stores the window start and reference
 * altitude, places slope-change markers, then fills a 200×1 texture whose per-column colour
 * encodes slope and whose alpha encodes altitude relative to the reference. SetRoute and
 * SetSlopeChanges must run first. PositionRider and CheckRemoveRiders keep one pin per other rider
 * in riderPins, keyed by rider id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Factories;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartView : BaseAltitudeChartView, ITrainingAltitudeChart
    {
        private const string slopeDetailBackgroundPath = "Images/AltitudeChart/detail_profile_background";
        private const string slopeDetailForegroundPath = "Images/AltitudeChart/detail_profile_foreground";
        private const string slopeMarkerPath = "Images/AltitudeChart/dot_line";
        
        private const int width = 200;
        private const int height = 70;
        private const double displayedLength = 300; // m (x axis of chart)

        /// <summary>
        /// The fraction of the chart that lies behind the current distance: 0.405 × 300 m = 121.5 m
        /// of route, and 0.405 × 200 px = 81 px, the x used for the main pin and the markers.
        /// </summary>
        private const double mainRiderOffset = 0.405;
        private const double scale = 0.666666666666666666666666666666666666666666666666666666666666666; // ratio of chart width (200px) / displayed length (300m)
        
        private const float slopeAngleMultiplier = 1.5f;
        /// <summary>
        /// Metres above the reference altitude at which NormalizedAltitude reaches 1.
        /// </summary>
        private const float verticalDifference = 10;
        
        private const float slopeDetailSize = 45;

        private double startDistance;
        private double referenceAltitude;
        private Texture2D altitudeTexture;

        private Sprite slopeMarkerSprite;

        /// <summary>
        /// Markers currently shown are keyed by geometry point index; the recycled list keeps up to
        /// 10 inactive markers for reuse.
        /// </summary>
        private Dictionary<int, UIImage> slopeChangeMarkers = new Dictionary<int, UIImage>();
        private readonly List<UIImage> recycledSlopeChangesMarkers = new List<UIImage>();
        private readonly Dictionary<int, RiderPinViewBase> riderPins = new Dictionary<int, RiderPinViewBase>();
        
        private UIView slopeChangeMarkersView;
        private UIRect riderPinsRect;
        private MainRiderPinView mainRiderPin;

        private UIImage slopeDetailBackground;
        private UIImage slopeDetailForeground;
        private UILabel slopeDetailPercentSignLabel;
        private UILabel slopeDetailLabel;
        private Color[] colors;
        private List<int> slopeChanges;

        protected override void Awake()
        {
            base.Awake();
            
            // One row of width pixels, one per chart column; Clamp keeps the two ends from
            // wrapping into each other when the texture is sampled.
            altitudeTexture = new Texture2D(width, 1, TextureFormat.RGBA32, true, true);
            altitudeTexture.wrapMode = TextureWrapMode.Clamp;
            altitudeTexture.filterMode = FilterMode.Trilinear;
            
            slopeMarkerSprite = Resources.Load<Sprite>(slopeMarkerPath);

            colors = new Color[width];
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Size = new Vector2(width, height);
            
            slopeChangeMarkersView = UIRect.Create<UIView>(transform, "slopeChangeMarkersView");
            slopeChangeMarkersView.Size = Size;
            slopeChangeMarkersView.MaskChildren = true;
            
            riderPinsRect = UIRect.Create<UIRect>(transform, "riderPinsRect");
            riderPinsRect.Size = Size;
            mainRiderPin = UIRect.Create<MainRiderPinView>(riderPinsRect.transform);
            
            slopeDetailBackground = UIRect.Create<UIImage>(transform);
            slopeDetailBackground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailBackground.Sprite = Resources.Load<Sprite>(slopeDetailBackgroundPath);
            slopeDetailBackground.RectTransform.pivot = new Vector2(0.5f,0.5f);
            
            slopeDetailForeground = UIRect.Create<UIImage>(transform);
            slopeDetailForeground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailForeground.Sprite = Resources.Load<Sprite>(slopeDetailForegroundPath);
            slopeDetailForeground.RectTransform.pivot = new Vector2(0.5f,0.5f);
            slopeDetailForeground.Color = Colors.Black;

            slopeDetailPercentSignLabel = LabelFactory.Create(slopeDetailBackground.transform, "%", 14, FontTypeFace.Proportional);
            slopeDetailPercentSignLabel.Color = Colors.Black;
            slopeDetailPercentSignLabel.Size = new Vector2(slopeDetailSize, 22.5f);
            
            slopeDetailLabel = LabelFactory.Create(transform, 14, FontTypeFace.Monospaced);
            slopeDetailLabel.Color = Colors.White;
            slopeDetailLabel.Size = new Vector2(slopeDetailSize, 19.5f);
            slopeDetailLabel.RectTransform.pivot = new Vector2(0.5f, 1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // x = 81 is where UpdateSlopeChangesMarkers maps the current distance, and y ≈ 53 is
            // 70 × (1 − 0.25), the height SetRiderPosition gives a point at the reference
            // altitude.
            mainRiderPin.Position = new Vector2(81, 53);

            slopeDetailBackground.Position = new Vector2(32.5f, 58.5f);
            slopeDetailForeground.Position = new Vector2(32.5f, 58.5f);
            slopeDetailPercentSignLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            slopeDetailLabel.Position = new Vector2(32.5f, 58.5f);
        }

        public void CheckRemoveRiders(List<IRouteRider> allRiders)
        {
            // ToList copies the ids first, because removing entries from riderPins while
            // enumerating its Keys would throw.
            foreach (int toRemove in riderPins.Keys.Where(i => !allRiders.Any(r => r.Id == i)).ToList())
            {
                Destroy(riderPins[toRemove].gameObject);
                riderPins.Remove(toRemove);
            }
        }
        
        public bool PositionRider(IRouteRider rider, bool mainRider = false)
        {
            // A pin is shown only strictly inside the 300 m window and while NormalizedAltitude is
            // positive, which means no more than about 3.3 m below the reference (0.25 + 0.75 ×
            // dif / 10 > 0).
            bool visible = rider.RouteDistance > startDistance && rider.RouteDistance < startDistance + displayedLength &&
                           NormalizedAltitude(RouteUtils.GetAltitude(geometry, rider.RouteDistance), referenceAltitude) > 0;
            if (!visible && riderPins.ContainsKey(rider.Id))
            {
                Destroy(riderPins[rider.Id].gameObject);
                riderPins.Remove(rider.Id);
                return false;
            }

            if (!visible)
                return false;

            if (riderPins.ContainsKey(rider.Id))
            {
                SetRiderPosition(riderPins[rider.Id], rider.RouteDistance);
            }
            else
            {

                riderPins.Add(rider.Id, CreateRiderPin(rider.Id, rider.UserColor));
                SetRiderPosition(riderPins[rider.Id], rider.RouteDistance);
            }
            
            return false;
        }

        public RiderPinViewBase CreateRiderPin(int riderId, Color riderColor)
        {
            RiderPinView pinView = UIRect.Create<RiderPinView>(riderPinsRect.transform);
            pinView.SetColor(riderColor);
            return pinView;
        }

        private void SetRiderPosition(RiderPinViewBase pin, double distance)
        {
            // Distance maps linearly onto the width and normalized altitude onto the height: a
            // point 150 m after startDistance at the reference altitude gives x = 100 and y = 70 ×
            // 0.75 = 52.5.
            double distanceFromStart = (distance - startDistance);
            double positionRatio = distanceFromStart / displayedLength;

            double altitude = RouteUtils.GetAltitude(geometry, distance);
            double altitudeRatio = NormalizedAltitude(altitude, referenceAltitude);
            
            float riderX = Width * (float) positionRatio;
            float riderY = Height * (float) (1 - altitudeRatio);

            pin.Position = new Vector2(riderX, riderY);
        }

        public void UpdateChart(double distance)
        {
            double slope = RouteUtils.GetSlope(geometry, distance);
            
            SetCurrentSlopeText(slope);

            // Samples the gradient at (slope × 5 + 1) / 2 clamped to 0–1, so −20% maps to 0, flat
            // to 0.5 and +20% or steeper to 1.
            Color overlayColor = colorGradient.GetPixelBilinear(Mathf.Clamp01((float) (slope * 5 + 1)/2), 0);
            
            slopeDetailBackground.Color = overlayColor;
            // Rotates the badge by slope × 150 degrees; a 4% grade turns it by 6°.
            slopeDetailForeground.RectTransform.rotation = Quaternion.Euler(0, 0, (float) slope * 100 * slopeAngleMultiplier);

            // 300 / 199 m spreads the 200 columns so the first samples startDistance and the last
            // samples startDistance + 300.
            double differenceDistance = 1.5075376884422111;
            // 121.5 m = mainRiderOffset × displayedLength. UpdateSlopeChanges computes the same
            // start on its own, so the two values must change together.
            double startDistance = distance - 121.50000000000001;
            double referenceAltitude = RouteUtils.GetAltitude(geometry, distance);
            // These are stored before UpdateSlopeChanges because marker placement,
            // SetRiderPosition and PositionRider all read the fields.
            this.startDistance = startDistance;
            this.referenceAltitude = referenceAltitude;
            UpdateSlopeChanges(distance);

            // The segment index starts from the one RouteUtils returns for the window start and
            // only moves forward, which relies on geometry distances rising and on columns being
            // sampled left to right.
            int segmentIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            // MinValue forces a gradient lookup on the first column; after that the colour is
            // resampled only when the slope changes.
            double lastSlope = double.MinValue;
            for (int i = 0; i < width; i++)
            {
                double currentDistance = Math.Max(startDistance + i * differenceDistance, 0);
                // Advances to the first point at or beyond currentDistance. 0 means at or before
                // the first point, Count means past the last point, and any other value means the
                // distance lies between points segmentIndex − 1 and segmentIndex.
                for (; segmentIndex < geometry.Count && currentDistance > geometry[segmentIndex].Distance; segmentIndex++)
                {
                }

                double currentAltitude;
                // Outside the route the altitude is held at the nearest end point and the slope is
                // treated as flat, which gives the mid-gradient colour.
                if (segmentIndex == 0)
                {
                    currentAltitude = (float) geometry[0].Altitude;
                    slope = 0;
                }
                else if (segmentIndex == geometry.Count)
                {
                    currentAltitude = (float) geometry[geometry.Count - 1].Altitude;
                    slope = 0;
                }
                else
                {
                    RouteGeometryPointData p0 = geometry[segmentIndex - 1];
                    RouteGeometryPointData p1 = geometry[segmentIndex];
                    currentAltitude = VTMath.Lerp(p0.Distance, p0.Altitude, p1.Distance, p1.Altitude, currentDistance);
                    slope = RouteUtils.GetSlopeAtSegment(geometry, segmentIndex - 1);
                }

                if (slope != lastSlope)
                {
                    overlayColor = colorGradient.GetPixelBilinear(Mathf.Clamp01((float) (slope * 5 + 1) / 2), 0);
                    lastSlope = slope;
                }

                // Alpha carries the column's altitude relative to the reference;
                // NormalizedAltitude returns values below 0 for points more than about 3.3 m below
                // it.
                overlayColor.a = (float) NormalizedAltitude(currentAltitude, referenceAltitude);

                colors[i] = overlayColor;
            }

            // Apply uploads the new pixels to the GPU; without it the texture keeps showing the
            // previous profile.
            altitudeTexture.SetPixels(colors);
            altitudeTexture.Apply();

            Texture = altitudeTexture;
        }

        private void UpdateSlopeChanges(double distance)
        {
            double startDistance = distance - 121.50000000000001;
            double endDistance = startDistance + displayedLength;
            int startIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            // endIndex is one less than the point index for the window end; marker keys outside
            // startIndex..endIndex are dropped below.
            int endIndex = RouteUtils.IndexOfPointForDistance(geometry, endDistance) - 1;

            List<int> toRemove = new List<int>();
            foreach (int key in slopeChangeMarkers.Keys)
            {
                if (key < startIndex || key > endIndex)
                {
                    toRemove.Add(key);
                }
            }
            
            foreach (int key in toRemove)
            {
                UIImage marker = slopeChangeMarkers[key];
                slopeChangeMarkers.Remove(key);
                // At most 10 removed markers are kept hidden for reuse; any further ones are
                // destroyed.
                if (recycledSlopeChangesMarkers.Count < 10)
                {
                    recycledSlopeChangesMarkers.Add(marker);
                    marker.Active = false;
                }
                else
                {
                    Destroy(marker.gameObject);
                }
            }

            // slopeChanges is ascending, so the scan starts at the first change ≥ startIndex and
            // stops at the first change past endIndex; changes that already have a marker are
            // skipped.
            for (int i = IndexOfSlopeChange(startIndex); i < slopeChanges.Count; i++)
            {
                int change = slopeChanges[i];
                if (change > endIndex)
                    break;
                
                if (change < startIndex || change > endIndex || slopeChangeMarkers.ContainsKey(change))
                    continue;
                
                UIImage marker;
                if (recycledSlopeChangesMarkers.Count > 0)
                {
                    marker = recycledSlopeChangesMarkers[0];
                    marker.Active = true;
                    recycledSlopeChangesMarkers.Remove(marker);
                }
                else
                {
                    marker = UIRect.Create<UIImage>(slopeChangeMarkersView.transform);
                    
                    marker.Sprite = slopeMarkerSprite;
                    marker.Color = Colors.Black;
                    marker.Size = new Vector2(2, height);
                }
                
                slopeChangeMarkers.Add(change, marker);
            }
            
            UpdateSlopeChangesMarkers(distance);
        }

        private void SetCurrentSlopeText(double currentSlope)
        {
            // A sign is always shown, with + for zero; a slope of −0.0537 gives "-5.4".
            slopeDetailLabel.Text = $"{(currentSlope < 0 ? "-" : "+")}{GetSlopeText(currentSlope * 100)}";
        }

        private String GetSlopeText(double slope)
        {
            slope = Math.Abs(slope);
            // Above 9.9% the decimal is dropped: 12.4 gives "12", while 5.26 gives "5.3".
            return slope > 9.9f ? slope.ToString("0") : slope.ToString("0.0");
        }

        private void UpdateSlopeChangesMarkers(double distance)
        {
            foreach (KeyValuePair<int, UIImage> item in slopeChangeMarkers)
            {
                int index = item.Key;
                double absolutePointDistance = geometry[index].Distance;
                double absolutePointAltitude = geometry[index].Altitude;

                float pointAltitude = (float) NormalizedAltitude(absolutePointAltitude, referenceAltitude);
                // Uses the same mapping as the main pin: a point at the current distance lands at
                // x = 81, and each metre moves it by scale px, so a point 30 m ahead lands at 81 +
                // 20 = 101.
                float pointX = (float) (absolutePointDistance * scale) + 81 - (float) (distance * scale);
                float pointY = height * (1 - pointAltitude);

                item.Value.Position = new Vector2(pointX, pointY);
            }
        }

        private int IndexOfSlopeChange(int pointIndex)
        {
            // When pointIndex is absent, List.BinarySearch returns the bitwise complement of the
            // next larger entry's index, so the result is the first entry ≥ pointIndex; for [3, 8,
            // 15] and 9 it returns 2.
            int index = slopeChanges.BinarySearch(pointIndex);
            if (index < 0)
                return ~index;

            return index;
        }

        private double NormalizedAltitude(double altitude, double refAlt)
        {
            var dif = altitude - refAlt;

            // Below 10 m above the reference the result is linear: equal altitude gives 0.25 and 5
            // m above gives 0.625, while 10 m or more gives 1. There is no lower bound, so points
            // well below give negative values.
            if (dif < verticalDifference)
            {
                var pct = dif / verticalDifference;
                return 0.25 + 0.75 * pct;
            }

            return 1;
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            geometry = route.Geometry;
        }

        public void SetSlopeChanges(List<int> slopeChanges)
        {
            this.slopeChanges = slopeChanges;
        }

        public override IAltitudeChartController CreateController()
        {
            // AddComponent attaches the controller to this same object, where the controller's
            // Awake finds the view with GetComponent.
            return this.AddComponent<DetailAltitudeChartController>();
        }
    }
}
