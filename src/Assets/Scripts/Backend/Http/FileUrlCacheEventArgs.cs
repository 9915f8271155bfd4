/*
 * Carries the source URL and local file path of an entry whose download just completed.
 */
using System;

namespace Sydenor.Backend.Http
{
    public class FileUrlCacheEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly string FilePath;

        public FileUrlCacheEventArgs(string url, string filePath)
        {
            Url = url;
            FilePath = filePath;
        }
    }
}
