// Stand-in for UnityEngine.UI's Text (headless): the string shown and its font settings, kept as state. Its
// preferred size (for ContentSizeFitter and the layout groups) is measured plainly by TextGenerator from the
// characters, font size and style, wrapped at the element's width.
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic, ILayoutInput
    {
        string textValue = "";
        TextGenerator layoutGenerator;

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>Pixels per UI unit: the scale factor of the canvas the text is on.</summary>
        public float pixelsPerUnit
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.scaleFactor > 0f ? c.scaleFactor : 1f;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout => layoutGenerator ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            fontSize = fontSize,
            fontStyle = fontStyle,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            scaleFactor = pixelsPerUnit,
            horizontalOverflow = horizontalOverflow,
            generationExtents = extents
        };

        public virtual float preferredWidth =>
            cachedTextGeneratorForLayout.GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                return cachedTextGeneratorForLayout.GetPreferredHeight(text, GetGenerationSettings(new Vector2(width, 0f))) / pixelsPerUnit;
            }
        }

        float ILayoutInput.Min(int axis) => 0f;
        float ILayoutInput.Preferred(int axis) => axis == 0 ? preferredWidth : preferredHeight;
        float ILayoutInput.Flexible(int axis) => -1f;
    }
}
