/*
 * Shows routes as a scrolling grid, acting as its own data source with one section of rows, each
 * row holding columnCount tiles. UpdateView copies the routes and reloads. GetSectionCount
 * refreshes the column count on each reload, and LayoutChildren reloads when a width change alters
 * it. GetItem reuses recycled rows, resizes each one to the current column count and fills or
 * hides its tiles. Subclasses supply the tile type and may change the tile size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public abstract class RoutesListViewBase : UIListView, IListViewDataSource
    {
        private const string ItemRecycleId = "RecycleId";
        protected const int HorizontalSpace = 24;
        protected const int VerticalSpace = 24;
        private List<RouteInfoData> routes;

        /// <summary>
        /// Virtual so subclasses can change the tile size; width also drives the column count.
        /// </summary>
        public virtual int RouteViewWidth => 284;
        public virtual int RouteViewHeight => 188;
        public RoutesListViewController Controller { get; private set; }
        public Action<int> RouteSelected { get; set; }
        public UnitSystem UnitSystem { get; set; }

        /// <summary>
        /// Column count from the last reload, compared in LayoutChildren to detect a width change
        /// that needs a reload.
        /// </summary>
        private int columnCount;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<RoutesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            UnitSystem = UnitSystem.Metric;
            DataSource = this;
            columnCount = GetColumnCount();
            ListViewFactory.SetStyle(this);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Reloads only when the column count changes. With 284-wide tiles, growing from 600 to
            // 900 wide takes it from 2 to 3 columns.
            if (columnCount != GetColumnCount())
            {
                ReloadData();
            }
        }

        public void UpdateView(IEnumerable<RouteInfoData> routes)
        {
            // The copy means later changes to the caller's sequence do not affect the list, and
            // null leaves it with zero rows.
            this.routes = routes != null ? new List<RouteInfoData>(routes) : null;
            ReloadData();
        }

        public int GetSectionCount(UIListView listView)
        {
            // Refreshed whenever the list asks for sections, so the cached value keeps pace with
            // the current width.
            columnCount = GetColumnCount();
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (routes == null)
            {
                return 0;
            }

            // Rounds up so a partial last row still shows, so 7 routes in 3 columns gives 3 rows.
            return (int) Math.Ceiling(routes.Count / (float) columnCount);
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var listItem = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;

            if (listItem == null)
            {
                listItem = UIRect.Create<RouteViewsListViewItem>();
                listItem.RecycleId = ItemRecycleId;
                listItem.AutoDestroy = true;
                listItem.Space = HorizontalSpace;
            }

            // A recycled row may have been built for another width, so tiles are added or
            // destroyed until its count matches columnCount.
            while (listItem.Count < columnCount)
            {
                var routeView = GetRouteView();
                routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
                listItem.Add(routeView);
                listItem.NeedsLayoutChildren = true;
            }

            while (listItem.Count > columnCount)
            {
                var routeView = listItem.GetLast();
                Destroy(routeView.gameObject);
                listItem.Remove(routeView);
                listItem.NeedsLayoutChildren = true;
            }

            // Row 2 with 3 columns covers indexes 6 to 8. With 7 routes, tile 6 is filled and the
            // tiles for 7 and 8 are hidden.
            for (var i = 0; i < columnCount; i++)
            {
                var itemIndex = row * columnCount + i;
                var routeView = listItem.Get(i);
                if (itemIndex < routes.Count)
                {
                    routeView.Hidden = false;
                    SetRouteViewData(routeView, routes[itemIndex]);
                }
                else
                {
                    routeView.Hidden = true;
                }
            }

            return listItem;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Each row's height includes the vertical gap below it.
            return RouteViewHeight + VerticalSpace;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public virtual int GetColumnCount()
        {
            // Counts how many tiles plus a 10-unit margin fit, with a minimum of 1, so 900 wide
            // gives 3 and 200 wide gives 1.
            return Mathf.Max((int) (Width / (RouteViewWidth + 10)), 1);
        }

        protected abstract RouteViewBase GetRouteView();

        private void SetRouteViewData(RouteViewBase routeView, RouteInfoData route)
        {
            // Recycled tiles keep old listeners, so they are cleared to stop a click from also
            // reporting a route shown earlier.
            routeView.OnClick.RemoveAllListeners();
            routeView.OnClick.AddListener(() =>
            {
                RouteSelected?.Invoke(route.Id);
            });

            routeView.SetName(route.Name);
            routeView.SetLength(route.Length, UnitSystem);
            routeView.SetAverageSlope(route.AvgSlope);
            routeView.SetMaxSlope(route.MaxSlope);
            routeView.SetProfile(route.Profile);
            routeView.SetBackground(route.VideoScreen);
            routeView.SetFlag(route.CountryCode);
            routeView.SetCertification(route.Certification);
            routeView.SetClimb(route.Upclimb, UnitSystem);

            var videoQuality = MaxVideoQuality(route);
            routeView.SetVideoQuality(videoQuality);

            routeView.SetRating(route.Rating);
            routeView.SetARFlag(route.IsAr);
        }

        /// <summary>
        /// Returns the highest quality among the route's videos, or 0 when it has no video.
        /// </summary>
        private static int MaxVideoQuality(RouteInfoData route)
        {
            if (!route.HasVideo)
            {
                return 0;
            }

            return route.Videos.Max(v => v.Quality);
        }
    }
}
