/*
 * Apple TV upload-status panel that keeps the base state handling and only re-lays out after each
 * Set, so its action button is shown only for the error state.
 */
using Sydenor.Backend.Activity;
using System;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateViewAppleTv : ActivityImportStateViewBase
    {
        public override void Set(ActivityImportState importState, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            base.Set(importState, activityId, showTrainingDiaryAction, reuploadAction);

            LayoutChildren();
        }
    }
}
