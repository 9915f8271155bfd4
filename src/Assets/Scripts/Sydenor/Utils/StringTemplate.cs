using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    /// <summary>Fills the slots {{NAME}} of a text template with values by name; slots without a value are left empty.</summary>
    public static class StringTemplate
    {
        private static readonly Regex Slot = new Regex(@"\{\{\s*([A-Za-z0-9_]+)\s*\}\}", RegexOptions.Compiled);

        public static string Render(string template, IDictionary<string, object> values)
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));
            return Slot.Replace(template, m =>
                values != null && values.TryGetValue(m.Groups[1].Value, out var value)
                    ? Convert.ToString(value, CultureInfo.InvariantCulture)
                    : string.Empty);
        }
    }
}
