using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Translation
{
    // Holds the supported languages and the bundles of strings; the current language is passed on to every bundle.
    // The first language is the default one: its strings are the bundles' base resources, so bundles get no overlay for it.
    public partial class I18nManager
    {
        private readonly List<I18nBundle> bundles = new List<I18nBundle>();

        public I18nManager(params string[] langs)
        {
            if (langs == null || langs.Length == 0)
                throw new ArgumentException("At least one language is needed", nameof(langs));

            this.SupportedLangs = langs;
            this.Lang = langs[0];
        }

        public string[] SupportedLangs { get; }

        public string Lang { get; private set; }

        public I18nBundle Add(string name)
        {
            var bundle = new I18nBundle(name, this.OverlayLang());
            this.bundles.Add(bundle);
            return bundle;
        }

        // An empty or unsupported language falls back to the default one.
        public void SetLang(string lang)
        {
            if (String.IsNullOrEmpty(lang) || !this.SupportedLangs.Contains(lang))
                lang = this.SupportedLangs[0];

            this.Lang = lang;
            string overlay = this.OverlayLang();
            foreach (I18nBundle bundle in this.bundles)
                bundle.SetLang(overlay);
        }

        private string OverlayLang() => this.Lang == this.SupportedLangs[0] ? null : this.Lang;
    }
}
