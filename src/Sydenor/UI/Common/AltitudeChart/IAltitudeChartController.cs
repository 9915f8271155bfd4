/*
 * Declares a controller that fills an altitude chart from route detail data, applies units and
 * settings, and shows or hides the chart.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.AltitudeChart
{
    public interface IAltitudeChartController
    {
        UnitSystem UnitSystem { get; set; }
        UserSettingsData Settings { get; set; }
        
        /// <summary>
        /// Calls through this interface get timeTrial = false from this declaration when the
        /// argument is omitted, and the unit system is passed here as well as held in the
        /// UnitSystem property.
        /// </summary>
        void SetData(RouteDetailData data, UnitSystem unitSystem, bool timeTrial = false);
        void SetVisibility(bool visible);
    }
}
