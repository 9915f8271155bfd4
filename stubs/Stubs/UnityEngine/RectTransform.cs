// Stand-in for UnityEngine's RectTransform (headless): a Transform laid out in its parent's rectangle by anchors,
// pivot, anchoredPosition and sizeDelta, with rect computed from the parent's rect as Unity does. A root
// RectTransform holding a screen-space Canvas spans the Screen. When its size changes, the active scripts on the
// object get OnRectTransformDimensionsChange, and so do the children whose size depends on it.
using System;
using UnityEngine.Headless;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 min = anchorMinValue, max = anchorMaxValue, delta = sizeDeltaValue, pos = anchoredPositionValue;
            min[axis] = anchor;
            max[axis] = anchor;
            delta[axis] = size;
            pos[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
            anchorMinValue = min;
            anchorMaxValue = max;
            sizeDeltaValue = delta;
            anchoredPosition = pos;
        }

        /// <summary>The four corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 anchoredPositionValue;
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        float localZ;
        Vector2 lastSize = new Vector2(float.NaN, float.NaN);

        internal RectTransform() { }

        public Vector2 anchorMin { get => anchorMinValue; set { anchorMinValue = value; Changed(); } }
        public Vector2 anchorMax { get => anchorMaxValue; set { anchorMaxValue = value; Changed(); } }
        public Vector2 pivot { get => pivotValue; set { pivotValue = value; Changed(); } }
        public Vector2 anchoredPosition { get => anchoredPositionValue; set { anchoredPositionValue = value; Changed(); } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set { sizeDeltaValue = value; Changed(); } }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchoredPositionValue += Vector2.Scale(offset, Vector2.one - pivot);
                Changed();
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchoredPositionValue += Vector2.Scale(offset, pivot);
                Changed();
            }
        }

        /// <summary>The rectangle of the parent this one is laid out in.</summary>
        Rect ParentRect
        {
            get
            {
                if (parent is RectTransform p) return p.rect;
                if (SpansScreen)
                    return new Rect(0f, 0f, Screen.width, Screen.height);
                return new Rect(0f, 0f, 0f, 0f);
            }
        }

        bool SpansScreen => parent == null && gameObject != null && gameObject.GetComponent<Canvas>() is Canvas canvas
                            && canvas.renderMode != RenderMode.WorldSpace && canvas.placed;

        public Rect rect
        {
            get
            {
                Vector2 size = SpansScreen ? new Vector2(Screen.width, Screen.height)
                    : sizeDeltaValue + Vector2.Scale(anchorMaxValue - anchorMinValue, ParentRect.size);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where the pivot sits in the parent's space when anchoredPosition is zero.</summary>
        Vector2 AnchorReference
        {
            get
            {
                if (SpansScreen) return Vector2.Scale(pivotValue, new Vector2(Screen.width, Screen.height));
                Rect pr = ParentRect;
                return pr.position + Vector2.Scale(pr.size, anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference + anchoredPositionValue;
                return new Vector3(p.x, p.y, localZ);
            }
            set
            {
                localZ = value.z;
                anchoredPosition = (Vector2)value - AnchorReference;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = sizeDeltaValue;
            delta[i] = size - ParentRect.size[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDelta = delta;
        }

        internal override void OnParentChanged() => Changed();

        internal override void CopyLayoutFrom(Transform source)
        {
            if (!(source is RectTransform r)) { base.CopyLayoutFrom(source); return; }
            anchorMinValue = r.anchorMinValue;
            anchorMaxValue = r.anchorMaxValue;
            pivotValue = r.pivotValue;
            anchoredPositionValue = r.anchoredPositionValue;
            sizeDeltaValue = r.sizeDeltaValue;
            localZ = r.localZ;
        }

        /// <summary>Tells the scripts of this object and of the dependent children when the size changed.</summary>
        void Changed()
        {
            if (gameObject == null) return;
            Vector2 size = rect.size;
            if (size == lastSize && !float.IsNaN(lastSize.x)) return;
            lastSize = size;
            Lifecycle.SendToObject(gameObject, "OnRectTransformDimensionsChange");
            foreach (Transform child in ChildrenSnapshot())
                if (child is RectTransform rt) rt.Changed();
        }

        /// <summary>Called by each frame after LateUpdate, where Unity updates its canvases: a root canvas added since
        /// the last frame comes to span the screen (until then it keeps its own rectangle, as in Unity).</summary>
        internal static void PlaceRootCanvases()
        {
            foreach (GameObject go in SceneObjects.GetRootGameObjects())
                if (go.transform is RectTransform rt && go.GetComponent<Canvas>() is Canvas canvas && !canvas.placed)
                {
                    canvas.placed = true;
                    rt.Changed();
                }
        }

        /// <summary>Called when the screen's size changes: the root canvases follow it.</summary>
        internal static void ScreenResized()
        {
            foreach (GameObject go in SceneObjects.GetRootGameObjects())
                if (go.transform is RectTransform rt) rt.Changed();
        }
    }
}
