/*
 * Wraps Unity's ScrollRect in a view with a masked Viewport, a Content rect inside it and two
 * scrollbars. Positions are exposed as pixel offsets measured from the top-left, which are
 * converted to and from ScrollRect's normalized positions. Offsets can be set directly or animated
 * under named keys through AddAnimation. ScrollTo and GetTargetContentOffset move the content by
 * the smallest amount that brings a rect fully into view.
 */
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIScrollView : UIView
    {
        /// <summary>
        /// Given to both scrollbars by Initialize through SetScrollbarThickness.
        /// </summary>
        private const float DefaultScrollbarThickness = 20f;
        /// <summary>
        /// Becomes ScrollRect.scrollSensitivity, the distance moved per scroll-wheel step.
        /// </summary>
        private const int ScrollSensitivity = 40;
        /// <summary>
        /// Holds the offset chosen by the last ScrollTo that had to move.
        /// </summary>
        protected Vector2 targetContentOffset;

        public ScrollRect ScrollRectComponent { get; private set; }
        public UIView Viewport { get; private set; }
        public UIRect Content { get; private set; }
        public UIScrollbar HorizontalScrollBar { get; private set; }
        public UIScrollbar VerticalScrollBar { get; private set; }


        public bool Horizontal
        {
            get { return ScrollRectComponent.horizontal; }
            set { ScrollRectComponent.horizontal = value; }
        }

        public bool Vertical
        {
            get { return ScrollRectComponent.vertical; }
            set { ScrollRectComponent.vertical = value; }
        }

        public ScrollRect.MovementType MovementType
        {
            get { return ScrollRectComponent.movementType; }
            set { ScrollRectComponent.movementType = value; }
        }

        public float DecelerationRate
        {
            get { return ScrollRectComponent.decelerationRate; }
            set { ScrollRectComponent.decelerationRate = value; }
        }

        public ScrollRect.ScrollRectEvent OnValueChanged
        {
            get { return ScrollRectComponent.onValueChanged; }
            set { ScrollRectComponent.onValueChanged = value; }
        }

        public ScrollRect.ScrollbarVisibility HorizontalScrollBarVisibility
        {
            get { return ScrollRectComponent.horizontalScrollbarVisibility; }
            set { ScrollRectComponent.horizontalScrollbarVisibility = value; }
        }

        public ScrollRect.ScrollbarVisibility VerticalScrollBarVisibility
        {
            get { return ScrollRectComponent.verticalScrollbarVisibility; }
            set { ScrollRectComponent.verticalScrollbarVisibility = value; }
        }

        public float HorizontalNormalizedPosition
        {
            get
            {
                var value = ScrollRectComponent.horizontalNormalizedPosition;
                // A NaN position is read as 0 so the pixel offsets computed from it stay finite.
                return !float.IsNaN(value) ? value : 0f;
            }
            set { ScrollRectComponent.horizontalNormalizedPosition = value; }
        }

        public float VerticalNormalizedPosition
        {
            get
            {
                var value = ScrollRectComponent.verticalNormalizedPosition;
                return !float.IsNaN(value) ? value : 0f;
            }
            set { ScrollRectComponent.verticalNormalizedPosition = value; }
        }


        public Vector2 ContentOffset
        {
            get { return new Vector2(ContentOffsetX, ContentOffsetY); }
            set
            {
                ContentOffsetX = value.x;
                ContentOffsetY = value.y;
            }
        }

        public void SetContentOffsetAnimated(Vector2 contentOffset, float duration = 0.3f,
            System.Action completed = null)
        {
            var animation = new Vector2Animation(ContentOffset, contentOffset, duration, completed);
            AddAnimation("ContentOffset", animation);
        }

        public float ContentOffsetX
        {
            get
            {
                // The scroll range is the part of the content wider than the view, never below 0.
                // Example: Content.Width 500 and Width 200 give 300, so a normalized position of
                // 0.5 reads as offset 150.
                var contentLength = Mathf.Max(0, Content.Width - Width);
                return HorizontalNormalizedPosition * contentLength;
            }
            set
            {
                var contentLength = Mathf.Max(0, Content.Width - Width);
                // Offsets beyond the range are clamped to 0..1. Content no wider than the view
                // always gives position 0.
                HorizontalNormalizedPosition = contentLength > 0 ? Mathf.Clamp01(value / contentLength) : 0;
            }
        }

        public void SetContentOffsetXAnimated(float contentOffsetX, float duration = 0.3f,
            System.Action completed = null)
        {
            var animation = new FloatAnimation(ContentOffsetX, contentOffsetX, duration, completed);
            AddAnimation("ContentOffsetX", animation);
        }

        public float ContentOffsetY
        {
            get
            {
                var contentLength = Mathf.Max(0, Content.Height - Height);
                // ScrollRect's vertical position is 1 at the top, so it is flipped to make the
                // offset grow downward. Example: Content.Height 800 and Height 300 give a range of
                // 500, so a position of 0.8 reads as offset 100.
                return (1 - VerticalNormalizedPosition) * contentLength;
            }
            set
            {
                var contentLength = Mathf.Max(0, Content.Height - Height);
                // Applies the same flip in reverse: an offset of 100 in that range gives 1 - 0.2 =
                // 0.8.
                VerticalNormalizedPosition =
                    1 - (contentLength > 0 ? Mathf.Clamp01(value / contentLength) : 0);
            }
        }

        public void SetContentOffsetYAnimated(float contentOffsetY, float duration = 0.3f,
            System.Action completed = null)
        {
            var animation = new FloatAnimation(ContentOffsetY, contentOffsetY, duration, completed);
            AddAnimation("ContentOffsetY", animation);
        }

        public void SetScrollbarThickness(float thickness)
        {
            if (HorizontalScrollBar != null) HorizontalScrollBar.Thickness = thickness;
            if (VerticalScrollBar != null) VerticalScrollBar.Thickness = thickness;
        }

        /// <summary>
        /// rect is in content pixels, with y growing downward like ContentOffsetY.
        /// </summary>
        public virtual void ScrollTo(Rect rect, bool animated = false)
        {
            // Check current bounds.
            var left = ContentOffsetX;
            var right = left + Width;
            var top = ContentOffsetY;
            var bottom = top + Height;

            // Do nothing if the subview is completely within the current bounds.
            if (rect.xMin >= left && rect.xMax <= right &&
                rect.yMin >= top && rect.yMax <= bottom)
                return;

            // Scroll to a target content offset in the minimum distance.
            targetContentOffset = GetTargetContentOffset(rect);
            if (animated)
                SetContentOffsetAnimated(targetContentOffset);
            else
                ContentOffset = targetContentOffset;
        }

        /// <summary>
        /// Moves each axis only as far as needed. Example: offset x 100, Width 200 and a rect from
        /// 250 to 350 give x = 350 - 200 = 150. A rect larger than the view is aligned to its left
        /// or top edge, because that test runs first.
        /// </summary>
        protected virtual Vector2 GetTargetContentOffset(Rect rect)
        {
            var contentOffset = ContentOffset;

            if (rect.xMin < contentOffset.x)
                contentOffset.x = rect.xMin;
            else if (rect.xMax > contentOffset.x + Width)
                contentOffset.x = rect.xMax - Width;

            if (rect.yMin < contentOffset.y)
                contentOffset.y = rect.yMin;
            else if (rect.yMax > contentOffset.y + Height)
                contentOffset.y = rect.yMax - Height;

            // Not clamped here; the ContentOffsetX and ContentOffsetY setters clamp when the value
            // is applied.
            return contentOffset;
        }


        protected override void Initialize()
        {
            base.Initialize();

            Viewport = Create<UIView>(transform, "Viewport");
            Viewport.MaskChildren = true;
            // The Viewport's image is hidden but still works as the mask's shape.
            Viewport.MaskComponent.showMaskGraphic = false;
            // Content sits under the Viewport, so the mask clips it.
            Content = Create<UIRect>(Viewport.transform, "Content");
            HorizontalScrollBar = Create<UIScrollbar>(transform, "HorizontalScrollBar");
            HorizontalScrollBar.Direction = Scrollbar.Direction.LeftToRight;
            VerticalScrollBar = Create<UIScrollbar>(transform, "VerticalScrollBar");
            VerticalScrollBar.Direction = Scrollbar.Direction.BottomToTop;

            ScrollRectComponent = AddComponent<ScrollRect>();
            ScrollRectComponent.scrollSensitivity = ScrollSensitivity;
            ScrollRectComponent.viewport = Viewport.RectTransform;
            ScrollRectComponent.content = Content.RectTransform;
            ScrollRectComponent.horizontalScrollbar = HorizontalScrollBar.ScrollbarComponent;
            // With this mode each scrollbar hides when its axis has nothing to scroll, and the
            // viewport grows to fill the space.
            ScrollRectComponent.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            ScrollRectComponent.verticalScrollbar = VerticalScrollBar.ScrollbarComponent;
            ScrollRectComponent.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

            SetScrollbarThickness(DefaultScrollbarThickness);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (HorizontalScrollBar != null)
                HorizontalScrollBar.Layout(0, 1, 0, 1, 0, 0, 0, 0);
            if (VerticalScrollBar != null)
                VerticalScrollBar.Layout(1, 0, 1, 0, 0, 0, 0, 0);
        }
    }
}
