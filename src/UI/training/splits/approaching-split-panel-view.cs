/*
 * Black split panel shown while the rider approaches a split. It shows the split's route distance,
 * the remaining distance, and a bar covering the last 500 units before the split. Set stores the
 * split distance; UpdatePanel then derives the remaining distance and progress from it, so Set
 * must run first.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class ApproachingSplitPanelView : SplitPanelViewBase
    {
        /// <summary>
        /// Uses the same units as splitDistance and riderDistance. The progress bar spans this
        /// window.
        /// </summary>
        private const double SplitDisplayDistance = 500;

        private UILabel splitDistanceLabel;
        private UILabel splitDistanceUnitsLabel;
        private UILabel distanceToSplitLabel;
        private UILabel distanceToSplitUnitsLabel;
        private UISlider splitProgressSlider;
        private double splitDistance;

        protected override void Initialize()
        {
            base.Initialize();

            splitDistanceLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, "1.29", 28, FontTypeFace.Monospaced);
            splitDistanceLabel.Size = new Vector2(75, 30);
            splitDistanceLabel.Color = Colors.White;
            splitDistanceLabel.Alignment = TextAnchor.MiddleRight;

            // Each units label is a child of its number label, so it is laid out relative to that
            // number.
            splitDistanceUnitsLabel = Sydenor.UI.Factories.LabelFactory.Create(splitDistanceLabel.transform, "km", 19, FontTypeFace.Proportional);
            splitDistanceUnitsLabel.Size = new Vector2(35, 25);
            splitDistanceUnitsLabel.Color = Colors.White;
            splitDistanceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

            distanceToSplitLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, "500", 28, FontTypeFace.Monospaced);
            distanceToSplitLabel.Size = new Vector2(80, 30);
            distanceToSplitLabel.Color = Colors.White;
            distanceToSplitLabel.Alignment = TextAnchor.MiddleRight;

            distanceToSplitUnitsLabel = Sydenor.UI.Factories.LabelFactory.Create(distanceToSplitLabel.transform, "m", 19, FontTypeFace.Proportional);
            distanceToSplitUnitsLabel.Size = new Vector2(35, 25);
            distanceToSplitUnitsLabel.Color = Colors.White;
            distanceToSplitUnitsLabel.Alignment = TextAnchor.UpperLeft;

            splitProgressSlider = UIRect.Create<UISlider>(transform);
            // Width already holds the base panel width because base.Initialize ran first, giving a
            // 348-wide slider.
            splitProgressSlider.Size = new Vector2(Width - 20, 16);
            splitProgressSlider.Background.SetCornerRadius(6);
            splitProgressSlider.Background.BackgroundColor = Colors.White20;
            splitProgressSlider.Fill.SetCornerRadius(6);
            splitProgressSlider.Fill.BackgroundColor = Colors.Blue;
            // With the handle hidden, the slider serves only as a fill bar.
            splitProgressSlider.Handle.gameObject.SetActive(false);
        }

        public void Set(string splitName, double splitDistance, UnitSystem unitSystem)
        {
            SetSplitPanelTitle(splitName);
            this.splitDistance = splitDistance;
            // FormatDistanceParts returns the number at index 0 and the unit at index 1.
            var distanceParts = Sydenor.Utils.Units.FormatDistanceParts(splitDistance, unitSystem);
            splitDistanceLabel.Text = distanceParts[0];
            splitDistanceUnitsLabel.Text = distanceParts[1];
            NeedsLayoutChildren = true;
        }

        public void UpdatePanel(double riderDistance, UnitSystem unitSystem)
        {
            // The remaining distance is split minus rider. It turns negative once the rider is
            // past the split and is formatted as it is.
            var distanceParts = Sydenor.Utils.Units.FormatDistanceParts(splitDistance - riderDistance, unitSystem);
            distanceToSplitLabel.Text = distanceParts[0];
            distanceToSplitUnitsLabel.Text = distanceParts[1];
            splitProgressSlider.Value = (float)ComputeProgress(riderDistance);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            splitDistanceLabel.Layout(0, 0, 0, 0, 10, 16, 0, 0);
            splitDistanceUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 2, 2, 0, 0);

            distanceToSplitLabel.Layout(1, 0, 1, 0, 0, 17, 36, 0);
            distanceToSplitUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 4, 2, 0, 0);

            splitProgressSlider.Layout(0.5f, 0, 0.5f, 0, 0, 50, 0, 0);
        }

        protected override Color SetBackgroundColor()
        {
            return Colors.Black;
        }

        /// <summary>
        /// Progress is the fraction of the window covered and is not clamped here. A split at 1290
        /// gives start 790 and span 500, so a rider at 1040 gives 0.5. A split at 300 gives start
        /// −200, which shrinks the span to 300 with start 0, so a rider at 150 gives 0.5.
        /// </summary>
        private double ComputeProgress(double riderDistance)
        {
            var start = splitDistance - SplitDisplayDistance;
            var duration = SplitDisplayDistance;
            if (start < 0)
            {
                duration += start;
                start = 0;
            }
            return (riderDistance - start) / duration;
        }
    }
}
