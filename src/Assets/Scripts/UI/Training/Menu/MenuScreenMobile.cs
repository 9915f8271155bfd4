/*
 * Mobile training menu that adds a lap button to the top row; the button closes the menu and runs
 * the controller's LapAction.
 */
namespace Sydenor.UI.Training.Menu
{
    using PeldaRia.UI;
    using UnityEngine;

    public class MenuScreenMobile : MenuScreen
    {
        private const string iconLap = "menu-lap";

        public Sydenor.UI.Menu.MenuButtonView LapButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            LapButton = UIRect.Create<Sydenor.UI.Menu.MenuButtonView>(topRow.transform);
            LapButton.SetButtonLabel(I18n.Other.Get("menuLap"));
            LapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconLap)));
            LapButton.ButtonClickAction = () =>
            {
                Close();
                (Controller as MenuScreenController).LapAction?.Invoke();
            };
            // Index 3 makes it the fourth child of topRow. If the row holds only the base's Video,
            // Map, Statistics and FindRider, the lap button lands just before FindRider.
            LapButton.transform.SetSiblingIndex(3);
        }
    }
}
