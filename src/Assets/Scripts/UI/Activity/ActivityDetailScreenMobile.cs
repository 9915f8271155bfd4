/*
 * Mobile activity detail screen built on the mobile views. It has no separate upload-status panel:
 * import state is forwarded to the mobile info view. The zones and rating views sit 20 units to
 * the right of the info view.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenMobile : ActivityDetailScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewMobile>();
        }

        protected override ActivityInfoViewBase CreateActivityInfoView()
        {
            return Create<ActivityInfoViewMobile>();
        }

        protected override ActivityRouteViewBase CreateRouteView()
        {
            return Create<ActivityRouteViewMobile>();
        }

        protected override ActivityZonesViewBase CreateZonesView()
        {
            return Create<ActivityZonesViewMobile>();
        }

        protected override ActivityRatingViewBase CreateRatingView()
        {
            return Create<ActivityRatingViewMobile>();
        }

        /// <summary>
        /// Casts activityInfo to the mobile info view, which CreateActivityInfoView returns in this
        /// class.
        /// </summary>
        public override void SetImportState(ActivityImportState state, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            (activityInfo as ActivityInfoViewMobile).SetImportState(state, activityId, showTrainingDiaryAction, reuploadAction);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The zones view is centred vertically on the info view, while the rating view is
            // aligned to its bottom edge.
            activityZones.CenterY = activityInfo.CenterY;
            activityZones.Left = activityInfo.Right + 20;

            ratingView.Bottom = activityInfo.Bottom;
            ratingView.Left = activityInfo.Right + 20;
        }
    }
}
