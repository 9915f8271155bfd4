/*
 * Helpers for building URL query strings and for adjusting the headers and send state of an
 * HttpRequestMessage.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Sydenor.Backend.Utils;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http
{
    public static class HttpUtils
    {
        public static string ToQueryString(NameValueCollection nvc)
        {
            // Only values are escaped; keys go in as they are, and no leading '?' is added. For
            // example, a=1 and b=2 give "a=1&b=2", and a null value gives "a=".
            return string.Join("&", nvc.AllKeys.Select(a => a + "=" + UrlEncode(nvc[a])));
        }

        public static string ToQueryString(IDictionary<string, string> dict)
        {
            return string.Join("&", dict.Select(a => a.Key + "=" + UrlEncode(a.Value)));
        }

        public static string UrlEncode(string str)
        {
            if (str == null)
            {
                return null;
            }
            return UnityWebRequest.EscapeURL(str);
        }

        public static void AddRequestMessageHeaderAccept(this HttpRequestMessage request, string mediaType)
        {
            // Adds to any Accept values already present rather than replacing them.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
        }

        public static void AddRequestMessageHeaderAcceptJson(this HttpRequestMessage request)
        {
            HttpUtils.AddRequestMessageHeaderAccept(request, "application/json");
        }

        /// <summary>
        /// Works by reflection on private fields, so it depends on the runtime's field names. An
        /// exception other than ArgumentException from the first attempt is not caught, and the
        /// fallback has no catch of its own.
        /// </summary>
        public static void ResetRequestMessage(this HttpRequestMessage request)
        {
            //On a second request a "This instance has already been used with an HttpClient." exception would occur
            try
            {
                ReflectionUtils.SetField(request, "is_used", false);
            }
            catch (System.ArgumentException)
            {
                // .NET (not Mono) keeps it as a send status, 0: not sent yet
                ReflectionUtils.SetField(request, "_sendStatus", 0);
            }
        }
    }
}
