/*
 * Holds the unit system of the user returned by the IUserManager resolved through Caliburn.Micro's
 * IoC, read once in Awake, and exposes a settable Action taking a float.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinController : ViewController
    {
        public UnitSystem UnitSystem { get; private set; }
        
        public Action<float> PerformDistanceChangeAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            UnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
        }
    }
}
