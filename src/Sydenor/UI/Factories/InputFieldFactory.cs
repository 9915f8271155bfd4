/*
 * Builds UIInputFields, and the error-highlighted variant, with the same base setup. That setup is
 * width 225, height by size, white rounded styling with centered bold text and a gray placeholder,
 * and MouseOverPointer. SetStyle is public, so an existing field can be restyled; it leaves width
 * and height untouched.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Factories
{
	public static class InputFieldFactory
	{
		public const float SmallHeight = 30;
		public const float PlainHeight = 44;
		public const float LargeHeight = 60;
		
		public const float DefaultWidth = 225;
		
		/// <summary>
		/// This literal equals float.MaxValue, the same radius ButtonFactory passes.
		/// </summary>
		public const float CornerRadius = 3.4028235E+38f;
		
		
		public static readonly Insets Insets = new Insets(10, 6, 10, 6);
		
		
		public static UIInputField Create(Transform parent, InputFieldSize size = InputFieldSize.Plain)
		{
			var input = UIRect.Create<UIInputField>(parent);
			BaseSetup(input, size);
			return input;
		}

		public static UIErrorHighlightedInputField CreateErrorHighlighted(Transform parent, InputFieldSize size = InputFieldSize.Plain)
		{
			var input = UIRect.Create<UIErrorHighlightedInputField>(parent);
			BaseSetup(input, size);
			return input;
		}
		
		public static void SetStyle(UIInputField inputField, InputFieldSize size = InputFieldSize.Plain)
		{
			inputField.BackgroundColor = Colors.White;
			inputField.CaretWidth = 2;
			// The placeholder disappears as soon as the field is focused, even while it is still
			// empty.
			inputField.HidePlaceholderIfFocused = true;
			
			var fontSize = GetFontSize(size);
			// The font is fixed to WorkSansBold rather than resolved by typeface. Only the size
			// varies: Small gives height 30 with font 14, Plain 44 with 16, and Large 60 with 19.
			LabelFactory.SetStyle(inputField.Label, fontSize, Fonts.WorkSansBold);
			inputField.Label.Color = Colors.Black;
			inputField.Label.Alignment = TextAnchor.MiddleCenter;
			
			LabelFactory.SetStyle(inputField.Placeholder, fontSize, Fonts.WorkSansBold);
			inputField.Placeholder.Color = Colors.Gray;
			inputField.Placeholder.Alignment = TextAnchor.MiddleCenter;
			
			inputField.Insets = Insets;
			inputField.SetCornerRadius(CornerRadius);
		}
		
		static void BaseSetup(UIInputField inputField, InputFieldSize size)
		{
			inputField.Width = DefaultWidth;
			inputField.Height = GetHeight(size);
			
			SetStyle(inputField, size);
			inputField.AddComponent<MouseOverPointer>();
		}
		
		/// <summary>
		/// Any size not listed falls back to Plain's height, and GetFontSize falls back to 16 in
		/// the same way.
		/// </summary>
		public static float GetHeight(InputFieldSize size)
		{
			switch (size)
			{
				case InputFieldSize.Plain:
					return PlainHeight;
				case InputFieldSize.Small:
					return SmallHeight;
				case InputFieldSize.Large:
					return LargeHeight;
				default:
					return PlainHeight;
			}
		}
		
		public static int GetFontSize(InputFieldSize size)
		{
			switch (size)
			{
				case InputFieldSize.Plain:
					return 16;
				case InputFieldSize.Small:
					return 14;
				case InputFieldSize.Large:
					return 19;
				default:
					return 16;
			}
		}
	}
}
