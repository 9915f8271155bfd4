/*
 * Carries a selected route's id, set once by the constructor.
 */
namespace Sydenor.UI.Messages
{
    public class RouteSelectedMessage
    {
        public int RouteId { get; private set; }
        public RouteSelectedMessage(int routeId)
        {
            RouteId = routeId;
        }
    }
}
