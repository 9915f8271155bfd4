/*
 * Shows each colour by filling the button's background with it, and a corner radius of half
 * ItemSize rounds it.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Colour
{
    // Picks a colour among round swatches.
    public class UIColorPicker : UIPicker<Color>
    {
        protected override void ShowItem(UIButton button, Color item)
        {
            button.BackgroundColor = item;
            button.SetCornerRadius(ItemSize / 2);
        }
    }
}
