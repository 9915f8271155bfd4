/*
 * Mobile variant of the desktop panel: it rounds and clips the background, moves the download
 * progress bar inside it and lays out a taller panel.
 */
using Sydenor.UI.Common.Dashboard;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewMobile : RouteDetailViewDesktop
    {
        protected override void Initialize()
        {
            base.Initialize();

            // Masking clips the background's children, including the re-parented progress bar, to
            // the 16-unit rounded corners.
            backgroundImageView.MaskChildren = true;
            backgroundImageView.SetCornerRadius(16f);
            videoDownloadProgressBar.Parent = backgroundImageView.transform;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Runs after the base layout, so these values override the desktop ones. The change
            // button keeps its anchor, but its last offset rises from 20 to 80.
            Height = 290;
            backgroundImageView.Height = 230;
            routeVideo.Layout(0, 1, 0, 1, 23, 0, 0, 78);
            ChangeButton.Layout(1, 1, 1, 1, 0, 0, 25, 80);
            // Places the bar flush with the bottom of the 230-high background: its Top is 230
            // minus the bar's own height.
            videoDownloadProgressBar.Top = backgroundImageView.Height - videoDownloadProgressBar.Height;
        }
    }
}
