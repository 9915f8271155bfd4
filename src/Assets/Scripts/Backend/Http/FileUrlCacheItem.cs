/*
 * Represents one cached file at dirPath/key together with its persisted metadata. RefreshAsync
 * gives the stored ETag and Last-Modified values to a downloader and writes the URL into that
 * file. It then records the new validators and refresh time and calls SaveAction so the owner can
 * write its index. Refreshes are gated by an async reset event that is set again when each refresh
 * ends.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PeldaRia.Logging;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Http
{
    public class FileUrlCacheItem
    {
        public Action SaveAction;
        /// <summary>
        /// This value is kept only in memory and starts at the minimum, so the first check after
        /// construction or Load is always due, whatever the persisted LastRefreshed says.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;
        private readonly AsyncManualResetEvent refreshEvent = new AsyncManualResetEvent(true);
        public FileUrlCacheItem(string dirPath, string key, string url) : this(dirPath, new FileUrlCacheItemData()
        {
            Key = key,
            Url = url,
            LastRefreshed = DateTime.UtcNow
        })
        {
        }

        public FileUrlCacheItem(string dirPath, FileUrlCacheItemData data)
        {
            Data = data ?? throw new ArgumentNullException("data");
            FilePath = Path.Combine(dirPath, data.Key);
        }

        public FileUrlCacheItemData Data { get; set; }
        public string FilePath { get; }

        public async Task<bool> RefreshAsync(TimeSpan refreshDelay, bool oneThread = false)
        {
            await this.refreshEvent.WaitAsync();
            // A caller that waited but finds the event no longer set returns false without
            // downloading.
            if (!this.refreshEvent.CheckAndReset())
            {
                return false;
            }
            try
            {
                if (!this.ShouldBeRefreshed(refreshDelay))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(this.Data.Url))
                {
                    SydenorLogger.GetLogger(this).Error("No Url for: " + this.Data.Key);
                    return false;
                }

                var downloader = new DownloaderToFile(this.Data.Url, this.FilePath);
                downloader.ETag = this.Data.ETag;
                downloader.LastModified = this.Data.LastModified;
                downloader.CheckFile();
                DownloaderResult result;
                if (oneThread)
                {
                    result = await Task.Run(() => downloader.DownloadSync());
                }
                else
                {
                    result = await downloader.DownloadAsync();
                }
                // A failed download leaves the refresh time and validators unchanged, so the next
                // call tries again.
                if (result.IsError)
                {
                    return false;
                }
                this.lastRefresh = DateTime.UtcNow;
                this.Data.LastRefreshed = DateTime.UtcNow;
                var eTag = downloader.ETag;
                // A validator is replaced only when the downloader reports a different, non-null
                // value.
                if (eTag != null && eTag != this.Data.ETag)
                {
                    this.Data.ETag = eTag;
                }
                var lastModified = downloader.LastModified?.UtcDateTime;
                if (lastModified != null && lastModified != this.Data.LastModified)
                {
                    this.Data.LastModified = lastModified;
                }
            }
            finally
            {
                refreshEvent.Set();
            }
            // Reached only after a successful download; the early returns skip the save, while
            // finally still sets the event.
            this.SaveAction?.Invoke();
            return true;
        }

        /// <summary>
        /// With a one-day delay, a file refreshed 25 hours ago is due, and one refreshed 23 hours
        /// ago is not.
        /// </summary>
        public bool ShouldBeRefreshed(TimeSpan refreshDelay)
        {
            return this.lastRefresh < DateTime.UtcNow - refreshDelay;
        }

        /// <summary>
        /// Uses the persisted time, so expiry carries across restarts; a new item counts from its
        /// creation.
        /// </summary>
        public bool LastCheckedBefore(DateTime time)
        {
            return this.Data.LastRefreshed < time;
        }
}
}
