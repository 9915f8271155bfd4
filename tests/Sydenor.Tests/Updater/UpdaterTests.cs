/*
 * These tests check the update check and the installer download against a local HttpListener. The
 * listener serves the bytes in files by request path from a background loop, and AppConfig's
 * update URL points at it. ServeVersion writes the version file, a new Updater's CheckForUpdate
 * reads it, and frames are run until the Updater's state or the recorded UpdateAvailableMessage
 * shows the result. IoC hands the MessageRecorder to anything asking for IEventAggregator, which
 * is how published messages reach the tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Tests.Activities;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Updater
{
    /// <summary>
    /// The update check and the installer download against a small HTTP server serving the version file at
    /// AppConfig.UpdaterUrlMac and the installer it names. The app's version is the engine stand-in's 1.0.0.
    /// </summary>
    [Collection("IoC")]
    public sealed class UpdaterTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly MessageRecorder messenger = new MessageRecorder();
        private readonly string url;
        /// <summary>
        /// The fake installer is 5000 copies of a 16-byte line, 80,000 bytes in all.
        /// </summary>
        private readonly byte[] installer = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("installer block\n", 5000)));

        public UpdaterTests()
        {
            // Port 0 makes the system choose a free loopback port. The socket is stopped again so
            // the HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // The serving loop runs in the background until the listener is closed and is never
            // awaited.
            Task.Run(Serve);
            AppConfig.LoadForTests("UpdaterUrlMac = " + url + "update/app_ar_mac_update.txt");
            Directory.CreateDirectory(AppConfig.DataDir);
            // Only IEventAggregator is resolved, to the recorder, and every other type gets null.
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
        }

        /// <summary>
        /// Closing the listener makes the pending GetContextAsync throw, and the catch in Serve
        /// then ends the loop.
        /// </summary>
        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var response = context.Response;
                // Each request looks up files at that moment, so changing the dictionary changes
                // what later requests get. Unknown paths get a 404 with no body.
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                {
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }

        /// <summary>
        /// The version file gives the version, the installer's full URL and an English description
        /// under "# en". By default the installer is a path on this same server.
        /// </summary>
        private void ServeVersion(string version, string installerPath = "update/SydenorInstaller.dmg") =>
            files["/update/app_ar_mac_update.txt"] = Encoding.UTF8.GetBytes(
                $"Version: {version}\nUrl: {url}{installerPath}\nDescription:\n# en\nFaster imports.\nSmoother partners.\n");

        [Fact]
        public void ANewerVersionOnTheServerIsOfferedWithItsInstallerAndDescription()
        {
            ServeVersion("1.0.10");
            var updater = new Sydenor.Backend.Updater.Updater();

            updater.CheckForUpdate();
            RunFramesUntil(() => messenger.Published<UpdateAvailableMessage>().Any());

            var info = messenger.Published<UpdateAvailableMessage>()[0].UpdateInfo;
            Assert.True(updater.IsNewVersionAvailable);
            Assert.Equal("1.0.10", info.Version);
            Assert.Equal(url + "update/SydenorInstaller.dmg", info.Url);
            // The description is the lines under "# en", each ending with Environment.NewLine.
            Assert.Equal("Faster imports." + Environment.NewLine + "Smoother partners." + Environment.NewLine, info.Description);
        }

        [Fact]
        public void TheSameVersionOnTheServerIsNotOffered_AndTheCheckIsInProgressUntilItIsRead()
        {
            ServeVersion("1.0.0");
            var updater = new Sydenor.Backend.Updater.Updater();

            updater.CheckForUpdate();
            // The check is asynchronous: it is still in progress right after CheckForUpdate
            // returns.
            Assert.True(updater.CheckInProgress);
            RunFramesUntil(() => !updater.CheckInProgress);
            // The file has been read even though it offers nothing new, since 1.0.0 is the app's
            // own version.
            Assert.True(updater.IsUpdateInfoDownloaded);

            Assert.False(updater.IsNewVersionAvailable);
            Assert.Empty(messenger.Published<UpdateAvailableMessage>());
        }

        [Fact]
        public void TheInstallerIsDownloadedToTheDataFolder_OrTheDownloadFailsWhenTheServerHasNone()
        {
            files["/update/SydenorInstaller.dmg"] = installer;
            ServeVersion("2.0");
            var updater = new Sydenor.Backend.Updater.Updater();
            updater.CheckForUpdate();
            RunFramesUntil(() => updater.IsUpdateInfoDownloaded);

            updater.DownloadInstaller();
            RunFramesUntil(() => updater.InstallerDownloadStatus != InstallerFileDownloadStatus.DownloadInProgress);

            Assert.Equal(InstallerFileDownloadStatus.Downloaded, updater.InstallerDownloadStatus);
            // The installer lands in DataDir under the name that ends its URL, byte for byte what
            // the server sent.
            Assert.Equal(installer, File.ReadAllBytes(Path.Combine(AppConfig.DataDir, "SydenorInstaller.dmg")));

            // The version file now names a path missing from files, so the server answers 404 and
            // the download ends as Failed.
            ServeVersion("2.0", "update/missing.dmg");
            var failing = new Sydenor.Backend.Updater.Updater();
            failing.CheckForUpdate();
            RunFramesUntil(() => failing.IsUpdateInfoDownloaded);
            failing.DownloadInstaller();
            RunFramesUntil(() => failing.InstallerDownloadStatus != InstallerFileDownloadStatus.DownloadInProgress);

            Assert.Equal(InstallerFileDownloadStatus.Failed, failing.InstallerDownloadStatus);
        }
    }
}
