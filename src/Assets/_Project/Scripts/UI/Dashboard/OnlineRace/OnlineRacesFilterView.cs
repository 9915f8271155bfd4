/*
 * Renders the online race filter bar with two sort-field buttons, two direction buttons and a
 * search field with its button. Every button only reports the choice through OrderTypeAction,
 * OrderAction or SearchAction, so sorting and searching happen in whoever assigns those callbacks.
 * Each sort and direction button has two click listeners: one invokes the callback and one moves
 * its group's highlight. LayoutChildren chains the buttons left to right, each reading the
 * position of the one before.
 */
using System;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesFilterView : UIView
    {
        private const int SortButtonsSize = 20;
        /// <summary>
        /// Currently highlighted buttons of the sort-field group and the direction group.
        /// </summary>
        private FilterButton selectedOrderType;
        private FilterButton selectedOrder;

        /// <summary>
        /// Write-only. It clears the highlight on the previous button, then highlights the new one,
        /// and a null value would throw at SetSelected. Choosing the already highlighted button
        /// leaves it highlighted.
        /// </summary>
        private FilterButton SelectedOrderType
        {
            set
            {
                if (selectedOrderType != null)
                {
                    selectedOrderType.SetSelected(false);
                }
                selectedOrderType = value;
                selectedOrderType.SetSelected(true);
            }
        }
        
        private FilterButton SelectedOrder
        {
            set
            {
                if (selectedOrder != null)
                {
                    selectedOrder.SetSelected(false);
                }
                selectedOrder = value;
                selectedOrder.SetSelected(true);
            }
        }

        public FilterButton StartSortButton { get; private set; }
        public FilterButton LengthSortButton { get; private set; }
        public FilterButton AscendingButton { get; private set; }

        public FilterButton DescendingButton { get; private set; }

        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        /// <summary>
        /// Read at click time through null-conditional calls, so these may be assigned after
        /// Initialize and are skipped while unset.
        /// </summary>
        public Action<OnlineRaceOrderType> OrderTypeAction { get; set; }
        public Action<OnlineRaceOrder> OrderAction { get; set; }
        public Action<string> SearchAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black;

            StartSortButton = UIRect.Create<FilterButton>(transform, "StartSortButton");
            StartSortButton.SetLabel(I18n.Dashboard.Get("startFilterLabel"));
            // Listeners run in the order they were added, so the callback fires before the
            // highlight moves; clicking the active button reports the same choice again.
            StartSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(OnlineRaceOrderType.StartTime));
            StartSortButton.OnClick.AddListener(() => { SelectedOrderType = StartSortButton; });
            StartSortButton.Height = SortButtonsSize;

            LengthSortButton = UIRect.Create<FilterButton>(transform, "LengthSortButton");
            LengthSortButton.SetLabel(I18n.Dashboard.Get("lengthFilterLabel"));
            LengthSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(OnlineRaceOrderType.RaceLength));
            LengthSortButton.OnClick.AddListener(() => { SelectedOrderType = LengthSortButton; });
            LengthSortButton.Height = SortButtonsSize;

            AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
            AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
            AscendingButton.Image.Size = AscendingButton.Size;
            AscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(OnlineRaceOrder.Ascending));
            AscendingButton.OnClick.AddListener(() => { SelectedOrder = AscendingButton; });
            AscendingButton.Height = SortButtonsSize;

            DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
            DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
            DescendingButton.Image.Size = DescendingButton.Size;
            DescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(OnlineRaceOrder.Descending));
            DescendingButton.OnClick.AddListener(() => { SelectedOrder = DescendingButton; });
            DescendingButton.Height = SortButtonsSize;

            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small);
            // Searches only when the event reports the field as focused.
            SearchInput.OnEnterPressed.AddListener((focused) =>
            {
                if (focused)
                {
                    Search();
                }
            });

            SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.OnClick.AddListener(Search);

            // Highlights the defaults without invoking OrderTypeAction or OrderAction.
            SelectedOrderType = StartSortButton;
            SelectedOrder = AscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each sort button takes 17% of the bar width, for example 102 units of a 600-wide
            // bar.
            StartSortButton.Width = Width * 0.17f;
            LengthSortButton.Width = Width * 0.17f;
            // Half of the 20-unit height gives a 10 radius, which makes a round button.
            SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

            StartSortButton.Layout(0, .5f, 0, .5f, 5, 0, 0, 0);
            // Each Layout call below reads the previous button's Left or Width, so these calls
            // must stay in this order.
            LengthSortButton.Layout(0, .5f, 0, .5f, StartSortButton.Width, 0, 0, 0);
            AscendingButton.Layout(0, .5f, 0, .5f, LengthSortButton.Left + LengthSortButton.Width, 0, 0, 0);
            DescendingButton.Layout(0, .5f, 0, .5f, AscendingButton.Left + AscendingButton.Width + 10, 0, 0, 0);
            // The 2-unit shift comes after Layout so that Layout does not overwrite it.
            AscendingButton.Top += 2;
            DescendingButton.Top += 2;

            // For example, a 600-wide bar gives a 250-wide field.
            SearchInput.Width = Width / 2 - 50;
            SearchInput.Height = 30;
            SearchInput.Layout(1, .5f, 1, .5f, 0, 0, 10, 0);
            // Both share the right-hand anchor, and the button's offset is the field's width plus
            // 17 against the field's 10, which puts it just past the field's far edge.
            SearchButton.Layout(1, .5f, 1, .5f, 0, 0, 17 + SearchInput.Width, 0);
        }

        private void Search()
        {
            // Passes the text as typed, including an empty string.
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
