/*
 * Creates a UIToggleBar from text segments. A listener styles each added item with a black
 * background, a blue foreground and a 16 label when it is a text item. The listener is registered
 * before AddTextItems, so the initial texts are styled. Height, inset, the largest corner radius
 * with child masking, and the preferred width follow.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Factories
{
	public static class ToggleBarFactory
	{
		public const float Height = 44;
		public const float Inset = 20;
		
		public const float CornerRadius = 3.4028235E+38f;
		
		public static UIToggleBar Create(Transform parent, params string[] texts)
		{
			var toggleBar = UIRect.Create<UIToggleBar>(parent);
			
			toggleBar.OnItemAdded.AddListener(item =>
			{
				item.Background.BackgroundColor = Colors.Black;
				item.Foreground.BackgroundColor = Colors.Blue;

				// Items that are not text items get only the two colors.
				var textItem = item as UIToggleBarTextItem;
				if (textItem != null)
				{
					LabelFactory.SetStyle(textItem.Label, 16, FontTypeFace.Proportional);
				}
			});
			
			toggleBar.AddTextItems(texts);
			
			toggleBar.Height = Height;
			
			SetStyle(toggleBar);
			// The width is fitted only after the items, height and inset are set.
			toggleBar.SetPreferredWidth();
			toggleBar.AddComponent<MouseOverPointer>();
			return toggleBar;
		}
		
		public static void SetStyle(UIToggleBar toggleBar)
		{
			toggleBar.Inset = Inset;
			
			toggleBar.SetCornerRadius(CornerRadius);
			toggleBar.MaskChildren = true;
		}
	}
}
