/*
 * Exposes the main action button of a dashboard content view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard
{
    public interface IDashboardContentView
    {
        UIButton GetMainActionButton();
    }
}
