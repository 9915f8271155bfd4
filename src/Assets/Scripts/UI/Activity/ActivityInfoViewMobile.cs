/*
 * Extends the activity card into a 476-high mobile layout with an import status area: a white
 * circle holding a status icon, a state label beside it, an info text line, a waiting indicator
 * and an action button. Initialize builds these after the base children and ends by entering the
 * importing state. SetImportState swaps the texts, icon and button handler for the given state,
 * then resizes the icon and relayouts. LayoutChildren runs the base layout and then positions the
 * status area relative to the circle.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    public class ActivityInfoViewMobile : ActivityInfoViewBase
    {
        private UILabel importStateInfoTextLabel;

        private UILabel importStateLabel;

        private UIView importStateImageBackground;

        private UIImage importStateImage;

        private UIWaitingIndicatorView waitingIndicator;

        protected override int ViewHeight => 476;

        /// <summary>
        /// Exposed with a private setter. Its click listeners are cleared and replaced whenever
        /// SetImportState enters Error or Success, so listeners added from outside are dropped at
        /// that point.
        /// </summary>
        public UIButton ActionButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            importStateInfoTextLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            importStateInfoTextLabel.Color = Colors.Black;
            importStateInfoTextLabel.Size = new Vector2(262f, 21f);
            importStateInfoTextLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            // Created hidden with empty text; only the Error and Success branches reveal it and
            // set its label.
            ActionButton = ButtonFactory.CreateBlack(base.transform, string.Empty, null, ButtonSize.Plain, ButtonStyle.Plain);
            ActionButton.Hidden = true;
            importStateImageBackground = UIRect.Create<UIView>(base.transform);
            importStateImageBackground.Size = new Vector2(44f, 44f);
            importStateImageBackground.BackgroundColor = Colors.White;
            importStateImageBackground.SetCornerRadius(22f);
            // The status icon has no sprite until the Error or Success branch assigns one. Its
            // size is set in SetImportState from whichever sprite is current.
            importStateImage = UIRect.Create<UIImage>(importStateImageBackground.transform);
            importStateLabel = LabelFactory.Create(base.transform, 19, Fonts.WorkSansBlack);
            importStateLabel.Color = Colors.Black;
            // The label height copies the circle's 44, so aligning CenterY in LayoutChildren lines
            // the two up.
            importStateLabel.Size = new Vector2(180f, importStateImageBackground.Height);
            importStateLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(base.transform);
            waitingIndicator.SetTarget(importStateImageBackground);
            // A new view starts in the importing state, showing the uploading texts and a running
            // indicator until a caller reports Error or Success.
            SetImportState(ActivityImportState.Importing);
        }

        /// <summary>
        /// activityId and both callbacks are used only by the Success and Error branches, whose
        /// click delegates capture them; a null callback makes the click do nothing. A state that
        /// matches no case changes no text and only resizes the icon and relayouts.
        /// </summary>
        public void SetImportState(ActivityImportState importState, int activityId = 0, Action<int> showTrainingDiaryAction = null, Action reuploadAction = null)
        {
            switch (importState)
            {
            // This branch leaves the button and icon as they were; right after Initialize, that
            // means the button is hidden and no sprite is set.
            case ActivityImportState.Importing:
                importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
                importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
                waitingIndicator.Show();
                break;
            case ActivityImportState.Error:
                importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-error");
                importStateImage.Color = Colors.Orange;
                importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
                importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
                ActionButton.Hidden = false;
                ActionButton.Label.Text = I18n.Other.Get("activityUploadAgain");
                ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
                // Clearing listeners before adding keeps exactly one handler, so switching states
                // or repeating a call never fires an earlier callback alongside the new one.
                ActionButton.OnClick.RemoveAllListeners();
                ActionButton.OnClick.AddListener(delegate
                {
                    if (reuploadAction != null)
                    {
                        reuploadAction();
                    }
                });
                waitingIndicator.Hide();
                break;
            case ActivityImportState.Success:
                importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-success");
                importStateImage.Color = Colors.Green;
                importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
                importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
                ActionButton.Hidden = false;
                ActionButton.Label.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
                ActionButton.OnClick.RemoveAllListeners();
                // The delegate captures this call's activityId. For example,
                // SetImportState(Success, 42, show) makes a click call show(42).
                ActionButton.OnClick.AddListener(delegate
                {
                    if (showTrainingDiaryAction != null)
                    {
                        showTrainingDiaryAction(activityId);
                    }
                });
                waitingIndicator.Hide();
                break;
            }
            // Runs for every state and halves the current sprite's native size; for example, a
            // 40x40 icon becomes 20x20.
            importStateImage.Size = importStateImage.NativeSize / 2f;
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            ActionButton.Layout(1f, 1f, 1f, 1f, 0f, 0f, 20f, 10f);
            importStateImageBackground.Layout(0f, 1f, 0f, 1f, 20f, 0f, 0f, 10f);
            importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            // These edges are read from the circle, so it must be laid out on the lines above
            // first. The state label sits 15 units right of the circle, and the info text's Bottom
            // is set 10 units from the circle's Top.
            importStateLabel.CenterY = importStateImageBackground.CenterY;
            importStateLabel.Left = importStateImageBackground.Right + 15f;
            importStateInfoTextLabel.Left = importStateImageBackground.Left;
            importStateInfoTextLabel.Bottom = importStateImageBackground.Top - 10f;
        }
    }
}
