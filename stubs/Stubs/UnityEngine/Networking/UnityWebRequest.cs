// Stand-in for UnityEngine.Networking's UnityWebRequest (headless): the URL escaping src/ uses.
using System;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        /// <summary>Escapes a string for a URL as Unity does: RFC 3986 percent-encoding, spaces as '+'.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }
    }
}
