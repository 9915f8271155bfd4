/*
 * Keeps the altitude chart's view in step with the user's unit system and the route it is given.
 * On Awake it takes the AltitudeChartView component from its own object, reads the user settings
 * through the IoC user manager and calls SubscribeEvents. It implements Caliburn.Micro's IHandle
 * for the user data changed and user refreshed messages. SetData stores the unit system and then
 * either hides the view for a null route or shows it and passes the route on. A unit change from
 * either message is stored and the concrete view is asked to reformat its length and altitude
 * labels.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Object = System.Object;

namespace Sydenor.UI.Common.AltitudeChart
{
    public class AltitudeChartController : ViewController, IAltitudeChartController, IHandle<UserDataChangedMessage>, IHandle<UserRefreshedMessage>
    {
        protected BaseAltitudeChartView view;

        public UnitSystem UnitSystem { get; set; }
        
        public UserSettingsData Settings { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The field has the base type, but only an AltitudeChartView on the same GameObject is
            // looked up; with none attached, view stays null.
            view = GetComponent<AltitudeChartView>();
            
            var userManager = IoC.Get<IUserManager>();
            Settings = userManager.GetSettings();
            
            SubscribeEvents();
        }
        
        public virtual void SetData(RouteDetailData route, UnitSystem unitSystem, bool timeTrial = false)
        {
            // The units are stored before the null check, so a hidden chart still keeps the latest
            // units, which the view reads through Controller.UnitSystem when it formats labels.
            UnitSystem = unitSystem;

            if (route == null)
            {
                view.Hidden = true;
                return;
            }

            view.Hidden = false;
            view.SetRoute(route, timeTrial);
        }
        public void Handle(UserDataChangedMessage message) => UpdateUnitSystem(message.Data.UnitSystem);
        
        public void Handle(UserRefreshedMessage message) => UpdateUnitSystem(message.User.UnitSystem);

        private void UpdateUnitSystem(UnitSystem unitSystem)
        {
            UnitSystem = unitSystem;
            
            // Only the concrete AltitudeChartView has the label refresh methods. Other
            // BaseAltitudeChartView subclasses just get the stored unit system. The texture is not
            // rebuilt, since its colours and alpha do not use units.
            if (view is AltitudeChartView altitudeView)
            {
                altitudeView.SetRouteLength();
                altitudeView.SetRouteAltitudeData();
            }
        }

        public void SetVisibility(bool visible)
        {
            view.Active = visible;
        }
    }
}
