/*
 * Tests FileUrlCache against a StandIn server. The cache is built on a per-test temp directory
 * with two time spans and loaded, and GetRefreshedAsync then turns a key and URL into a local
 * path. ItemRefreshed is expected once for each actual download. A second request inside the
 * refresh interval reuses the file, and a failed download gives neither an event nor a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>The cache of downloaded pictures (routes, categories, flags) behind MediaCache, fed by the stand-in's CDN.</summary>
    public class FileUrlCacheTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sydenor-cache-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // An IOException during cleanup is swallowed so it can't fail a test that already
            // passed.
            try { Directory.Delete(dir, true); }
            catch (IOException) { } // the cache may still be writing its list of items
        }

        [Fact]
        public async Task Picture_IsDownloadedOnce_UntilItsRefreshIsDue()
        {
            using var server = new StandIn();
            var cache = new FileUrlCache(dir, TimeSpan.FromHours(1), TimeSpan.FromDays(1));
            cache.Load();
            var refreshed = new List<string>();
            cache.ItemRefreshed += (s, e) => refreshed.Add(e.Url);
            string url = server.Url + "/cdn/images/routes/1/screen.png";

            // Both calls use the same key and URL; a single entry in refreshed shows the second
            // call was answered from the cache.
            string path = await cache.GetRefreshedAsync("route1", url);
            await cache.GetRefreshedAsync("route1", url);

            Assert.Equal(new[] { url }, refreshed);
            // 0x89 followed by "PNG" begins the standard PNG signature, showing the file holds the
            // image bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(path)[..4]);
        }

        [Fact]
        public async Task MissingPicture_GivesNoFileAndNoEvent()
        {
            using var server = new StandIn();
            var cache = new FileUrlCache(dir, TimeSpan.FromHours(1), TimeSpan.FromDays(1));
            cache.Load();
            bool raised = false;
            cache.ItemRefreshed += (s, e) => raised = true;

            string path = await cache.GetRefreshedAsync("missing", server.Url + "/nothing/here.png");

            Assert.False(raised);
            Assert.False(File.Exists(path));
        }
    }
}
