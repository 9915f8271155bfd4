/*
 * Detail card for the selected racer, always 116 units high. It shows an avatar, name,
 * career-level and subtitle labels, and a dark bar across the lower half that carries a faded,
 * rotated checker image and the country flag. Initialize builds the parts once, LayoutChildren
 * places them from the current width, and SetUserData fills them for one racer.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class StartListUserDetailView : UIView
    {
        private const string careerLogosPath = "Images/checker_bw";

        /// <summary>
        /// LayoutChildren forces Height to this value, whatever size the parent assigns.
        /// </summary>
        public const int FixedHeight = 116;

        private UIView barView;
        private AvatarView avatarView;
        private UIImage checkerDecorImage;
        private UICachedImageView flagImage;
        private UILabel userNameLabel;
        private UILabel careerLevelLabel;
        private UILabel subTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            barView = UIRect.Create<UIView>(transform, "barView");
            barView.BackgroundColor = Colors.DarkGray;
            // Masking clips the rotated checker image to the bar.
            barView.MaskChildren = true;

            avatarView = UIRect.Create<AvatarView>(transform);
            avatarView.Diameter = 100;

            checkerDecorImage = UIRect.Create<UIImage>(barView.transform, "checkerDecorImage");
            checkerDecorImage.Sprite = Resources.Load<Sprite>(careerLogosPath);
            checkerDecorImage.Size = new Vector2(146, 127);
            // Rotated 57 degrees about the view axis and drawn white at 40% opacity.
            checkerDecorImage.transform.Rotate(new Vector3(0, 0, 57));
            checkerDecorImage.ImageComponent.color = new Color(1f, 1f, 1f, 0.4f); ;

            flagImage = UIRect.Create<UICachedImageView>(transform, "flagImage");
            flagImage.BackgroundColor = Colors.Clear;
            flagImage.Size = new Vector2(33, 22);

            userNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            userNameLabel.name = "userNameLabel";
            userNameLabel.Color = Colors.White;
            userNameLabel.Alignment = TextAnchor.UpperLeft;
            userNameLabel.FontStyle = FontStyle.Bold;

            careerLevelLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            careerLevelLabel.name = "subTitleLabel";
            careerLevelLabel.Color = Colors.White;
            careerLevelLabel.Alignment = TextAnchor.UpperLeft;
            careerLevelLabel.FontStyle = FontStyle.Bold;

            subTitleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            subTitleLabel.name = "subTitleLabel";
            subTitleLabel.Color = Colors.Gray;
            subTitleLabel.Alignment = TextAnchor.UpperLeft;
            subTitleLabel.FontStyle = FontStyle.Italic;
        }

        protected override void LayoutChildren()
        {
            // Height is fixed before halfSize is computed, so halfSize.y is 58 and the bar covers
            // the lower 58 units.
            Height = FixedHeight;
            Vector2 halfSize = new Vector2(Width * 0.5f, Height * 0.5f);
            base.LayoutChildren();

            barView.Width = Width;
            barView.Height = halfSize.y;
            barView.Top = halfSize.y;

            // Placed 131 units left of the right edge, at y = 58.
            checkerDecorImage.Position = new Vector2(Width - 131, halfSize.y);

            avatarView.Right = 300;
            avatarView.Bottom = 100;
            avatarView.Left = 10;
            avatarView.Top = 10;

            // The flag's y is the 58 midline minus half its 22-unit height, which gives 47.
            flagImage.Position = new Vector2(Width - 78, halfSize.y - flagImage.Size.y * 0.5f);

            // Labels share a 120-unit margin on both sides, so a 447-wide card gives 447 - 240 =
            // 207-wide labels, stacked at y 34, 61 and 86.
            var textAreaLeftMargin = 120;
            userNameLabel.Width = Width - textAreaLeftMargin * 2;
            careerLevelLabel.Width = userNameLabel.Width;
            subTitleLabel.Width = userNameLabel.Width;

            userNameLabel.Position = new Vector2(textAreaLeftMargin, 34);
            careerLevelLabel.Position = new Vector2(textAreaLeftMargin, 61);
            subTitleLabel.Position = new Vector2(textAreaLeftMargin, 86);
        }

        public void SetUserData(Backend.OnlineRace.OnlineRaceRiderData data)
        {
            userNameLabel.Text = data.Name;
            careerLevelLabel.Text = data.CarrerLevelName;
            // Cleared on every call so no text from the previous racer remains.
            subTitleLabel.Text = string.Empty;

            var countryCode = data.CountryCode;

            // The flag is fetched from the configured CDN by country code, and the avatar ring
            // takes the racer's jersey colour.
            flagImage.Url = $"{AppConfig.CdnUrl}/www/images/flags/{countryCode}.png";
            avatarView.BaseBorderColor = Sydenor.Utils.ColorUtils.FromHex(data.JerseyColor);
            avatarView.Url = data.AvatarUrl;
        }
    }
}
