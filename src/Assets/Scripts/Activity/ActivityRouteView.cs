/*
 * Builds a rounded route card for an activity: a placeholder background replaced by a URL image,
 * shadow overlays, a tinted profile image, a rating, length, average and maximum slope, record
 * time, certification and video-quality badges, and a favourite row with a button. Initialize
 * creates the fixed children once. Set fills them with data and rebuilds the favourite button, and
 * LayoutChildren places the favourite row only once that button exists. Subclasses only choose the
 * card height. A click on the favourite button reports the toggled state to the caller and shows a
 * waiting indicator, which the next Set call hides.
 */
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using System;
using Sydenor.Utils;
using Sydenor.Backend.Route.Info;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityRouteViewBase : UIView
    {
        /// <summary>
        /// Card width in pixels; the height comes from ViewHeight, so desktop cards are 448 by 187
        /// and mobile cards 448 by 140.
        /// </summary>
        const int width = 448;
        /// <summary>
        /// Side of the square white favourite badge; its corner radius is half of this (22), giving
        /// a 44 pixel circle.
        /// </summary>
        const int favouriteImageSize = 44;

        const string routePlaceholder = "Images/RoutePlaceholder";
        const string overlayShadowTop = "Images/Icons/shadow-change-route-box";
        const string iconLength = "Images/Icons/icon-dist";
        const string iconAverageSlope = "Images/Icons/icon-slope-avg";
        const string iconMaxSlope = "Images/Icons/icon-slope-max";
        const string iconRouteRecord = "Images/Icons/icon-finish";
        const string overlayShadowBottom = "Images/Icons/shadow-bottom-change-route-box";
        const string iconFavourite = "Images/Icons/icon-fav";
        const string iconCertified = "Images/Icons/icon-certified";
        const string iconPremium = "Images/Icons/icon-premium";
        const string iconHD = "Images/Icons/icon-hd";
        const string Icon4k = "Images/Icons/icon-4k";

        UIImage overlayTop;
        UIImage overlayBottom;
        RatingView ratingView;
        UIImageLabel lengthLabel;
        UIImageLabel averageSlopeLabel;
        UIImageLabel maxSlopeLabel;
        UIImageLabel routeRecordLabel;
        UIImage videoQualityImage;
        UIImage routeCertificationImage;
        UIView favouriteImageBackground;
        UIImage favouriteImage;
        UILabel favouriteRouteLabel;

        UICachedRawImageView backgroundView;
        UICachedImageView profileView;

        UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// Supplied by each subclass and read in Initialize to size the card and its background.
        /// </summary>
        protected abstract int ViewHeight { get; }

        /// <summary>
        /// Null until the first Set call and replaced by a new button on each call, so a reference
        /// kept from an earlier call points at a destroyed object.
        /// </summary>
        public UIButton FavouriteButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, ViewHeight);
            MaskChildren = true;
            SetCornerRadius(16f);

            backgroundView = UIRect.Create<UICachedRawImageView>(transform) as UICachedRawImageView;
            // The placeholder texture shows until Set assigns a background URL.
            backgroundView.Texture = Resources.Load<Texture2D>(routePlaceholder);
            backgroundView.Size = Size;

            overlayTop = UIRect.Create<UIImage>(transform);
            overlayTop.Sprite = Resources.Load<Sprite>(overlayShadowTop);

            overlayBottom = UIRect.Create<UIImage>(transform);
            overlayBottom.Sprite = Resources.Load<Sprite>(overlayShadowBottom);

            profileView = UIRect.Create<UICachedImageView>(transform) as UICachedImageView;
            profileView.BackgroundColor = Colors.Clear;
            // The profile image gets yellow at 0.8 alpha with tinting on, and because aspect is
            // not preserved it stretches to the Width by Height/2 box given in LayoutChildren.
            var c = Colors.Yellow;
            c.a = 0.8f;
            profileView.Color = c;
            profileView.PreserveAspect = false;
            profileView.Tinted = true;

            ratingView = UIRect.Create<RatingView>(transform) as RatingView;

            lengthLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            lengthLabel.Sprite = Resources.Load<Sprite>(iconLength);
            // Icons are shown at half their native pixel size, as are the other label icons and
            // badges in this card.
            lengthLabel.Image.Size = lengthLabel.Image.NativeSize / 2;
            lengthLabel.Label.Color = Colors.White;
            lengthLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            // Each label is 20 pixels wider than its text area to leave room for the icon and the
            // 5 pixel gap: 100 and 120 here, 70 and 90 for the slope labels.
            lengthLabel.Label.Size = new Vector2(100, 22);
            lengthLabel.Size = new Vector2(120, 22);
            lengthLabel.Space = 5;

            averageSlopeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            averageSlopeLabel.Sprite = Resources.Load<Sprite>(iconAverageSlope);
            averageSlopeLabel.Image.Size = averageSlopeLabel.Image.NativeSize / 2;
            averageSlopeLabel.Label.Color = Colors.White;
            averageSlopeLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            averageSlopeLabel.Label.Size = new Vector2(70, 22);
            averageSlopeLabel.Size = new Vector2(90, 22);
            averageSlopeLabel.Space = 5;

            maxSlopeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            maxSlopeLabel.Sprite = Resources.Load<Sprite>(iconMaxSlope);
            maxSlopeLabel.Image.Size = maxSlopeLabel.Image.NativeSize / 2;
            maxSlopeLabel.Label.Color = Colors.White;
            maxSlopeLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            maxSlopeLabel.Label.Size = new Vector2(70, 22);
            maxSlopeLabel.Size = new Vector2(90, 22);
            maxSlopeLabel.Space = 5;

            routeRecordLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            routeRecordLabel.Sprite = Resources.Load<Sprite>(iconRouteRecord);
            routeRecordLabel.Image.Size = routeRecordLabel.Image.NativeSize / 2;
            routeRecordLabel.Label.Color = Colors.White;
            routeRecordLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            routeRecordLabel.Label.Size = new Vector2(100, 22);
            routeRecordLabel.Size = new Vector2(120, 22);
            routeRecordLabel.Space = 5;

            videoQualityImage = UIRect.Create<UIImage>(transform);
            // Both badges start hidden; SetCertification and SetVideoQuality reveal them.
            videoQualityImage.Hidden = true;

            routeCertificationImage = UIRect.Create<UIImage>(transform);
            routeCertificationImage.Hidden = true;

            favouriteImageBackground = UIRect.Create<UIView>(transform);
            favouriteImageBackground.BackgroundColor = Colors.White;
            favouriteImageBackground.Size = new Vector2(favouriteImageSize, favouriteImageSize);
            favouriteImageBackground.SetCornerRadius(favouriteImageSize / 2);

            favouriteImage = UIRect.Create<UIImage>(favouriteImageBackground.transform);
            favouriteImage.Sprite = Resources.Load<Sprite>(iconFavourite);
            favouriteImage.Color = Colors.Pink;

            favouriteRouteLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            favouriteRouteLabel.Color = Colors.White;
            // The height matches the 44 pixel badge so the text can be centred on it in
            // LayoutChildren.
            favouriteRouteLabel.Size = new Vector2(195, favouriteImageBackground.Height);
            favouriteRouteLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);
        }

        /// <summary>
        /// Fills the card from route data and rebuilds the favourite button. Distance is formatted
        /// with the given unit system, while the slopes and record time are formatted without it.
        /// The waiting indicator is hidden first, so calling Set again after a favourite click ends
        /// the wait.
        /// </summary>
        public void Set(int rating, double length, double avgSlope, double maxSlope, double routeRecord,
            bool isFavourite, int videoQuality, UnitSystem unitSystem, RouteCertification routeCertification,
            string backgroundUrl, string profileUrl, Action<bool> favouriteAction)
        {
            SetWaitingIndicator(false);

            backgroundView.Url = backgroundUrl;
            profileView.Url = profileUrl;

            ratingView.SetRating(rating);
            lengthLabel.Text = Units.FormatDistance(length, unitSystem);
            averageSlopeLabel.Text = Units.FormatSlope(avgSlope);
            maxSlopeLabel.Text = Units.FormatSlope(maxSlope);
            routeRecordLabel.Text = TimeFormatter.Format(routeRecord, TimeFormat.Style1);

            UpdateFavouriteSection(isFavourite, favouriteAction);
            SetCertification(routeCertification);
        }

        void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show(null);
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <summary>
        /// Destroys any previous button first, so repeated Set calls leave one button. A favourite
        /// route gets an orange remove button, any other route a green add button. The click
        /// handler passes the opposite of the current state, so for a favourite route it invokes
        /// favouriteAction(false). If favouriteAction is null, a click only shows the waiting
        /// indicator.
        /// </summary>
        void UpdateFavouriteSection(bool isFavourite, Action<bool> favouriteAction)
        {
            if (FavouriteButton != null)
            {
                Destroy(FavouriteButton.gameObject);
            }

            FavouriteButton = isFavourite
                ? ButtonFactory.CreateOrange(transform, I18n.Other.Get("activityDetailRemoveLabel"))
                : ButtonFactory.CreateGreen(transform, I18n.Other.Get("activityDetailAddLabel"));

            FavouriteButton.OnClick.AddListener(() => { favouriteAction?.Invoke(!isFavourite); });
            FavouriteButton.OnClick.AddListener(() => { SetWaitingIndicator(true); });

            favouriteRouteLabel.Text = isFavourite
                ? I18n.Other.Get("activityDetailFavouriteRouteLabel")
                : I18n.Other.Get("activityDetailAddToFavouritesLabel");

            // Laid out at once because LayoutChildren positions the favourite row only when
            // FavouriteButton is non-null.
            LayoutChildren();
        }

        /// <summary>
        /// Certified shows a blue badge and Premium a yellow one; any other value hides it. This
        /// visibility also decides the video badge's x position the next time LayoutChildren runs.
        /// </summary>
        public void SetCertification(RouteCertification certification)
        {
            switch (certification)
            {
                case RouteCertification.Certified:
                    routeCertificationImage.Hidden = false;
                    routeCertificationImage.Sprite = Resources.Load<Sprite>(iconCertified);
                    routeCertificationImage.Size = routeCertificationImage.NativeSize / 2;
                    routeCertificationImage.Color = Colors.Blue;
                    break;
                case RouteCertification.Premium:
                    routeCertificationImage.Hidden = false;
                    routeCertificationImage.Sprite = Resources.Load<Sprite>(iconPremium);
                    routeCertificationImage.Size = routeCertificationImage.NativeSize / 2;
                    routeCertificationImage.Color = Colors.Yellow;
                    break;
                default:
                    routeCertificationImage.Hidden = true;
                    break;
            }
        }

        /// <summary>
        /// With quality 720 the badge is hidden, from 1080 to 1439 it shows the HD icon, and from
        /// 1440 up, for example 2160, it shows the 4k icon.
        /// </summary>
        public void SetVideoQuality(int quality)
        {
            videoQualityImage.Hidden = quality < 1080;

            if (quality < 1080)
            {
                return;
            }

            if (quality >= 1440)
            {
                videoQualityImage.Sprite = Resources.Load<Sprite>(Icon4k);
            }
            else
            {
                videoQualityImage.Sprite = Resources.Load<Sprite>(iconHD);
            }

            videoQualityImage.Size = videoQualityImage.NativeSize / 2;

            // Requests a deferred layout so the badge is repositioned with its new size.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both shadow overlays span the full card width at fixed heights; the top one uses y
            // anchor 0 and the bottom one y anchor 1.
            overlayTop.Width = Width;
            overlayTop.Height = 103;
            overlayTop.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            overlayBottom.Width = Width;
            overlayBottom.Height = 102;
            overlayBottom.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            profileView.Width = Width;
            // The profile image covers half the card height on the same anchor as the bottom
            // overlay.
            profileView.Height = Height / 2;
            profileView.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            ratingView.Layout(0, 0, 0, 0, 16, 16, 0, 0);
            // The four statistic labels share y offset 47 and sit at x offsets 22, 130, 210 and
            // 300.
            lengthLabel.Layout(0, 0, 0, 0, 22, 47, 0, 0);
            averageSlopeLabel.Layout(0, 0, 0, 0, 130, 47, 0, 0);
            maxSlopeLabel.Layout(0, 0, 0, 0, 210, 47, 0, 0);
            routeRecordLabel.Layout(0, 0, 0, 0, 300, 47, 0, 0);

            routeCertificationImage.Layout(0, 0, 0, 0, 412, 16, 0, 0);
            // With no certification badge the video badge takes x 412; otherwise it moves 39
            // pixels to 373 so it sits beside the certification badge.
            videoQualityImage.Layout(0, 0, 0, 0, routeCertificationImage.Hidden ? 412 : 373, 16, 0, 0);

            // Skipped before the first Set, when no button exists yet.
            if (FavouriteButton != null)
            {
                FavouriteButton.Layout(1, 1, 1, 1, 0, 0, 25, 19);
                favouriteImageBackground.Layout(0, 1, 0, 1, 21, 0, 0, 19);
                favouriteRouteLabel.Layout(0, 1, 0, 1, 80, 0, 0, 0);
                // The label is centred vertically on the badge after both are placed, so this line
                // must follow the badge's Layout call.
                favouriteRouteLabel.CenterY = favouriteImageBackground.CenterY;

                // The heart icon is sized and centred inside its badge, which is its parent.
                favouriteImage.Size = favouriteImage.NativeSize / 2;
                favouriteImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }
    }
}
