/*
 * Base for in-ride training dialogs that show a title, a footer line, an elapsed time, live power
 * and heart-rate readouts, round plus and minus buttons, and a main action button. Initialize
 * builds each child under this transform after BaseDialog has set the size. It asks the subclass
 * for the title, footer and main button, and routes button clicks to the Action properties.
 * Callers push live text through SetHeartRate, SetPower and SetTrainingTime, and LayoutChildren
 * positions the children on each layout pass.
 */
namespace Sydenor.UI.Training.Dialog
{
    using System;
    using Sydenor.UI.Factories;
    using PeldaRia.UI;
    using PeldaRia.UI.Events;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class TrainingDialog : BaseDialog
    {
        /// <summary>
        /// Combined with an icon name to form a Resources path, for example
        /// "Images/Icons/icon-power".
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private const string powerIcon = "icon-power";
        private const string heartIcon = "icon-heart";

        /// <summary>
        /// Shared width of the main button and both readouts, so they line up in a 68-unit column.
        /// </summary>
        private const int actionButtonWidth = 68;

        private UILabel dialogTitleLabel;
        private UILabel trainingTimeLabel;
        private UIImageLabel currentHeartRateImageLabel;
        private UIImageLabel currentPowerImageLabel;

        protected abstract string GetDialogTitle();

        public UIButton PlusButton { get; set; }

        public UIButton MinusButton { get; set; }
        
        public UILabel FooterInfoTextLabel { get; set; }

        public Action OnPlusButtonClick { get; set; }

        public Action OnMinusButtonClick { get; set; }

        /// <summary>
        /// When set, this replaces BaseDialog's escape handling entirely; see OnEscape.
        /// </summary>
        public Action EscapeAction { get; set; }

        protected abstract string GetDialogFooterText();

        protected override void Initialize()
        {
            // The base sets the size and background first. GetDialogTitle and GetDialogFooterText
            // are called during Initialize, so subclass overrides must not depend on state that is
            // assigned later.
            base.Initialize();

            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16, FontTypeFace.Proportional);
            dialogTitleLabel.Color = Colors.White;

            FooterInfoTextLabel = LabelFactory.Create(transform, GetDialogFooterText(), 12, FontTypeFace.Proportional);
            FooterInfoTextLabel.Color = Colors.LightGray;

            // Placeholder until SetTrainingTime supplies text. The monospaced font keeps digit
            // widths equal as the time changes.
            trainingTimeLabel = LabelFactory.Create(transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.Alignment = TextAnchor.MiddleCenter;
            trainingTimeLabel.Color = Colors.White;

            currentPowerImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            // Size: 68x44
            currentPowerImageLabel.Size = new Vector2(actionButtonWidth, 44);
            currentPowerImageLabel.Label.Color = Colors.White;
            currentPowerImageLabel.Label.Size = new Vector2(45, 25);
            currentPowerImageLabel.Space = 5;
            currentPowerImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, powerIcon));
            currentPowerImageLabel.Image.Color = Colors.LightGray;
            currentPowerImageLabel.Image.Size = new Vector2(12, 12);
            // Shows "N/A" until SetPower is called.
            currentPowerImageLabel.Text = "N/A";

            currentHeartRateImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentHeartRateImageLabel.Size = new Vector2(actionButtonWidth, 44);
            currentHeartRateImageLabel.Label.Color = Colors.White;
            currentHeartRateImageLabel.Label.Size = new Vector2(45, 25);
            currentHeartRateImageLabel.Space = 5;
            currentHeartRateImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, heartIcon));
            currentHeartRateImageLabel.Image.Color = Colors.LightGray;
            // Shows "N/A" until SetHeartRate is called.
            currentHeartRateImageLabel.Text = "N/A";
            currentHeartRateImageLabel.Image.Size = new Vector2(12, 12);
            
            PlusButton = ButtonFactory.CreateOrange(transform, "+", null, ButtonSize.Plain, ButtonStyle.Round);
            LabelFactory.SetStyle(PlusButton.Label, 25, FontTypeFace.Proportional);
            // The lambda reads OnPlusButtonClick at click time, so the handler can be assigned or
            // replaced after Initialize.
            PlusButton.OnClick.AddListener(() =>
            {
                OnPlusButtonClick?.Invoke();
            });

            MinusButton = ButtonFactory.CreateYellow(transform, "-", null, ButtonSize.Plain, ButtonStyle.Round);
            LabelFactory.SetStyle(MinusButton.Label, 25, FontTypeFace.Proportional);
            MinusButton.Label.Color = Colors.Black;
            MinusButton.OnClick.AddListener(() =>
            {
                // As with the plus button, the handler is read at click time.
                this.OnMinusButtonClick?.Invoke();
            });
            
            // The subclass builds the main button into this dialog's transform. Its clicks are
            // forwarded to BaseDialog's MainButtonClickAction, the same action that default escape
            // handling runs.
            this.MainButton = CreateMainButton(transform);
            this.MainButton.Width = actionButtonWidth;
            this.MainButton?.OnClick.AddListener(() =>
            {
                this.MainButtonClickAction?.Invoke();
            });
        }

        /// <summary>
        /// The text is shown as given; callers format the value.
        /// </summary>
        public void SetHeartRate(string text)
        {
            currentHeartRateImageLabel.Text = text;
        }

        public void SetPower(string text)
        {
            currentPowerImageLabel.Text = text;
        }

        public void SetTrainingTime(string text)
        {
            trainingTimeLabel.Text = text;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            // The footer width is reset to the dialog width on every pass, so it stays full width
            // when GetDialogSize returns a different size.
            this.FooterInfoTextLabel.Size = new Vector2(this.Width, 16);
            this.FooterInfoTextLabel.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0); 
            trainingTimeLabel.Size = new Vector2(82, 27);
            trainingTimeLabel.Layout(0, 0, 0, 0, 0, 0, 0, 0);
            currentPowerImageLabel.Layout(0.5f, 0.5f, 0, 0.5f, 0, 20, 0, 0);
            currentHeartRateImageLabel.Layout(0.5f, 0.5f, 1f, 0.5f, 0, 20, 0, 0);
            PlusButton.Layout(1, 1, 1, 1, 0, 0, 68, 16);
            MinusButton.Layout(0, 1, 0, 1, 68, 0, 0, 16);
            this.MainButton.Layout(1f, 0f, 1f, 0f, 0f, 8f, 6, 0f);
        }

        /// <summary>
        /// With EscapeAction set, the on-top check and the automatic Hide are skipped, and the
        /// action alone decides what happens.
        /// </summary>
        public override void OnEscape()
        {
            if (EscapeAction != null)
            {
                EscapeAction();
            }
            else
            {
                base.OnEscape();
            }
        }
	}
}
