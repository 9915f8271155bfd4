/*
 * Holds the routes shown in the route picker and pushes them, sorted, to the RoutesListViewBase
 * component on the same object. Routes come from a category lookup, from a name search, or from a
 * RoutesInfoRefreshedMessage for the current category, and every path ends in UpdateView.
 * UpdateView sorts by the selected field and direction. categoryId also serves as the mode: -1
 * means no category is selected, which is the state during a search. Awake fetches the view and
 * user that Start then uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RoutesListViewController : ViewController, IHandle<RoutesInfoRefreshedMessage>
    {
        private IRouteManager routeManager;
        private UserData user;
        private RoutesListViewBase view;

        /// <summary>
        /// -1 marks no category and search mode, and Handle compares incoming messages against this
        /// value.
        /// </summary>
        private int categoryId = -1;

        private RouteOrderType routeOrderType;
        private RouteOrder routeOrder;
        private string searchKey;
        private Task<IReadOnlyList<RouteInfoData>> searchTask;

        private IReadOnlyList<RouteInfoData> routes;

        protected override void Awake()
        {
            base.Awake();

            SubscribeEvents();

            view = GetComponent<RoutesListViewBase>();
            routeManager = IoC.Get<IRouteManager>();
            user = IoC.Get<IUserManager>().GetUser();
        }

        protected override void Start()
        {
            base.Start();

            view.UnitSystem = user.UnitSystem;
            UpdateView();
        }

        public void ChangeRouteOrder(RouteOrder order)
        {
            // Selecting the current order again returns early, so there is no re-sort or view
            // refresh.
            if (routeOrder == order)
                return;

            routeOrder = order;
            UpdateView();
        }

        public void ChangeRouteOrderType(RouteOrderType orderType)
        {
            if (routeOrderType == orderType)
                return;

            routeOrderType = orderType;
            UpdateView();
        }

        /// <summary>
        /// Passing -1 clears the list: the view gets null instead of a category lookup.
        /// </summary>
        public void LoadRoutes(int categoryId)
        {
            this.categoryId = categoryId;
            if (categoryId != -1)
            {
                LoadRoutes(routeManager.GetRoutesInfo(categoryId));
            }
            else
            {
                LoadRoutes(null);
            }
        }

        private void LoadRoutes(IReadOnlyList<RouteInfoData> routes)
        {
            this.routes = routes;
            UpdateView();
        }

        public void SearchRoutes(string routeName)
        {
            SearchRoutesAsync(routeName);
        }

        private async Task SearchRoutesAsync(string routeName)
        {
            // Names shorter than 3 characters are ignored and leave the current list untouched.
            if (routeName == null || routeName.Length < 3)
                return;

            searchKey = routeName;
            categoryId = -1;

            // While a search is running, a newer call only records its name in searchKey. When the
            // running search finishes, the check after the await starts one more search with the
            // latest key, so rapid typing leads to at most one search in flight.
            if (searchTask == null || searchTask.IsCompleted)
            {
                searchTask = routeManager.SearchRoutes(new RouteSearchFilter
                {
                    Name = routeName,
                });

                var result = await searchTask;
                // If a category was loaded while awaiting, categoryId is no longer -1 and the
                // search result is discarded.
                if (categoryId != -1)
                    return;

                routes = result;
                // The await may resume off the UI thread, so the view update is marshalled back
                // through Caliburn's Execute.OnUIThread.
                Execute.OnUIThread(UpdateView);

                if (!routeName.Equals(searchKey))
                {
                    SearchRoutes(searchKey);
                }
            }
        }

        public void Handle(RoutesInfoRefreshedMessage message)
        {
            // Refreshes for any other category are ignored, so only the list on screen is
            // replaced.
            if (categoryId != message.CategoryId)
                return;

            LoadRoutes(message.RoutesInfo);
        }

        private void UpdateView()
        {
            if (view.IsDestroyed())
                return;

            if (routes != null)
            {
                // The sorted copy replaces routes, so later updates sort the already-ordered list
                // again.
                routes = Sort(routes).ToList();
            }

            view.UpdateView(routes);
        }

        private IEnumerable<RouteInfoData> Sort(IEnumerable<RouteInfoData> routes)
        {
            switch (routeOrderType)
            {
                case RouteOrderType.Name:
                    // Every order type sorts ascending unless Descending is selected, and an
                    // unrecognised type returns the sequence unchanged.
                    return routeOrder == RouteOrder.Descending ? routes.OrderByDescending(r => r.Name) : routes.OrderBy(r => r.Name);
                case RouteOrderType.Distance:
                    return routeOrder == RouteOrder.Descending ? routes.OrderByDescending(r => r.Length) : routes.OrderBy(r => r.Length);
                case RouteOrderType.Rating:
                    return routeOrder == RouteOrder.Descending ? routes.OrderByDescending(r => r.Rating) : routes.OrderBy(r => r.Rating);
                case RouteOrderType.AverageGrade:
                    return routeOrder == RouteOrder.Descending ? routes.OrderByDescending(r => r.AvgSlope) : routes.OrderBy(r => r.AvgSlope);
                case RouteOrderType.MaxGrade:
                    return routeOrder == RouteOrder.Descending ? routes.OrderByDescending(r => r.MaxSlope) : routes.OrderBy(r => r.MaxSlope);
            }

            return routes;
        }
    }
}
