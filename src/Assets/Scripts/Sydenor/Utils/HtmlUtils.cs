using System.Net;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    public static class HtmlUtils
    {
        private static readonly Regex LineBreaks = new Regex(@"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|h[1-6])\s*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>Plain text of an HTML fragment: line breaks for br and block ends, tags dropped, entities decoded.</summary>
        public static string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            var text = LineBreaks.Replace(html, "\n");
            text = Tags.Replace(text, "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
