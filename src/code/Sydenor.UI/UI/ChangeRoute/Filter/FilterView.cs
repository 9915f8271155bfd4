/*
 * A bar with a title, five buttons that choose the property routes are ordered by, and two buttons
 * that choose ascending or descending order. Each button reports its choice through
 * OrderTypeAction or OrderAction and then moves the highlight to itself, so one filter button and
 * one sort button are highlighted at a time. The view starts with Alphabetical and Ascending
 * highlighted, without invoking either action. LayoutChildren pins the title to the left and the
 * sort buttons to the right, spreads the filter buttons over the space between them, and rounds
 * every button using half the bar's height.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using Sydenor.UI.ChangeRoute.Routes;

namespace Sydenor.UI.ChangeRoute.Filter
{
    public class FilterView : UIRect
    {
        private const string SortAscendingIcon = "Images/Icons/filter-up";
        private const string SortDescendingIcon = "Images/Icons/filter-down";

        private UILabel filterLabel;
        private FilterButton selectedFilter;
        private FilterButton selectedSort;

        public System.Action<RouteOrderType> OrderTypeAction { get; set; }
        public System.Action<RouteOrder> OrderAction { get; set; }

        public FilterButton AlphabeticalButton { get; private set; }
        public FilterButton DistanceButton { get; private set; }
        public FilterButton RatingButton { get; private set; }
        public FilterButton AvgGradeButton { get; private set; }
        public FilterButton MaxGradeButton { get; private set; }

        public FilterButton SortAscendingButton { get; private set; }
        public FilterButton SortDescendingButton { get; private set; }

        /// <summary>
        /// This property can only be assigned. An assignment unhighlights the previous button and
        /// highlights the new one; on the first assignment there is nothing to unhighlight.
        /// </summary>
        private FilterButton SelectedFilter
        {
            set
            {
                if (selectedFilter != null)
                {
                    selectedFilter.SetSelected(false);
                }
                selectedFilter = value;
                selectedFilter.SetSelected(true);
            }
        }

        private FilterButton SelectedSort
        {
            set
            {
                if (selectedSort != null)
                {
                    selectedSort.SetSelected(false);
                }
                selectedSort = value;
                selectedSort.SetSelected(true);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            filterLabel = LabelFactory.Create(transform, I18n.Route.Get("filterTitle"), 19);
            filterLabel.Color = Colors.LightGray;

            AlphabeticalButton = Create<FilterButton>(transform, "AlphabeticalButton");
            AlphabeticalButton.SetLabel(I18n.Route.Get("filterAlphabetical"));
            // The action listener is added before the highlight listener, so subscribers are
            // notified before the highlight moves.
            AlphabeticalButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Name));
            AlphabeticalButton.OnClick.AddListener(() => SelectedFilter = AlphabeticalButton);
            // Each of the five order buttons gets the same 150 minimum width before its preferred
            // width is applied.
            AlphabeticalButton.MinWidth = 150;
            AlphabeticalButton.SetPreferredWidth();

            DistanceButton = Create<FilterButton>(transform, "DistanceButton");
            DistanceButton.SetLabel(I18n.Route.Get("filterDistance"));
            DistanceButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Distance));
            DistanceButton.OnClick.AddListener(() => SelectedFilter = DistanceButton);
            DistanceButton.MinWidth = 150;
            DistanceButton.SetPreferredWidth();

            RatingButton = Create<FilterButton>(transform, "RatingButton");
            RatingButton.SetLabel(I18n.Route.Get("filterRating"));
            RatingButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Rating));
            RatingButton.OnClick.AddListener(() => SelectedFilter = RatingButton);
            RatingButton.MinWidth = 150;
            RatingButton.SetPreferredWidth();

            AvgGradeButton = Create<FilterButton>(transform, "AvgGradeButton");
            AvgGradeButton.SetLabel(I18n.Route.Get("filterAverageGrade"));
            AvgGradeButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.AverageGrade));
            AvgGradeButton.OnClick.AddListener(() => SelectedFilter = AvgGradeButton);
            AvgGradeButton.MinWidth = 150;
            AvgGradeButton.SetPreferredWidth();

            MaxGradeButton = Create<FilterButton>(transform, "MaxGradeButton");
            MaxGradeButton.SetLabel(I18n.Route.Get("filterMaxGrade"));
            MaxGradeButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.MaxGrade));
            MaxGradeButton.OnClick.AddListener(() => SelectedFilter = MaxGradeButton);
            MaxGradeButton.MinWidth = 150;
            MaxGradeButton.SetPreferredWidth();

            SortAscendingButton = Create<FilterButton>(transform, "SortAscendingButton");
            // The sort buttons show icons instead of labels, with a 25 by 18 icon inside a 44 by
            // 44 button.
            SortAscendingButton.Image.Sprite = Resources.Load<Sprite>(SortAscendingIcon);
            SortAscendingButton.Size = new Vector2(44, 44);
            SortAscendingButton.Image.Size = new Vector2(25, 18);
            SortAscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RouteOrder.Ascending));
            SortAscendingButton.OnClick.AddListener(() => SelectedSort = SortAscendingButton);

            SortDescendingButton = Create<FilterButton>(transform, "SortDescendingButton");
            SortDescendingButton.Image.Sprite = Resources.Load<Sprite>(SortDescendingIcon);
            SortDescendingButton.Size = new Vector2(44, 44);
            SortDescendingButton.Image.Size = new Vector2(25, 18);
            SortDescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RouteOrder.Descending));
            SortDescendingButton.OnClick.AddListener(() => SelectedSort = SortDescendingButton);

            // This sets the initial highlight only. OrderTypeAction and OrderAction are not raised
            // here, so listeners get no event for the starting state.
            SelectedFilter = AlphabeticalButton;
            SelectedSort = SortAscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            filterLabel.TrimSize();
            filterLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);

            // The descending button is laid out first, because the ascending button's offset is
            // computed from its Left. With Width 800 and Left 756, the offset is 800 - 756 + 10 =
            // 54.
            SortDescendingButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);
            SortAscendingButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - SortDescendingButton.Left + 10, 0);

            // The filter buttons share the span from 50 past the title's right edge to 50 before
            // the ascending button's left edge. That is why the title and the sort buttons are
            // positioned before this step.
            float margin = 50;
            float filterButtonsMinX = filterLabel.Right + margin;
            float filterButtonMaxX = SortAscendingButton.Left - margin;

            var filterButtons = new[]
            {
                AlphabeticalButton, DistanceButton, RatingButton, AvgGradeButton, MaxGradeButton
            };

            var rect = new Rect(filterButtonsMinX, 0, filterButtonMaxX - filterButtonsMinX, Height);
            filterButtons.LayoutGroup(rect);

            // Every corner gets half the bar height. A 44-high bar gives a radius of 22, so the
            // filter buttons become pills and the square sort buttons become circles.
            var corners = Vector4.one * Height / 2;
            foreach (var button in filterButtons)
            {
                button.Height = Height;
                button.CornerRadius = corners;
            }

            // The sort buttons become Height by Height squares, which replaces the 44 by 44 size
            // set in Initialize.
            SortAscendingButton.Size = new Vector2(Height, Height);
            SortDescendingButton.Size = new Vector2(Height, Height);
            SortAscendingButton.CornerRadius = corners;
            SortDescendingButton.CornerRadius = corners;
        }
    }
}
