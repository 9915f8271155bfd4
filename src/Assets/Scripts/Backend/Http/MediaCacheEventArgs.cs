/*
 * Carries a refreshed URL with the full bytes of its newly downloaded file.
 */
using System;

namespace Sydenor.Backend.Http
{
    public class MediaCacheEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly byte[] Data;

        public MediaCacheEventArgs(string url, byte[] data)
        {
            Url = url;
            Data = data;
        }
    }
}
