// Stand-in for UnityEngine's Font and the text layout enums (headless): a font is only a name and a size here.
namespace UnityEngine
{
    public sealed partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        /// <summary>
        /// Settable here, while Unity's Font.fontSize is read-only.
        /// </summary>
        public int fontSize { get; set; } = 14;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}
