using System;
using System.IO;

namespace PeldaRia.Utils
{
    /// <summary>File helpers that treat a missing file or folder as empty: reads give null, deletes do nothing.</summary>
    public static class FileUtils
    {
        public static string ReadAllText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>Writes through a temporary file beside the target, so a reader never sees half a file.</summary>
        public static void WriteAllText(string path, string text)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            var tmpPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(tmpPath, text);
            File.Move(tmpPath, path, true);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
        }
    }
}
