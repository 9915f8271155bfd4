// Stand-in for UnityEngine's Canvas and CanvasGroup (headless): the settings the UI code sets and reads; a root
// screen-space Canvas makes its RectTransform span the Screen from the frame's canvas update on (see
// RectTransform.cs). Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        /// <summary>Set by the frame's canvas update: from then on a root canvas spans the screen.</summary>
        internal bool placed;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
    }

    /// <summary>Alpha and interactivity of a subtree.</summary>
    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
