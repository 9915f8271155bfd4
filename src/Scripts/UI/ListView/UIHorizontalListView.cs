/*
 * Lays out one sideways row of items of varied widths and creates only those in sight. ReloadData
 * asks DataSource for the count and each width and stores every item's left edge. LayoutItems runs
 * on layout and on every scroll; it drops items that left the view and fetches those that entered
 * it, reusing a parked item for the same index before asking DataSource. Items with a RecycleId go
 * into queues that DataSource draws from through GetRecycledItem. Changes to the visible set are
 * gathered in a flag and reported once in Update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    // A single row of items scrolled sideways; like UIListView it only holds the items in sight, asking its data
    // source for them by index and handing items that scroll away back for reuse by their RecycleId.
    public class UIHorizontalListView : UIScrollView
    {
        /// <summary>
        /// Far-off position where parked and recycled items are kept out of sight.
        /// </summary>
        private static readonly Vector2 InactivePosition = new Vector2(int.MaxValue, int.MaxValue);

        public IHorizontalListViewDataSource DataSource { get; set; }

        public UnityEvent OnVisibleItemsChanged = new UnityEvent();

        /// <summary>
        /// Sorted by index, so VisibleItems come out left to right.
        /// </summary>
        private SortedDictionary<int, UIListViewItem> activeItems = new SortedDictionary<int, UIListViewItem>();
        /// <summary>
        /// Items without AutoDestroy that scrolled away, kept under their index so they come back
        /// as they were.
        /// </summary>
        private SortedDictionary<int, UIListViewItem> inactiveItems = new SortedDictionary<int, UIListViewItem>();
        private Dictionary<string, Queue<UIListViewItem>> recycledItems = new Dictionary<string, Queue<UIListViewItem>>();
        /// <summary>
        /// Left edge of each item in content coordinates; the last item's right edge is
        /// contentWidth.
        /// </summary>
        private float[] itemOffsets = new float[0];
        private float contentWidth;
        /// <summary>
        /// Set whenever an item enters or leaves the visible set, so several changes in one frame
        /// raise one OnVisibleItemsChanged.
        /// </summary>
        private bool activeItemsChanged;

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
            HorizontalScrollBarVisibility = UnityEngine.UI.ScrollRect.ScrollbarVisibility.AutoHide;
            OnValueChanged.AddListener(OnScroll);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Content.Size = new Vector2(Mathf.Max(Width, contentWidth), Height);
            LayoutItems();
        }

        protected override void Update()
        {
            base.Update();
            if (activeItemsChanged)
            {
                OnVisibleItemsChanged.Invoke();
                activeItemsChanged = false;
            }
        }

        public UIListViewItem[] VisibleItems => activeItems.Values.ToArray();

        public void ReloadData()
        {
            int count = DataSource != null ? DataSource.GetItemCount(this) : 0;
            itemOffsets = new float[count];
            float offset = 0f;
            for (int index = 0; index < count; index++)
            {
                itemOffsets[index] = offset;
                // Example: widths 100, 50 and 80 give offsets 0, 100 and 150 and a content width
                // of 230.
                offset += DataSource.GetItemWidth(this, index);
            }
            contentWidth = offset;

            // Old items may stand for other data after a reload, so all of them leave the view:
            // recyclable ones are queued and the rest destroyed.
            foreach (var item in activeItems.Values)
            {
                if (!RecycleItem(item))
                {
                    Destroy(item.gameObject);
                }
            }
            activeItems.Clear();
            activeItemsChanged = true;
            // Parked items are tied to an old index, so they are destroyed rather than kept.
            foreach (var item in inactiveItems.Values)
            {
                Destroy(item.gameObject);
            }
            inactiveItems.Clear();

            NeedsLayoutChildren = true;
        }

        // The item at index while it is in sight, else null.
        public UIListViewItem GetItem(int index)
        {
            UIListViewItem item;
            return activeItems.TryGetValue(index, out item) ? item : null;
        }

        public UIListViewItem GetRecycledItem(string recycleId)
        {
            Queue<UIListViewItem> queue;
            if (recycledItems.TryGetValue(recycleId, out queue) && queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        private float GetItemEndOffset(int index)
        {
            // The last item ends at the content width, since it has no next offset.
            return index == itemOffsets.Length - 1 ? contentWidth : itemOffsets[index + 1];
        }

        private void LayoutItems()
        {
            float left = ContentOffsetX;
            float right = left + Width;

            var hiddenIndices = new List<int>();
            foreach (var index in activeItems.Keys)
            {
                // Also catches indices past a shortened count. An item that touches the window
                // only at an edge counts as out of sight.
                if (index >= itemOffsets.Length || GetItemEndOffset(index) <= left || itemOffsets[index] >= right)
                {
                    hiddenIndices.Add(index);
                }
            }
            foreach (var index in hiddenIndices)
            {
                var item = activeItems[index];
                activeItems.Remove(index);
                activeItemsChanged = true;
                // AutoDestroy items go to the recycle queue or are destroyed; others are parked
                // under their index.
                if (item.AutoDestroy)
                {
                    if (!RecycleItem(item))
                    {
                        Destroy(item.gameObject);
                    }
                }
                else
                {
                    item.Position = InactivePosition;
                    inactiveItems[index] = item;
                }
            }

            for (int index = 0; index < itemOffsets.Length; index++)
            {
                if (GetItemEndOffset(index) <= left || itemOffsets[index] >= right)
                {
                    continue;
                }
                UIListViewItem item;
                if (!activeItems.TryGetValue(index, out item))
                {
                    if (inactiveItems.TryGetValue(index, out item))
                    {
                        inactiveItems.Remove(index);
                    }
                    else
                    {
                        // DataSource may hand back an item from GetRecycledItem; it is placed
                        // under Content either way.
                        item = DataSource.GetItem(this, index);
                        item.Parent = Content.transform;
                    }
                    activeItems[index] = item;
                    activeItemsChanged = true;
                }
                // Width comes from the offsets, so item 1 of the example is 50 wide at x 100,
                // stretched to the view's height.
                item.Width = GetItemEndOffset(index) - itemOffsets[index];
                item.Height = Height;
                item.Position = new Vector2(itemOffsets[index], 0f);
            }
        }

        private bool RecycleItem(UIListViewItem item)
        {
            // Items without a RecycleId are not queued, and the caller destroys them.
            if (string.IsNullOrEmpty(item.RecycleId))
            {
                return false;
            }
            Queue<UIListViewItem> queue;
            if (!recycledItems.TryGetValue(item.RecycleId, out queue))
            {
                queue = new Queue<UIListViewItem>();
                recycledItems[item.RecycleId] = queue;
            }
            item.Position = InactivePosition;
            queue.Enqueue(item);
            return true;
        }

        private void OnScroll(Vector2 value)
        {
            LayoutItems();
        }
    }
}
