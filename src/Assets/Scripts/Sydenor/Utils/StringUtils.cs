using System;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Utils
{
    public static class StringUtils
    {
        private const string RandomChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>Bytes as lower-case hex without separators, e.g. a hash "0aff10".</summary>
        public static string BytesToString(this byte[] bytes)
        {
            return bytes == null ? null : Convert.ToHexStringLower(bytes);
        }

        public static string EmptyToNull(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>The text without the prefix when it starts with it, else the text unchanged.</summary>
        public static string RemoveLeft(string text, string prefix)
        {
            if (text == null || string.IsNullOrEmpty(prefix) || !text.StartsWith(prefix, StringComparison.Ordinal))
                return text;
            return text.Substring(prefix.Length);
        }

        /// <summary>The text without the suffix when it ends with it, else the text unchanged.</summary>
        public static string RemoveRight(string text, string suffix)
        {
            if (text == null || string.IsNullOrEmpty(suffix) || !text.EndsWith(suffix, StringComparison.Ordinal))
                return text;
            return text.Substring(0, text.Length - suffix.Length);
        }

        /// <summary>The first maxLength characters of the text, or the whole text when shorter.</summary>
        public static string SubstringMax(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            return text.Substring(0, maxLength);
        }

        /// <summary>Letters and digits from a cryptographic random source (usable as an OAuth2 state).</summary>
        public static string RandomString(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
                builder.Append(RandomChars[RandomNumberGenerator.GetInt32(RandomChars.Length)]);
            return builder.ToString();
        }
    }
}
