// Stand-in for UnityEngine.UI's ScrollRect (headless): the content's offset within the viewport as normalized
// positions (0 = left/bottom edge shown, 1 = right/top), computed from the real rectangles; each frame the content
// is kept within bounds (unless unrestricted), the scrollbars follow (value, size, hidden when not needed), the
// viewport fills the scroll rect when asked to expand, and onValueChanged is raised when the position moved.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Vector2 lastPosition = new Vector2(float.NaN, float.NaN);

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Elastic acts like Clamped in this stub, since KeepInBounds snaps the content straight
        /// back within the view each frame; in Unity, Elastic lets the content overshoot the view
        /// while it is dragged and eases it back over time by its elasticity.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        /// <summary>
        /// Moving this bar does not scroll the content in this stub, which only writes the bar's
        /// value and size; Unity's ScrollRect listens to the scrollbar's onValueChanged and moves
        /// the content to match.
        /// </summary>
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;

        /// <summary>The view's and the content's rectangles, both in the view's local space.</summary>
        bool GetBounds(out Rect view, out Rect contentBounds)
        {
            view = default;
            contentBounds = default;
            RectTransform viewRect = ViewRect;
            if (content == null || viewRect == null) return false;
            view = viewRect.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector2 min = viewRect.InverseTransformPoint(corners[0]), max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector2 p = viewRect.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            contentBounds = new Rect(min, max - min);
            return true;
        }

        float GetNormalizedPosition(int axis)
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return 0f;
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0f) return view.min[axis] > bounds.min[axis] ? 1f : 0f;
            return (view.min[axis] - bounds.min[axis]) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return;
            float hidden = bounds.size[axis] - view.size[axis];
            float wantedMin = view.min[axis] - value * hidden;
            float shift = wantedMin - bounds.min[axis];
            if (Mathf.Abs(shift) <= 0.01f) return;
            Vector2 position = content.anchoredPosition;
            position[axis] += shift;
            content.anchoredPosition = position;
        }

        /// <summary>Keeps the content covering the view where it can, for the restricted movement types.</summary>
        void KeepInBounds()
        {
            if (movementType == MovementType.Unrestricted || !GetBounds(out Rect view, out Rect bounds)) return;
            Vector2 shift = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (bounds.size[axis] <= view.size[axis])
                    shift[axis] = view.max[axis] - bounds.max[axis] - (view.size[axis] - bounds.size[axis]) * ContentPivot(axis);
                else if (bounds.min[axis] > view.min[axis]) shift[axis] = view.min[axis] - bounds.min[axis];
                else if (bounds.max[axis] < view.max[axis]) shift[axis] = view.max[axis] - bounds.max[axis];
            }
            if (shift.sqrMagnitude > 0.0001f) content.anchoredPosition += shift;
        }

        float ContentPivot(int axis) => content.pivot[axis];

        void UpdateScrollbars()
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return;
            UpdateScrollbar(horizontalScrollbar, horizontalScrollbarVisibility, 0, view, bounds);
            UpdateScrollbar(verticalScrollbar, verticalScrollbarVisibility, 1, view, bounds);
        }

        void UpdateScrollbar(Scrollbar bar, ScrollbarVisibility visibility, int axis, Rect view, Rect bounds)
        {
            if (bar == null) return;
            bool needed = bounds.size[axis] > view.size[axis] + 0.01f;
            if (visibility != ScrollbarVisibility.Permanent && bar.gameObject.activeSelf != needed) bar.gameObject.SetActive(needed);
            bar.size = bounds.size[axis] > 0f ? Mathf.Clamp01(view.size[axis] / bounds.size[axis]) : 1f;
            bar.value = GetNormalizedPosition(axis);
        }

        /// <summary>With AutoHideAndExpandViewport, the viewport fills the scroll rect less the scrollbars shown.</summary>
        void ExpandViewport()
        {
            if (viewport == null || viewport.parent != transform) return;
            bool expandH = horizontalScrollbarVisibility == ScrollbarVisibility.AutoHideAndExpandViewport;
            bool expandV = verticalScrollbarVisibility == ScrollbarVisibility.AutoHideAndExpandViewport;
            if (!expandH && !expandV) return;
            float width = expandV && verticalScrollbar != null && verticalScrollbar.gameObject.activeSelf
                ? ((RectTransform)verticalScrollbar.transform).rect.width : 0f;
            float height = expandH && horizontalScrollbar != null && horizontalScrollbar.gameObject.activeSelf
                ? ((RectTransform)horizontalScrollbar.transform).rect.height : 0f;
            if (viewport.anchorMin != Vector2.zero) viewport.anchorMin = Vector2.zero;
            if (viewport.anchorMax != Vector2.one) viewport.anchorMax = Vector2.one;
            var sizeDelta = new Vector2(-width, -height);
            if (viewport.sizeDelta != sizeDelta) viewport.sizeDelta = sizeDelta;
            var position = new Vector2(-width * viewport.pivot.x, height * (1f - viewport.pivot.y));
            if (viewport.anchoredPosition != position) viewport.anchoredPosition = position;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ExpandViewport();
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            ExpandViewport();
            KeepInBounds();
            UpdateScrollbars();
            ExpandViewport();
            Vector2 position = content.anchoredPosition;
            // Here, only a change of the content's anchored position raises onValueChanged, and
            // the first position seen is taken silently; Unity also raises it when the view or
            // content bounds change.
            if (position != lastPosition)
            {
                bool first = float.IsNaN(lastPosition.x);
                lastPosition = position;
                if (!first) onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
