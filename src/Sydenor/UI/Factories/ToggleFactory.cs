/*
 * Creates a checkbox-style UIToggle: a 30×30 white rounded box, a 20×20 black rounded checkmark, a
 * 16 label and 20 units of spacing, trimmed to its content. CreateSwitch only creates a UISwitch
 * and adds MouseOverPointer, with no styling.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
	public static class ToggleFactory
	{
		public const float BackgroundCornerRadius = 8;
		public const float CheckmarkCornerRadius = 5;
		
		public const float Space = 20;
		
		
		public static readonly Vector2 BackgroundSize = new Vector2(30, 30);
		public static readonly Vector2 CheckmarkSize = new Vector2(20, 20);
		
		
		public static UIToggle Create(Transform parent, string text)
		{
			var toggle = UIRect.Create<UIToggle>(parent);
			toggle.Text = text;
			
			SetStyle(toggle);
			// The trim runs after SetStyle, so the box size, spacing and label font all count
			// toward the final size.
			toggle.TrimSize();
			
			toggle.AddComponent<MouseOverPointer>();
			
			return toggle;
		}

		public static UISwitch CreateSwitch(Transform parent)
		{
			var uiSwitch = UIRect.Create<UISwitch>(parent);

			uiSwitch.AddComponent<MouseOverPointer>();

			return uiSwitch;
		}
		
		public static void SetStyle(UIToggle toggle)
		{
			toggle.Background.Size = BackgroundSize;
			toggle.Background.SetCornerRadius(BackgroundCornerRadius);
			toggle.Background.BackgroundColor = Colors.White;
			
			toggle.Checkmark.Size = CheckmarkSize;
			toggle.Checkmark.SetCornerRadius(CheckmarkCornerRadius);
			toggle.Checkmark.BackgroundColor = Colors.Black;
			
			LabelFactory.SetStyle(toggle.Label, 16, FontTypeFace.Proportional);
			
			toggle.Space = Space;
		}
	}
}
