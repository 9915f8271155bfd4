/*
 * Builds UIButtons with shared sizing, font and fully rounded styling, plus a set of color
 * variants. Each CreateX method calls Create and then overrides the background and label colors.
 * Create sets text and icon, height by size and width by style, then applies SetStyle and adds
 * MouseOverPointer. GetHeight and GetFontSize map ButtonSize to numbers, and DropdownFactory and
 * FlashMessageFactory reuse them.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Factories
{
	public static class ButtonFactory
	{
		/// <summary>
		/// Heights per ButtonSize, chosen through GetHeight.
		/// </summary>
		public const float SmallHeight = 24;
		public const float PlainHeight = 44;
		public const float LargeHeight = 90;
		
		/// <summary>
		/// Every button from Create gets this floor on its width.
		/// </summary>
		public const float MinWidth = 148;
		public const float SmallWidth = 48;
		
		public static UIButton CreateWhite(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.White;
			button.Label.Color = Colors.Black;
			return button;
		}
		
		public static UIButton CreateWhite25(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.White25;
			button.Label.Color = Colors.White;
			return button;
		}
		
		/// <summary>
		/// CreateBlue and CreateOrange default text to null, so they can be called icon-only.
		/// Create skips a null text in every variant.
		/// </summary>
		public static UIButton CreateBlue(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.Blue;
			button.Label.Color = Colors.White;
			return button;
		}
		
		public static UIButton CreateDarkGray(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.DarkGray;
			button.Label.Color = Colors.White;
			return button;
		}
		
		public static UIButton CreateGreen(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.Green;
			button.Label.Color = Colors.White;
			return button;
		}
		
		public static UIButton CreateYellow(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.Yellow;
			button.Label.Color = Colors.Black;
			return button;
		}
		
		public static UIButton CreateOrange(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.Orange;
			button.Label.Color = Colors.White;
			return button;
		}
		
		/// <summary>
		/// The background is set to white and the ColorBlock supplies the per-state colors. These
		/// are black when normal or pressed, blue when highlighted or selected, and gray when
		/// disabled, with a 0.1 s fade. Navigation mode None keeps Unity's automatic navigation
		/// from moving onto this button.
		/// </summary>
		public static UIButton CreateBlack(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.White;
			button.ButtonComponent.navigation = new Navigation { mode = Navigation.Mode.None };
			button.ButtonComponent.colors = new ColorBlock
			{
				normalColor = Colors.Black,
				highlightedColor = Colors.Blue,
				pressedColor = Colors.Black,
				selectedColor = Colors.Blue,
				disabledColor = Colors.Gray,
				colorMultiplier = 1,
				fadeDuration = 0.1f
			};
			
			button.Label.Color = Colors.White;
			return button;
		}
		
		public static UIButton CreateBlack25(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = Create(parent, text, icon, size, style);
			button.BackgroundColor = Colors.Black25;
			button.Label.Color = Colors.White;
			return button;
		}
		
		/// <summary>
		/// The text is set and trimmed before SetPreferredWidth, so the width is measured from the
		/// label's fitted size. The height is set before the style branch, so a Round button copies
		/// it into the width and ends up square. Any other ButtonStyle keeps the width it already
		/// has.
		/// </summary>
		public static UIButton Create(Transform parent, string text, Sprite icon, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
		{
			var button = UIRect.Create<UIButton>(parent);
			button.MinWidth = MinWidth;
			
			if (text != null)
			{
				button.Text = text;
				button.Label.TrimSize();
			}
			
			if (icon != null)
			{
				button.Icon = icon;
				button.Image.SetNativeSize();
			}
			
			button.Height = GetHeight(size);
			
			if (style == ButtonStyle.Plain)
			{
				button.SetPreferredWidth();
			}
			else if (style == ButtonStyle.Round)
			{
				button.Width = button.Height;
			}
			
			// Styling comes after sizing. It sets the label font and size and the corner radius
			// only, not the height.
			SetStyle(button, size);
			button.AddComponent<MouseOverPointer>();
			return button;
		}
		
		public static void SetStyle(UIButton button, ButtonSize size = ButtonSize.Plain)
		{
			var fontSize = GetFontSize(size);
			LabelFactory.SetStyle(button.Label, fontSize, FontTypeFace.Proportional);
			// Passes the largest float as the radius, the same value InputFieldFactory and
			// ToggleBarFactory store as CornerRadius.
			button.SetCornerRadius(float.MaxValue);
		}
		
		/// <summary>
		/// Any size not listed falls back to Plain. For example, Small gives height 24 with font
		/// 12, Large gives 90 with 36, and Plain gives 44 with 16.
		/// </summary>
		public static float GetHeight(ButtonSize buttonSize)
		{
			switch (buttonSize)
			{
				case ButtonSize.Plain:
					return PlainHeight;
				case ButtonSize.Large:
					return LargeHeight;
				case ButtonSize.Small:
					return SmallHeight;
				default:
					return PlainHeight;
			}
		}
		
		public static int GetFontSize(ButtonSize buttonSize)
		{
			switch (buttonSize)
			{
				case ButtonSize.Small:
					return 12;
				case ButtonSize.Plain:
					return 16;
				case ButtonSize.Large:
					return 36;
				default:
					return 16;
			}
		}
	}
}
