/*
 * Checks the static I18n bundles. Get reads English resources and fills format arguments, so 3
 * becomes "Showing 3 devices". An unknown key comes back wrapped in exclamation marks. Under "de",
 * menuAbout still yields the English text.
 */
using Xunit;

namespace Sydenor.Tests.I18n
{
    public class I18nTests
    {
        [Fact]
        public void BundlesReadTheEnglishResourcesAndFormatTheirArguments()
        {
            Assert.Equal("About", Sydenor.I18n.Other.Get("menuAbout"));
            Assert.Equal("Showing 3 devices", Sydenor.I18n.Settings.Get("deviceScanFilterDescription", 3));
        }

        [Fact]
        public void AMissingKeyShowsMarkedAndAnOtherLanguageFallsBackToEnglish()
        {
            Assert.Equal("!noSuchKey!", Sydenor.I18n.General.Get("noSuchKey"));
            Sydenor.I18n.Instance.SetLang("de");
            try
            {
                Assert.Equal("About", Sydenor.I18n.Other.Get("menuAbout"));
            }
            finally
            {
                // The language is global state, so English is restored even when the assert fails.
                Sydenor.I18n.Instance.SetLang("en");
            }
        }
    }
}
