/*
 * Looks up translated strings for a named bundle, loading a language table and a default table on
 * the first lookup. Keys are read from the language table first and fall back to the default
 * table. A missing or non-string entry yields a marker and an error log.
 */
using PeldaRia.Utils;
using Sydenor.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Sydenor.Translation
{
    public class I18nBundle
    {
        private bool loaded = false;
        private Dictionary<string, object> resource1;
        private Dictionary<string, object> resource;
        
        public I18nBundle(string name, string lang = null) {
            if (String.IsNullOrEmpty(name))
                throw new System.ArgumentNullException(nameof(name));
            
            this.Name = name;
            this.Lang = lang;
        }

        public string Name { get; }

        public string Lang { get; private set; }

        /// <summary>
        /// An unchanged language returns early; otherwise both tables are dropped and the loaded
        /// flag is cleared, so the next lookup reloads them.
        /// </summary>
        public void SetLang(string lang) {
            lang = StringUtils.EmptyToNull(lang);
            if (this.Lang == lang)
                return;
            
            this.Lang = lang;
            this.resource1 = this.resource = null;
            this.loaded = false;
            Thread.MemoryBarrier();
        }

        public object GetObject(string key) {
            if (!this.loaded) {
                this.Load();
                this.loaded = true;
                Thread.MemoryBarrier();
            }

            // Language entries win; with Lang null, only the default table is read.
            return this.resource1?.GetValueOrDefault(key, null) ?? this.resource?.GetValueOrDefault(key, null);
        }

        public string Get(string key) {
            this.TryGetString(key, out string value);
            return value;
        }

        /// <summary>
        /// Arguments are applied only to a found string; a missing key returns its marker
        /// unformatted.
        /// </summary>
        public string Get(string key, params object[] args) =>
            this.TryGetString(key, out string str) ? String.Format(str, args) : str;

        public bool TryGetString(string key, out string value) {
            object obj = this.GetObject(key);
            if (!(obj is string str)) {
                value = this.MissingKeyValue(key);
                return false;
            }
            else {
                value = str;
                return true;
            }
        }

        private string MissingKeyValue(string key) {
            I18nUtils.LogError($"Missing key: {key} in: {this.Name}");
            // Wraps the key in exclamation marks, so the key title shows as !title!.
            return $"!{key}!";
        }

        private void Load() {
            this.resource1 = this.Lang != null ? I18nResourceReader.Load(this.Name, this.Lang) : null;
            this.resource = I18nResourceReader.Load(this.Name, null);
        }
    }
}
