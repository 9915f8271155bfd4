/*
 * Keeps the virtual partner selection state for one route and exchanges it with the route manager.
 * Filter changes and paging call LoadVirtualPartners, which requests a page of partners sorted by
 * name or duration, marks those already chosen and fills both lists. Clicks on either list move
 * partners between the lists and save the chosen list at once. The opener must set SelectedRouteId
 * and RouteDashboardController. Closing saves once more and asks the dashboard to refresh its
 * counts.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersScreenController : Common.Screens.BaseScreenController
    {
        /// <summary>
        /// This is the page size for requests, so page n starts at offset n times this value.
        /// </summary>
        private const int VirtualPartnersRequestLimit = 100;

        private VirtualPartnersListViewController availablePartnersController;
        private VirtualPartnersListViewController selectedPartnersController;

        private VirtualPartnersScreenBase view;

        private VirtualPartnerOrderType orderType = VirtualPartnerOrderType.Time;
        private VirtualPartnerOrder order;
        /// <summary>
        /// The search term is remembered so that order changes and paging keep the current search.
        /// </summary>
        private string searchUserName = string.Empty;

        private IRouteManager routeManager;

        public RouteDashboardViewController RouteDashboardController { get; set; }

        public int SelectedRouteId { get; set; }
        /// <summary>
        /// The setter wires the available list to show selection marks, to request further pages
        /// through LoadVirtualPartners, and to toggle a partner on click.
        /// </summary>
        public VirtualPartnersListViewController AvailableVirtualPartnersController
        {
            get
            {
                return availablePartnersController;
            }

            set
            {
                availablePartnersController = value;
                availablePartnersController.IndicateSelected = true;
                availablePartnersController.UpdatedList = true;
                availablePartnersController.LoadPageAction = LoadVirtualPartners;
                availablePartnersController.VirtualPartnerSelectionChanged = AvailablePartnersItemClicked;
            }
        }

        /// <summary>
        /// The setter wires the chosen list to show no selection marks and to remove a partner
        /// whenever it is clicked.
        /// </summary>
        public VirtualPartnersListViewController SelectedVirtualPartnersController
        {
            get
            {
                return selectedPartnersController;
            }
            set
            {
                selectedPartnersController = value;
                selectedPartnersController.IndicateSelected = false;
                selectedPartnersController.VirtualPartnerSelectionChanged = SelectedPartnersItemClicked;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("parters_selection");

            routeManager = IoC.Get<IRouteManager>();

            view = GetComponent<VirtualPartnersScreenBase>();
        }

        /// <summary>
        /// Chooses between select and deselect from the item's current Selected flag.
        /// </summary>
        public void AvailablePartnersItemClicked(VirtualPartnerData vp)
        {
            if (vp.Selected)
            {
                DeselectVirtualPartner(vp);
            }
            else
            {
                SelectVirtualPartner(vp);
            }
        }

        public void SelectedPartnersItemClicked(VirtualPartnerData vp)
        {
            DeselectVirtualPartner(vp);
        }

        /// <summary>
        /// Both lists are updated first, and then the chosen list's whole Data is saved for the
        /// route, so stored state matches the right-hand list after each click.
        /// </summary>
        private void DeselectVirtualPartner(VirtualPartnerData vp)
        {
            selectedPartnersController.RemoveItem(vp);

            availablePartnersController.SetItemSelected(vp, false);

            routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
        }

        private void SelectVirtualPartner(VirtualPartnerData vp)
        {
            selectedPartnersController.AddItem(vp);

            availablePartnersController.SetItemSelected(vp, true);

            routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
        }

        /// <summary>
        /// Stores the term for later order changes and paging, then reloads from page 0 as a new
        /// search.
        /// </summary>
        public void Search(string userName)
        {
            searchUserName = userName;
            LoadVirtualPartners(0, true, userName);
        }

        public void SetOrderType(VirtualPartnerOrderType orderType)
        {
            this.orderType = orderType;

            LoadVirtualPartners(0, true, searchUserName);
        }

        public void SetOrder(VirtualPartnerOrder order)
        {
            this.order = order;

            LoadVirtualPartners(0, true, searchUserName);
        }

        /// <summary>
        /// Saves the chosen partners again and refreshes the dashboard counts, so
        /// RouteDashboardController must be assigned before the screen closes.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();

            routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);

            RouteDashboardController.RefreshVirtualPartnersAndLiveRidersCount();
        }

        /// <summary>
        /// This is the paging entry point given to the available list, and it continues with the
        /// stored search term and without the new-search flag.
        /// </summary>
        private void LoadVirtualPartners(int page)
        {
            LoadVirtualPartners(page, false, searchUserName);
        }

        /// <summary>
        /// Requests a limit of 100 from offset page times 100, so page 2 asks for 100 partners
        /// starting at offset 200.
        /// </summary>
        public async void LoadVirtualPartners(int page, bool newSearch = false, string userName = null)
        {
            view.SetWaitingIndicator(true);


            var data = await routeManager.GetVirtualPartners(SelectedRouteId,
                new VirtualPartnerFilter
                {
                    UserName = userName,
                    SortUserName = GetNameOrder(),
                    SortDuration = GetTimeOrder(),
                }, VirtualPartnersRequestLimit, page * VirtualPartnersRequestLimit);

            // The screen may have been destroyed while the request was pending, and returning here
            // keeps the result away from released views.
            if (IsDestroyed)
            {
                return;
            }

            // A null response is treated as an empty page, so LastLoadedCount becomes 0.
            if (data == null)
            {
                data = new VirtualPartnerData[] { };
            }

            availablePartnersController.LastLoadedCount = data.Count;


            var selectedPartners = routeManager.LoadChosenVirtualPartners(SelectedRouteId);

            // Loaded items are marked by matching ActivityId against the stored choice, and the
            // stored partners are flagged and put in the right-hand list. When nothing is stored,
            // loaded items keep the Selected value they arrived with.
            if (selectedPartners != null && selectedPartners.Count > 0)
            {
                foreach (var vp in data)
                {
                    vp.Selected = selectedPartners.Any(sp => sp.ActivityId == vp.ActivityId);
                }

                foreach (var vp in selectedPartners)
                {
                    vp.Selected = true;
                }

                SelectedVirtualPartnersController.AddItems(selectedPartners, true);
            }

            // newSearch is passed through, so searches and order changes send true while paging
            // sends false.
            AvailableVirtualPartnersController.AddItems(data, newSearch);

            view.SetWaitingIndicator(false);
        }

        /// <summary>
        /// With order type Time, the name sort is null; with Name, the duration sort is null. In
        /// every other case the value is true for ascending and false otherwise.
        /// </summary>
        private bool? GetNameOrder()
        {
            if (orderType == VirtualPartnerOrderType.Time)
            {
                return null;
            }

            return order == VirtualPartnerOrder.Ascending;
        }

        private bool? GetTimeOrder()
        {
            if (orderType == VirtualPartnerOrderType.Name)
            {
                return null;
            }

            return order == VirtualPartnerOrder.Ascending;
        }
    }
}
