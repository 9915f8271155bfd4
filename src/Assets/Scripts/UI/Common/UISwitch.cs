/*
 * On/off switch built on a Unity Toggle. A white handle slides between the track's ends, and the
 * background turns green when on and orange when off. Setting IsOn moves the handle instantly,
 * while SetOnAnimated and clicks animate it. Arrow keys can optionally switch it while it is the
 * selected object.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common {
    public class UISwitch : UIView {
        public bool ArrowControls;

        public UIView Handle { get; private set; }

        public Toggle ToggleComponent { get; private set; }

        private const float DefaultWidth = 60;
        private const float DefaultHeight = 30;
        private const float HandleInset = 2;

        /// <summary>
        /// Read by the toggle listener to choose instant or animated movement; the listener resets
        /// it to true so the next click animates.
        /// </summary>
        private bool animate = true;
        private float animationDuration = 0.05f;

        public bool IsOn {
            get => ToggleComponent.isOn;
            set {
                animate = false;
                ToggleComponent.isOn = value;
            }
        }

        public void SetOnAnimated(bool on) {
            animate = true;
            ToggleComponent.isOn = on;
        }

        public Toggle.ToggleEvent OnValueChanged {
            get => ToggleComponent.onValueChanged;
            set => ToggleComponent.onValueChanged = value;
        }

        protected override void Initialize () {
            base.Initialize();
            Handle = UIRect.Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = Colors.White;
            Handle.RaycastTarget = false;

            ToggleComponent = AddComponent<Toggle>();
            // Runs after isOn changes, whether from a click or from IsOn and SetOnAnimated.
            ToggleComponent.onValueChanged.AddListener(value => {
                UpdateHandle(animate);
                animate = true;
            });

            Size = new Vector2(DefaultWidth, DefaultHeight);
            Handle.Size = Vector2.one * 26;
            SetCornerRadius(float.MaxValue);
            Handle.SetCornerRadius(float.MaxValue);

            UpdateHandle(false);
        }

        protected void UpdateHandle(bool animated) {
            // set handle
            Vector2 position = new Vector2(
                IsOn ? this.Width - Handle.Width - HandleInset : HandleInset, HandleInset);
            Color handleColor = IsOn ? Colors.Green : Colors.Orange;
            if (animated) {
                Handle.SetPositionAnimated(position, this.animationDuration);
                SetBackgroundColorAnimated(handleColor, this.animationDuration);
            }
            else {
                Handle.Position = position;
                BackgroundColor = handleColor;
            }
        }

        protected override void Update () {
            base.Update();
            if (ArrowControls) {
                GameObject currentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;
                // Arrow keys act only while this switch is the EventSystem's selected object. Left
                // turns it off and right turns it on, both animated.
                if (currentSelectedGameObject == gameObject) {
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                        SetOnAnimated(false);
                    }
                    else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                        SetOnAnimated(true);
                    }
                }
            }
        }
    }
}
