/*
 * Each frame in which the Cancel button goes down, this calls OnEscape on the IEscapeHandler found
 * on the same GameObject. It skips the call when the selected UIInputField is or was focused, or
 * when any other IEscapeHandler in this object's children reports BlockEscape.
 */
namespace PeldaRia.UI.Events
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine.EventSystems;

    public class EscapeInput : UIBehaviour
    {
        private IEscapeHandler handler;

        protected override void Awake()
        {
            base.Awake();
            handler = GetComponent<IEscapeHandler>();
        }

        void Update()
        {
            if (handler != null && UnityEngine.Input.GetButtonDown("Cancel"))
            {
                var r = EventSystem.current?.currentSelectedGameObject?.GetComponent<UIInputField>();
                if (r != null && r.IsFocused || r != null && r.WasFocused)
                {
                    //Prevents handling of Escape when inputField is focused.
                    return;
                }

                // GetComponentsInChildren also returns this object's own handler, so it is removed
                // and only descendants can block.
                var handlers = new HashSet<IEscapeHandler>(GetComponentsInChildren<IEscapeHandler>());
                handlers.Remove(handler);

                if (!handlers.Any(h => h.BlockEscape))
                {
                    handler.OnEscape();
                }
            }
        }
    }
}
