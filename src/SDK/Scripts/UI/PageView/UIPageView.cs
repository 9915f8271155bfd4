using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
    // Pages side by side in a row scrolled sideways, VisiblePageCount of them in sight at once; each page is
    // sized to its share of the width. OnValueChanged (the scroll view's) reports when the row moved.
    public class UIPageView : UIScrollView
    {
        public const float PageAnimationDuration = 0.3f;

        private readonly List<UIRect> pages = new List<UIRect>();
        private int visiblePageCount = 1;
        private int targetPage = -1;

        public int PageCount => pages.Count;

        public int VisiblePageCount
        {
            get { return visiblePageCount; }
            set
            {
                visiblePageCount = Mathf.Max(1, value);
                NeedsLayoutChildren = true;
            }
        }

        public float PageWidth => Width / VisiblePageCount;

        // The page at the left of the view: the one being scrolled to while the view moves to a page.
        public int CurrentPage
        {
            get
            {
                if (pages.Count == 0)
                {
                    return 0;
                }
                if (IsAnimating && targetPage >= 0)
                {
                    return targetPage;
                }
                var page = PageWidth > 0 ? Mathf.RoundToInt(ContentOffsetX / PageWidth) : 0;
                return Mathf.Clamp(page, 0, LastPage);
            }
        }

        private int LastPage => Mathf.Max(0, pages.Count - VisiblePageCount);

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
            // Pages show where they are; no scroll bars.
            ScrollRectComponent.horizontalScrollbar = null;
            ScrollRectComponent.verticalScrollbar = null;
            HorizontalScrollBar.Hidden = true;
            VerticalScrollBar.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var pageWidth = PageWidth;
            Content.Size = new Vector2(Mathf.Max(Width, pages.Count * pageWidth), Height);
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Size = new Vector2(pageWidth, Height);
                pages[i].Position = new Vector2(i * pageWidth, 0f);
            }
        }

        public void AddPage(UIRect page)
        {
            page.Parent = Content.transform;
            pages.Add(page);
            NeedsLayoutChildren = true;
        }

        public UIRect GetPage(int index)
        {
            return pages[index];
        }

        public void RemovePage(int index)
        {
            Destroy(pages[index].gameObject);
            pages.RemoveAt(index);
            NeedsLayoutChildren = true;
        }

        public void RemoveAllPages()
        {
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                RemovePage(i);
            }
            ContentOffsetX = 0f;
        }

        public void ShowPage(int index)
        {
            ShowPage(index, false);
        }

        public void ShowPage(int index, bool animated)
        {
            LayoutChildrenIfNeeded();
            index = Mathf.Clamp(index, 0, LastPage);
            var offset = index * PageWidth;
            if (animated)
            {
                targetPage = index;
                SetContentOffsetXAnimated(offset, PageAnimationDuration, () => targetPage = -1);
            }
            else
            {
                StopAllAnimations();
                targetPage = -1;
                ContentOffsetX = offset;
            }
        }

        public void ShowNextPage()
        {
            ShowNextPage(false);
        }

        // Scrolls to the next page; from the last one, back to the first when rolling.
        public void ShowNextPage(bool roll)
        {
            var page = CurrentPage;
            if (page < LastPage)
            {
                ShowPage(page + 1, true);
            }
            else if (roll)
            {
                ShowPage(0, true);
            }
        }

        public void ShowPreviousPage()
        {
            ShowPreviousPage(false);
        }

        // Scrolls to the previous page; from the first one, on to the last when rolling.
        public void ShowPreviousPage(bool roll)
        {
            var page = CurrentPage;
            if (page > 0)
            {
                ShowPage(page - 1, true);
            }
            else if (roll)
            {
                ShowPage(LastPage, true);
            }
        }
    }
}
