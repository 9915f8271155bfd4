/*
 * Builds its subviews once in Initialize, fills them from a RouteInfoData in UpdateView and places
 * them in LayoutChildren whenever NeedsLayoutChildren is set. The RouteDetailViewController added
 * in Awake owns the video download. When a route is shown, the view asks the controller for the
 * current status. Later statuses and progress arrive through UpdateDownloadStatus and
 * UpdateDownloadProgress. Button clicks go back to the controller according to its live status.
 * hasVideo and downloadStatus are shared by these paths, and UpdateView sets both before any
 * status of the new route is applied.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using Sydenor.UI.Video;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Common.Dashboard
{
    // The chosen route's box on the dashboard: its picture, name, flag, rating, length and climb, and its video
    // (download, resume or cancel, the download's state and progress)
    public class RouteDetailViewBase : UIView
    {
        /// <summary>
        /// Loaded both at creation and whenever a shown route has no VideoScreen.
        /// </summary>
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string IconsPathFormat = "Images/Icons/{0}";
        /// <summary>
        /// The same margin is used on the left, right and bottom edges in LayoutChildren.
        /// </summary>
        private const float Inset = 16;

        protected UICachedRawImageView backgroundImageView;
        protected UIView routeInfo;
        protected UIView routeLengthClimb;
        protected UIView routeVideo;
        protected UIProgressBar videoDownloadProgressBar;

        private UILabel nameLabel;
        private UICachedRawImageView flagImageView;
        private RatingView ratingView;
        private UIImageLabel lengthLabel;
        private UIImageLabel climbLabel;
        private UILabel videoStatusLabel;
        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// Set per route in UpdateView; it decides whether the video row and the progress bar can
        /// show at all.
        /// </summary>
        private bool hasVideo;
        /// <summary>
        /// Null means no status applied yet. UpdateView resets it so the first status of a new
        /// route is always applied, even when it equals the previous route's status.
        /// </summary>
        private RouteVideoDownloadStatus? downloadStatus;

        public RouteDetailViewController Controller { get; private set; }
        public UIButton DownloadButton { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Created here so every public method below, and the download button, can reach it.
            Controller = AddComponent<RouteDetailViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
            // The placeholder stays until a route with a screenshot is shown.
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);

            routeInfo = UIRect.Create<UIView>(transform, "routeInfo");
            routeInfo.BackgroundColor = Colors.Clear;

            flagImageView = UIRect.Create<UICachedRawImageView>(routeInfo.transform, "flagImageView");
            // Fixed size; the name label's width and position are derived from it in
            // LayoutChildren.
            flagImageView.Size = new Vector2(24, 16);

            nameLabel = LabelFactory.Create(routeInfo.transform, 19, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            ratingView = UIRect.Create<RatingView>(routeInfo.transform, "ratingView");

            routeLengthClimb = UIRect.Create<UIView>(transform, "routeLengthClimb");
            routeLengthClimb.BackgroundColor = Colors.Clear;

            lengthLabel = ImageLabelFactory.Create(routeLengthClimb.transform, 16, FontTypeFace.Proportional);
            lengthLabel.name = "lengthLabel";
            lengthLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-dist"));
            lengthLabel.Label.Color = Colors.White;

            climbLabel = ImageLabelFactory.Create(routeLengthClimb.transform, 16, FontTypeFace.Proportional);
            climbLabel.name = "climbLabel";
            climbLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-asc"));
            climbLabel.Label.Color = Colors.White;

            routeVideo = UIRect.Create<UIView>(transform, "routeVideo");
            routeVideo.BackgroundColor = Colors.Clear;
            // Fixed 200 by 40 row; the button is centred vertically in its 40 height.
            routeVideo.Size = new Vector2(200, 40);

            DownloadButton = ButtonFactory.CreateWhite25(routeVideo.transform, I18n.Dashboard.Get("videoDownloadButton"));
            DownloadButton.name = "DownloadButton";
            // The handler picks its action from the controller's live status, not from the cached
            // downloadStatus.
            DownloadButton.OnClick.AddListener(DownloadButtonClicked);

            videoStatusLabel = LabelFactory.Create(routeVideo.transform, 14, FontTypeFace.Proportional);
            videoStatusLabel.name = "videoStatusLabel";
            videoStatusLabel.Color = Colors.LightGray;

            videoDownloadProgressBar = UIRect.Create<UIProgressBar>(transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.Height = 5f;
            videoDownloadProgressBar.BackgroundColor = Colors.Clear;
            videoDownloadProgressBar.FillView.BackgroundColor = Colors.Yellow;
            // Hidden until UpdateDownloadStatus reports a status that shows it.
            videoDownloadProgressBar.Active = false;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            // The waiting indicator is shown over this view by SetWaitingIndicator.
            waitingIndicator.SetTarget(this);
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
                waitingIndicator.Show();
            else
                waitingIndicator.Hide();
        }

        public void UpdateView(RouteInfoData routeInfo, UnitSystem unitSystem)
        {
            // A null route leaves the view as it was, which also covers a null RouteDetailData
            // passed through the other overload.
            if (routeInfo == null)
                return;

            nameLabel.Text = routeInfo.Name;
            // Built from the CDN base and the country code, so the code "CH" loads "CH.png" from
            // the CDN's flags folder.
            flagImageView.Url = AppConfig.CdnUrl + "/www/images/flags/" + routeInfo.CountryCode + ".png";
            // The else branch matters: without it a route with no screenshot would keep the
            // previous route's picture.
            if (routeInfo.VideoScreen != null)
                backgroundImageView.Url = routeInfo.VideoScreen;
            else
                backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            ratingView.SetRating(routeInfo.Rating);
            lengthLabel.Text = Units.FormatDistance(routeInfo.Length, unitSystem);
            climbLabel.Text = Units.FormatClimb(routeInfo.Upclimb, unitSystem);

            hasVideo = routeInfo.HasVideo;
            // Cleared before asking for the status so the early return in UpdateDownloadStatus
            // can't skip the new route. SetShownRoute comes first because GetVideoDownloadStatus
            // takes no route.
            downloadStatus = null;
            Controller.SetShownRoute(routeInfo);
            UpdateDownloadStatus(Controller.GetVideoDownloadStatus());
            NeedsLayoutChildren = true;
        }

        public void UpdateView(RouteDetailData routeDetail, UnitSystem unitSystem)
        {
            // A null detail passes null, which the other overload ignores.
            UpdateView(routeDetail?.RouteInfo, unitSystem);
        }

        public void UpdateDownloadStatus(RouteVideoDownloadStatus status)
        {
            // An identical status is ignored, so repeated reports don't reset the texts and
            // layout. This is why UpdateView clears the cache.
            if (downloadStatus == status)
                return;
            downloadStatus = status;

            // For a route without video the whole row is hidden, whatever the status.
            routeVideo.Active = hasVideo;
            DownloadButton.Hidden = !hasVideo;
            DownloadButton.Text = GetDownloadButtonText(status);
            // While a pause or cancel is in progress the button can't be pressed;
            // DownloadButtonClicked has no case for these two statuses.
            DownloadButton.Interactable = status != RouteVideoDownloadStatus.Pausing && status != RouteVideoDownloadStatus.Cancelling;
            // None shows no text; any other status takes the shared wording from
            // VideoManagerScreenBase.
            videoStatusLabel.Text = status == RouteVideoDownloadStatus.None ? string.Empty : VideoManagerScreenBase.GetDownloadStatusString(status);
            // Shown only while a download runs or is held (Running, Pausing, Paused); other
            // statuses such as Failed or Done hide it.
            videoDownloadProgressBar.Active = hasVideo && (status == RouteVideoDownloadStatus.Running ||
                                                           status == RouteVideoDownloadStatus.Pausing ||
                                                           status == RouteVideoDownloadStatus.Paused);
            NeedsLayoutChildren = true;
        }

        public void UpdateDownloadProgress(float value)
        {
            // The value is passed to the bar as given, with no range check here.
            videoDownloadProgressBar.Value = value;
        }

        // None, cancelled: choose a quality and download; running: cancel; paused or failed: resume (or download
        // again when the download can't be resumed); done: the video manager
        private void DownloadButtonClicked()
        {
            // Asking the controller again keeps the action right even if the last status never
            // reached this view; Pausing and Cancelling match no case and do nothing.
            switch (Controller.GetVideoDownloadStatus())
            {
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Cancelled:
                    Controller.DownloadVideo();
                    break;
                case RouteVideoDownloadStatus.Running:
                    Controller.CancelVideoDownload();
                    break;
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                    // A false result means the download couldn't be resumed, so a fresh download
                    // is started instead.
                    if (!Controller.ResumeVideoDownload())
                        Controller.DownloadVideo();
                    break;
                case RouteVideoDownloadStatus.Done:
                    Controller.ShowVideoManager();
                    break;
            }
        }

        /// <summary>
        /// Pausing already shows the resume text and Cancelling the cancel text; None, Cancelled
        /// and any other status fall to the default download text.
        /// </summary>
        private static string GetDownloadButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Dashboard.Get("videoCancelDownloadButton");
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Dashboard.Get("videoResumeDownloadButton");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Dashboard.Get("videoManagerButton");
                default:
                    return I18n.Dashboard.Get("videoDownloadButton");
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The background picture fills the whole view.
            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            // A 56-high strip across the width minus both insets holds the flag, name and rating.
            routeInfo.Width = Width - Inset * 2;
            routeInfo.Height = 56;
            routeInfo.Layout(0, 0, 0, 0, Inset, Inset, 0, 0);
            flagImageView.Layout(0, 0, 0, 0, 0, 6, 0, 0);
            // The name gets the strip's width less the flag and an 8 gap: a 400-wide view gives a
            // 368 strip and at most 368 − 24 − 8 = 336 for the name.
            nameLabel.TrimSize(routeInfo.Width - flagImageView.Width - 8);
            nameLabel.Left = flagImageView.Right + 8;
            nameLabel.CenterY = flagImageView.CenterY;
            ratingView.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            lengthLabel.TrimSize();
            climbLabel.TrimSize();
            // As wide as the wider label and tall enough for both with an 8 gap between them.
            routeLengthClimb.Width = Mathf.Max(lengthLabel.Width, climbLabel.Width);
            routeLengthClimb.Height = lengthLabel.Height + climbLabel.Height + 8;
            routeLengthClimb.Layout(1, 0, 1, 0, 0, Inset, Inset, 0);
            lengthLabel.Layout(0, 0, 0, 0, 0, 0, 0, 0);
            climbLabel.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            // The button is sized to its text first, because the status label is placed from its
            // right edge.
            DownloadButton.SetPreferredWidth();
            DownloadButton.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            videoStatusLabel.TrimSize();
            // The status label follows the button with an 8 gap, or starts at the row's left edge
            // when the button is hidden.
            videoStatusLabel.Left = DownloadButton.Hidden ? 0 : DownloadButton.Right + 8;
            videoStatusLabel.CenterY = DownloadButton.CenterY;
            routeVideo.Layout(0, 1, 0, 1, Inset, 0, 0, 20);

            // The progress bar spans the view's full width.
            videoDownloadProgressBar.Width = Width;
            videoDownloadProgressBar.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);
        }
    }
}
