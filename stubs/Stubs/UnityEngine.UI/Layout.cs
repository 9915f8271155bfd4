// Stand-in for UnityEngine.UI's automatic layout (headless): LayoutGroup with HorizontalLayoutGroup,
// VerticalLayoutGroup and GridLayoutGroup, and ContentSizeFitter. Each frame (LateUpdate) the topmost layout
// component of a subtree lays it out, width first, then height: sizes are asked bottom-up (a Text's measure,
// an Image's sprite, a group's children), then fitters and groups set sizes and positions top-down, with
// padding, spacing, child alignment, child size control and expansion, as the real components do.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What a component tells the layout about the size it wants along an axis (0 = x, 1 = y).</summary>
    internal interface ILayoutInput
    {
        float Min(int axis);
        float Preferred(int axis);
        /// <summary>How much of the extra room it takes relative to its siblings; negative when it says nothing.</summary>
        float Flexible(int axis);
    }

    public abstract partial class LayoutGroup : UIBehaviour, ILayoutInput
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The children laid out: active ones with a RectTransform, in sibling order.</summary>
        internal List<RectTransform> RectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                RectTransform rt = rectTransform;
                if (rt == null) return list;
                // Every active child counts here; Unity also leaves out children whose
                // LayoutElement, or other ILayoutIgnorer, sets ignoreLayout.
                for (int i = 0; i < rt.childCount; i++)
                    if (rt.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) list.Add(child);
                return list;
            }
        }

        internal abstract void Measure(int axis, out float min, out float preferred, out float flexible);

        /// <summary>Sets the children's sizes and positions along the axis, within this rect.</summary>
        internal abstract void Arrange(int axis);

        float ILayoutInput.Min(int axis) { Measure(axis, out float min, out _, out _); return min; }
        float ILayoutInput.Preferred(int axis) { Measure(axis, out _, out float preferred, out _); return preferred; }
        float ILayoutInput.Flexible(int axis) { Measure(axis, out _, out _, out float flexible); return flexible; }

        internal float Padding(int axis) => axis == 0 ? padding.horizontal : padding.vertical;
        internal float PaddingStart(int axis) => axis == 0 ? padding.left : padding.top;

        /// <summary>0 for left/top, 0.5 for the middle, 1 for right/bottom.</summary>
        internal float Alignment(int axis) => axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

        /// <summary>Where a block of that size starts so that it sits aligned within the padded rect.</summary>
        internal float StartOffset(int axis, float requiredWithoutPadding)
        {
            float available = rectTransform.rect.size[axis];
            float surplus = available - (requiredWithoutPadding + Padding(axis));
            return PaddingStart(axis) + surplus * Alignment(axis);
        }

        /// <summary>Places a child at pos from the left (x) or top (y) edge, with a size or keeping its own.</summary>
        internal static void Place(RectTransform child, int axis, float pos, float? size = null)
        {
            float s = size ?? child.sizeDelta[axis];
            RectTransform.Edge edge = axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top;
            Vector2 min = child.anchorMin, max = child.anchorMax, delta = child.sizeDelta, position = child.anchoredPosition;
            float anchor = axis == 0 ? 0f : 1f;
            float wanted = axis == 0 ? pos + s * child.pivot[axis] : -pos - s * (1f - child.pivot[axis]);
            if (min[axis] == anchor && max[axis] == anchor && Mathf.Approximately(delta[axis], s) && Mathf.Approximately(position[axis], wanted))
                return;
            child.SetInsetAndSizeFromParentEdge(edge, pos, s);
        }

        /// <summary>
        /// The whole subtree is laid out again every frame; Unity lays out only what was marked
        /// dirty, when the canvas is about to render.
        /// </summary>
        protected virtual void LateUpdate() => LayoutEngine.RebuildIfRoot(this);
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        internal abstract bool IsVertical { get; }

        bool Controls(int axis) => axis == 0 ? childControlWidth : childControlHeight;
        bool Expands(int axis) => axis == 0 ? childForceExpandWidth : childForceExpandHeight;

        void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (Controls(axis))
            {
                min = LayoutEngine.Min(child, axis);
                preferred = LayoutEngine.Preferred(child, axis);
                flexible = LayoutEngine.Flexible(child, axis);
            }
            else
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0f;
            }
            if (Expands(axis)) flexible = Mathf.Max(flexible, 1f);
        }

        internal override void Measure(int axis, out float min, out float preferred, out float flexible)
        {
            float pad = Padding(axis);
            bool across = IsVertical != (axis == 1);
            min = preferred = pad;
            flexible = 0f;
            List<RectTransform> children = RectChildren;
            foreach (RectTransform child in children)
            {
                ChildSizes(child, axis, out float cMin, out float cPreferred, out float cFlexible);
                if (across)
                {
                    min = Mathf.Max(min, cMin + pad);
                    preferred = Mathf.Max(preferred, cPreferred + pad);
                    flexible = Mathf.Max(flexible, cFlexible);
                }
                else
                {
                    min += cMin + spacing;
                    preferred += cPreferred + spacing;
                    flexible += cFlexible;
                }
            }
            if (!across && children.Count > 0)
            {
                min -= spacing;
                preferred -= spacing;
            }
            preferred = Mathf.Max(min, preferred);
        }

        internal override void Arrange(int axis)
        {
            float size = rectTransform.rect.size[axis];
            bool across = IsVertical != (axis == 1);
            List<RectTransform> children = RectChildren;
            if (across)
            {
                float inner = size - Padding(axis);
                foreach (RectTransform child in children)
                {
                    ChildSizes(child, axis, out float min, out float preferred, out float flexible);
                    float space = Mathf.Clamp(inner, min, flexible > 0f ? size : preferred);
                    float start = StartOffset(axis, space);
                    if (Controls(axis)) Place(child, axis, start, space);
                    else Place(child, axis, start + (space - child.sizeDelta[axis]) * Alignment(axis));
                }
                return;
            }
            Measure(axis, out float totalMin, out float totalPreferred, out float totalFlexible);
            float pos = PaddingStart(axis);
            float perFlexible = 0f;
            float surplus = size - totalPreferred;
            if (surplus > 0f)
            {
                if (totalFlexible == 0f) pos = StartOffset(axis, totalPreferred - Padding(axis));
                else perFlexible = surplus / totalFlexible;
            }
            float minToPreferred = totalMin != totalPreferred ? Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin)) : 0f;
            foreach (RectTransform child in children)
            {
                ChildSizes(child, axis, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, minToPreferred) + flexible * perFlexible;
                if (Controls(axis)) Place(child, axis, pos, childSize);
                else Place(child, axis, pos + (childSize - child.sizeDelta[axis]) * Alignment(axis));
                pos += childSize + spacing;
            }
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => false;
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => true;
    }

    /// <summary>Lays its children out as cells of one size in rows and columns.</summary>
    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        /// <summary>Columns and rows for n cells: fixed by the constraint, else as many columns as the width holds.</summary>
        void Grid(int n, out int columns, out int rows)
        {
            int count = Mathf.Max(1, constraintCount);
            switch (constraint)
            {
                case Constraint.FixedColumnCount:
                    columns = count;
                    rows = Mathf.CeilToInt(n / (float)columns);
                    break;
                case Constraint.FixedRowCount:
                    rows = count;
                    columns = Mathf.CeilToInt(n / (float)rows);
                    break;
                default:
                    float width = rectTransform.rect.width - padding.horizontal + spacing.x;
                    columns = Mathf.Max(1, Mathf.FloorToInt((width + 0.001f) / (cellSize.x + spacing.x)));
                    rows = Mathf.CeilToInt(n / (float)columns);
                    break;
            }
            // Columns are capped at the child count, and both counts are at least one. So a
            // FixedColumnCount grid with fewer children than constraintCount is measured narrower
            // than in Unity, which measures constraintCount columns. An empty grid is measured as
            // at least one cell, where Unity can measure none.
            columns = Mathf.Max(1, Mathf.Min(columns, Mathf.Max(1, n)));
            rows = Mathf.Max(1, rows);
        }

        float Extent(int axis, int cells) => cells * cellSize[axis] + (cells - 1) * spacing[axis] + Padding(axis);

        internal override void Measure(int axis, out float min, out float preferred, out float flexible)
        {
            int n = RectChildren.Count;
            flexible = -1f;
            if (axis == 0 && constraint == Constraint.Flexible)
            {
                min = Extent(0, 1);
                preferred = Extent(0, Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(n))));
                return;
            }
            Grid(n, out int columns, out int rows);
            min = preferred = Extent(axis, axis == 0 ? columns : rows);
        }

        internal override void Arrange(int axis)
        {
            List<RectTransform> children = RectChildren;
            Grid(children.Count, out int columns, out int rows);
            int cellsAlong = axis == 0 ? columns : rows;
            float start = StartOffset(axis, Extent(axis, cellsAlong) - Padding(axis));
            bool flip = axis == 0 ? startCorner == Corner.UpperRight || startCorner == Corner.LowerRight
                : startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight;
            for (int i = 0; i < children.Count; i++)
            {
                // With a Flexible constraint and a vertical start axis, each column here holds
                // ceil(n / columns) children, with the column count set by the width; Unity
                // instead fills each column with as many cells as the rect's height holds.
                int column = startAxis == Axis.Horizontal ? i % columns : i / rows;
                int row = startAxis == Axis.Horizontal ? i / columns : i % rows;
                int index = axis == 0 ? column : row;
                if (flip) index = cellsAlong - 1 - index;
                Place(children[i], axis, start + index * (cellSize[axis] + spacing[axis]), cellSize[axis]);
            }
        }
    }

    /// <summary>Sizes its own RectTransform to its content's minimum or preferred size.</summary>
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        internal void Fit(int axis)
        {
            FitMode mode = axis == 0 ? horizontalFit : verticalFit;
            if (mode == FitMode.Unconstrained || !(transform is RectTransform rt)) return;
            float size = mode == FitMode.MinSize ? LayoutEngine.Min(rt, axis) : LayoutEngine.Preferred(rt, axis);
            if (!Mathf.Approximately(rt.rect.size[axis], size))
                rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        /// <summary>
        /// This runs every frame, as the layout groups do, not on Unity's dirty marking.
        /// </summary>
        protected virtual void LateUpdate() => LayoutEngine.RebuildIfRoot(this);
    }

    /// <summary>The layout pass: sizes asked of a RectTransform's layout components, and the top-down rebuild.</summary>
    internal static partial class LayoutEngine
    {
        static int lastFrame = -1;
        static readonly HashSet<Transform> rebuiltThisFrame = new HashSet<Transform>();

        /// <summary>Sizes asked during one pass along an axis: the inputs are read once, before anything is set,
        /// as the real layout does (and nested groups aren't measured again for each ancestor).</summary>
        static readonly Dictionary<RectTransform, (float min, float preferred, float flexible)> passSizes =
            new Dictionary<RectTransform, (float, float, float)>();
        static int passAxis = -1;

        static (float min, float preferred, float flexible) Sizes(RectTransform rt, int axis)
        {
            if (axis == passAxis && passSizes.TryGetValue(rt, out var cached)) return cached;
            float min = 0f, preferred = 0f, flexible = 0f;
            // Every enabled input counts alike here, and the largest value wins; Unity's
            // LayoutUtility first keeps only the inputs of the highest layoutPriority, so one
            // input can override another's smaller size.
            foreach (ILayoutInput input in rt.GetComponents<ILayoutInput>())
            {
                if (!(input is Behaviour b) || !b.enabled) continue;
                min = Mathf.Max(min, input.Min(axis));
                preferred = Mathf.Max(preferred, input.Preferred(axis));
                flexible = Mathf.Max(flexible, input.Flexible(axis));
            }
            var sizes = (min, Mathf.Max(min, preferred), flexible);
            if (axis == passAxis) passSizes[rt] = sizes;
            return sizes;
        }

        internal static float Min(RectTransform rt, int axis) => Sizes(rt, axis).min;
        internal static float Preferred(RectTransform rt, int axis) => Sizes(rt, axis).preferred;
        internal static float Flexible(RectTransform rt, int axis) => Sizes(rt, axis).flexible;

        static bool HasLayoutGroup(Transform t)
        {
            if (t == null) return false;
            foreach (LayoutGroup g in t.GetComponents<LayoutGroup>())
                if (g.enabled) return true;
            return false;
        }

        /// <summary>Lays out the subtree of the component's object unless a parent's layout group takes care of it.</summary>
        internal static void RebuildIfRoot(Component component)
        {
            Transform t = component.transform;
            if (HasLayoutGroup(t.parent)) return;
            if (lastFrame != Time.frameCount)
            {
                lastFrame = Time.frameCount;
                rebuiltThisFrame.Clear();
            }
            if (!rebuiltThisFrame.Add(t)) return;
            Rebuild(t);
        }

        /// <summary>Widths first, then heights (a wrapped text's height depends on its width).</summary>
        internal static void Rebuild(Transform root)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                passSizes.Clear();
                passAxis = axis;
                try { Apply(root, axis); }
                finally { passAxis = -1; passSizes.Clear(); }
            }
        }

        static void Apply(Transform t, int axis)
        {
            if (!(t is RectTransform) || !t.gameObject.activeInHierarchy) return;
            foreach (ContentSizeFitter fitter in t.GetComponents<ContentSizeFitter>())
                if (fitter.enabled) fitter.Fit(axis);
            foreach (LayoutGroup group in t.GetComponents<LayoutGroup>())
                if (group.enabled) group.Arrange(axis);
            for (int i = 0; i < t.childCount; i++) Apply(t.GetChild(i), axis);
        }
    }
}
