/*
 * Shows a centred row of round dots, one for each page, and lights the dot of CurrentPage. Setting
 * PageCount adds or removes dots and asks for a new layout, and LayoutChildren places them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
    // A row of dots, one a page, centred; the current page's dot is lit.
    public class UIPageControl : UIView
    {
        public const float DefaultDotSize = 8f;
        public const float DefaultSpace = 8f;

        private readonly List<UIView> dots = new List<UIView>();
        private int currentPage;

        private static readonly Color DotColor = new Color(1f, 1f, 1f, 0.25f);
        private static readonly Color CurrentDotColor = Color.white;

        public int PageCount
        {
            get { return dots.Count; }
            set
            {
                while (dots.Count < value)
                {
                    var dot = Create<UIView>(transform, "Dot" + dots.Count);
                    dot.Size = new Vector2(DefaultDotSize, DefaultDotSize);
                    dot.SetCornerRadius(DefaultDotSize / 2);
                    dot.RaycastTarget = false;
                    dots.Add(dot);
                }
                // Shrinks from the end; a negative count is treated as zero and leaves no dots.
                while (dots.Count > Mathf.Max(0, value))
                {
                    Destroy(dots[dots.Count - 1].gameObject);
                    dots.RemoveAt(dots.Count - 1);
                }
                // New dots need their colour, and removing dots may take away the lit one.
                UpdateColors();
                NeedsLayoutChildren = true;
            }
        }

        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                // Not clamped: a page outside 0 to PageCount - 1 leaves every dot dim.
                currentPage = value;
                UpdateColors();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Example: 3 dots take 3 * 8 + 2 * 8 = 40 units. In a 100-wide control the first sits
            // at 30 and the others at 46 and 62, each offset by half the spare height.
            var width = dots.Count * DefaultDotSize + Mathf.Max(0, dots.Count - 1) * DefaultSpace;
            var left = 0.5f * (Width - width);
            for (int i = 0; i < dots.Count; i++)
            {
                dots[i].Position = new Vector2(left + i * (DefaultDotSize + DefaultSpace), 0.5f * (Height - DefaultDotSize));
            }
        }

        private void UpdateColors()
        {
            for (int i = 0; i < dots.Count; i++)
            {
                dots[i].BackgroundColor = i == currentPage ? CurrentDotColor : DotColor;
            }
        }
    }
}
