/*
 * Collects route-screen use in the shared record dictionary. Button presses become counters, while
 * the chosen category and sort order keep only their last value. All of it goes out as one
 * "ChangeRouteScreen" event when the base Send runs.
 */
using System.Collections.Generic;
using Sydenor.UI.ChangeRoute.Routes;

namespace Sydenor.Backend.Analytics
{
    public class ChangeRouteScreenAnalytics : ScreenAnalytics
    {
        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }

        public void Category(int categoryId)
        {
            // A category click both counts the click and overwrites the stored id, so the event
            // carries how many clicks there were and only the last category chosen.
            ClickCounter("CategoryClick");
            AddOrOverwrite("Category", categoryId);
        }
        
        public void ClearRoutes()
        {
            ClickCounter("ClearRoutes");
        }
        
        public void OrderClick()
        {
            ClickCounter("OrderClick");
        }

        public void OrderType(RouteOrderType orderType)
        {
            AddOrOverwrite("OrderType", orderType);
        }
        
        public void SearchRoutesClick()
        {
            ClickCounter("SearchRoutesClick");
        }
        
        protected override string GetScreenName()
        {
            return "ChangeRouteScreen";
        }
    }
}
