/*
 * Desktop activity card that differs from the base only in its 391-unit height.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityInfoViewDesktop : ActivityInfoViewBase
    {
        protected override int ViewHeight => 391;
    }
}
