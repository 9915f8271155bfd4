/*
 * Fixed-size 447 by 186 rounded panel that reports an activity's upload status. It shows a title,
 * an info line, a status icon inside a white circle with a waiting indicator over it, a state
 * label and an action button. Set changes the texts, icon and indicator for Importing, Error or
 * Success. The error state also reveals the button as "upload again", wired to the reupload
 * callback. Initialize ends by calling Set with Importing, so a new panel starts in the uploading
 * state with no callbacks attached.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.Backend.Activity;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateViewBase : UIView
    {
        private UILabel titleLabel;
        private UILabel infoTextLabel;
        private UILabel stateLabel;
        private UIView importStateImageBackground;
        private UIImage importStateImage;
        private UIWaitingIndicatorView waitingIndicator;

        private const int width = 447;
        private const int height = 186;

        public const string IconSuccess = "Images/Icons/status-success";
        public const string IconError = "Images/Icons/status-error";

        public UIButton ActionButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);

            BackgroundColor = Colors.DarkGray;

            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White;
            titleLabel.Text = I18n.Other.Get("activityDetailUploadStatusTitleLabel");
            titleLabel.Size = new Vector2(263, 32);
            titleLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            infoTextLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            infoTextLabel.Color = Colors.White50;
            infoTextLabel.Size = new Vector2(262, 21);
            infoTextLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            // The button starts hidden with no label. Set (or a subclass) gives it text and a
            // handler when a state needs it.
            ActionButton = ButtonFactory.CreateBlue(transform, string.Empty);
            ActionButton.Hidden = true;

            importStateImageBackground = Create<UIView>();
            importStateImageBackground.Size = new Vector2(44, 44);
            importStateImageBackground.BackgroundColor = Colors.White;
            importStateImageBackground.SetCornerRadius(22);
            importStateImage = Create<UIImage>(importStateImageBackground.transform);
            

            stateLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            stateLabel.Color = Colors.White;
            stateLabel.Size = new Vector2(180, importStateImageBackground.Height);
            stateLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            waitingIndicator = Create<UIWaitingIndicatorView>();
            // The spinner is targeted at the icon's circular background, so it appears where the
            // status icon sits.
            waitingIndicator.SetTarget(importStateImageBackground);

            // Initialize ends in the importing state with activity id 0 and null callbacks.
            Set(ActivityImportState.Importing, 0, null, null);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.Layout(leftInset: 168, topInset: 41);
            infoTextLabel.Layout(leftInset: 169, topInset: 76);

            importStateImageBackground.Layout(leftInset: 25, topInset: 122);
            importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            stateLabel.Layout(leftInset: 84);
            // The state label sits 84 units from the left and is centred vertically on the icon
            // circle.
            stateLabel.CenterY = importStateImageBackground.CenterY;
            
            ActionButton.Layout(leftInset: 274, topInset: 122);
        }

        public virtual void Set(ActivityImportState importState, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            switch (importState)
            {
                // Importing changes only the texts and shows the spinner. The icon sprite is left
                // as it was.
                case ActivityImportState.Importing:
                    infoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
                    stateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
                    waitingIndicator.Show();
                    break;
                
                case ActivityImportState.Error:
                    importStateImage.Sprite = Resources.Load<Sprite>(IconError);
                    importStateImage.Color = Colors.Orange;
                    infoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
                    stateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
                    waitingIndicator.Hide();
                    break;
                
                case ActivityImportState.Success:
                    importStateImage.Sprite = Resources.Load<Sprite>(IconSuccess);
                    importStateImage.Color = Colors.Green;
                    infoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
                    stateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
                    waitingIndicator.Hide();
                    break;
            }
            
            if (importState == ActivityImportState.Error)
            {
                ActionButton.Hidden = false;
                ActionButton.Label.Text = I18n.Other.Get("activityUploadAgain");
                ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                // Listeners are cleared before adding, so repeated Set calls do not stack several
                // reupload handlers on one click.
                ActionButton.OnClick.RemoveAllListeners();
                // The null-conditional call makes a click a no-op when no reupload callback was
                // given.
                ActionButton.OnClick.AddListener(() => reuploadAction?.Invoke());
            }

            // The icon is shown at half its native size, so a 64 by 64 sprite appears at 32 by 32.
            importStateImage.Size = importStateImage.NativeSize / 2f;
        }
    }
}
