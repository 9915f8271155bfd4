/*
 * Blue card shown once the rider has passed a split. It shows the split name with " Results", the
 * rider's name, an optional rank line and the split time formatted from seconds. Each Set call
 * rewrites all of these texts.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class OnSplitPanelView : SplitPanelViewBase
    {
        private UILabel riderNameLabel;
        private UILabel riderRankLabel;
        private UILabel riderTimeLabel;

        protected override void Initialize()
        {
            base.Initialize();

            riderNameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 28, FontTypeFace.Proportional);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Size = new Vector2(169, 33);
            riderNameLabel.Alignment = TextAnchor.UpperLeft;
            // Name and rank wrap within 169 units and cut off extra lines, so long text cannot
            // spill onto the time on the right.
            riderNameLabel.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;

            riderRankLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            riderRankLabel.Color = Colors.White50;
            riderRankLabel.Size = new Vector2(169, 23);
            riderRankLabel.Alignment = TextAnchor.UpperLeft;
            riderRankLabel.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            riderRankLabel.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;

            riderTimeLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Size = new Vector2(177, 67);
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        public void Set(string splitName, string riderName, int riderRank, double riderTime)
        {
            SetSplitPanelTitle(splitName + " Results");
            riderNameLabel.Text = riderName;
            // A rank of 0 or less hides the rank line; a positive rank shows it as "Rank #n".
            if (riderRank > 0)
            {
                riderRankLabel.Active = true;
                riderRankLabel.Text = $"Rank #{riderRank}";
            }
            else
            {
                riderRankLabel.Active = false;
            }
            // riderTime is in seconds and is formatted with TimeFormat.Style1.
            riderTimeLabel.Text = TimeFormatter.Format(riderTime, TimeFormat.Style1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Name and rank share a left offset of 15, with the rank 30 below the name. The time
            // sits against the other side at 22 down.
            riderNameLabel.Layout(0, 0, 0, 0, 15, 27, 0, 0);
            riderRankLabel.Layout(0, 0, 0, 0, 15, 57, 0, 0);
            riderTimeLabel.Layout(1, 0, 1, 0, 0, 22, 11, 0);
        }

        protected override Color SetBackgroundColor()
        {
            return Colors.Blue;
        }
    }
}
