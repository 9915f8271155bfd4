/*
 * Desktop About screen: uses the desktop title view and keeps the base layout unchanged.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
namespace Sydenor.UI.Menu
{
    public class AboutScreenDesktop : AboutScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }
    }
}
