// Stand-in for UnityEngine.EventSystems.EventSystem (headless): the scene's one selection (which Selectable has the
// focus; selecting or deselecting an InputField starts or ends its edit) and the raycast of a screen position
// against the UI's GraphicRaycasters. No input device is read here: UnityEngine.Headless.UserInput acts as the user.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        GameObject selected;
        bool selecting;

        /// <summary>The first enabled EventSystem of the scene, or null.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected != null ? selected : null;

        public bool alreadySelecting => selecting;

        /// <summary>Moves the selection: the old object is deselected, then the new one selected.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                GameObject previous = this.selected;
                if (previous != null)
                    foreach (Selectable s in previous.GetComponents<Selectable>())
                        s.OnDeselected();
                this.selected = selected;
                if (selected != null)
                    foreach (Selectable s in selected.GetComponents<Selectable>())
                        s.OnSelected();
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>The UI objects under eventData.position, the topmost first: by their canvases' sorting order,
        /// then the later in the hierarchy (drawn over the earlier).</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<Graphic>();
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
                raycaster.Raycast(eventData.position, hits);
            var keys = new Dictionary<Graphic, (int order, List<int> path)>();
            foreach (Graphic g in hits) keys[g] = (SortingOrder(g.canvas), HierarchyPath(g.transform));
            hits.Sort((a, b) =>
            {
                var (ka, kb) = (keys[a], keys[b]);
                if (ka.order != kb.order) return kb.order.CompareTo(ka.order);
                return ComparePaths(kb.path, ka.path);
            });
            foreach (Graphic g in hits)
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }

        /// <summary>The sorting order a canvas draws with: its own when it overrides or is a root, else its parent's.</summary>
        static int SortingOrder(Canvas canvas)
        {
            for (Canvas c = canvas; c != null; c = c.transform.parent != null ? c.transform.parent.GetComponentInParent<Canvas>() : null)
                if (c.overrideSorting || c.isRootCanvas) return c.sortingOrder;
            return 0;
        }

        /// <summary>The root's place among the scene's roots, then each sibling index down to the object.</summary>
        static List<int> HierarchyPath(Transform t)
        {
            var path = new List<int>();
            for (; t.parent != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            path.Insert(0, System.Array.IndexOf(Headless.SceneObjects.GetRootGameObjects(), t.gameObject));
            return path;
        }

        static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }
}
