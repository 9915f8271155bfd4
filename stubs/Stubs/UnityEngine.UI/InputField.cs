// Stand-in for UnityEngine.UI's InputField (headless): the text (onValueChanged when it changes), shown in its
// textComponent (masked for passwords) with the placeholder shown only while the text is empty; the edit starts
// when the field is activated, clicked or selected, and ends (onEndEdit) when deactivated or deselected.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IPointerClickHandler
    {
        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public partial class OnChangeEvent : UnityEvent<string>
        {
        }

        public partial class SubmitEvent : UnityEvent<string>
        {
        }

        string textValue = "";
        InputType inputTypeValue;
        Text textComponentValue;
        Graphic placeholderValue;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int caretWidth { get; set; } = 1;
        public bool isFocused { get; private set; }

        public string text
        {
            get => textValue;
            set
            {
                string v = value ?? "";
                if (v == textValue) return;
                textValue = v;
                UpdateLabel();
                onValueChanged.Invoke(textValue);
            }
        }

        public InputType inputType
        {
            get => inputTypeValue;
            set { inputTypeValue = value; UpdateLabel(); }
        }

        public Text textComponent
        {
            get => textComponentValue;
            set { textComponentValue = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get => placeholderValue;
            set { placeholderValue = value; UpdateLabel(); }
        }

        /// <summary>Starts the edit: the field takes the focus (and the EventSystem's selection).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            EventSystem system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject != gameObject && !system.alreadySelecting)
                system.SetSelectedGameObject(gameObject);
            isFocused = true;
        }

        /// <summary>Ends the edit if one is going on, raising onEndEdit with the text.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(textValue);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        internal override void OnSelected() => ActivateInputField();

        internal override void OnDeselected() => DeactivateInputField();

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>What the text component shows: the text, or as many asterisks for a password.</summary>
        void UpdateLabel()
        {
            if (textComponentValue != null)
                textComponentValue.text = inputTypeValue == InputType.Password ? new string('*', textValue.Length) : textValue;
            if (placeholderValue != null) placeholderValue.enabled = textValue.Length == 0;
        }
    }
}
