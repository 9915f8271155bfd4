/*
 * Desktop variant of the Apple TV screen that differs only in using the desktop upload-status
 * panel.
 */
using Sydenor.Backend.Activity;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenDekstop : ActivityDetailScreenAppleTv
    {
        protected override ActivityImportStateViewBase CreateImportStateView()
        {
            return Create<ActivityImportStateViewDesktop>();
        }
    }
}
