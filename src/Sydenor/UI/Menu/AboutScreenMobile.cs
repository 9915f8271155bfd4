/*
 * Mobile About screen: uses the mobile title view and moves the panel so it sits directly below
 * that title.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
namespace Sydenor.UI.Menu
{
    public class AboutScreenMobile : AboutScreenBase
    {
        #region UIComponent
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }      

        protected override void LayoutChildren()
        {
            base.LayoutChildren();         

            // Runs after base.LayoutChildren, so this placement overrides the base centred one;
            // the panel's offset equals the title's current height.
            background.Layout(0.5f, 0, 0.5f, 0, 0, title.GetHeight(), 0, 0);

        }
        #endregion
    }
}
