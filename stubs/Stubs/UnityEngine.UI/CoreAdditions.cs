// Additions to the headless UnityEngine stand-in needed only by the UI stand-in: RectOffset (a layout group's
// padding) and the text measure behind Text (TextGenerator with its TextGenerationSettings). Nothing is drawn:
// a text is measured plainly from its characters, the font size and style, wrapping words at the given width.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public partial class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public partial struct TextGenerationSettings
    {
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
    }

    public sealed partial class TextGenerator
    {
        /// <summary>Average advance of a character, in ems (bold text is wider).</summary>
        const float CharWidth = 0.5f, BoldCharWidth = 0.56f;
        /// <summary>Height of a line, in ems, at a lineSpacing of 1.</summary>
        const float LineHeight = 1.15f;

        static readonly Regex RichTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        /// <summary>The width in pixels the text takes on one line per paragraph (scaled by settings.scaleFactor).</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float max = 0f;
            foreach (string line in Lines(str, settings)) max = Math.Max(max, Width(line, settings));
            return max;
        }

        /// <summary>The height in pixels of the text's lines, wrapped at generationExtents.x when it wraps.</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int lines = Lines(str, settings).Count;
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return lines * settings.fontSize * LineHeight * spacing * Scale(settings);
        }

        static float Scale(TextGenerationSettings settings) => settings.scaleFactor > 0f ? settings.scaleFactor : 1f;

        static float Width(string line, TextGenerationSettings settings)
        {
            bool bold = settings.fontStyle == FontStyle.Bold || settings.fontStyle == FontStyle.BoldAndItalic;
            return line.Length * settings.fontSize * (bold ? BoldCharWidth : CharWidth) * Scale(settings);
        }

        static List<string> Lines(string str, TextGenerationSettings settings)
        {
            string text = str ?? "";
            if (settings.richText) text = RichTextTag.Replace(text, "");
            var lines = new List<string>();
            float maxWidth = settings.generationExtents.x * Scale(settings);
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && maxWidth > 0f;
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (!wrap || Width(paragraph, settings) <= maxWidth)
                {
                    lines.Add(paragraph);
                    continue;
                }
                string current = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = current.Length == 0 ? word : current + " " + word;
                    if (current.Length > 0 && Width(candidate, settings) > maxWidth)
                    {
                        lines.Add(current);
                        current = word;
                    }
                    else current = candidate;
                }
                lines.Add(current);
            }
            return lines;
        }
    }
}
