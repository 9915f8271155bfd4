/*
 * Busy overlay that covers a target rect with a dark translucent panel, a spinning sandglass, an
 * optional message and an optional cancel button. SetTarget attaches it over the target, Show
 * reveals it and wires the cancel callback, and Hide conceals it. LayoutChildren copies the
 * target's size, picks the largest sandglass that fits and stacks icon, label and button.
 * FixedUpdate turns the icon while the view is visible.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Common {

    public class UIWaitingIndicatorView : UIView {

        const string WaitingIconSmallPath = "Images/Icons/sandglass-small";
        const string WaitingIconMediumPath = "Images/Icons/sandglass-medium";
        const string WaitingIconLargePath = "Images/Icons/sandglass-large";
        const float RotationSpeed = 5;

        UIImage icon;
        bool isStarted;
        float rotationPhase;
        private Sprite iconSmall;
        private Sprite iconMedium;
        private Sprite iconLarge;
        private UIRect target;
        private UILabel label;
        public UIButton cancelButton;
        private UnityAction cancelAction;
        private MouseOverPointer pointerComponent;
        /// <summary>
        /// Set in OnDestroy so that Show and Hide do nothing once the view is being destroyed.
        /// </summary>
        private bool destroyed;

        protected override void Initialize() {
            base.Initialize();
            iconSmall = Resources.Load<Sprite>(WaitingIconSmallPath);
            iconMedium = Resources.Load<Sprite>(WaitingIconMediumPath);
            iconLarge = Resources.Load<Sprite>(WaitingIconLargePath);

            icon = UIRect.Create<UIImage>(transform, "icon");
            // A centre pivot makes the icon spin about its middle.
            icon.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            Hidden = true;
            BackgroundColor = new Color(0.15f, 0.15f, 0.15f, 0.8f);

            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Yellow;

            cancelButton = ButtonFactory.CreateOrange(transform, I18n.Dashboard.Get("cancelButton"), null, ButtonSize.Plain);
            cancelButton.name = "cancelButton";

            pointerComponent = AddComponent<MouseOverPointer>();
        }

        protected override void Start () {
            isStarted = true;
            // A Show that ran before Start is repeated here, so the indicator is brought to the
            // front; Show skips SetAsLastSibling until started.
            if (!Hidden) {
                Show(cancelAction);
            }
        }

        protected override void OnDestroy () {
            destroyed = true;
        }

        protected virtual void FixedUpdate() {
            if (!Hidden) {
                // Adds 5 degrees around the z axis on each fixed step.
                rotationPhase += RotationSpeed;
                icon.RectTransform.rotation = Quaternion.Euler(0, 0, rotationPhase);
            }
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            Size = target.Size;

            // A button target is a sibling rather than the parent, so its position is copied to
            // sit on top of it.
            if (target is UIButton) {
                Position = target.Position;
            }

            if (target is UIView viewTarget) {
                CornerRadius = viewTarget.CornerRadius;
            }

            float minDim = Mathf.Min(Size.x, Size.y);
            // A sprite is used only if the smaller side exceeds twice its width. For example, a
            // 100x60 target with a 25-wide large sandglass gets it, since 60>50; otherwise medium
            // is tried, with small as the fallback.
            if (minDim > iconLarge.rect.width * 2) {
                icon.Sprite = iconLarge;
            }
            else if (minDim > iconMedium.rect.width * 2) {
                icon.Sprite = iconMedium;
            }
            else {
                icon.Sprite = iconSmall;
            }
            icon.Size = icon.Sprite.rect.size;
            icon.Left = Size.x * 0.5f;
            icon.Top = Size.y * 0.5f;

            if (!string.IsNullOrEmpty(label.Text)) {
                label.Width = Width;
                label.FontSize = 19;
                label.TrimSize();

                // With a message, the icon moves up by half the label height so that the pair
                // stays centred, and the label goes under the icon.
                icon.Top -= label.Height * 0.5f;
                label.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                label.Top = icon.Bottom + label.Height * 0.5f - icon.Height * icon.RectTransform.pivot.y;
            }

            cancelButton.Layout(0.5f, 0, 0.5f, 0, 0, icon.Bottom, 0, 0);
        }

        public void SetTarget(UIRect target) {
            this.target = target;
            if (!Hidden) {
                Hide();
            }
            // A button gets the indicator as a sibling and any other target gets it as a child. A
            // visible indicator is hidden first and its position reset.
            if (target is UIButton) {
                this.transform.SetParent(target.transform.parent);
            }
            else {
                this.transform.SetParent(target.transform);
            }
            Position = default;
        }

        public void SetLabel(string text) {
            // A whitespace-only message becomes empty, which LayoutChildren treats as no label; a
            // null text throws here.
            text = text.Trim();
            label.Text = text;
            NeedsLayoutChildren = true;
        }

        public void Show(UnityAction cancelAction = null) {
            if (destroyed) { return; }
            this.cancelAction = cancelAction;
            this.Hidden = false;
            NeedsLayoutChildren = true;
            if (isStarted) {
                transform.SetAsLastSibling();
            }

            // Listeners from an earlier Show are cleared, so only the latest cancel action runs;
            // the button is hidden when there is none.
            cancelButton.OnClick.RemoveAllListeners();
            if (cancelAction != null) {
                cancelButton.OnClick.AddListener(cancelAction);
            }
            cancelButton.Hidden = cancelAction == null;
            // Sets the MouseOverPointer type used while hovering the indicator.
            pointerComponent.Pointer = MouseOverPointer.Type.Sanduhr;
        }
        public void Hide() {
            if (destroyed) { return; }
            this.Hidden = true;
        }
    }
}
