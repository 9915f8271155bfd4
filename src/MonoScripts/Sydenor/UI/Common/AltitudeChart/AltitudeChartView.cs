/*
 * Draws a route's elevation profile as a texture one pixel high, with labels for route length and
 * for minimum and maximum altitude. SetRoute caches the geometry, the altitude extremes and the
 * length, then builds the texture and fills the labels. Each texture column samples the slope at
 * its distance along the route to pick a colour from the gradient loaded by the base class. The
 * same column stores that point's scaled altitude as its alpha. Labels are formatted with the
 * controller's unit system, which is why the controller calls SetRouteLength and
 * SetRouteAltitudeData again when the units change.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Utils;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart
{
    public class AltitudeChartView : BaseAltitudeChartView
    {
        protected UILabel routeLengthLabel;
        protected UILabel minAltitudeLabel;
        protected UILabel maxAltitudeLabel;
        protected UIImage minMaxDelimiterImage;

        protected double minAltitude = 0.0;
        protected double maxAltitude = 0.0;
        
        protected double routeLength = 0.0;

        protected override void Initialize()
        {
            base.Initialize();
            Height = 70f;

            routeLengthLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            routeLengthLabel.name = "routeLengthLabel";
            routeLengthLabel.Color = Colors.Black;
            routeLengthLabel.Alignment = TextAnchor.MiddleRight;
            
            minAltitudeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            minAltitudeLabel.name = "minAltitudeLabel";
            minAltitudeLabel.Color = Colors.Black;
            minAltitudeLabel.Alignment = TextAnchor.MiddleLeft;
            
            maxAltitudeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            maxAltitudeLabel.name = "maxAltitudeLabel";
            maxAltitudeLabel.Color = Colors.Black;
            maxAltitudeLabel.Alignment = TextAnchor.MiddleLeft;
            
            minMaxDelimiterImage = UIRect.Create<UIImage>(transform, "minMaxDelimiterImage");
            minMaxDelimiterImage.Size = new Vector2(2, 26);
            minMaxDelimiterImage.Color = Colors.Black;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            routeLengthLabel.Layout(1, 1, 1, 1, 0, 0, 10, 10);
            minAltitudeLabel.Layout(0, 1, 0, 1, 10, 0, 0, 10);
            maxAltitudeLabel.Layout(0, 0, 0, 0, 10, 0, 0, 0);
            minMaxDelimiterImage.Layout(0, 1, 0, 1, 14, 0, 0, 27);
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            // The order matters. GenerateChart and NormalizedAltitude read geometry, minAltitude,
            // maxAltitude and routeLength, so all four must be set before the chart is generated.
            geometry = route.Geometry;
            minAltitude = RouteUtils.MinAltitude(route.Geometry);
            maxAltitude = RouteUtils.MaxAltitude(route.Geometry);
            routeLength = route.RouteInfo.Length;

            GenerateChart();
            SetRouteLength();
            SetRouteAltitudeData();
        }

        private void GenerateChart()
        {
            // There is one column per screen pixel and a single row. Clamp wrap mode keeps
            // sampling at the edges from wrapping around to the other end of the route.
            var texture = new Texture2D(Screen.width, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };

            // This maps a column index to a route distance so that the last column lands exactly
            // on routeLength. For example, a width of 1921 and a length of 19200 give a step of
            // 10, and column 1920 maps to 19200.
            var distanceStep = routeLength / (texture.width - 1); 
        
            for (var x = 0; x < texture.width; x++) {
                var distance = x * distanceStep;
                var slope = RouteUtils.GetSlope(geometry, distance);
                // Slope is mapped to a gradient position as (slope*5+1)/2. A slope of 0 gives 0.5,
                // the middle of the gradient. A slope of 0.2 gives 1 and a slope of -0.2 gives 0.
                // Anything steeper is clamped to the ends.
                var correctedSlope = Mathf.Clamp01((float)((slope * 5 + 1) / 2));
                var pixel = colorGradient.GetPixelBilinear(correctedSlope, 0);
                // The alpha channel carries the altitude in the range 0.25 to 1 instead of a
                // transparency chosen per colour.
                pixel.a = (float)NormalizedAltitude(distance);
                texture.SetPixel(x, 0, pixel);
            }

            // Apply uploads the SetPixel changes. Without it, the texture would not show the
            // written pixels.
            texture.Apply();
            Texture = texture;
        }

        public void SetRouteLength()
        {
            // The text length changes with the unit system, so the label is trimmed and the layout
            // is flagged to run again.
            routeLengthLabel.Text = Utils.Units.FormatDistance(routeLength, Controller.UnitSystem);
            routeLengthLabel.TrimSize(90);
            
            NeedsLayoutChildren = true;
        }

        public void SetRouteAltitudeData()
        {
            minAltitudeLabel.Text = Utils.Units.FormatClimb(minAltitude, Controller.UnitSystem);
            minAltitudeLabel.TrimSize(75);
            
            maxAltitudeLabel.Text = Utils.Units.FormatClimb(maxAltitude, Controller.UnitSystem);
            maxAltitudeLabel.TrimSize(75);
        }

        /// <summary>
        /// Scales the raw altitude from RouteUtils.GetAltitude to its position between minAltitude
        /// and maxAltitude, then into 0.25 to 1, so the lowest point is still 0.25. For example,
        /// min 100, max 300 and altitude 200 give 0.5 and then 0.625. A flat route, with a range of
        /// about zero, skips the division and returns 0.25.
        /// </summary>
        public double NormalizedAltitude(double distance) 
        {
            var normalizedAltitude = RouteUtils.GetAltitude(geometry, distance);

            var range = maxAltitude - minAltitude;
            var rangedAltitude = Math.Abs(range) > double.Epsilon
                ? (normalizedAltitude - minAltitude) / range
                : 0;

            return 0.25 + (0.75 * rangedAltitude);
        }

        public override IAltitudeChartController CreateController()
        {
            // Called from the base class Awake. The added controller's own Awake then finds this
            // view with GetComponent.
            return AddComponent<AltitudeChartController>();
        }
    }
}
