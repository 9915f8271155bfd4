/*
 * Builds a text entry box from the UI library's InputField, with a placeholder label and a text
 * label laid out to the same inset rectangle. Initialize creates both labels before adding the
 * InputField, so they can be wired in as its placeholder and text components. Each Update can hide
 * the placeholder, lets arrow keys move the selection away, and reports Enter presses through
 * OnEnterPressed. WasFocused is written last in Update, so the next frame sees the focus state
 * from before its own key handling.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIInputField : UIView
    {
        /// <summary>
        /// UnityEvent with one bool; OnEnterPressed passes WasFocused as that argument.
        /// </summary>
        public class EnterPressEvent : UnityEvent<bool> {}

        public InputField InputFieldComponent { get; private set; }

        public UILabel Label { get; private set; }

        public UILabel Placeholder { get; private set; }

        public string Text
        {
            get
            {
                return InputFieldComponent.text;
            }
            set
            {
                InputFieldComponent.text = value;
            }
        }

        public string PlaceholderText
        {
            get
            {
                return Placeholder.Text;
            }
            set
            {
                Placeholder.Text = value;
            }
        }

        public bool IsFocused
        {
            get
            {
                return InputFieldComponent.isFocused;
            }
        }

        /// <summary>
        /// Snapshot of IsFocused, taken at the end of each Update.
        /// </summary>
        public bool WasFocused { get; private set; }

        public EnterPressEvent OnEnterPressed = new EnterPressEvent();

        public Navigation Navigation
        {
            get
            {
                return InputFieldComponent.navigation;
            }
            set
            {
                InputFieldComponent.navigation = value;
            }
        }

        public InputField.InputType InputType
        {
            get
            {
                return InputFieldComponent.inputType;
            }
            set
            {
                InputFieldComponent.inputType = value;
            }
        }
        public int CaretWidth
        {
            get
            {
                return InputFieldComponent.caretWidth;
            }
            set
            {
                InputFieldComponent.caretWidth = value;
            }
        }

        public InputField.OnChangeEvent OnValueChanged {
            get
            {
                return InputFieldComponent.onValueChanged;
            }
            set
            {
                InputFieldComponent.onValueChanged = value;
            }
        }

        public bool HidePlaceholderIfFocused { get; set; }

        /// <summary>
        /// Backing field; the setter flags layout so that both labels pick up new insets on the
        /// next layout pass.
        /// </summary>
        private Insets insets;
        public Insets Insets {
            get
            {
                return insets;
            }
            set
            {
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        public void ActivateInputField()
        {
            InputFieldComponent.ActivateInputField();
        }

        public void DeactivateInputField()
        {
            InputFieldComponent.DeactivateInputField();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.white;

            Placeholder = Create<UILabel>(transform, "Placeholder");
            Placeholder.Alignment = TextAnchor.MiddleLeft;
            Placeholder.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Placeholder.VerticalOverflow = VerticalWrapMode.Truncate;
            Placeholder.Color = new Color(0f, 0f, 0f, 0.5f);
            Placeholder.FontStyle = FontStyle.Italic;

            Label = Create<UILabel>(transform, "Text");
            Label.Alignment = TextAnchor.MiddleLeft;
            // Typed text overflows sideways rather than wrapping, which keeps it on one line; the
            // placeholder wraps instead.
            Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            InputFieldComponent = AddComponent<InputField>();
            InputFieldComponent.placeholder = Placeholder.TextComponent;
            InputFieldComponent.textComponent = Label.TextComponent;

            HidePlaceholderIfFocused = false;
            // Default padding; LayoutChildren subtracts it from the view size for both labels.
            Insets = new Insets(10f, 6f, 10f, 6f);

            Size = new Vector2(180f, 40f);
        }

        protected override void Update()
        {
            base.Update();

            if (HidePlaceholderIfFocused)
            {
                // With this option on, the placeholder shows only while the field is unfocused and
                // empty.
                bool hasText = !string.IsNullOrEmpty(Text);
                Placeholder.Hidden = (IsFocused || hasText);
            }

            // The null-conditional covers a missing event system; in that case the field never
            // counts as selected.
            GameObject selectedGameObject = EventSystem.current?.currentSelectedGameObject;
            
            bool isSelected = (selectedGameObject == gameObject);
            // Arrow-key handling is skipped on tvOS.
            if (Application.platform != RuntimePlatform.tvOS) {
                // While an arrow key is held toward a direction that has a navigation target,
                // editing ends so the selection can move away instead of the caret.
                if (isSelected && (Input.GetKey(KeyCode.DownArrow) && InputFieldComponent.navigation.selectOnDown != null
                    || Input.GetKey(KeyCode.UpArrow) && InputFieldComponent.navigation.selectOnUp != null
                    || Input.GetKey(KeyCode.LeftArrow) && InputFieldComponent.navigation.selectOnLeft != null
                    || Input.GetKey(KeyCode.RightArrow) && InputFieldComponent.navigation.selectOnRight != null)) {
                        DeactivateInputField();
                    }
                // Releasing any arrow key reactivates editing, but only if this field is still the
                // selected object.
                if (isSelected && (Input.GetKeyUp(KeyCode.DownArrow)
                    || Input.GetKeyUp(KeyCode.UpArrow)
                    || Input.GetKeyUp(KeyCode.LeftArrow)
                    || Input.GetKeyUp(KeyCode.RightArrow))) {
                        ActivateInputField();
                    }
            }
            
            // Enter counts only while this field is selected, and the argument is the previous
            // frame's focus state rather than IsFocused.
            if (isSelected && Input.GetKeyDown(KeyCode.Return))
            {
                OnEnterPressed.Invoke(WasFocused);
            }

            // Stored last so that the next frame's Enter check sees this frame's state.
            WasFocused = IsFocused;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var size = new Vector2(Width - Insets.leftRight, Height - Insets.topBottom);
            var position = new Vector2(Insets.left, Insets.top);
            Placeholder.Size = size;
            Placeholder.Position = position;
            Label.Size = size;
            Label.Position = position;

            // Child 0 always exists because Initialize creates the two labels. The first child is
            // handled only when it has no UIRect, which rules out both labels; it gets the same
            // content rect.
            var child = transform.GetChild(0);
            if (child != null && child.GetComponent<UIRect>() == null)
            {
                var rectTransform = child.GetComponent<RectTransform>();
                rectTransform.sizeDelta = size;
                // anchoredPosition is written directly here, so y is negated the same way
                // UIRect.Position does it.
                rectTransform.anchoredPosition = position * new Vector2(1, -1);
            }
        }
    }
}
