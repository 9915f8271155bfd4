/*
 * Mobile rating card, 140 high, using the desktop offsets for title and info text but with the
 * second offset 25 smaller.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewMobile : ActivityRatingViewBase
    {
        protected override int ViewHeight => 140;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.Layout(0f, 0f, 0f, 0f, 168f, 15f, 0f, 0f);
            infoTextLabel.Layout(0f, 0f, 0f, 0f, 169f, 51f, 0f, 0f);
        }
    }
}
