// Stand-in for UnityEngine.UI's Toggle and ToggleGroup (headless): isOn raises onValueChanged when it changes; a
// click or a submit on an active, interactable toggle flips it. In an active group, turning one toggle on turns
// the others off, and (unless the group allows switching off) the last one on stays on.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public partial class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>The checkmark; it is shown while the toggle is on (nothing is drawn here).</summary>
        public Graphic graphic { get; set; }

        public bool isOn
        {
            get => isOnValue;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue?.Unregister(this);
                groupValue = value;
                if (value != null && IsActive()) value.Register(this);
                if (value != null && isOnValue && IsActive()) value.NotifyToggleOn(this, true);
            }
        }

        internal void Set(bool value, bool sendCallback)
        {
            if (isOnValue == value) return;
            isOnValue = value;
            if (groupValue != null && groupValue.isActiveAndEnabled && IsActive())
            {
                if (isOnValue || (!groupValue.AnyTogglesOn() && !groupValue.allowSwitchOff))
                {
                    isOnValue = true;
                    groupValue.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback && isOnValue == value) onValueChanged.Invoke(isOnValue);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Flip();

        public virtual void OnSubmit(BaseEventData eventData) => Flip();

        void Flip()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (groupValue != null)
            {
                groupValue.Register(this);
                if (isOnValue) groupValue.NotifyToggleOn(this, true);
            }
        }

        protected override void OnDisable()
        {
            groupValue?.Unregister(this);
            base.OnDisable();
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);

        /// <summary>Turns the group's other toggles off.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle other in toggles.ToArray())
                if (other != toggle) other.Set(false, sendCallback);
        }

        internal bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
    }
}
