using System.Collections.Generic;
using fastJSON;
using UnityEngine;

namespace Sydenor.Translation
{
    // Reads the strings of a bundle from the text resource "I18n/<name>" (the default language, English) or
    // "I18n/<name>.<lang>" (a language overlay), a JSON object of key to string.
    public static partial class I18nResourceReader
    {
        private const string Folder = "I18n";

        private static string PathOf(string name, string lang) =>
            lang == null ? Folder + "/" + name : Folder + "/" + name + "." + lang;

        // Null when the resource doesn't exist (a missing default is logged, a missing overlay is not).
        public static Dictionary<string, object> Load(string name, string lang)
        {
            string path = PathOf(name, lang);
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null || string.IsNullOrWhiteSpace(asset.text)) {
                if (lang == null)
                    I18nUtils.LogError($"Missing resource: {path}");
                return null;
            }

            if (!(JSON.Parse(asset.text) is Dictionary<string, object> strings)) {
                I18nUtils.LogError($"Resource {path} is not a JSON object");
                return null;
            }
            return strings;
        }
    }
}
