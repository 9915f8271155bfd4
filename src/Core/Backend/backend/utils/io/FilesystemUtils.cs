/*
 * Small file-system helpers: creating directories, moving a bad file aside, loading and saving
 * objects as JSON, and asking a native plugin for free disk space. The JSON helpers log
 * serialization errors and return default or skip the write instead of throwing.
 */
using System;
using System.IO;

using AiUnity.NLog.Core;

using fastJSON;

using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils.IO
{

    static class FilesystemUtils
    {
        static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Native entry point in the "FileSystem" plugin. It is bound on first call, so a missing
        /// library surfaces as DllNotFoundException inside GetFreeSpace.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("FileSystem", EntryPoint = "_getAvailableDiskSpace")]
        private static extern long _getAvailableDiskSpace();

        // File IO
        public static void EnsureDirsForFile(string fileName)
        {
            EnsureDirs(Path.GetDirectoryName(fileName));
        }

        public static void EnsureDirs(string dir)
        {
            if (!Directory.Exists(dir))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Renames a file to its path plus ".err", for example "save.json" to "save.json.err". Any
        /// failure is logged, not thrown.
        /// </summary>
        public static void MoveErrorFileToBak(string filePath)
        {
            try
            {
                var bakPath = filePath + ".err";
                if (File.Exists(bakPath))
                {
                    // An older .err copy is removed first, because File.Move does not overwrite an
                    // existing target.
                    File.Delete(bakPath);
                }
                File.Move(filePath, bakPath);
            }
            catch (Exception ex)
            {
                log.Warn("MoveErrorFileToBak failed: path: " + filePath + ", error: " + ex.StrictToString());
            }
        }

        public static T SimpleJsonLoad<T>(string path)
        {
            var json = FileUtils.ReadAllText(path);
            // Null or empty file content is treated as "nothing stored" and yields default(T).
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }

            try
            {
                return JSON.ToObject<T>(json);
            }
            catch (Exception ex)
            {
                // A corrupt file is logged and reported as default(T), the same result as an empty
                // file.
                log.Error(ex, string.Format("Error deserializing {0} from: {1}", typeof(T), path));
            }
            return default;
        }

        public static void SimpleJsonSave(string path, object obj)
        {
            // Saving null removes the file instead of writing a JSON null.
            if (obj == null)
            {
                FileUtils.DeleteFile(path);
                return;
            }

            string json;
            try
            {
                json = JSON.ToJSON(obj);
            }
            catch (Exception ex)
            {
                log.Error(ex, string.Format("Error serializing {0} to: {1}", obj.GetType(), path));
                // On a serialization error the existing file is left untouched.
                return;
            }
            FileUtils.WriteAllText(path, json);
        }

        // The free bytes the native FileSystem plugin reports; -1 where the plugin is missing (read as an error)
        public static long GetFreeSpace()
        {
            try
            {
                return _getAvailableDiskSpace();
            }
            catch (DllNotFoundException)
            {
                return -1;
            }
        }
    }
}
