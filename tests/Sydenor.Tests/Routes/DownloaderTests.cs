/*
 * Drives DownloaderToFile against a local StandIn server and, in one test, a bare HttpListener. A
 * download is written to TmpFilePath and is expected to end at FilePath with no temp file left.
 * DownloadSync takes an offset to resume from and a cancellation token, and returns a status with
 * error text. Each test instance gets its own temp directory, which Dispose deletes recursively.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>Route video downloads to a file (DownloaderToFile) from the stand-in's CDN, and a file sent without its length.</summary>
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// 720 × 4096 = 2,949,120 bytes, the length every full download of the 720 video is
        /// compared with.
        /// </summary>
        private const long VideoSize = 720 * 4096; // the stand-in pads its 720p videos to this size
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sydenor-download-" + Guid.NewGuid().ToString("N"));

        public DownloaderTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void Download_WritesTheWholeFileAndCountsTheBytes()
        {
            using var server = new StandIn();
            var downloader = new DownloaderToFile(server.Url + "/cdn/videos/3/720.mp4", Path.Combine(dir, "video.mp4"));

            var result = downloader.DownloadSync();

            // The error text serves as the assert message, so a failed download reports its
            // reason.
            Assert.True(result.Status == DownloaderResultStatus.Downloaded, result.ErrorText);
            Assert.Equal(VideoSize, new FileInfo(downloader.FilePath).Length);
            Assert.Equal(VideoSize, downloader.DownloadedBytes);
            Assert.False(File.Exists(downloader.TmpFilePath));
        }

        [Fact]
        public void ResumedDownload_AppendsTheRestToTheKeptPart()
        {
            using var server = new StandIn();
            string url = server.Url + "/cdn/videos/3/720.mp4";
            // A full download first gives the exact bytes. Their first 100000 are then written as
            // the temp file of a second downloader for the same URL.
            var whole = new DownloaderToFile(url, Path.Combine(dir, "whole.mp4"));
            Assert.Equal(DownloaderResultStatus.Downloaded, whole.DownloadSync().Status);
            var downloader = new DownloaderToFile(url, Path.Combine(dir, "video.mp4"));
            byte[] bytes = File.ReadAllBytes(whole.FilePath);
            File.WriteAllBytes(downloader.TmpFilePath, bytes.AsSpan(0, 100000).ToArray());

            // Resuming at 100000 must give a file equal to the whole download byte for byte.
            // ContentLength must still report the full 2,949,120 bytes, not the 2,849,120 that
            // remained to fetch.
            var result = downloader.DownloadSync(100000);

            Assert.Equal(DownloaderResultStatus.Downloaded, result.Status);
            Assert.Equal(bytes, File.ReadAllBytes(downloader.FilePath));
            Assert.Equal(VideoSize, downloader.ContentLength);
        }

        [Fact]
        public async Task CancelledDownload_KeepsThePartOnlyWhenAskedTo()
        {
            // The test relies on the transfer at this videoRate still being under way when
            // cancellation is requested.
            using var server = new StandIn(videoRate: 400000);
            foreach (bool keep in new[] { true, false })
            {
                var downloader = new DownloaderToFile(server.Url + "/cdn/videos/3/720.mp4", Path.Combine(dir, $"video-{keep}.mp4")) { KeepTempFile = keep };
                using var cancel = new CancellationTokenSource();
                var download = Task.Run(() => downloader.DownloadSync(0, cancel.Token));
                // Polls until the first bytes are counted, so cancellation hits a running
                // download. The kept part must then hold at least 1 byte and less than the whole
                // file.
                while (downloader.DownloadedBytes == 0)
                    await Task.Delay(10);
                cancel.Cancel();

                var result = await download;

                Assert.Equal(DownloaderResultStatus.Cancelled, result.Status);
                Assert.False(File.Exists(downloader.FilePath));
                // In both cases no final file appears; KeepTempFile alone decides whether the
                // partial file stays.
                Assert.Equal(keep, File.Exists(downloader.TmpFilePath));
                if (keep)
                    Assert.InRange(new FileInfo(downloader.TmpFilePath).Length, 1, VideoSize - 1);
            }
        }

        [Fact]
        public void AFileSentWithoutItsLength_IsWrittenWhole()
        {
            // HttpListener requires the prefix to end with a slash.
            string url = $"http://127.0.0.1:{StandIn.FreePort()}/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var body = new byte[100000];
            Task.Run(async () =>
            {
                var response = (await listener.GetContextAsync()).Response;
                // SendChunked sends the body without a Content-Length, so the downloader must read
                // until the stream ends; the whole 100000 bytes are expected.
                response.SendChunked = true;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            });
            var downloader = new DownloaderToFile(url + "file", Path.Combine(dir, "file"));

            Assert.Equal(DownloaderResultStatus.Downloaded, downloader.DownloadSync().Status);
            Assert.Equal(body.Length, new FileInfo(downloader.FilePath).Length);
        }

        [Fact]
        public void MissingVideo_IsAnHttpErrorAndLeavesNoFile()
        {
            using var server = new StandIn();
            // This URL is expected to give an HTTP error, and neither the final nor the temp file
            // may be left behind.
            var downloader = new DownloaderToFile(server.Url + "/cdn/videos/3/4320.mp4", Path.Combine(dir, "video.mp4"));

            var result = downloader.DownloadSync();

            Assert.Equal(DownloaderResultStatus.HttpError, result.Status);
            Assert.False(File.Exists(downloader.FilePath));
            Assert.False(File.Exists(downloader.TmpFilePath));
        }
    }
}
