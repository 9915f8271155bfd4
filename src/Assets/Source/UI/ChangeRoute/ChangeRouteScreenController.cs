/*
 * Mediates between the route screen and its category and route list controllers, forwarding each
 * user action and recording a matching analytics event. The screen assigns CategoriesController
 * and RouteListController during its Initialize, and the selected category and every load call go
 * through them. SelectRoute publishes a RouteSelectedMessage, sends analytics and closes the
 * screen it looked up in Start.
 */
using Caliburn.Micro;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Messages;
using Sydenor.Backend.Analytics;

namespace Sydenor.UI.ChangeRoute
{
    public class ChangeRouteScreenController : BaseScreenController
    {
        public ChangeRouteScreenAnalytics Analytics { get; private set; } = new ChangeRouteScreenAnalytics();
        public Categories.CategoriesViewController CategoriesController { get; set; }
        public RoutesListViewController RouteListController { get; set; }
        public int SelectedCategoryId => CategoriesController.SelectedCategoryId;

        private ChangeRouteScreenBase screen;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("route_selection");
        }

        protected override void Start()
        {
            base.Start();

            // Looked up in Start; SelectRoute closes this screen.
            screen = GetScreen<ChangeRouteScreenBase>();
        }

        /// <summary>
        /// Selects the first category, then loads routes for it.
        /// </summary>
        public void SelectFirstCategory()
        {
            CategoriesController.SelectFirstCategory();
            LoadRoutes();
        }

        public void LoadRoutes()
        {
            LoadRoutes(SelectedCategoryId);
        }

        public void LoadRoutes(int categoryId)
        {
            RouteListController.LoadRoutes(categoryId);
            Analytics.Category(categoryId);
        }

        public void ClearRoutes()
        {
            // -1 is the category id used to empty the list, the same value the screen treats as no
            // selection.
            RouteListController.LoadRoutes(-1);
            Analytics.ClearRoutes();
        }

        public void SearchRoutes(string text)
        {
            RouteListController.SearchRoutes(text);
            Analytics.SearchRoutesClick();
        }

        public void ChangeRouteOrder(RouteOrder order)
        {
            RouteListController.ChangeRouteOrder(order);
            Analytics.OrderClick();
        }

        public void ChangeRouteOrderType(RouteOrderType orderType)
        {
            RouteListController.ChangeRouteOrderType(orderType);
            Analytics.OrderClick();
            // An order-type change logs both a generic order click and the chosen type.
            Analytics.OrderType(orderType);
        }

        public void SelectRoute(int routeId)
        {
            // Publishes the selected route first, then sends analytics, then closes the screen.
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId));
            Analytics.Send();
            screen.Close();
        }
    }
}
