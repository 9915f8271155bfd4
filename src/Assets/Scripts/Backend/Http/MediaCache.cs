/*
 * Static front for a FileUrlCache under the data directory that refreshes entries after one day
 * and expires them after 180 days, keyed by a SHA-1 hash of the URL. Get returns the bytes
 * currently on disk and refreshes in the background; the bytes of each completed download go to
 * ItemRefreshed subscribers. Init must run before Get or CleanUp.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Sydenor.Backend.Settings;
using PeldaRia.Utils;
using Sydenor.Utils;

namespace Sydenor.Backend.Http
{
    public static class MediaCache
    {
        public static event EventHandler<MediaCacheEventArgs> ItemRefreshed
        {
            add
            {
                weakEvent += value;
            }
            remove
            {
                weakEvent -= value;
            }
        }
        #region Private fields

        private static FileUrlCache cache;

        private static HashAlgorithm hashAlgorithm;

        private static WeakUIEvent<EventHandler<MediaCacheEventArgs>> weakEvent;

        #endregion

        #region Public methods

        public static void Init()
        {
            hashAlgorithm = SHA1.Create();
            cache = new FileUrlCache(Path.Combine(AppConfig.DataDir, "mediacache"), TimeSpan.FromDays(1), TimeSpan.FromDays(180));
            cache.Load();
            cache.ItemRefreshed += Cache_ItemRefreshed;
        }

        public static void CleanUp()
        {
            cache.CleanUp();
        }

        public static byte[] Get(string url)
        {
            // On a first request the file may not be downloaded yet, so the result is whatever
            // FileUtils.ReadAllBytes gives for a missing file; ItemRefreshed delivers the data
            // later.
            var hashHexString = Hash(url);
            return FileUtils.ReadAllBytes(cache.GetAndRefresh(hashHexString, url));
        }

        #endregion

        #region Private methods

        private static string Hash(string url)
        {
            var data = Encoding.Default.GetBytes(url);
            // A shared HashAlgorithm instance is not safe for concurrent use, so each hash takes
            // the lock.
            lock (hashAlgorithm)
            {
                data = hashAlgorithm.ComputeHash(data);
            }
            return data.BytesToString();
        }

        private static void Cache_ItemRefreshed(object sender, FileUrlCacheEventArgs e)
        {
            var data = FileUtils.ReadAllBytes(e.FilePath);
            if (data == null || data.Length == 0)
            {
                return;
            }
            weakEvent?.Call(typeof(MediaCache), new MediaCacheEventArgs(e.Url, data));
        }

        #endregion
    }
}
