/*
 * Dropdown item highlight drawn 2 units inside the item, with a fixed radius of 10 on every
 * corner.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdownItem : UINavigationContainerDefault
    {
        public override float Expansion { get; } = -2f;

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            return Vector4.one * 10f;
        }
    }
}
