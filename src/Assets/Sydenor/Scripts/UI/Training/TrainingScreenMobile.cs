/*
 * Mobile training screen. It creates the mobile nearby-riders and statistics views and hides the
 * charts in statistics mode. In normal mode it drops the nearby-riders list at scales from 1.4,
 * and statistics become compact above 1.2. Each layout pass puts dialogs on top and shapes the
 * menu and pause buttons as 66 by 66 circles (corner radius 33) with fixed icon sizes.
 */
namespace Sydenor.UI.Training
{
    using System.Collections;
    using PeldaRia.UI;
    using NearbyRiders;
    using Statistics;
    using UnityEngine;

    public class TrainingScreenMobile : TrainingScreenBase
    {
        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewMobile>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewMobile>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // layout again in the next frame, as a changed size of a component doesn't take place immediately
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            // Yielding null waits exactly one frame before laying out again.
            yield return null;
            LayoutChildren();
        }

        protected override void UpdateViewsVisibility()
        {
            if(Controller.ViewMode != TrainingViewMode.Statistics)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(true);
                Controller.NearbyRidersController.SetVisibility(Controller.UIScale < 1.4f);
            }else
            {
                Controller.AltitudeChartController.SetVisibility(false);
                Controller.DetailAltitudeChartController.SetVisibility(false);
                Controller.NearbyRidersController.SetVisibility(false);

                // Compact starts strictly above 1.2, so 1.2 stays full size and 1.3 is compact.
                Controller.StatisticsController.SetSize(Controller.UIScale > 1.2f);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            dialogsView.SetAsLastSibling();

            menuButton.Size = new Vector2(66, 66);
            menuButton.SetCornerRadius(menuButton.Width / 2);
            menuButton.Image.Size = new Vector2(30, 24);

            pauseButton.Size = new Vector2(66, 66);
            pauseButton.SetCornerRadius(pauseButton.Width / 2);
            pauseButton.Image.Size = new Vector2(24, 27);
        }
    }
}
