/*
 * Desktop upload-status panel that, in addition to the base error handling, turns the action
 * button into a training-diary link on success.
 */
using System;
using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateViewDesktop : ActivityImportStateViewBase
    {
        public override void Set(ActivityImportState importState, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            base.Set(importState, activityId, showTrainingDiaryAction, reuploadAction);

            if (importState == ActivityImportState.Success)
            {
                ActionButton.Hidden = false;
                ActionButton.Label.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                ActionButton.OnClick.RemoveAllListeners();
                // The activity id is captured here, so a click opens the diary for the id given to
                // this Set call.
                ActionButton.OnClick.AddListener(() => showTrainingDiaryAction?.Invoke(activityId));
            }

            // Re-laid out after the button text changes, so the label and button positions are
            // refreshed.
            LayoutChildren();
        }
    }
}
