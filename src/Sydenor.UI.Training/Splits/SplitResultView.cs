/*
 * One row of a split result list, showing rank, avatar, name and time. Set fills the row and picks
 * its look. LayoutChildren lines the parts up left to right, each one starting 5 units past the
 * widths of the parts before it, all centred vertically.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultView : UIView
    {
        private const int DefaultWidth = 311;
        private const int DeafultHeight = 29;
        private const float DefaultCornerRadius = 12;
        private const string LeaderBackgroundPath = "Images/Backgrounds/bgSplitLeader";

        private UILabel rankLabel;
        private UILabel riderNameLabel;
        private UILabel riderTimeLabel;
        private AvatarView avatar;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(DefaultWidth, DeafultHeight);

            rankLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            rankLabel.Color = Colors.White;
            rankLabel.Size = new Vector2(41, DeafultHeight);

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.MouseOver = false;
            avatar.Sizes(22, 2);

            riderNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Size = new Vector2(146, DeafultHeight);
            riderNameLabel.Alignment = TextAnchor.MiddleLeft;
            riderNameLabel.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;
            riderTimeLabel = LabelFactory.Create(transform, null, 16, FontTypeFace.Monospaced);
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Size = new Vector2(72, DeafultHeight);
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        public void Set(int rank, Color riderColor, string riderAvatarUrl, string riderName, double riderTime, double leaderTime, bool mainRider = false, bool leader = false)
        {
            // The main rider's row is blue even when leading. The leader gets white with a
            // background sprite, and everyone else black with rounded corners.
            BackgroundColor = mainRider ? Colors.Blue : (leader ? Colors.White : Colors.Black);
            if (leader && !mainRider)
            {
                BackgroundSprite = Resources.Load<Sprite>(LeaderBackgroundPath);
            }
            else
            {
                SetCornerRadius(DefaultCornerRadius);
            }

            // A negative rank, as SplitsHelper.GetSplitRank returns when the exact place is
            // unknown, is negated inside the interpolation and shown with a plus, so -7 becomes
            // "7+". A rank of 0 hides the label.
            rankLabel.Text = rank >= 0 ? $"{rank}." : $"{rank = rank * -1}+";
            rankLabel.Active = rank != 0;

            riderNameLabel.Text = riderName;
            // The leader shows an absolute time; every other row shows its gap to leaderTime.
            riderTimeLabel.Text = leader ? TimeFormatter.Format(riderTime, TimeFormat.Style1) : TimeFormatter.Format(riderTime - leaderTime, TimeFormat.Style12);

            avatar.Url = riderAvatarUrl;
            // The main rider's avatar uses the highlight blue instead of the rider colour.
            avatar.BaseBorderColor = mainRider ? Colors.Blue : riderColor;
            avatar.BackgroundColor = mainRider ? Colors.Blue : riderColor;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            rankLabel.Layout(0, 0.5f, 0, 0.5f, 5, 0, 0, 0);
            avatar.Layout(0, 0.5f, 0, 0.5f, 5 + rankLabel.Width, 0, 0, 0);
            // The name starts after the rank and avatar widths plus two 5-unit gaps; the time
            // label follows the name after another 5.
            riderNameLabel.Layout(0, 0.5f, 0, 0.5f, 5 + rankLabel.Width + avatar.Width + 5, 0, 0, 0);
            riderTimeLabel.Layout(0, 0.5f, 0, 0.5f, 5 + rankLabel.Width + avatar.Width + 5 + riderNameLabel.Width + 5, 0, 0, 0);
        }
    }
}
