/*
 * Abstract base for altitude chart views, built on a raw image. Awake lets the subclass create its
 * controller and loads the slope colour gradient texture. Initialize loads the chart material and
 * assigns it to the raw image. Subclasses implement SetRoute and draw using the protected gradient
 * and geometry fields.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.AltitudeChart
{
    public abstract class BaseAltitudeChartView : UIRawImage
    {
        public IAltitudeChartController Controller { get; protected set; }
        
        protected const string AltitudeChartMaterialPath = "Materials/AltitudeChart/AltitudeChart";
        protected const string ColorGradient = "Images/AltitudeChart/SlopeGradient";

        protected Texture2D colorGradient;
        /// <summary>
        /// Set by subclasses in SetRoute; the subclass uses it for sampling slope and altitude.
        /// </summary>
        protected List<RouteGeometryPointData> geometry;

        public Material AltitudeChartMaterial { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The subclass's CreateController runs inside the base Awake. Any subclass state it
            // uses must therefore not depend on the subclass's own initialization. The gradient is
            // loaded after this call.
            Controller = CreateController();

            colorGradient = Resources.Load<Texture2D>(ColorGradient);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            AltitudeChartMaterial = Resources.Load<Material>(AltitudeChartMaterialPath);
            RawImageComponent.material = AltitudeChartMaterial;
        }

        public abstract void SetRoute(RouteDetailData route, bool timeTrial = false);
        
        public abstract IAltitudeChartController CreateController();
    }
}
