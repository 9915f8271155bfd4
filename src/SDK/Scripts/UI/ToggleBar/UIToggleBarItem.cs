/*
 * Base of a toggle bar's items. A Unity Toggle holds an on/off state whose change shows the grey
 * Foreground over the white Background and raises OnValueChanged with the item. Subclasses add
 * their content in Initialize and size it in TrimSize.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    public abstract class UIToggleBarItem : UIView
    {
        /// <summary>
        /// A concrete subclass of the generic UnityEvent, carrying the item whose state changed.
        /// </summary>
        public class ToggleBarItemEvent : UnityEvent<UIToggleBarItem>
        {
        }

        public Toggle ToggleComponent { get; private set; }

        // Shown under the item's content; Foreground covers it while the item is on.
        public UIView Background { get; private set; }

        public UIView Foreground { get; private set; }

        public ToggleBarItemEvent OnValueChanged = new ToggleBarItemEvent();

        public bool IsOn
        {
            get { return ToggleComponent.isOn; }
            set { ToggleComponent.isOn = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Created before Foreground so that Foreground is drawn over it; content a subclass
            // creates after base.Initialize lies above both.
            Background = Create<UIView>(transform, "Background");
            Background.BackgroundColor = Color.white;

            Foreground = Create<UIView>(transform, "Foreground");
            Foreground.BackgroundColor = Color.gray;
            Foreground.Hidden = true;

            ToggleComponent = AddComponent<Toggle>();
            // The Toggle tints Background for its transitions and shows its graphic, the
            // Foreground image, only while on.
            ToggleComponent.targetGraphic = Background.ImageComponent;
            ToggleComponent.graphic = Foreground.ImageComponent;
            ToggleComponent.onValueChanged.AddListener(OnToggleValueChanged);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Background.Size = Size;
            Background.Position = Vector2.zero;
            Foreground.Size = Size;
            Foreground.Position = Vector2.zero;
        }

        // Sizes the item to its content.
        public abstract void TrimSize();

        private void OnToggleValueChanged(bool isOn)
        {
            Foreground.Hidden = !isOn;
            OnValueChanged.Invoke(this);
        }
    }
}
