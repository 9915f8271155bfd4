/*
 * Full-width overlay strip with a split panel on the left and a grid of rider rows to its right.
 * Awake attaches the SplitResultsViewController that drives it. The controller swaps panels
 * through UpdateApproachingSplitPanel and ShowOnSplitPanel and keeps rows in step through
 * SetResultView and RemoveResults. Update recomputes each frame how many three-row columns fit,
 * and the controller reads that as its row capacity. Sizes divide by the UI scale from settings.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsView : UIView
    {
        public const int ResultsPerColumn = 3; //number of results per column

        protected const int inset = 10;
        protected const int height = 95;

        protected SplitPanelViewBase splitPanelView;
        protected UIRect resultsPanel;

        private GridLayoutGroup resultsLayout;

        public int ResultColumns { get; protected set; }

        public SplitResultsViewController Controller { get; private set; }

        /// <summary>
        /// The row count is the grid panel's child count. Rows passed to Destroy still count until
        /// the end of the frame.
        /// </summary>
        public int DisplayedResults => resultsLayout.transform.childCount;

        private Vector2 GetSize()
        {
            // Sizes are in unscaled units. If GetScale returns 1.2 on a 1920 screen, width is 1600
            // − 20/1.2 ≈ 1583.3.
            return new Vector2(Screen.width / UIUtils.GetScale(Controller.Settings.UIScale) - (2 * inset) / UIUtils.GetScale(Controller.Settings.UIScale), height);
        }

        protected override void Awake()
        {
            base.Awake();
            // The controller is added in Awake because Initialize and GetSize read
            // Controller.Settings.
            Controller = this.AddComponent<SplitResultsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
            Size = GetSize();

            resultsPanel = UIRect.Create<UIRect>(transform);
            
            resultsLayout = resultsPanel.AddComponent<GridLayoutGroup>();
            resultsLayout.cellSize = new Vector2(311, 29);
            resultsLayout.spacing = new Vector2(4, 4);
            resultsLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
            // A vertical start axis with a fixed row count of 3 fills column by column: indices
            // 0–2 form the first column, 3–5 the second.
            resultsLayout.startAxis = GridLayoutGroup.Axis.Vertical;
            resultsLayout.childAlignment = TextAnchor.UpperLeft;
            resultsLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            resultsLayout.constraintCount = ResultsPerColumn;
        }

        protected override void Update()
        {
            base.Update();
            CalculateResultsColumnsCount();
        }

        //helper method to calculate the amount of columns in relation to the width of the screen
        private void CalculateResultsColumnsCount()
        {
            var columns = 1;

            // The loop finds the first count whose required width, 311×scale×(1+columns), reaches
            // Width×scale. It then keeps one fewer column, but never fewer than 1. With Width 1583
            // and scale 1.2, it stops at 5 (2239.2 ≥ 1899.6), giving 4 columns.
            while (CalculateResultsWidth(columns) < Width * UIUtils.GetScale(Controller.Settings.UIScale))
            {
                ++columns;
            }

            ResultColumns = Mathf.Max(columns - 1, 1);
        }

        private float CalculateResultsWidth(int columns)
        {
            return 311 * UIUtils.GetScale(Controller.Settings.UIScale) + columns * 311 * UIUtils.GetScale(Controller.Settings.UIScale);
        }

        private SplitResultView AddResultView()
        {
            return UIRect.Create<SplitResultView>(resultsPanel.transform);
        }

        private SplitResultView GetResultView(int index)
        {
            // An index past the last child appends a new row. This lands at that index only
            // because the controller fills indices in order from 0.
            if (index > resultsLayout.transform.childCount - 1)
            {
                return AddResultView();
            }

            return resultsLayout.transform.GetChild(index).GetComponent<SplitResultView>();
        }

        public void SetResultView(int index, int rank, Color riderColor, string avatarUrl, string riderName, double time, double leaderTime, bool mainRider = false, bool leader = false)
        {
            var resultView = GetResultView(index);
            resultView.Set(rank, riderColor, avatarUrl, riderName, time, leaderTime, mainRider, leader);
        }

        private void RemoveResultView(int index)
        {
            if (index >= resultsLayout.transform.childCount)
            {
                return;
            }

            Destroy((resultsLayout.transform.GetChild(index)).gameObject);
        }

        public void UpdateApproachingSplitPanel(string splitName, double splitDistance, double mainRiderDistance)
        {
            // The first call, or the first after the result card, creates and Sets a fresh
            // approach panel. Later calls only update it, so progress first appears on the
            // following call.
            if (splitPanelView == null || splitPanelView is OnSplitPanelView)
            {
                if (splitPanelView is OnSplitPanelView)
                {
                    Destroy(splitPanelView.gameObject);
                }
                splitPanelView = UIRect.Create<ApproachingSplitPanelView>(transform);
                (splitPanelView as ApproachingSplitPanelView).Set(splitName, splitDistance, Controller.UnitSystem);
                NeedsLayoutChildren = true;
            }
            else
            {
                (splitPanelView as ApproachingSplitPanelView).UpdatePanel(mainRiderDistance, Controller.UnitSystem);
            }
        }

        public void ShowOnSplitPanel(string splitName, string riderName, int riderRank, double riderTime)
        {
            // Destroys the current panel whatever its type and replaces it with the result card.
            Destroy(splitPanelView.gameObject);
            splitPanelView = UIRect.Create<OnSplitPanelView>(transform);
            (splitPanelView as OnSplitPanelView).Set(splitName, riderName, riderRank, riderTime);
            NeedsLayoutChildren = true;
        }

        public void RemoveResults(int count)
        {
            for (var i = 0; i < count; ++i)
            {
                // Destroy is deferred, so childCount stays the same during the loop and
                // subtracting i walks back from the last row. A count of 0 or less removes
                // nothing.
                RemoveResultView(resultsLayout.transform.childCount - 1 - i);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = GetSize();

            if (splitPanelView != null)
            {
                splitPanelView.Layout(0, 0, 0, 0, 0, 0, 0, 0);
 
                // The results panel takes the width left after the panel and inset, and is placed
                // just right of them, so it is laid out only once a panel exists.
                resultsPanel.Size = new Vector2(Width - (splitPanelView.Width / UIUtils.GetScale(Controller.Settings.UIScale) + inset / UIUtils.GetScale(Controller.Settings.UIScale)), height);
                resultsPanel.Layout(0, 0, 0, 0, splitPanelView.Width + inset, 0, 0, 0);
            }
        }
    }
}
