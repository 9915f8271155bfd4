/*
 * Stores each key as a text file "<key>.json" under AppConfig.DataDir, so a '/' in a key becomes a
 * subdirectory. SaveString appends a newline and a 32-character hash after the content. LoadString
 * splits the hash off with GetHash and, unless hash checking is disabled in config, moves entries
 * with a missing or wrong hash aside through MoveError. Access to one path is serialized by a lock
 * object from pathLocks, which every method touching that file shares. Sub-keys come from
 * directory listings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using Sydenor.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Storage
{
    public class StorageManager: IStorageManager
    {
        const string fileExt = ".json";
        const char HashSep = '\n';

        string dir;

        bool noCheckHash;

        ConcurrentDictionary<string, object> pathLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Throws when no data directory is configured, since every path is built relative to it.
        /// </summary>
        public StorageManager()
        {
            dir = AppConfig.DataDir;
            if(string.IsNullOrWhiteSpace(dir))
                throw new InvalidOperationException("dir empty");
            noCheckHash = AppConfig.StorageNoCheckHash;
        }

        /// <summary>
        /// A missing file or directory gives null without logging; other read errors are logged and
        /// also give null. With hash checking off, a file without a valid hash trailer is returned
        /// whole.
        /// </summary>
        public string LoadString(string key)
        {
            var fn = GetFileName(key);
            try
            {
                string str = null;
                lock (GetPathLock(fn))
                {
                    str = File.ReadAllText(fn);
                }
                if (string.IsNullOrEmpty(str)) return null;

                var (hash, data) = GetHash(str);

                if (noCheckHash)
                    return data;

                if(hash == null)
                {
                    log.Error("File without hash: " + fn);
                    MoveError(key);
                    return null;
                }
                if(!SimpleHasher.CheckHashUtf8(data, hash))
                {
                    log.Error("File check failed: " + fn);
                    MoveError(key);
                    return null;
                }
                return data;
            }
            catch (FileNotFoundException)
            { }
            catch (DirectoryNotFoundException)
            { }
            catch (Exception e)
            {
                log.Error(e, "Error loading file: " + fn);
            }
            return null;
        }

        public void SaveString(string key, string str)
        {
            // null/empty -> delete/nop
            if (string.IsNullOrEmpty(str))
            {
                Delete(key);
                return;
            }
            var fn = GetFileName(key);
            try
            {
                FilesystemUtils.EnsureDirsForFile(fn);
                var hash = SimpleHasher.HashUtf8(str);
                // Both writes happen under the path lock, so LoadString in this process never
                // reads the content before its hash is appended. The hash covers str only, not the
                // added newline.
                lock (GetPathLock(fn))
                {
                    File.WriteAllText(fn, str);
                    File.AppendAllText(fn, Environment.NewLine + hash);
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Error saving file: " + fn);
            }
        }

        public void Delete(string key)
        {
            var fn = GetFileName(key);
            try
            {
                lock (GetPathLock(fn))
                {
                    File.Delete(fn);
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Error deleting file: " + fn);
            }
        }

        /// <summary>
        /// Removes the directory named by the key together with its contents. A file
        /// "&lt;key&gt;.json" next to it is a different path and stays.
        /// </summary>
        public void DeleteAll(string key)
        {
            var dir = GetDirName(key);
            FileUtils.DeleteDirectory(dir, true);
        }

        public void MoveError(string key)
        {
            var fn = GetFileName(key);
            lock (GetPathLock(fn))
            {
                FilesystemUtils.MoveErrorFileToBak(fn);
            }
        }

        /// <summary>
        /// Here searchLeaves chooses files (stored values) instead of subdirectories; it does not
        /// recurse. Each enumerated path is passed through StringUtils.RemoveLeft with the
        /// directory prefix and RemoveRight with ".json".
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            var dir = GetDirName(key);
            try
            {
                var prefix = dir + System.IO.Path.DirectorySeparatorChar;
                return (searchLeaves ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir)).Select(
                    f =>
                    {
                        f = StringUtils.RemoveLeft(f, prefix);
                        f = StringUtils.RemoveRight(f, fileExt);
                        return f;
                    });
            }
            catch (DirectoryNotFoundException)
            { }
            catch (Exception e)
            {
                log.Error(e, $"GetSubKeys failed for: {key}, {searchLeaves}");
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Same numbering rule as the key-value store, but it tests for an existing file and takes
        /// no lock. For example, existing 1.json and 2.json give 3.
        /// </summary>
        public int FindNewKey(Func<int, string> format)
        {
            var i = 0;
            string fn = null;
            do
            {
                i++;
                fn = GetFileName(format(i));
            }
            while (File.Exists(fn));

            return i;
        }

        public static string CreateKey(params object[] parts)
        {
            return string.Join("/", parts);
        }

        /// <summary>
        /// For example, CreateUserKey(5, "activities", 3) gives "users/5/activities/3".
        /// </summary>
        public static string CreateUserKey(int id, params object[] parts)
        {
            return string.Join("/", (new object[] { "users", id }).Concat(parts));
        }

        public static string CreateUserKey()
        {
            return string.Join("/", new[] { "users"});
        }

        /// <summary>
        /// Empty segments are dropped: "/users//5" gives ["users", "5"].
        /// </summary>
        public static string[] ParseKey(string key)
        {
            return key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #region Private

        string GetDirName(string key)
        {
            return Path.Combine(dir, key);
        }

        string GetFileName(string key)
        {
            return Path.Combine(dir, key + fileExt);
        }

        /// <summary>
        /// Paths that differ only in case share one lock. An entry is added for each distinct path
        /// and never removed.
        /// </summary>
        object GetPathLock(string path)
        {
            // not case sensitive, works in windows at least
            path = path.ToLowerInvariant();
            return pathLocks.GetOrAdd(path, p => new object());
        }

        /// <summary>
        /// Expects the last 33 characters to be '\n' followed by 32 letters or digits; otherwise it
        /// returns (null, str). A '\r' before the '\n' is dropped too. For example, "abc\r\n" plus
        /// a 32-character hash has length 37, with '\n' at index 4 and '\r' at index 3, so the data
        /// is "abc".
        /// </summary>
        static (string hash, string data) GetHash(string str)
        {
            var hashLen = 32 + 1;
            if (str == null || str.Length < hashLen) return (null, str);
            var sep = str[str.Length - hashLen];
            if (sep != HashSep) return (null, str);

            var hash = str.Substring(str.Length - 32, 32);
            if (hash.Any(c => !char.IsLetterOrDigit(c))) return (null, str);

            if (str.Length > hashLen && str[str.Length - hashLen - 1] == '\r')
                hashLen++;

            var data = str.Substring(0, str.Length - hashLen);

            return (hash, data);
        }

        #endregion

        #region Logging

        static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        #endregion
    }
}
