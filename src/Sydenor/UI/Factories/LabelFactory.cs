 /*
  * Creates and styles UILabels. The overloads funnel into Create(parent, text, fontSize, font),
  * which trims the label to its text and centres it. SetStyle resets the color to white and sets
  * the font, size and Normal style. Any color set before SetStyle is therefore overwritten, so the
  * other factories set Label.Color after calling it.
  */
 using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Factories
{
	public static class LabelFactory
	{
		public static readonly Color DefaultColor = Colors.White;

		public const FontStyle DefaultFontStyle = FontStyle.Normal;
		
		
		public static UILabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
		{
			return Create(parent, null, fontSize, typeFace);
		}
		
		public static UILabel Create(Transform parent, int fontSize, Font font)
		{
			return Create(parent, null, fontSize, font);
		}
		
		public static UILabel Create(Transform parent, string text, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
		{
			var font = Fonts.GetFont(fontSize, typeFace);
			return Create(parent, text, fontSize, font);
		}
		
		public static UILabel Create(Transform parent, string text, int fontSize, Font font)
		{
			var label = UIRect.Create<UILabel>(parent);
			
			if (text != null)
			{
				label.Text = text;
			}
			
			// SetStyle on the next line assigns DefaultColor again.
			label.Color = DefaultColor;
			SetStyle(label, fontSize, font);
			label.Alignment = TextAnchor.MiddleCenter;
			// A label created without text is trimmed with no text, so its size comes from
			// whatever UILabel gives empty text.
			label.TrimSize();
			return label;
		}
		
		public static void SetStyle(UILabel label, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
		{
			var font = Fonts.GetFont(fontSize, typeFace);
			SetStyle(label, fontSize, font);
		}
		
		public static void SetStyle(UILabel label, int fontSize, Font font)
		{
			// Every SetStyle call ends here, so each one discards a custom color.
			label.Color = DefaultColor;
			label.Font = font;
			label.FontSize = fontSize;
			label.FontStyle = FontStyle.Normal;
		}
	}
}
