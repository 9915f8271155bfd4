/*
 * Desktop rating card, 186 high, placing title and info text at fixed offsets after the base
 * positions the rating control.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewDesktop : ActivityRatingViewBase
    {
        protected override int ViewHeight => 186;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.Layout(0f, 0f, 0f, 0f, 168f, 40f, 0f, 0f);
            infoTextLabel.Layout(0f, 0f, 0f, 0f, 169f, 76f, 0f, 0f);
        }
    }
}
