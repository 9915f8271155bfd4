/*
 * Mobile route card: the shared card at a height of 140 pixels.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewMobile : ActivityRouteViewBase
    {
        protected override int ViewHeight => 140;
    }
}
