// Stand-in of the app's CDN (AppConfig.CdnUrl): /cdn/videos/{route}/{quality}.mp4, the route videos made at start
// by Mp4 (frames for the route's video time at 29.97 per second, padded to a size that grows with the quality),
// answering byte ranges (Range: bytes=N-) for resumed downloads and sent at a limited rate so that progress and
// cancelling can be seen; the routes' AR files (data/ar-{route}.json.gz); and any image under /cdn/images/,
// /cdn/jerseys/ (the AR riders' jersey textures) or /www/images/ as a 1x1 PNG.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ApiServer
{
    public sealed class CdnHandler : IHandler
    {
        static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        readonly Dictionary<string, byte[]> videos = new Dictionary<string, byte[]>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly int bytesPerSecond;

        public string BaseUrl { get; }

        /// <param name="baseUrl">The server's URL, e.g. http://127.0.0.1:5000/</param>
        /// <param name="bytesPerSecond">The rate videos are sent at, 0 for no limit.</param>
        public CdnHandler(string baseUrl, int bytesPerSecond)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            this.bytesPerSecond = bytesPerSecond;
        }

        /// <summary>Makes the video of a route at a quality (its height: 480, 720, 1080) lasting the given time;
        /// gives its URL and size.</summary>
        public (string url, long size) AddVideo(int routeId, int quality, double seconds)
        {
            string path = $"/cdn/videos/{routeId}/{quality}.mp4";
            if (!videos.TryGetValue(path, out var bytes))
            {
                int width = quality * 16 / 9;
                uint frames = (uint)Math.Max(1, Math.Ceiling(seconds * 30000 / 1001));
                bytes = Mp4.Create(width - width % 2, quality, frames, quality * 4096);
                videos[path] = bytes;
            }
            return (BaseUrl + path, bytes.Length);
        }

        /// <summary>Serves a file's bytes at a path starting by "/".</summary>
        public void AddFile(string path, byte[] bytes) => files[path] = bytes;

        /// <summary>An absolute URL on this server for a path starting by "/"; other URLs as they are.</summary>
        public string Absolute(string url) => url != null && url.StartsWith("/") ? BaseUrl + url : url;

        public Answer Handle(Request r)
        {
            if (r.Method != "GET") return Answer.NotFound(r);
            if (r.Path.StartsWith("/cdn/images/") || r.Path.StartsWith("/cdn/jerseys/") || r.Path.StartsWith("/www/images/"))
                return new Answer { Bytes = Png, ContentType = "image/png" };
            if (files.TryGetValue(r.Path, out var file)) return new Answer { Bytes = file, ContentType = "application/octet-stream" };
            if (!videos.TryGetValue(r.Path, out var video)) return Answer.NotFound(r);

            var answer = new Answer { Bytes = video, ContentType = "video/mp4", BytesPerSecond = bytesPerSecond };
            answer.Headers["Accept-Ranges"] = "bytes";
            var range = Regex.Match(r.Headers?["Range"] ?? "", @"^bytes=(\d+)-$");
            if (range.Success)
            {
                long from = long.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture);
                if (from >= video.Length)
                {
                    var error = Answer.Error(416, "range_not_satisfiable", $"The video has {video.Length} bytes.");
                    error.Headers["Content-Range"] = $"bytes */{video.Length}";
                    return error;
                }
                answer.Status = 206;
                answer.Bytes = video.AsSpan((int)from).ToArray();
                answer.Headers["Content-Range"] = $"bytes {from}-{video.Length - 1}/{video.Length}";
            }
            return answer;
        }
    }
}
