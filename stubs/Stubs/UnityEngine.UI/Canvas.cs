// Stand-in for UnityEngine.UI's CanvasScaler and GraphicRaycaster (headless). The scaler sets its Canvas's
// scaleFactor from the Screen's size each frame (constant pixel size, or matched to a reference resolution); the
// raycaster finds the Graphics of its canvas under a screen position, honouring raycastTarget, CanvasGroups that
// block raycasts and Masks that clip.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        /// <summary>How the scene set it up (src/ doesn't set it; the start program does, as the scene would).</summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        /// <summary>0 matches the reference width, 1 its height, between them a blend (in log space).</summary>
        public float matchWidthOrHeight { get; set; }

        protected virtual void Update() => Handle();

        /// <summary>Computes the canvas's scale factor for the current screen size.</summary>
        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float factor = 1f;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f && referenceResolution.y > 0f)
            {
                double logWidth = System.Math.Log(Screen.width / referenceResolution.x, 2);
                double logHeight = System.Math.Log(Screen.height / referenceResolution.y, 2);
                factor = (float)System.Math.Pow(2, logWidth + (logHeight - logWidth) * Mathf.Clamp01(matchWidthOrHeight));
            }
            canvas.scaleFactor = factor;
        }
    }

    public partial class GraphicRaycaster : UIBehaviour
    {
        /// <summary>Adds the graphics of this canvas (not those of canvases nested in it) under the screen point.</summary>
        internal void Raycast(Vector2 screenPoint, List<Graphic> hits)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            foreach (Graphic g in GetComponentsInChildren<Graphic>())
                if (g.enabled && g.raycastTarget && g.canvas == canvas && Hits(g.rectTransform, screenPoint) && Reaches(g.transform, screenPoint))
                    hits.Add(g);
        }

        static bool Hits(RectTransform rt, Vector2 screenPoint) =>
            rt != null && rt.rect.Contains((Vector2)rt.InverseTransformPoint(screenPoint));

        /// <summary>No CanvasGroup above blocks raycasts and no Mask above clips the point away.</summary>
        static bool Reaches(Transform t, Vector2 screenPoint)
        {
            bool groupsDone = false;
            for (Transform p = t; p != null; p = p.parent)
            {
                if (!groupsDone)
                    foreach (CanvasGroup group in p.GetComponents<CanvasGroup>())
                    {
                        if (!group.enabled) continue;
                        if (!group.blocksRaycasts) return false;
                        if (group.ignoreParentGroups) groupsDone = true;
                    }
                if (p != t)
                    foreach (Mask mask in p.GetComponents<Mask>())
                        if (mask.enabled && !Hits(p as RectTransform, screenPoint)) return false;
            }
            return true;
        }
    }
}
