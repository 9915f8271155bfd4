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
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0)
                {
                    systems.RemoveAt(index);
                    systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject => selected;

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

        /// <summary>The UI objects under eventData.position, the topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic graphic, int sortingOrder, int depth)>();
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
                raycaster.Raycast(eventData.position, hits);
            hits.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
            foreach (var hit in hits)
                raycastResults.Add(new RaycastResult { gameObject = hit.graphic.gameObject });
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
