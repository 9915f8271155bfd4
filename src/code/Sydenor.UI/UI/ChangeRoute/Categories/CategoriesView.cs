/*
 * Shows categories as a horizontally scrolling strip of tiles, with arrow buttons that page the
 * strip one slot at a time, and tracks which tile is selected. The view is its own list data
 * source: UpdateView copies the category list and reloads the list view, which then calls
 * GetItemCount and GetItem to fill recycled items. Clicking a tile sets SelectedIndex, which moves
 * the highlight from the old tile to the new one, and then raises CategorySelected with that
 * category's Id. A CategoriesViewController is added in Awake and supplies the data.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoriesView : UIView, IHorizontalListViewDataSource
    {
        private const string ItemRecycleId = "ItemRecycleId";

        /// <summary>
        /// Each tile is 188 by 100. With the 20-unit gap, every list slot is 208 wide, and that is
        /// the step used by GetItemWidth and by both arrow buttons.
        /// </summary>
        private const int CategoryViewWidth = 188;
        private const int CategoryViewHeight = 100;
        private const int Space = 20;
        private const int ItemWidth = CategoryViewWidth + Space;

        public UIHorizontalListView ListView { get; private set; }
        public System.Action DataChanged;
        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }

        public System.Action<int> CategorySelected { get; set; }
        public CategoriesViewController Controller { get; private set; }

        private List<CategoryData> categories = new List<CategoryData>();
        /// <summary>
        /// -1 means that no category is selected.
        /// </summary>
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Only tiles that the list view currently has as items get their highlight changed
                // here. For any other index GetCategoryView yields null, and the change shows up
                // when GetItem next builds that slot from selectedIndex.
                var currentSelectedIndex = SelectedIndex;

                if (currentSelectedIndex != -1)
                {
                    var currentSelectedView = GetCategoryView(currentSelectedIndex);
                    if (currentSelectedView != null)
                    {
                        currentSelectedView.Selected = false;
                    }
                }

                if (value != -1)
                {
                    var selectedView = GetCategoryView(value);
                    if (selectedView != null)
                    {
                        selectedView.Selected = true;
                    }
                }

                selectedIndex = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<CategoriesViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            ListView = HorizontalListViewFactory.Create(transform);
            ListView.DataSource = this;
            // The strip is paged with the arrow buttons, so the list's scroll bar object is
            // destroyed right after the list is created.
            Destroy(ListView.HorizontalScrollBar.gameObject);

            PreviousButton = UIButton.Create<UIButton>(transform, null);
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.Size = new Vector2(24, 48);
            PreviousButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-left");
            PreviousButton.OnClick.AddListener(Previous);

            NextButton = UIButton.Create<UIButton>(transform, null);
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(24, 48);
            NextButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            NextButton.OnClick.AddListener(Next);
        }

        public void UpdateView(IEnumerable<CategoryData> categories)
        {
            if (categories != null)
            {
                this.categories = new List<CategoryData>(categories);    
            }
            else
            {
                // A null source is kept as null. GetItemCount then reports 0, so the reload shows
                // an empty strip.
                this.categories = null;
            }
            
            ListView.ReloadData();
            DataChanged?.Invoke();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The list is 80 narrower than the view, which leaves 40 on each side for the arrows
            // pinned to the left and right edges.
            ListView.Size = new Vector2(Width - 80, Height);
            ListView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            PreviousButton.Layout(0f, 0.5f, 0f, 0.5f, 0, 0, 0, 0);
            NextButton.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 0, 0);
        }
        
        public int GetItemCount()
        {
            return GetItemCount(ListView);
        }

        public int GetItemCount(UIHorizontalListView listView)
        {
            if (categories == null)
            {
                return 0;
            }
            
            return categories.Count;
        }

        public UIListViewItem GetItem(int index)
        {
            return GetItem(ListView, index);
        }

        public UIListViewItem GetItem(UIHorizontalListView listView, int index)
        {
            // Items are reused by recycle id. Only a newly created item gets its id, its
            // auto-destroy flag and the fixed tile size.
            var item = listView.GetRecycledItem(ItemRecycleId) as CategoryListViewItem;
            if (item == null)
            {
                item = Create<CategoryListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.CategoryView.Size = new Vector2(CategoryViewWidth, CategoryViewHeight);
            }

            var category = categories[index];
            // A reused item still holds the click handler from the slot it last showed, so that
            // handler is cleared before the one for this index is added.
            item.CategoryView.OnClick.RemoveAllListeners();

            item.CategoryView.SetCategoryName(category.Name);
            item.CategoryView.SetCategoryLogo(category.PictureUrl);
            // A tile built after a selection change still gets the right highlight, because it
            // reads selectedIndex directly.
            item.CategoryView.Selected = index == selectedIndex;
            item.CategoryView.OnClick.AddListener(() =>
            {
                SelectedIndex = index;
                CategorySelected?.Invoke(category.Id);
            });

            return item;
        }

        public float GetItemWidth(UIHorizontalListView listView, int index)
        {
            return ItemWidth;
        }

        private void Next()
        {
            float currentIndex = ListView.ContentOffsetX / ItemWidth;
            // Moves forward one slot and snaps to a slot boundary. An offset of 300 gives 300/208
            // ≈ 1.44; adding 1 and rounding gives 2, so the new offset is 416.
            ListView.ContentOffsetX = Mathf.Round(currentIndex + 1) * ItemWidth;
        }

        private void Previous()
        {
            float currentIndex = ListView.ContentOffsetX / ItemWidth;

            // Moves back one slot with the same snapping. From 300, 1.44 - 1 rounds to 0, which
            // gives offset 0.
            ListView.ContentOffsetX = Mathf.Round(currentIndex - 1) * ItemWidth;
        }

        private CategoryView GetCategoryView(int index)
        {
            // Returns null when the list has no CategoryListViewItem at that index.
            return (ListView.GetItem(index) as CategoryListViewItem)?.CategoryView;
        }
    }
}
