/*
 * Shows a vertically scrolling list split into sections, each with an optional header and any
 * number of rows, and only builds views for the part of the content inside the viewport.
 * ReloadData asks the data source for counts and heights and stores running offsets. LayoutItems
 * runs on each layout and each scroll: it turns the viewport's top and bottom offsets into paths,
 * retires the views outside that range, then walks every path in between and creates, reuses or
 * places its view. Retired views are destroyed, parked off-screen for reuse at the same path, or
 * queued by recycle id for GetRecycledItem. Selection is a set of paths kept apart from the views,
 * and each change asks the data source to refresh the affected path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    public class UIListView : UIScrollView
    {
        public class ItemSelectedEvent : UnityEvent<int, int> { }

        /// <summary>
        /// Raised at most once per frame, from Update, after any frame in which a path entered or
        /// left the visible set.
        /// </summary>
        public UnityEvent OnVisibleItemsChanged = new UnityEvent();

        public IListViewDataSource DataSource { get; set; }

        /// <summary>
        /// With int.MaxValue as the cap, RecycleItem never refuses an item because its queue is
        /// full.
        /// </summary>
        private const int MaxRecycledItemCount = int.MaxValue;
        /// <summary>
        /// Views that are kept but not shown are moved here, far outside the content, instead of
        /// being deactivated.
        /// </summary>
        private static readonly Vector2 InactivePosition = new Vector2(int.MaxValue, int.MaxValue);

        public ItemSelectedEvent OnItemSelected = new ItemSelectedEvent();

        /// <summary>
        /// Keyed by path, so iteration runs in path order. Inactive entries are views the data
        /// source did not mark AutoDestroy; they stay parked and are reused if their exact path
        /// becomes visible again.
        /// </summary>
        private SortedDictionary<ListViewPath, UIListViewItem> activeItems = new SortedDictionary<ListViewPath, UIListViewItem>();
        private SortedDictionary<ListViewPath, UIListViewItem> inactiveItems = new SortedDictionary<ListViewPath, UIListViewItem>();
        /// <summary>
        /// Headers are keyed by section only, because a section has at most one header.
        /// </summary>
        private SortedDictionary<int, Header> activeHeaders = new SortedDictionary<int, Header>();
        private SortedDictionary<int, Header> inactiveHeaders = new SortedDictionary<int, Header>();
        /// <summary>
        /// Items that AutoDestroy and have a RecycleId wait here, one FIFO queue per id, until
        /// GetRecycledItem hands them out.
        /// </summary>
        private Dictionary<string, Queue<UIListViewItem>> recycledItems = new Dictionary<string, Queue<UIListViewItem>>();
        private int sectionCount;
        /// <summary>
        /// These are filled by ReloadData. Example: section 0 has a header of 20 and rows of 40 and
        /// 40, and section 1 has no header and a row of 30. That gives sectionOffsets [0,100],
        /// rowOffsets [[20,60],[100]] and contentHeight 130.
        /// </summary>
        private int[] rowCounts;
        private float[] sectionOffsets;
        private float[][] rowOffsets;
        private float contentHeight;
        /// <summary>
        /// A header height of 0 or less means the section has no header path at all.
        /// </summary>
        private bool[] hasHeader;
        private bool activeItemsChanged;
        /// <summary>
        /// Holds paths rather than views, so selection survives views being parked, recycled or
        /// destroyed; ReloadData leaves it untouched.
        /// </summary>
        private HashSet<ListViewPath> selectedItems = new HashSet<ListViewPath>();

        private bool allowsSelection;
        /// <summary>
        /// Only views that are visible now get Interactable updated here; parked views receive the
        /// current value in LayoutItems when they come back.
        /// </summary>
        public bool AllowsSelection
        {
            get
            {
                return allowsSelection;
            }
            set
            {
                if (allowsSelection != value)
                {
                    // The field is stored before the other setter runs. When that setter calls
                    // back into this one, the values already match and the recursion stops.
                    allowsSelection = value;
                    // Update enabled
                    foreach (var item in activeItems.Values)
                    {
                        item.Interactable = AllowsSelection;
                    }
                    // And force-deselect all items
                    if (!allowsSelection)
                    {
                        AllowsMultipleSelection = false;
                        DeselectAllItems();
                    }
                }
            }
        }

        private bool allowsMultipleSelection;
        /// <summary>
        /// Turning multiple selection on also turns selection on. Turning it off clears the whole
        /// selection.
        /// </summary>
        public bool AllowsMultipleSelection
        {
            get
            {
                return allowsMultipleSelection;
            }
            set
            {
                if (allowsMultipleSelection != value)
                {
                    allowsMultipleSelection = value;
                    // Force-enable selection with multiple selection
                    if (allowsMultipleSelection)
                    {
                        AllowsSelection = true;
                    }
                    // Force-deselect all except one item
                    else
                    {
                        DeselectAllItems();
                    }
                }
            }
        }

        /// <summary>
        /// Selection starts enabled and scrolling is vertical only. Every scroll event re-runs
        /// LayoutItems through OnScroll.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            allowsSelection = true;
            Horizontal = false;
            VerticalScrollBarVisibility = UnityEngine.UI.ScrollRect.ScrollbarVisibility.AutoHide;
            OnValueChanged.AddListener(OnScroll);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The content is never shorter than the viewport, so a short list still fills the
            // scroll area.
            Content.Size = new Vector2(Width, Mathf.Max(Height, contentHeight));
            LayoutItems();
        }

        /// <summary>
        /// The first loop lays sections end to end: a section's start, then its header height, then
        /// each row's height in turn. After that, the old views are cleared. Visible items are
        /// recycled when possible and destroyed otherwise, whatever their AutoDestroy flag. Parked
        /// items and every header are destroyed. Views already in the recycle queues stay there.
        /// Setting NeedsLayoutChildren makes the next layout pass rebuild the visible views from
        /// the new data.
        /// </summary>
        public void ReloadData()
        {
            var offset = 0f;
            sectionCount = DataSource.GetSectionCount(this);
            rowCounts = new int[sectionCount];
            sectionOffsets = new float[sectionCount];
            rowOffsets = new float[sectionCount][];
            hasHeader = new bool[sectionCount];
            for (var section = 0; section < sectionCount; section++)
            {
                sectionOffsets[section] = offset;
                var headerHeight = DataSource.GetHeaderHeight(this, section);
                offset += headerHeight;
                hasHeader[section] = headerHeight > 0;
                var rowCount = DataSource.GetRowCount(this, section);
                rowCounts[section] = rowCount;
                rowOffsets[section] = new float[rowCount];
                for (var row = 0; row < rowCount; row++)
                {
                    rowOffsets[section][row] = offset;
                    offset += DataSource.GetItemHeight(this, section, row);
                }
            }
            contentHeight = offset;

            foreach (var item in activeItems.Values)
            {
                if (!RecycleItem(item))
                {
                    Destroy(item.gameObject);
                }
            }
            activeItems.Clear();
            foreach (var item in inactiveItems.Values)
            {
                Destroy(item.gameObject);
            }
            inactiveItems.Clear();

            foreach (var header in activeHeaders.Values)
            {
                Destroy(header.View.gameObject);
            }
            activeHeaders.Clear();
            foreach (var header in inactiveHeaders.Values)
            {
                Destroy(header.View.gameObject);
            }
            inactiveHeaders.Clear();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Firing the event here instead of inside LayoutItems folds many scroll passes in one
        /// frame into a single notification.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (activeItemsChanged)
            {
                OnVisibleItemsChanged.Invoke();
                activeItemsChanged = false;
            }
        }

        /// <summary>
        /// Finds only views in the visible set; a parked view for the same path is not returned.
        /// </summary>
        public UIListViewItem GetVisibleItem(ListViewPath path)
        {
            return activeItems.GetValueOrDefault(path);
        }

        /// <summary>
        /// Checks parked views as well, so a path that scrolls back into view gets its old view
        /// back instead of a new one.
        /// </summary>
        private UIListViewItem GetItem(ListViewPath path)
        {
            return activeItems.GetValueOrDefault(path) ?? inactiveItems.GetValueOrDefault(path);
        }

        public UIListViewItem[] VisibleItems => activeItems.Values.ToArray();
        public ListViewPath[] VisiblePaths => activeItems.Keys.ToArray();

        private Header GetHeader(int section)
        {
            return activeHeaders.GetValueOrDefault(section) ?? inactiveHeaders.GetValueOrDefault(section);
        }

        /// <summary>
        /// This is a linear scan over both maps. MinValue comes back when neither map holds the
        /// view, for example once it has been recycled.
        /// </summary>
        public ListViewPath GetPath(UIListViewItem item)
        {
            foreach (var kv in activeItems)
            {
                if (kv.Value.Equals(item))
                {
                    return kv.Key;
                }
            }
            foreach (var kv in inactiveItems)
            {
                if (kv.Value.Equals(item))
                {
                    return kv.Key;
                }
            }
            return ListViewPath.MinValue;
        }

        /// <summary>
        /// Maps a content offset to the header or row covering it. Using the example layout, offset
        /// 10 gives (0,-1), offset 70 gives (1,0)... falls in section 0 between 60 and 100, so it
        /// gives (0,1). Offset 130 equals contentHeight, so it gives MaxValue. Offsets above the
        /// first section give MinValue, and an empty list gives MaxValue.
        /// </summary>
        public ListViewPath GetPath(float offset)
        {
            if (sectionCount == 0)
            {
                return ListViewPath.MaxValue;
            }
            if (offset < sectionOffsets[0])
            {
                return ListViewPath.MinValue;
            }
            for (var section = 0; section < sectionCount; section++)
            {
                if (offset >= sectionOffsets[section] && offset < GetSectionEndOffset(section))
                {
                    if (offset < GetHeaderEndOffset(section))
                    {
                        return new ListViewPath(section, -1);
                    }
                    for (var row = 0; row < rowCounts[section]; row++)
                    {
                        if (offset >= rowOffsets[section][row] && offset < GetRowEndOffset(section, row))
                        {
                            return new ListViewPath(section, row);
                        }
                    }
                }
            }
            return ListViewPath.MaxValue;
        }

        /// <summary>
        /// The list never restyles a view on its own; every refresh, selection included, goes
        /// through the data source for that path.
        /// </summary>
        public void UpdateItem(ListViewPath path)
        {
            DataSource.UpdateItem(this, path.section, path.row);
        }

        public void UpdateVisibleItems()
        {
            foreach (var path in activeItems.Keys)
            {
                UpdateItem(path);
            }
        }

        /// <summary>
        /// In single-selection mode the earlier selection is cleared first, and each cleared path
        /// gets its own refresh.
        /// </summary>
        public void SelectItem(ListViewPath path)
        {
            if (!AllowsMultipleSelection)
            {
                DeselectAllItems();
            }
            selectedItems.Add(path);
            UpdateItem(path);
        }

        public void DeselectItem(ListViewPath path)
        {
            selectedItems.Remove(path);
            UpdateItem(path);
        }

        public void DeselectAllItems()
        {
            // Copied to an array because DeselectItem removes from the set that is being
            // enumerated.
            foreach (var path in selectedItems.ToArray())
            {
                DeselectItem(path);
            }
        }

        public bool IsItemSelected(ListViewPath path)
        {
            return selectedItems.Contains(path);
        }

        public ListViewPath[] SelectedPaths => selectedItems.ToArray();

        /// <summary>
        /// Row -1 addresses a section header. A position of 0 puts the item at the top of the
        /// viewport, 1 at the bottom and 0.5 in the middle. Example: a row spanning 60 to 100 in a
        /// viewport of 200 at 0.5 gives 60 - 0.5*(200-40) = -20. The offset is not clamped here.
        /// </summary>
        public void ScrollToPath(ListViewPath path, float position = 0.5f, bool animated = false)
        {
            float min, max;
            if (path.row == -1)
            {
                min = sectionOffsets[path.section];
                max = GetHeaderEndOffset(path.section);
            }
            else
            {
                min = rowOffsets[path.section][path.row];
                max = GetRowEndOffset(path.section, path.row);
            }
            var itemHeight = max - min;
            var offset = min - position * (Height - itemHeight);
            if (animated)
            {
                SetContentOffsetYAnimated(offset, 0.3f);
            }
            else
            {
                ContentOffsetY = offset;
            }
        }

        /// <summary>
        /// The visible range runs from the path at the top edge to the path at the bottom edge,
        /// both included, which is why the walk stops at the path after pathBottom. Views outside
        /// the range are retired before the walk, so reused views are not removed again.
        /// </summary>
        private void LayoutItems()
        {
            var offsetTop = ContentOffsetY;
            var offsetBottom = offsetTop + Height;
            var pathTop = GetPath(offsetTop);
            var pathBottom = GetPath(offsetBottom);

            HandleInactiveHeaders(pathTop, pathBottom);
            HandleInactiveItems(pathTop, pathBottom);

            var path = pathTop;
            // When pathBottom is MaxValue, GetNextPath returns MaxValue again, so the walk ends at
            // the last real path.
            var endPath = GetNextPath(pathBottom);
            while (path < endPath)
            {
                // MinValue means the viewport starts above the content; stepping from it moves
                // straight to the first real path.
                if (path == ListViewPath.MinValue)
                {
                    path = GetNextPath(path);
                    continue;
                }
                if (path.row == -1)
                {
                    var header = GetHeader(path.section);
                    if (header == null)
                    {
                        header = new Header();
                        // The data source decides, through the out flag, whether this header is
                        // destroyed or parked when it leaves the view.
                        header.View = DataSource.GetHeader(this, path.section, out header.AutoDestroy);
                        header.View.Parent = Content.transform;
                        header.View.Height = DataSource.GetHeaderHeight(this, path.section);
                    }
                    // Position and width are set on every pass because a reused header may be
                    // sitting at the parked position and the list width may have changed.
                    header.View.Position = new Vector2(0, sectionOffsets[path.section]);
                    header.View.Width = Width;
                    activeHeaders[path.section] = header;
                    inactiveHeaders.Remove(path.section);
                }
                else
                {
                    var item = GetItem(path);
                    if (item == null)
                    {
                        // Height is set only when the view is new; a reused view keeps the height
                        // from its earlier placement.
                        item = DataSource.GetItem(this, path.section, path.row);
                        item.Parent = Content.transform;
                        item.Height = DataSource.GetItemHeight(this, path.section, path.row);
                    }
                    // Position, width and interactivity are reapplied each pass for reused views,
                    // which may come from the parked position or from an earlier AllowsSelection
                    // value.
                    item.Position = new Vector2(0, rowOffsets[path.section][path.row]);
                    item.Width = Width;
                    item.Interactable = AllowsSelection;
                    // The change flag is raised only when a path newly enters the visible set, not
                    // for views that were already visible.
                    if (!activeItems.ContainsKey(path))
                    {
                        activeItems[path] = item;
                        activeItemsChanged = true;
                    }
                    if (inactiveItems.Remove(path))
                    {
                        // NOTE: Vertical reordering is the reason for calling this
                        UpdateItem(path);
                    }
                }
                path = GetNextPath(path);
            }
        }

        /// <summary>
        /// Sections are collected first and removed afterwards, because removing from a
        /// SortedDictionary while enumerating it throws. Headers are never recycled; they are
        /// either destroyed or parked under their section.
        /// </summary>
        private void HandleInactiveHeaders(ListViewPath pathTop, ListViewPath pathBottom)
        {
            var invisibleHeaders = new List<int>();
            foreach (var section in activeHeaders.Keys)
            {
                var path = new ListViewPath(section, -1);
                if (path < pathTop || path > pathBottom)
                {
                    invisibleHeaders.Add(section);
                }
            }
            foreach (var section in invisibleHeaders)
            {
                var item = activeHeaders[section];
                activeHeaders.Remove(section);
                if (item.AutoDestroy)
                {
                    Destroy(item.View.gameObject);
                }
                else
                {
                    item.View.Position = InactivePosition;
                    inactiveHeaders[section] = item;
                }
            }
        }

        /// <summary>
        /// Every removal raises the change flag. AutoDestroy items go to the recycle queue and are
        /// destroyed only if that fails. Other items are parked under their path so the same view
        /// can come back.
        /// </summary>
        private void HandleInactiveItems(ListViewPath pathTop, ListViewPath pathBottom)
        {
            var invisibleItems = new List<ListViewPath>();
            foreach (var path in activeItems.Keys)
            {
                if (path < pathTop || path > pathBottom)
                {
                    invisibleItems.Add(path);
                }
            }
            foreach (var path in invisibleItems)
            {
                var item = activeItems[path];
                activeItems.Remove(path);
                activeItemsChanged = true;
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
                    inactiveItems[path] = item;
                }
            }
        }

        /// <summary>
        /// Returns false when the item has no RecycleId or its queue is full, and the caller must
        /// then destroy it. A queued item is moved to the parked position so it is hidden until it
        /// is placed again.
        /// </summary>
        private bool RecycleItem(UIListViewItem item)
        {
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
            if (queue.Count >= MaxRecycledItemCount)
            {
                return false;
            }
            item.Position = InactivePosition;
            queue.Enqueue(item);
            return true;
        }

        /// <summary>
        /// Hands out the oldest queued view for the id, or null if none is waiting. The view keeps
        /// the parked position until LayoutItems places it.
        /// </summary>
        public UIListViewItem GetRecycledItem(string recycleId)
        {
            Queue<UIListViewItem> queue;
            if (recycledItems.TryGetValue(recycleId, out queue) && queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// A header path has row -1, so the row test below returns (section, 0) when the section
        /// has rows. Example: section 0 has a header and 2 rows, section 1 has nothing, and section
        /// 2 has no header and 1 row. From (0,1), section 1 is skipped and the result is (2,0).
        /// </summary>
        private ListViewPath GetNextPath(ListViewPath path)
        {
            // Special case for the last valid path
            if (path == ListViewPath.MaxValue)
            {
                return path;
            }
            // Special case for the first valid path
            if (path == ListViewPath.MinValue)
            {
                return GetFirstPath();
            }
            // Need to determine the next valid path
            var section = path.section;
            var row = path.row;
            // If row not in last row, then the next path is the next row
            if (row < rowCounts[section] - 1)
            {
                return new ListViewPath(section, row + 1);
            }
            // Otherwise, check next sections
            for (var i = section + 1; i < sectionCount; i++)
            {
                // If a section has header, then the next path is the section header
                if (hasHeader[i])
                {
                    return new ListViewPath(i, -1);
                }
                // Otherwise, if a section has rows, then the next path is the first row
                if (rowCounts[i] > 0)
                {
                    return new ListViewPath(i, 0);
                }
                // If no header or rows, continue to the next section
            }
            // No more sections, so invalid path
            return ListViewPath.MaxValue;
        }

        /// <summary>
        /// Returns MaxValue when no section has a header or any row, which makes LayoutItems place
        /// nothing.
        /// </summary>
        private ListViewPath GetFirstPath()
        {
            // Check all sections
            for (var section = 0; section < sectionCount; section++)
            {
                // If a section has header, then the first path is the section header
                if (hasHeader[section])
                {
                    return new ListViewPath(section, -1);
                }
                // Otherwise, if a section has rows, then the first path is the first row 
                if (rowCounts[section] > 0)
                {
                    return new ListViewPath(section, 0);
                }
                // If no header or rows, continue to the next section
            }
            // No sections, so invalid path
            return ListViewPath.MaxValue;
        }

        /// <summary>
        /// Sections sit end to end, so the next section's start is also this section's end.
        /// </summary>
        private float GetSectionEndOffset(int section)
        {
            // If last section, then its end is the content end
            if (section == sectionCount - 1)
            {
                return contentHeight;
            }
            // Otherwise, the section end is the next section start
            return sectionOffsets[section + 1];
        }

        /// <summary>
        /// A section without a header gives a zero-length range, so GetPath never returns its
        /// header path.
        /// </summary>
        private float GetHeaderEndOffset(int section)
        {
            // If a section doesn't have a header, then header end is section start
            if (!hasHeader[section])
            {
                return sectionOffsets[section];
            }
            // If a section has no rows, the header end is the section end
            if (rowCounts[section] == 0)
            {
                return GetSectionEndOffset(section);
            }
            // Otherwise, header end is the first row start
            return rowOffsets[section][0];
        }

        /// <summary>
        /// The last row runs up to the section end, so rows and sections together cover the offsets
        /// without gaps.
        /// </summary>
        private float GetRowEndOffset(int section, int row)
        {
            // If the row is last, then row end is the section end
            if (row == rowCounts[section] - 1)
            {
                return GetSectionEndOffset(section);
            }
            // Otherwise, row end is the next row start
            return rowOffsets[section][row + 1];
        }

        /// <summary>
        /// The scroll value is ignored; layout reads ContentOffsetY directly.
        /// </summary>
        private void OnScroll(Vector2 value)
        {
            LayoutItems();
        }

        /// <summary>
        /// AutoDestroy comes from the data source when the header is created and decides between
        /// destroying and parking it once it leaves the view.
        /// </summary>
        private class Header
        {
            public UIRect View;
            public bool AutoDestroy;
        }
    }
}
