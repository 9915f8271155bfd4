/*
 * Shows a hardware info view inside a modal overlay. The overlay covers the parent UIScreen with
 * half-transparent black, a rounded yellow container takes 70% by 50% of it, and a round close
 * button in the container's corner hides the whole overlay. Assigning InfoView reparents the given
 * view into the container and flags a relayout. LayoutChildren then sizes that view to the
 * container minus a margin on each side.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class HWInfoDialog : UIView
    {
        /// <summary>
        /// Inset in pixels between the container edge and the info view on every side; it is also
        /// the close button's top inset.
        /// </summary>
        public const int margin = 30;

        private HWInfoView infoDialog;
        private UIView infoDialogContainer;

        public HWInfoView InfoView
        {
            get => infoDialog;
            // Needs Initialize to have run, so that the container exists, and a non-null value,
            // because both are dereferenced here.
            set
            {
                infoDialog = value;
                infoDialog.transform.SetParent(infoDialogContainer.transform);
                // re-invalidate the layout in case the disposition of 
                // object within the disposition needs to change
                NeedsLayoutChildren = true;
            }
        }
        public UIButton CloseButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Colors.Black50;
            
            // Setup dialog area
            infoDialogContainer = UIRect.Create<UIView>(transform, "infoDialogContainer");
            infoDialogContainer.SetCornerRadius(16.0f);
            infoDialogContainer.BackgroundColor = Colors.Yellow;

            // Create close button
            CloseButton =  ButtonFactory.Create(infoDialogContainer.transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() => { Hidden = true; });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            Size = GetComponentInParent<UIScreen>().Size;
            Layout();
            
            // Example: a 1000 by 800 screen gives a 700 by 400 container, and the info view below
            // then gets 640 by 340 at position (30, 30).
            infoDialogContainer.Size = new Vector2(Width * 0.7f, Height * 0.5f);
            infoDialogContainer.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            
            // Close button layout
            CloseButton.Layout(1.0f, 0.0f, 1.0f, 0.0f, rightInset: 24.0f, topInset: margin);

            if (infoDialog)
            {
                infoDialog.Size = infoDialogContainer.Size - Vector2.one * margin * 2;
                infoDialog.Position = Vector2.one * margin;
                infoDialog.SetFontSize(20);
                infoDialog.RaycastTarget = false;
                infoDialog.Hidden = false;
            }
        }
    }
}
