/*
 * Avatar with career display plus a round orange remove button in its corner, shown or hidden
 * through ShowRemoveButton. The button is sized from the avatar's width whenever the diameter is
 * recalculated, and clicks are forwarded through RemoveButtonClicked.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    public class AvatarWithControls : AvatarWithCareerView
    {
        private const string iconClosePath = "Images/Icons/close-mini";

        public bool ShowRemoveButton
        {
            // ShowRemoveButton is the inverse of the button's Hidden flag, so setting one reads
            // back through the other.
            get => !RemoveButton.Hidden;
            set => RemoveButton.Hidden = !value;
        }

        public System.Action RemoveButtonClicked;

        public UIButton RemoveButton;
        private static Sprite crossIcon;

        protected override void Initialize()
        {
            // Created before base.Initialize so the button already exists if the base setup
            // triggers RecalculateDiameter, which sizes it.
            RemoveButton = ButtonFactory.CreateOrange(
                transform, null, Resources.Load<Sprite>(iconClosePath),  ButtonSize.Plain, ButtonStyle.Round);

            RemoveButton.name = "AvatarRemoveButton";
            RemoveButton.OnClick.AddListener(() => RemoveButtonClicked?.Invoke());

            base.Initialize();

            // Moved last after the base creates its own children, so the button draws on top of
            // the avatar.
            RemoveButton.transform.SetAsLastSibling();
        }

        protected override void RecalculateDiameter()
        {
            base.RecalculateDiameter();

            // The button is 0.3918 of the avatar width and its icon a third of that, for example
            // Width 100 gives a 39.18 button and a 13.05 icon.
            float buttonDiameter = Width * 0.3918f;
            RemoveButton.Width = buttonDiameter;
            RemoveButton.Height = buttonDiameter;

            float iconSize = buttonDiameter * 0.333f;
            RemoveButton.Image.Size = new Vector2(iconSize, iconSize);

            RemoveButton.Layout(1, 0, 1, 0, 0, 0, 0, 0);
            // A corner radius of half the width on all four corners makes the square button a
            // circle.
            RemoveButton.CornerRadius = Vector4.one * (RemoveButton.Width * 0.5f);
        }
    }
}
