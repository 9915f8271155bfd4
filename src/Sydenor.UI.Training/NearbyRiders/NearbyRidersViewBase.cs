/*
 * Abstract panel that lists nearby riders as a header, a stack of RiderView rows and a footer, and
 * creates its own NearbyRidersController in Awake. The controller calls AddOrUpdateRider with each
 * rider's window-relative order. Rows are created on first sight and switched off when far outside
 * the window. LayoutChildren places them, shrinking rows whose animated fractional order is
 * sliding across the top or bottom edge. Subclasses only decide how many rows fit at a given UI
 * scale.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.NearbyRiders
{
    public abstract class NearbyRidersViewBase : UIView
    {
        private const int width = 200;
        private const int headerHeight = 36;
        private const int footerHeight = 18;
        private const int itemHeight = 44;
        /// <summary>
        /// Seconds a row's distance and power text must wait between refreshes.
        /// </summary>
        private const double UpdateValuesThrottleTolerance = 0.5;

        public NearbyRidersController Controller { get; private set; }

        /// <summary>
        /// Row views by rider id; a rider stays here until RemoveRider destroys its row.
        /// </summary>
        private readonly Dictionary<int, RiderView> addedRiders = new Dictionary<int, RiderView>();
        private UILabel headerLabel;
        private UIImage header;
        private UIImage footer;

        protected abstract int DefaultItemDisplayLimit { get; }

        protected override void Awake()
        {
            base.Awake();
            // The controller looks this view up with GetComponent in its own Awake, so both live
            // on the same GameObject.
            Controller = this.AddComponent<NearbyRidersController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            Width = width;
            // Clips rows whose positions fall outside the panel while they slide in or out.
            MaskChildren = true;

            header = UIRect.Create<UIImage>(transform);
            header.Size = new Vector2(width, headerHeight);
            header.Color = Colors.Black;

            headerLabel = Factories.LabelFactory.Create(header.transform, "Nearby you", 16, FontTypeFace.Proportional);
            headerLabel.Color = Colors.White;

            footer = UIRect.Create<UIImage>(transform);
            footer.Size = new Vector2(width, footerHeight);
            footer.Color = Colors.Black50;
        }

        public void AddOrUpdateRider(int id, int order, string avatarUrl, Color riderColor, string riderName, double distanceDifference, double powerValue, bool mainRider)
        {
            RiderView rider;
            if (addedRiders.ContainsKey(id))
            {
                rider = addedRiders[id];
            }
            else
            {
                rider = UIRect.Create<RiderView>(transform);
                // Avatar, colour and name are set only when the row is created; later calls do not
                // change them.
                rider.SetRiderItems(avatarUrl, riderColor, riderName);

                addedRiders.Add(id, rider);
            }

            // Rows more than one step outside the window are switched off, while order -1 and
            // orders up to DisplayLimit + 1 stay active so they can animate across the edge.
            if (order < -1 || order > Controller.DisplayLimit + 1)
            {
                rider.Active = false;
                NeedsLayoutChildren = true;
                return;
            }

            rider.Active = true;

            if (mainRider)
            {
                // The last sibling draws on top, so the main rider's row covers any row
                // overlapping it during animation.
                rider.SetAsLastSibling();
            }

            rider.UpdateOrder(order);

            // With the 0.5 s tolerance, a row updated every frame refreshes its text about twice
            // per second.
            if (Clock.SecondsSince(rider.UpdateValuesTimestamp) > UpdateValuesThrottleTolerance)
            {
                rider.UpdateValues(distanceDifference, powerValue, Controller.UnitSystem, Controller.PowerUnit, mainRider);
            }

            NeedsLayoutChildren = true;
        }

        public void RemoveRider(int id)
        {
            if (addedRiders.ContainsKey(id))
            {
                Destroy(addedRiders[id].gameObject);
                addedRiders.Remove(id);
            }
        }

        public void Hide()
        {
            Active = false;
        }

        public void Show()
        {
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            IEnumerable<int> orders = addedRiders.Keys;
            // Counts every tracked row, including inactive ones, capped at DisplayLimit.
            int height = Mathf.Min(Controller.DisplayLimit, orders.Count()) * itemHeight;
            Height = headerHeight + footerHeight + height;

            headerLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            Vector2 headerPosition = new Vector2(header.Position.x, header.Position.y + headerHeight);

            RiderView[] riders = addedRiders.Values.ToArray();
            for (int i = 0; i < riders.Length; i++)
            {
                float order = riders[i].order;
                if (order < -1 || order > Controller.DisplayLimit + 1)
                {
                    continue;
                }

                // Rows past the last visible slot shrink vertically as they move on: with limit
                // 10, order 9.5 gives scale 0.5, and order 10 or more gives 0.
                if (order > Controller.DisplayLimit - 1)
                {
                    riders[i].Position = headerPosition + new Vector2(0, itemHeight * order);
                    riders[i].Scale = new Vector3(1, Mathf.Max(1 - (order - Controller.DisplayLimit + 1), 0), 1);
                }
                else if (order >= 0)
                {
                    riders[i].Position = headerPosition + new Vector2(0, itemHeight * order);
                    riders[i].Scale = Vector3.one;
                }
                else
                {
                    // Rows above the window are pinned to the first slot and shrink with their
                    // order: -0.3 gives scale 0.7, and -1 gives 0.
                    riders[i].Position = headerPosition + new Vector2(0, 0);
                    riders[i].Scale = new Vector3(1, Mathf.Max(order + 1, 0), 1);
                }
            }

            // The footer sits just past the rows' total height.
            footer.Position = new Vector2(0, headerPosition.y + height);
        }

        /// <summary>
        /// Number of rows shown for a UI scale; the controller exposes it as DisplayLimit.
        /// </summary>
        public abstract int GetItemDisplayLimit(float globalScale);
    }
}
