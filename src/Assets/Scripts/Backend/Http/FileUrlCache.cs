/*
 * Keeps files downloaded from URLs in one directory, each named by its key, with a JSON index of
 * key, URL, validators and refresh time. Load rebuilds the entries from the index. The Get methods
 * create or update an entry and download it when its refresh delay has passed; a completed
 * download raises ItemRefreshed. Every change to the entries triggers a background save of the
 * index. CleanUp drops entries not refreshed within cleanDelay, then deletes every other file in
 * the directory that no entry owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http
{

    public class FileUrlCache
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        public const string ItemsFileName = "_cache.json";
        private readonly string dirPath;
        private readonly string itemsFilePath;
        private TimeSpan refreshDelay;
        private TimeSpan cleanDelay;
        /// <summary>
        /// Runs Save on the thread pool; every change to the entries reaches it through
        /// TriggerSave.
        /// </summary>
        private readonly RefreshCallbackAsync saveCallback;
        /// <summary>
        /// Entries by key. All access locks this dictionary, and file I/O runs outside the lock.
        /// </summary>
        private readonly Dictionary<string, FileUrlCacheItem> items = new Dictionary<string, FileUrlCacheItem>();

        public FileUrlCache(string dirPath, TimeSpan refreshDelay, TimeSpan cleanDelay)
        {
            if (string.IsNullOrEmpty(dirPath))
            {
                throw new System.ArgumentNullException("dirPath");
            }
            this.dirPath = dirPath;
            this.itemsFilePath = System.IO.Path.Combine(dirPath, ItemsFileName);
            this.refreshDelay = refreshDelay;
            this.cleanDelay = cleanDelay;
            this.saveCallback = new RefreshCallbackAsync(()=> Task.Run(Save));
        }

        public event EventHandler<FileUrlCacheEventArgs> ItemRefreshed;

        /// <summary>
        /// Returns the path even when the refresh was skipped or failed, so the file may not exist.
        /// </summary>
        public async Task<string> GetRefreshedAsync(string key, string url, bool oneThread = false)
        {
            var item = GetOrCreate(key, url);
            await RefreshAsync(item, oneThread);
            return item.FilePath;
        }

        /// <summary>
        /// Returns at once and refreshes in the background only when due. For a new key the
        /// returned file is usually not downloaded yet; a new item's in-memory refresh time starts
        /// at the minimum, so it is always due.
        /// </summary>
        public string GetAndRefresh(string key, string url)
        {
            var item = GetOrCreate(key, url);
            if (item.ShouldBeRefreshed(this.refreshDelay))
            {
                Task.Run(() => RefreshAsync(item));
            }
            return item.FilePath;
        }

        public void Load()
        {
            FilesystemUtils.EnsureDirs(this.dirPath);

            var fromFile = FilesystemUtils.SimpleJsonLoad<List<FileUrlCacheItemData>>(this.itemsFilePath);
            if (fromFile == null)
            {
                return;
            }
            // Entries with no key or URL are dropped, and so are entries whose file is gone; the
            // next Get for that key recreates and downloads them.
            lock (this.items)
            {
                foreach (var itemData in fromFile)
                {
                    if (string.IsNullOrEmpty(itemData.Key) || string.IsNullOrEmpty(itemData.Url))
                    {
                        continue;
                    }
                    var item = new FileUrlCacheItem(this.dirPath, itemData);
                    if (System.IO.File.Exists(item.FilePath))
                    {
                        item.SaveAction = TriggerSave;
                        this.items[itemData.Key] = item;
                    }
                }
            }
        }

        public void CleanUp()
        {
            DeleteExpired();
            DeleteUnused();
        }

        /// <summary>
        /// Expiry uses the persisted LastRefreshed time. With a 180-day cleanDelay, an entry
        /// refreshed 200 days ago loses its file and entry, and one refreshed 10 days ago is kept.
        /// </summary>
        public void DeleteExpired()
        {
            var cleanTime = DateTime.UtcNow - this.cleanDelay;
            var toDelete = GetAll(i => i.LastCheckedBefore(cleanTime));
            foreach (var item in toDelete)
            {
                FileUtils.DeleteFile(item.FilePath);
            }
            RemoveAll(toDelete.Select(i => i.Data.Key));
        }

        public void DeleteUnused()
        {
            var filesToPreserve = new HashSet<string>();
            lock (this.items)
            {
                filesToPreserve = new HashSet<string>(this.items.Values.Select(i => i.FilePath));
            }
            // The index file sits in the same directory and must survive. Any other file that
            // backs no entry is deleted, such as files of entries removed by DeleteExpired or
            // dropped in Load.
            filesToPreserve.Add(this.itemsFilePath);
            var cnt = 0;
            try
            {
                var files = System.IO.Directory.EnumerateFiles(this.dirPath);
                foreach (var file in files)
                {
                    if (!filesToPreserve.Contains(file))
                    {
                        cnt++;
                        FileUtils.DeleteFile(file);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure ends the scan early; files already deleted are still counted in the
                // warning below.
                log.Error(e, "DeleteUnused error: " + ExceptionUtils.StrictToString(e));
            }
            if (cnt > 0)
            {
                log.Warn($"Deleted {cnt} unused files");
            }
        }

        /// <summary>
        /// An existing entry keeps its key and file but takes the latest URL, which reaches disk
        /// with the next save. A new entry is saved at once, after the lock is released.
        /// </summary>
        private FileUrlCacheItem GetOrCreate(string key, string url)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }
            FileUrlCacheItem item;
            lock (this.items)
            {
                item = this.items.GetValueOrDefault(key, null);
                if (item != null)
                {
                    item.Data.Url = url;
                    return item;
                }
                item = new FileUrlCacheItem(this.dirPath, key, url);
                item.SaveAction = TriggerSave;
                this.items[key] = item;
            }
            TriggerSave();
            return item;
        }

        private List<FileUrlCacheItem> GetAll(Func<FileUrlCacheItem, bool> filter)
        {
            lock (this.items)
            {
                return this.items.Values.Where(filter).ToList();
            }
        }

        private void RemoveAll(IEnumerable<string> keys)
        {
            lock (this.items)
            {
                foreach (var key in keys)
                {
                    var item = this.items.GetValueOrDefault(key, null);
                    if (item != null)
                    {
                        // Keeps a refresh still running on a removed item from saving the index
                        // again.
                        item.SaveAction = null;
                        this.items.Remove(key);
                    }
                }
            }
            TriggerSave();
        }

        /// <summary>
        /// Raises ItemRefreshed only for a completed download, never for a skipped or failed
        /// refresh.
        /// </summary>
        private async Task RefreshAsync(FileUrlCacheItem item, bool oneThread = false)
        {
            var refreshed = await item.RefreshAsync(refreshDelay, oneThread);
            if (refreshed && ItemRefreshed != null)
            {
                ItemRefreshed?.Invoke(this, new FileUrlCacheEventArgs(item.Data.Url, item.FilePath));
            }
        }

        private void TriggerSave()
        {
            this.saveCallback.Invoke();
        }

        private void Save()
        {
            List<FileUrlCacheItemData> saveData;
            lock (this.items)
            {
                // Copies the entries under the lock and sorts them by key, so the written index
                // has a stable order.
                saveData = new List<FileUrlCacheItemData>(this.items.Values.Select(i => i.Data).OrderBy(d => d.Key));
            }
            FilesystemUtils.SimpleJsonSave(this.itemsFilePath, saveData);
        }

        private void SaveData(List<FileUrlCacheItemData> saveData)
        {
            var json = JSON.ToJSON(saveData);
            System.IO.File.WriteAllText(this.itemsFilePath, json);
        }
    }
}
