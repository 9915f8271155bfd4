using PeldaRia.UI;

namespace Sydenor.UI.Common.Picker.Gender
{
    // Picks the rider's gender among buttons showing each one's icon and name.
    public class UIGenderPicker : UIPicker<GenderViewData>
    {
        protected override void ShowItem(UIButton button, GenderViewData item)
        {
            button.BackgroundColor = Colors.White20;
            button.SetCornerRadius(ItemSize / 2);
            button.Icon = item.Icon;
            button.Image.Size = new UnityEngine.Vector2(ItemSize / 2, ItemSize / 2);
            button.Text = item.Name;
            button.Label.Hidden = item.Icon != null;
        }
    }
}
