/*
 * Desktop route card: the shared card at a height of 187 pixels.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewDesktop : ActivityRouteViewBase
    {
        protected override int ViewHeight => 187;
    }
}
