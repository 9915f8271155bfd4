// Part of the headless stand-in of Unity's UI: what the start program calls to act as the user, sending the events
// the EventSystem would send for a mouse click, typing into a field or pressing Submit, and telling what a person
// would read on a component.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
    public static partial class UserInput
    {
        /// <summary>The objects the pointer is over since the last click (the clicked one and its parents).</summary>
        static List<GameObject> hovered = new List<GameObject>();

        /// <summary>Clicks the object as the mouse would: pointer exit/enter as the pointer moves onto it, then the
        /// selection moves to it (or is cleared) and the click goes to the object or its nearest parent that takes
        /// clicks. False when the object is inactive or not shown, raycasts to it are blocked, or nothing takes the
        /// click.</summary>
        public static bool Click(GameObject target)
        {
            // Unlike Unity, no raycast is made: the object gets the click even when another covers
            // it or no Graphic on it takes raycasts.
            if (target == null || !target.activeInHierarchy || !RaycastsReach(target)) return false;
            var eventData = new PointerEventData(EventSystem.current) { position = ScreenCenter(target) };
            MovePointerTo(target, eventData);

            EventSystem system = EventSystem.current;
            GameObject selectable = Nearest<Selectable>(target)?.gameObject;
            if (system != null && !system.alreadySelecting && selectable != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null);
            Selectable s = selectable != null ? selectable.GetComponent<Selectable>() : null;
            if (s != null && s.IsActive() && s.IsInteractable() && s.navigation.mode != Navigation.Mode.None) s.Select();

            IPointerClickHandler handler = Nearest<IPointerClickHandler>(target);
            if (handler == null) return false;
            // Only the click is sent; Unity also sends pointer down and up first.
            Send(() => handler.OnPointerClick(eventData));
            return true;
        }

        /// <summary>Types the text into the object's InputField (on it or below it): the field takes the focus, the
        /// text replaces what it held one character at a time (onValueChanged each), then the edit ends (onEndEdit).</summary>
        public static bool Type(GameObject target, string text)
        {
            InputField field = target != null ? target.GetComponentInChildren<InputField>() : null;
            if (field == null || !field.IsActive() || !field.IsInteractable()) return false;
            Click(field.gameObject);
            if (!field.isFocused) field.ActivateInputField();
            text ??= "";
            Send(() =>
            {
                if (text.Length == 0) field.text = "";
                for (int i = 1; i <= text.Length; i++) field.text = text.Substring(0, i);
            });
            Send(field.DeactivateInputField);
            return true;
        }

        /// <summary>Presses Submit on the object (or its nearest parent that takes it), as the Enter key does.</summary>
        public static bool Submit(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            // Unity sends Submit only to the selected object itself, not to a parent.
            ISubmitHandler handler = Nearest<ISubmitHandler>(target);
            if (handler == null) return false;
            var eventData = new BaseEventData(EventSystem.current);
            Send(() => handler.OnSubmit(eventData));
            return true;
        }

        /// <summary>The text a person sees on the component, or null for components that show none.</summary>
        public static string Describe(Component component)
        {
            switch (component)
            {
                case InputField field:
                    if (field.text.Length > 0)
                        return field.textComponent != null ? field.textComponent.text : field.text;
                    return field.placeholder is Text placeholder && placeholder.isActiveAndEnabled ? placeholder.text : "";
                case Text text:
                    return text.text;
                case Toggle toggle:
                    return toggle.isOn ? "on" : "off";
                case Slider slider:
                    return slider.value.ToString("0.##", CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        static void MovePointerTo(GameObject target, PointerEventData eventData)
        {
            var chain = new List<GameObject>();
            for (Transform t = target.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (GameObject old in hovered)
                if (old != null && !chain.Contains(old))
                    foreach (IPointerExitHandler h in old.GetComponents<IPointerExitHandler>())
                        if (Enabled(h)) Send(() => h.OnPointerExit(eventData));
            // Enter is sent root first; Unity sends it from the object upward.
            for (int i = chain.Count - 1; i >= 0; i--)
                if (!hovered.Contains(chain[i]))
                    foreach (IPointerEnterHandler h in chain[i].GetComponents<IPointerEnterHandler>())
                        if (Enabled(h)) Send(() => h.OnPointerEnter(eventData));
            hovered = chain;
        }

        /// <summary>The handler on the object, else on its nearest parent that has one (enabled).</summary>
        static T Nearest<T>(GameObject target) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                foreach (T h in t.GetComponents<T>())
                    if (Enabled(h)) return h;
            return null;
        }

        static bool Enabled(object handler) => !(handler is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>No canvas above the object is disabled (it isn't shown) and no CanvasGroup blocks raycasts.</summary>
        static bool RaycastsReach(GameObject target)
        {
            bool groupsDone = false;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
                if (groupsDone) continue;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) groupsDone = true;
                }
            }
            return true;
        }

        static Vector2 ScreenCenter(GameObject target)
        {
            if (!(target.transform is RectTransform rt)) return Vector2.zero;
            Rect r = rt.rect;
            return rt.TransformPoint(r.center);
        }

        /// <summary>Runs a handler as the EventSystem does: an exception is logged, not thrown at the caller.</summary>
        static void Send(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
