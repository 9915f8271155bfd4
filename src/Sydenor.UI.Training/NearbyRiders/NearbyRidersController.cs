/*
 * Keeps the nearby-riders panel in step with the riders on the route. UpdateList sorts the riders
 * by distance, picks a window of rows around the main rider, and pushes each rider's row order,
 * gap and power to the NearbyRidersViewBase that Awake finds on the same GameObject. lastOrders
 * remembers each rider's previous row, and RemoveRider drops a rider from both that map and the
 * view.
 */
using Caliburn.Micro;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using System.Collections.Generic;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersController : ViewController
    {
        /// <summary>
        /// Read from the user once in Awake; later changes to the user's unit system are not picked
        /// up here.
        /// </summary>
        public UnitSystem UnitSystem { get; private set; }

        public PowerUnit PowerUnit => GetCurrentPowerUnit();

        private NearbyRidersViewBase view;
        /// <summary>
        /// Rider id to the row order last sent to the view; new riders start at 0, and these values
        /// break ties in the sort.
        /// </summary>
        private Dictionary<int, int> lastOrders = new Dictionary<int, int>();

        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<NearbyRidersViewBase>();

            userManager = IoC.Get<IUserManager>();

            UnitSystem = userManager.GetUser().UnitSystem;
        }

        public void RemoveRider(IRouteRider rider)
        {
            if (!lastOrders.ContainsKey(rider.Id))
                return;

            lastOrders.Remove(rider.Id);
            view.RemoveRider(rider.Id);
        }

        /// <summary>
        /// Re-evaluated on every read from the current UI scale setting.
        /// </summary>
        public int DisplayLimit => view.GetItemDisplayLimit(userManager.GetSettings().UIScale);

        public void UpdateList(List<IRouteRider> allRiders, RouteRider mainRider)
        {
            if (!view.Active)
                return;

            if (allRiders.Count == 1)
            {
                view.Hide();
                return;
            }
            else
            {
                view.Show();
            }

            foreach (IRouteRider rider in allRiders)
            {
                if (!lastOrders.ContainsKey(rider.Id))
                {
                    lastOrders[rider.Id] = 0;
                }
            }

            // Farthest RouteDistance first; equal distances fall back to the previous order so
            // tied riders do not swap rows on every call.
            allRiders.Sort((a, b) => a.RouteDistance.CompareTo(b.RouteDistance) == 0 ? lastOrders[a.Id].CompareTo(lastOrders[b.Id]) : a.RouteDistance.CompareTo(b.RouteDistance) * -1);

            int index = allRiders.IndexOf(mainRider);
            int startIndex = 0;
            // Example with 20 riders and limit 10: the main rider at index 8 gives start 3 (five
            // rows above him), index 2 gives start 0, and index 18 gives 18-5-3-0 = 10, the last
            // ten rows. A main rider missing from the list (index -1) gives start 0.
            if (allRiders.Count > DisplayLimit)
            {
                int deg = DisplayLimit / 2;
                int left = index;
                int right = allRiders.Count - index;
                int odd = DisplayLimit % 2;
                if (left >= deg && right > deg)
                {
                    startIndex = index - deg;
                }
                else if (left <= deg)
                {
                    startIndex = index - left;
                }
                else if (right <= deg)
                {
                    startIndex = index - deg - (deg - right) - odd;
                }
            }

            for (int i = 0; i < allRiders.Count; i++)
            {
                IRouteRider rider = allRiders[i];
                // Orders are relative to the window, so riders above it get negative orders and
                // riders below it get DisplayLimit or more.
                lastOrders[rider.Id] = i - startIndex;
                view.AddOrUpdateRider(rider.Id, i - startIndex, rider.AvatarUrl, rider.UserColor, rider.Name, mainRider.RouteDistance - rider.RouteDistance, GetPowerValue(rider), rider.Id == mainRider.Id);
            }
        }

        private double GetPowerValue(IRouteRider rider)
        {
            double powerRaw = rider.GetCurrentValue(Backend.SydenorAttribute.Power);

            switch (PowerUnit)
            {
                case PowerUnit.WattPerKg:
                    // powerRaw is a double, so a zero weight or FTP yields infinity or NaN rather
                    // than an exception.
                    return powerRaw / rider.Weight;
                case PowerUnit.Ftp:
                    // Percent of FTP, e.g. 250 W at an FTP of 200 gives 125.
                    return (powerRaw / rider.Ftp) * 100;
            }

            return powerRaw;
        }

        public void SetVisibility(bool visible)
        {
            view.Active = visible;
        }

        private PowerUnit GetCurrentPowerUnit()
        {
            // Falls back to Ftp while userManager is still unset, before Awake has run.
            return userManager?.GetSettings().PowerUnit ?? PowerUnit.Ftp;
        }
    }
}
