/*
 * Builds and lays out a route card: a rounded button that stacks a background picture, a tinted
 * elevation profile, two shadow overlays, a rating, badges, a country flag, the route name and
 * four statistic labels. Initialize creates every child once, and the Set methods after it only
 * change content. Those that change text or badge visibility set NeedsLayoutChildren, so
 * LayoutChildren places everything again from the current sizes. The desktop and mobile subclasses
 * differ only in the inset, font size and vertical spacing that the labels and the layout read.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RouteViewBase : UIButton
    {
        /// <summary>
        /// Loaded at start and again whenever SetBackground gets a null URL, so a card never shows
        /// an empty background.
        /// </summary>
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string IconsPathFormat = "Images/Icons/{0}";

        protected UILabel nameLabel;
        protected UIImage overlayTop;
        protected UIImage overlayBottom;
        protected UIImageLabel lengthLabel;
        protected UIImageLabel averageSlopeLabel;
        protected UIImageLabel maxSlopeLabel;
        protected UIImageLabel climbLabel;
        protected UICachedRawImageView flagImageView;
        protected UICachedRawImageView backgroundImageView;
        protected UICachedRawImageView profileImageView;
        protected UIImage videoQualityImage;
        protected UIImage arImage;
        protected UIImage routeCertificationImage;
        protected RatingView ratingView;

        /// <summary>
        /// Inset is the margin from the card edges and the gap between neighbouring badges,
        /// VerticalSpace is the row step for the statistic labels, and FontSize applies to the name
        /// and all four statistic labels.
        /// </summary>
        protected virtual float Inset { get; } = 16;
        protected virtual float VerticalSpace { get; } = 29;
        protected virtual int FontSize { get; } = 16;

        protected override void Initialize()
        {
            base.Initialize();

            AddComponent<MouseOverPointer>();

            BackgroundColor = Colors.Black;
            MaskChildren = true;
            // MaskChildren together with the 16-unit radius clips the background and profile
            // images to the rounded corners.
            SetCornerRadius(16);

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
            // The placeholder is shown until SetBackground supplies a URL.
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);

            overlayTop = UIRect.Create<UIImage>(transform, "overlayTop");
            overlayTop.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "shadow-change-route-box"));

            overlayBottom = UIRect.Create<UIImage>(transform, "overlayBottom");
            overlayBottom.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "shadow-bottom-change-route-box"));

            profileImageView = UIRect.Create<UICachedRawImageView>(transform, "profileImageView");
            profileImageView.BackgroundColor = new Color(0, 0, 0, 0);
            // The profile is drawn as a tint: yellow at 80% alpha over a transparent background,
            // so the background picture shows through around the profile.
            var color = Colors.Yellow;
            color.a = 0.8f;
            profileImageView.Color = color;
            profileImageView.Tinted = true;

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.LowerLeft;
            nameLabel.FontSize = FontSize;

            lengthLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            lengthLabel.name = "lengthLabel";
            lengthLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-dist"));
            // Icons are shown at half their native size, and the overlays are sized to half their
            // texture height in LayoutChildren in the same way.
            lengthLabel.Image.Size = lengthLabel.Image.NativeSize / 2;
            lengthLabel.Label.Color = Colors.White;
            lengthLabel.Space = 5;
            lengthLabel.Label.FontSize = FontSize;

            climbLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            climbLabel.name = "climbLabel";
            climbLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-asc"));
            climbLabel.Image.Size = climbLabel.Image.NativeSize / 2;
            // The climb icon is forced to the distance icon's width with aspect preservation off,
            // so both left-column labels start their text at the same x even if the two sprites
            // differ in width.
            climbLabel.Image.Width = lengthLabel.Image.Width;
            climbLabel.Image.PreserveAspect = false;
            climbLabel.Label.Color = Colors.White;
            climbLabel.Space = 5;
            climbLabel.Label.FontSize = FontSize;

            averageSlopeLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            averageSlopeLabel.name = "averageSlopeLabel";
            averageSlopeLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-slope-avg"));
            averageSlopeLabel.Image.Size = averageSlopeLabel.Image.NativeSize / 2;
            averageSlopeLabel.Label.Color = Colors.White;
            averageSlopeLabel.Space = 7;
            averageSlopeLabel.Label.FontSize = FontSize;

            maxSlopeLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            maxSlopeLabel.name = "maxSlopeLabel";
            maxSlopeLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-slope-max"));
            maxSlopeLabel.Image.Size = maxSlopeLabel.Image.NativeSize / 2;
            maxSlopeLabel.Label.Color = Colors.White;
            maxSlopeLabel.Space = 5;
            maxSlopeLabel.Label.FontSize = FontSize;

            flagImageView = UIRect.Create<UICachedRawImageView>(transform, "flagImageView");
            flagImageView.Size = new Vector2(24, 16);

            videoQualityImage = UIRect.Create<UIImage>(transform, "videoQualityImage");
            // Hidden until SetVideoQuality or SetCertification decide to show it, and
            // LayoutChildren skips hidden badges when it places them.
            videoQualityImage.Hidden = true;

            routeCertificationImage = UIRect.Create<UIImage>(transform, "routeCertificationImage");
            routeCertificationImage.Hidden = true;

            arImage = UIRect.Create<UIImage>(transform, "arImage");
            arImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-ar-mini"));
            // Visible by default, unlike the other two badges, until SetARFlag(false) hides it.
            arImage.Size = arImage.NativeSize / 2;

            ratingView = UIRect.Create<RatingView>(transform, null);
        }

        /// <summary>
        /// Certified shows a blue badge and Premium a yellow one; every other value hides the
        /// badge. The layout is invalidated in all cases because the badge chain to its left
        /// shifts.
        /// </summary>
        public void SetCertification(RouteCertification certification)
        {
            switch (certification)
            {
                case RouteCertification.Certified:
                    routeCertificationImage.Hidden = false;
                    routeCertificationImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-certified"));
                    routeCertificationImage.Size = routeCertificationImage.NativeSize / 2;
                    routeCertificationImage.Color = Colors.Blue;
                    break;
                case RouteCertification.Premium:
                    routeCertificationImage.Hidden = false;
                    routeCertificationImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-premium"));
                    routeCertificationImage.Size = routeCertificationImage.NativeSize / 2;
                    routeCertificationImage.Color = Colors.Yellow;
                    break;
                default:
                    routeCertificationImage.Hidden = true;
                    break;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Heights below 1080 hide the badge and return without a relayout; 1080 to 1439 gives the
        /// HD icon and 1440 or more the 2K icon. For example 720 is hidden, 1080 gives HD and 2160
        /// gives 2K.
        /// </summary>
        public void SetVideoQuality(int quality)
        {
            videoQualityImage.Hidden = quality < 1080;
            if (quality < 1080)
                return;

            if (quality >= 1440)
            {
                videoQualityImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-2k"));
            }
            else
            {
                videoQualityImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-hd"));
            }

            videoQualityImage.Size = videoQualityImage.NativeSize / 2;
            NeedsLayoutChildren = true;
        }

        public void SetName(string routeName)
        {
            nameLabel.Text = routeName;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The distance is formatted for the given unit system, and the new text width takes effect
        /// only on the next layout because of TrimSize.
        /// </summary>
        public void SetLength(double routeLength, UnitSystem unitSystem)
        {
            lengthLabel.Text = Units.FormatDistance(routeLength, unitSystem);
            NeedsLayoutChildren = true;
        }

        public void SetAverageSlope(double averageSlope)
        {
            averageSlopeLabel.Text = Units.FormatSlope(averageSlope);
            NeedsLayoutChildren = true;
        }

        public void SetMaxSlope(double maxSlope)
        {
            maxSlopeLabel.Text = Units.FormatSlope(maxSlope);
            NeedsLayoutChildren = true;
        }

        public void SetClimb(double climb, UnitSystem unitSystem)
        {
            climbLabel.Text = Units.FormatClimb(climb, unitSystem);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The flag URL is the CDN base followed by "/www/images/flags/", the country code and
        /// ".png". No relayout is needed because the flag has a fixed size of 24 by 16.
        /// </summary>
        public void SetFlag(string countryCode)
        {
            flagImageView.Url = AppConfig.CdnUrl + "/www/images/flags/" + countryCode + ".png";
        }

        /// <summary>
        /// A null URL restores the placeholder texture rather than leaving the previous route's
        /// image on a reused card.
        /// </summary>
        public void SetBackground(string backgroundUrl)
        {
            if (backgroundUrl != null)
            {
                backgroundImageView.Url = backgroundUrl;
            }
            else
            {
                backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            }
        }

        public void SetProfile(string profileUrl)
        {
            // These three setters do not set NeedsLayoutChildren, so showing or hiding the AR
            // badge only moves its neighbours at the next layout pass that something else
            // triggers.
            profileImageView.Url = profileUrl;
        }

        public void SetRating(int rating)
        {
            ratingView.SetRating(rating);
        }

        public void SetARFlag(bool isAr)
        {
            arImage.Hidden = !isAr;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            profileImageView.Width = Width;
            profileImageView.Height = Height / 2;
            // The profile takes the full width and half the card height.
            profileImageView.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            overlayTop.Width = Width;
            // The overlay heights follow half the sprite texture height, matching the
            // half-native-size convention used for the icons.
            overlayTop.Height = overlayTop.Sprite.texture.height / 2;

            overlayBottom.Width = Width;
            overlayBottom.Height = overlayBottom.Sprite.texture.height / 2;
            overlayBottom.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            ratingView.Position = new Vector2(Inset, Inset);

            // The badges are placed right to left on the rating row: certification outermost, then
            // video quality, then AR. Each visible badge sits Inset to the left of the previous
            // one, and hidden badges take no space. For example, with Width 300, Inset 16 and a
            // 20-wide certification badge, that badge spans 264 to 284 and the quality badge's
            // right edge is 248.
            var right = Width;
            var centerY = ratingView.CenterY;

            if (!routeCertificationImage.Hidden)
            {
                routeCertificationImage.Right = right - Inset;
                routeCertificationImage.CenterY = centerY;
                right = routeCertificationImage.Left;
            }

            if (!videoQualityImage.Hidden)
            {
                videoQualityImage.Right = right - Inset;
                videoQualityImage.CenterY = centerY;
                right = videoQualityImage.Left;
            }

            if (!arImage.Hidden)
            {
                arImage.Right = right - Inset;
                arImage.CenterY = centerY;
                right = arImage.Left;
            }

            // The statistics form two rows spaced VerticalSpace apart, starting VerticalSpace
            // below the rating: distance and climb in the left column, and max and average slope
            // in the right.
            centerY = ratingView.Bottom + VerticalSpace;
            
            lengthLabel.TrimSize();
            lengthLabel.Left = Inset;
            lengthLabel.CenterY = centerY;
            
            climbLabel.TrimSize();
            climbLabel.Left = Inset;
            climbLabel.CenterY = centerY + VerticalSpace;
            
            maxSlopeLabel.TrimSize();
            averageSlopeLabel.TrimSize();
            // Both slope labels share the left edge computed from the wider one, so they line up
            // and the wider one ends exactly Inset from the right. For example, Width 300, widths
            // 60 and 70, Inset 16 gives Left 214.
            var slopeLabelWidth = Mathf.Max(maxSlopeLabel.Width, averageSlopeLabel.Width);
            
            maxSlopeLabel.Left = Width - slopeLabelWidth - Inset;
            maxSlopeLabel.CenterY = lengthLabel.CenterY;
            
            averageSlopeLabel.Left = Width - slopeLabelWidth - Inset;
            averageSlopeLabel.CenterY = climbLabel.CenterY;

            flagImageView.Layout(0, 1, 0, 1, Inset, 0, 0, Inset);
            
            // The name may use the width to the right of the flag minus two insets, so a long name
            // is kept within the card. It is placed Inset right of the flag with its bottom 2
            // units off the flag's bottom.
            nameLabel.TrimSize(Width - flagImageView.Right - Inset * 2);
            nameLabel.Left = flagImageView.Right + Inset;
            nameLabel.Bottom = flagImageView.Bottom + 2;
        }
    }

    public class RouteViewDesktop : RouteViewBase
    {
    }

    public class RouteViewMobile : RouteViewBase
    {
        /// <summary>
        /// The mobile card uses a tighter margin, smaller text and shorter row spacing, and the
        /// base class reads these through the virtual properties.
        /// </summary>
        protected override float Inset { get; } = 8;
        protected override int FontSize { get; } = 14;
        protected override float VerticalSpace { get; } = 24;
    }
}
