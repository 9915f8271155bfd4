/*
 * List row for a video entry, with name, size, quality and status labels, two action buttons and a
 * thin download progress bar. Initialize builds the children once. Each text setter updates a
 * label or button, fits it to its content, and sets NeedsLayoutChildren so that LayoutChildren
 * repositions everything. Button clicks are forwarded to the public LeftButtonClicked and
 * RightButtonClicked delegates.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common;

namespace Sydenor.UI.Video
{
    public class VideoListViewItem : UIListViewItem
    {
        /// <summary>
        /// Public, but only assigned in Initialize, so both are null before that runs.
        /// </summary>
        public UIButton leftButton;
        public UIButton rightButton;

        private UILabel nameLabel;
        private UILabel sizeLabel;
        private UILabel qualityLabel;
        private UILabel statusLabel;
        private UIProgressBar downloadProgressBar;

        /// <summary>
        /// Invoked on click; nothing happens while unset.
        /// </summary>
        public Action LeftButtonClicked;
        public Action RightButtonClicked;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform, fontSize: Fonts.XLargeSize);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            sizeLabel = LabelFactory.Create(transform, fontSize: Fonts.RegularSize);
            sizeLabel.name = "sizeLabel";
            sizeLabel.Color = Colors.White;
            sizeLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            sizeLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            qualityLabel = LabelFactory.Create(transform, fontSize: Fonts.RegularSize);
            qualityLabel.name = "qualityLabel";
            qualityLabel.Color = Colors.White;
            qualityLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            qualityLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            statusLabel = LabelFactory.Create(transform, fontSize: Fonts.RegularSize);
            statusLabel.name = "statusLabel";
            statusLabel.Color = Colors.White;
            statusLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            statusLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            // The two buttons come from different color factories and share the plain size and
            // style.
            leftButton = ButtonFactory.CreateBlue(transform, size: ButtonSize.Plain, style: ButtonStyle.Plain);
            leftButton.OnClick.AddListener(OnLeftButtonClicked);

            rightButton = ButtonFactory.CreateOrange(transform, size: ButtonSize.Plain, style: ButtonStyle.Plain);
            rightButton.OnClick.AddListener(OnRightButtonClicked);

            downloadProgressBar = UIRect.Create<UIProgressBar>(transform, "downloadProgressBar");
            // A 5-unit bar with a clear background, so only the yellow fill is visible.
            downloadProgressBar.Height = 5f;
            downloadProgressBar.BackgroundColor = Colors.Clear;
            downloadProgressBar.FillView.BackgroundColor = Colors.Yellow;

            // Hidden so the row draws no separator line.
            Separator.Hidden = true;
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
            // TrimSize fits the label to the new text, and the flag lets LayoutChildren reposition
            // children whose widths changed.
            nameLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void SetStatus(string status)
        {
            statusLabel.Text = status;
            statusLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void SetSize(string size)
        {
            sizeLabel.Text = size;
            sizeLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void SetQuality(string quality)
        {
            qualityLabel.Text = quality;
            qualityLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void SetLeftButtonText(string text)
        {
            leftButton.Text = text;
            leftButton.SetPreferredWidth();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Changes no size, so no relayout is requested.
        /// </summary>
        public void SetLeftButtonInteractable(bool interactable)
        {
            leftButton.Interactable = interactable;
        }

        public void SetRightButtonText(string text)
        {
            rightButton.Text = text;
            rightButton.SetPreferredWidth();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Changes no size, so no relayout is requested.
        /// </summary>
        public void SetRightButtonInteractable(bool interactable)
        {
            rightButton.Interactable = interactable;
        }

        public void SetDownloadProgress(float value)
        {
            // Only the fill value changes; visibility is controlled separately by
            // SetDownloadProgressActive.
            downloadProgressBar.Value = value;
        }

        public void SetDownloadProgressActive(bool active)
        {
            downloadProgressBar.Active = active;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The name uses a vertical anchor of 0.35, and the other three labels share one row at
            // 0.75 with insets of 20, 180 and 340. They stay apart only while each label is under
            // about 160 units wide.
            nameLabel.Layout(0, 0.35f, 0, 0.5f, 20, 0, 0, 0);
            sizeLabel.Layout(0, 0.75f, 0, 0.5f, 20, 0, 0, 0);
            qualityLabel.Layout(0, 0.75f, 0, 0.5f, 180, 0, 0, 0);
            statusLabel.Layout(0, 0.75f, 0, 0.5f, 340, 0, 0, 0);

            // The right button is laid out first because the left button's offset reads
            // rightButton.Left. Example: Width 800 and rightButton.Left 650 give an offset of 170,
            // which leaves 20 units between the buttons.
            rightButton.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 20, 0f);
            leftButton.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, Width - rightButton.Left + 20, 0);

            // The bar is stretched to the row width on each layout pass and anchored at the
            // horizontal center, at vertical anchor 1.
            downloadProgressBar.Width = Width;
            downloadProgressBar.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);
        }

        private void OnLeftButtonClicked()
        {
            LeftButtonClicked?.Invoke();
        }

        private void OnRightButtonClicked()
        {
            RightButtonClicked?.Invoke();
        }
    }
}
