using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Sydenor.Utils
{
    /// <summary>Colors as the API sends them: hex "RRGGBB" or "RRGGBBAA", with or without a leading '#'.</summary>
    public static class ColorUtils
    {
        /// <summary>The color of a hex string; white when the text is empty or not hex.</summary>
        public static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return Color.white;

            hex = hex.Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) ||
                !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return Color.white;

            if (hex.Length == 6)
                value = value << 8 | 0xFF;

            return new Color((value >> 24 & 0xFF) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f,
                (value & 0xFF) / 255f);
        }

        /// <summary>"RRGGBB" in upper case, without '#'; alpha is left out.</summary>
        public static string ToHexRGB(Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        /// <summary>The index of the color nearest to the given one (RGB distance); -1 for an empty list.</summary>
        public static int IndexOfClosest(IList<Color> colors, Color color)
        {
            int best = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < colors.Count; i++)
            {
                float dr = colors[i].r - color.r, dg = colors[i].g - color.g, db = colors[i].b - color.b;
                float distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        private static byte ToByte(float channel)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }
}
