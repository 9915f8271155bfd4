/*
 * Builds a route-picking screen with a title bar holding a search toggle and close button, a
 * category strip that shares its slot with a search bar, a row of sort buttons, and a grid of
 * route tiles whose list type comes from a subclass. Initialize creates these views and wires
 * their callbacks to a ChangeRouteScreenController, handing it the category and route list
 * controllers so user actions flow through it into the lists. UpdateNavigation rebuilds a
 * directional focus graph from whatever is visible, and runs again whenever visible items,
 * category data or the search state change. When focus moves, OnSelectedGameObjectChanged scrolls
 * the enclosing scroll view so the focused element stays in view.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.ChangeRoute.Categories;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Sydenor.UI.ChangeRoute
{
    public abstract class ChangeRouteScreenBase : ScreenWithBackground
    {
        /// <summary>
        /// Loaded at creation and again when the image sprite is set, so both the button and its
        /// image show the same icon.
        /// </summary>
        private const string SearchButtonIconPath = "Images/Icons/search";
        private ChangeRouteScreenController controller;
        private UIButton searchButton;
        private TitleViewBase titleView;
        private CategoriesView categoriesView;
        private SearchView searchView;
        private FilterView filterView;
        private RoutesListViewBase routeListView;
        private UINavigation navigation;

        protected abstract RoutesListViewBase GetRouteListView();

        protected override void Awake()
        {
            base.Awake();
            // Added in Awake because Initialize passes controller methods as callbacks, and that
            // needs a non-null controller.
            controller = AddComponent<ChangeRouteScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            // Rebuilds the focus graph again at start so it matches the items visible at that
            // point.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            searchButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(SearchButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            searchButton.name = "searchButton";
            searchButton.AddComponent<MouseOverPointer>();
            searchButton.Size = new Vector2(48, 48);
            searchButton.Image.Size = new Vector2(34, 34);
            searchButton.Image.Sprite = Resources.Load<Sprite>(SearchButtonIconPath);
            searchButton.BackgroundColor = Colors.Clear;
            // The same handler serves the button and the search bar's cancel, so either one flips
            // the search state.
            searchButton.OnClick.AddListener(ToggleSearch);

            titleView = UIRect.Create<TitleViewDesktop>(transform, "titleView");
            titleView.SetTitle(I18n.Route.Get("changeRouteTitle"));
            titleView.AddLeftSideContent(searchButton);
            // Analytics are sent before closing, the same order SelectRoute uses.
            titleView.CloseButtonAction = () =>
            {
                controller.Analytics.Send();
                Close();
            };

            categoriesView = UIRect.Create<CategoriesView>(transform, "categoriesView");
            categoriesView.CategorySelected = OnCategorySelected;
            // Only visible items become navigation nodes, so scrolling or a data change must
            // rebuild the graph.
            categoriesView.ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            categoriesView.DataChanged = UpdateNavigation;

            searchView = UIRect.Create<SearchView>(transform, "searchView");
            searchView.ValueChanged = controller.SearchRoutes;
            searchView.CancelClicked = ToggleSearch;
            searchView.Hidden = true;

            filterView = UIRect.Create<FilterView>(transform, "filterView");
            filterView.OrderAction = controller.ChangeRouteOrder;
            filterView.OrderTypeAction = controller.ChangeRouteOrderType;

            routeListView = GetRouteListView();
            // Built-in selection is off; a tile click reaches the controller through RouteSelected
            // with the route id instead.
            routeListView.AllowsSelection = false;
            routeListView.RouteSelected = controller.SelectRoute;
            routeListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            // Hands the child controllers over so the screen controller's load, search and order
            // calls have targets.
            controller.CategoriesController = categoriesView.Controller;
            controller.RouteListController = routeListView.Controller;

            navigation = AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
            // Each focus change scrolls the focused element into view.
            navigation.FocusChanged = OnSelectedGameObjectChanged;
            UpdateNavigation();
        }

        /// <summary>
        /// An id of -1 makes the controller select the first category, which also loads routes. Any
        /// other id reloads routes for the controller's current selection; the argument itself is
        /// not passed on.
        /// </summary>
        protected virtual void OnCategorySelected(int categoryId)
        {
            if (categoryId == -1)
            {
                controller.SelectFirstCategory();
            }
            else
            {
                controller.LoadRoutes();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Leaves a 55-unit margin on each side, so a 1280-wide screen gives 1170-wide content.
            float width = Width - 110;

            categoriesView.Size = new Vector2(width, titleView.Height);
            categoriesView.Top = titleView.Bottom;
            categoriesView.CenterX = 0.5f * Width;

            // Same rectangle as the categories strip; ToggleSearch keeps only one of the two
            // active.
            searchView.Size = new Vector2(width, titleView.Height);
            searchView.Top = titleView.Bottom;
            searchView.CenterX = 0.5f * Width;

            filterView.Size = new Vector2(width, 44);
            filterView.Top = categoriesView.Bottom + VerticalSpace;
            filterView.CenterX = 0.5f * Width;

            // Fills down to the bottom, keeping one gap above the list and one below. With Height
            // 720, filter bottom 200 and gap 36, the list spans 236 to 684, so it is 448 tall.
            float routesHeight = Height - filterView.Bottom - 2 * VerticalSpace;
            routeListView.Size = new Vector2(width, routesHeight);
            routeListView.Top = filterView.Bottom + VerticalSpace;
            routeListView.CenterX = 0.5f * Width;
        }

        /// <summary>
        /// isActive holds the state before the toggle. Closing search makes the icon white, brings
        /// categories back and reloads the selected category. Opening it makes the icon yellow,
        /// focuses the input, empties the list and reruns any text left in the field.
        /// </summary>
        private void ToggleSearch()
        {
            var isActive = searchView.Active;
            searchButton.Image.Color = isActive ? Colors.White : Colors.Yellow;
            searchView.Active = !isActive;
            categoriesView.Active = isActive;

            if (isActive)
            {
                controller.LoadRoutes();
            }
            else
            {
                searchView.InputField.ActivateInputField();
                controller.ClearRoutes();
                controller.SearchRoutes(searchView.Text);
            }

            UpdateNavigation();
        }

        /// <summary>
        /// Gap between the stacked sections; the mobile screen overrides it.
        /// </summary>
        protected virtual int VerticalSpace => 36;

        /// <summary>
        /// Each call clears the graph and rebuilds every node. Set takes neighbours in the order
        /// left, up, right, down, and null means no move in that direction.
        /// </summary>
        protected void UpdateNavigation()
        {
            navigation.Clear();

            var close = navigation.Add(titleView.CloseButton.ButtonComponent);
            var search = navigation.Add(searchButton.ButtonComponent);

            var alphabetic = navigation.Add(filterView.AlphabeticalButton.ButtonComponent);
            var distance = navigation.Add(filterView.DistanceButton.ButtonComponent);
            var rating = navigation.Add(filterView.RatingButton.ButtonComponent);
            var avgGradient = navigation.Add(filterView.AvgGradeButton.ButtonComponent);
            var maxGradient = navigation.Add(filterView.MaxGradeButton.ButtonComponent);
            var ascending = navigation.Add(filterView.SortAscendingButton.ButtonComponent);
            var descending = navigation.Add(filterView.SortDescendingButton.ButtonComponent);

            // The input and cancel nodes exist only while search is active; otherwise they stay
            // null and the links below fall back to category nodes.
            var input = searchView.Active ? navigation.Add(searchView.InputField.InputFieldComponent) : null;
            var cancel = searchView.Active ? navigation.Add(searchView.CancelButton.ButtonComponent) : null;

            var categories = new List<UINavigation.Node>();
            foreach (CategoryListViewItem item in categoriesView.ListView.VisibleItems)
            {
                categories.Add(navigation.Add(item.CategoryView.ButtonComponent));
            }

            var routes = new List<UINavigation.Node>();
            foreach (RouteViewsListViewItem item in routeListView.VisibleItems)
            {
                for (var i = 0; i < item.Count; i++)
                {
                    var routeView = item.Get(i);
                    // Hidden padding tiles in a partly filled last row are skipped, so routes
                    // holds only real tiles in row-major order.
                    if (!routeView.Hidden)
                    {
                        routes.Add(navigation.Add(routeView.ButtonComponent));
                    }
                }
            }

            var firstCategory = categories.FirstOrDefault();
            var lastCategory = categories.LastOrDefault();
            var firstRoute = routes.FirstOrDefault();
            var lastRoute = routes.LastOrDefault();

            // Down from close goes to the cancel button while searching, otherwise to the last
            // visible category.
            close.Set(search, null, null, searchView.Active ? cancel : lastCategory);

            search.Set(null, null, close, searchView.Active ? input : firstCategory);
            // Links the search input and cancel only while they exist.
            if (input) { input.Set(null, search, cancel, alphabetic); cancel.Set(input, close, null, descending); }
            alphabetic.Set(null, searchView.Active ? input : firstCategory, distance, firstRoute);
            distance.Set(alphabetic, searchView.Active ? input : firstCategory, rating, firstRoute);
            rating.Set(distance, searchView.Active ? input : firstCategory, avgGradient, firstRoute);
            avgGradient.Set(rating, searchView.Active ? input : firstCategory, maxGradient, firstRoute);
            maxGradient.Set(avgGradient, searchView.Active ? input : firstCategory, ascending, firstRoute);
            ascending.Set(maxGradient, searchView.Active ? cancel : lastCategory, descending, firstRoute);
            descending.Set(ascending, searchView.Active ? cancel : lastCategory, null, firstRoute);

            // Categories form a horizontal chain: up goes to close, down goes to the first sort
            // button.
            for (var i = 0; i < categories.Count; i++)
            {
                var previous = i > 0 ? categories[i - 1] : null;
                var next = i < categories.Count - 1 ? categories[i + 1] : null;
                categories[i].Set(previous, close, next, alphabetic);
            }

            var columns = routeListView.GetColumnCount();
            var rows = routeListView.VisibleItems.Length;
            // x is the row and y the column. With 3 columns, 7 tiles and 3 rows, tile 4 links left
            // to 3, right to 5, up to 1 and down to 7, which does not exist, so it falls back to
            // lastRoute (6). Tile 6 is on the last row, so its down is null. The top row goes up
            // to the alphabetical sort button.
            for (var i = 0; i < routes.Count; i++)
            {
                var x = i / columns;
                var y = i % columns;

                var left = y > 0 ? routes[i - 1] : null;
                var right = y < columns - 1 && i + 1 < routes.Count? routes[i + 1] : null;
                var up = x > 0 ? routes[i - columns] : alphabetic;
                var down = x < rows - 1 ? (i + columns < routes.Count) ? routes[i + columns] : lastRoute : null;
                routes[i].Set(left, up, right, down);
            }

            // Focus starts on the close button.
            navigation.Default = close;
            navigation.UpdateTopology();
        }

        private void OnSelectedGameObjectChanged()
        {
            var uirect = navigation.Selected.Rect;
            var scrollView = uirect?.GetComponentInParent<UIScrollView>();
            if (scrollView != null)
            {
                // Scrolls to the whole list item that holds the element, or to the element itself
                // when it is not in one, padded by one unit on each side.
                var rect = uirect.GetComponentInParent<UIListViewItem>() ?? uirect;
                if (rect.TryGetPositionInParent(scrollView.Content, out var position))
                {
                    var itemRect = new Rect(position + new Vector2(-1, -1), rect.Size + new Vector2(2, 2));
                    scrollView.ScrollTo(itemRect, false);
                }
            }
        }
    }
}
