using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Settings;
using Sydenor.Tests.Activities;
using Sydenor.UI.Menu;
using Sydenor.UI.Update;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>
    /// The about screen's update check and the update screen's installer download, on screens pushed on the app's
    /// ScreensController in the engine stand-in, against a small HTTP server of the version file and the installer.
    /// </summary>
    [Collection("IoC")]
    public sealed class UpdateScreenTests : IDisposable
    {
        /// <summary>
        /// The server listens on a free loopback port; its base URL is both the updater's version
        /// file location and the prefix of the installer URL.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly string url;
        /// <summary>
        /// Starts open, so every file is sent whole; a test resets it to hold a download at exactly
        /// half its bytes.
        /// </summary>
        private readonly ManualResetEventSlim installerGate = new ManualResetEventSlim(true);
        private readonly GameObject root = new GameObject("UI");
        private readonly ScreensController screens;
        private Sydenor.Backend.Updater.Updater updater;

        public UpdateScreenTests()
        {
            // Port 0 asks the OS for a free port, and the socket is stopped at once so the
            // HttpListener can bind that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
            // Points the updater's version file at this server.
            AppConfig.LoadForTests("UpdaterUrlMac = " + url + "version.txt");
            System.IO.Directory.CreateDirectory(AppConfig.DataDir);
            // No installer from an earlier run is left in the data directory when a test starts.
            System.IO.File.Delete(System.IO.Path.Combine(AppConfig.DataDir, "SydenorInstaller.dmg"));

            var messenger = new MessageRecorder();
            // The lambda reads the updater field when it is called, so it returns the instance
            // assigned on the next line.
            IoC.GetInstance = (type, key) =>
                type == typeof(IEventAggregator) ? messenger : type == typeof(Sydenor.Backend.Updater.Updater) ? updater : (object)null;
            updater = new Sydenor.Backend.Updater.Updater();

            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            screens = root.AddComponent<ScreensController>();
        }

        public void Dispose()
        {
            // Opening the gate lets a response held at half finish before the listener closes.
            installerGate.Set();
            UnityEngine.Object.Destroy(root);
            // Destroy takes effect at the end of a frame, so one frame is run to carry it out.
            PlayerLoop.RunFrame();
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, which ends this loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Each request gets its own task, so a response held at the gate does not block
                // later requests.
                _ = Task.Run(() => Answer(context));
            }
        }

        /// <summary>Sends a file, its second half once installerGate is open; 404 for another path.</summary>
        private void Answer(HttpListenerContext context)
        {
            if (files.TryGetValue(context.Request.Url.AbsolutePath, out var body))
            {
                // The full length is announced first, so the client knows the total size while
                // only half has arrived.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length / 2);
                // The first half is flushed before waiting, so the client sees it while the gate
                // is shut.
                context.Response.OutputStream.Flush();
                installerGate.Wait();
                context.Response.OutputStream.Write(body, body.Length / 2, body.Length - body.Length / 2);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }

        private void ServeVersion(string version, string installer) =>
            files["/version.txt"] = Encoding.UTF8.GetBytes($"Version: {version}\nUrl: {url}{installer}\nDescription:\n# en\nFaster imports.\n");

        /// <summary>
        /// Inactive labels count as not shown.
        /// </summary>
        private static bool Shows(Component screen, string text) =>
            screen.GetComponentsInChildren<UILabel>().Any(l => l.Text == text && l.gameObject.activeInHierarchy);

        /// <summary>
        /// Single throws unless exactly one active button has this text.
        /// </summary>
        private static UIButton Button(Component screen, string text) =>
            screen.GetComponentsInChildren<UIButton>().Single(b => b.Text == text && b.gameObject.activeInHierarchy);

        private AboutScreenBase PushAbout()
        {
            var about = UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenDesktop>();
            screens.Push(about);
            PlayerLoop.RunFrame();
            return about;
        }

        [Fact]
        public void TheAboutScreenChecksForUpdate_AndSaysTheAppIsUpToDateWhenTheServerHasItsVersion()
        {
            ServeVersion("1.0.0", "installer.dmg");
            var about = PushAbout();
            Assert.False(Shows(about, "The application is up to date"));

            Button(about, "Check for update").OnClick.Invoke();
            RunFramesUntil(() => Shows(about, "The application is up to date"));

            Assert.False(Shows(about, "A new version is available"));
            Assert.DoesNotContain(about.GetComponentsInChildren<UIButton>(), b => b.Text == "Check for update");
        }

        [Fact]
        public void ANewVersionOpensTheUpdateScreen_WhichDownloadsTheInstallerAndOffersToInstallIt()
        {
            // 5000 blocks of 16 bytes give an installer of 80000 bytes.
            files["/installer.dmg"] = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("installer block\n", 5000)));
            ServeVersion("2.0", "installer.dmg");
            var about = PushAbout();
            Button(about, "Check for update").OnClick.Invoke();
            RunFramesUntil(() => Shows(about, "A new version is available"));

            Button(about, "Update").OnClick.Invoke();
            var update = Assert.IsType<UpdateScreen>(screens.Top);
            RunFramesUntil(() => Shows(update, "Faster imports." + Environment.NewLine));
            Assert.Null(update.GetComponentInChildren<UIProgressBar>());

            installerGate.Reset();
            Button(update, "Update").OnClick.Invoke();
            // The server holds the second half, so progress stops at exactly 0.5.
            RunFramesUntil(() => update.GetComponentInChildren<UIProgressBar>()?.Value == 0.5f);
            // 40000 / 1024 = 39.06 and 80000 / 1024 = 78.125, both shown rounded down to whole KB.
            Assert.True(Shows(update, "39 KB / 78 KB"));
            Assert.DoesNotContain(update.GetComponentsInChildren<UIButton>(), b => b.Text == "Update");

            installerGate.Set();
            RunFramesUntil(() => update.GetComponentsInChildren<UIButton>().Any(b => b.Text == "Install" && b.gameObject.activeInHierarchy));

            Assert.Null(update.GetComponentInChildren<UIProgressBar>());
        }

        [Fact]
        public void AFailedDownloadOffersToTryAgain()
        {
            // The installer path is not in files, so its download gets a 404.
            ServeVersion("2.0", "missing.dmg");
            updater.CheckForUpdate();
            RunFramesUntil(() => updater.IsUpdateInfoDownloaded);
            // The update screen is pushed directly once the version file is in, without going
            // through the about screen.
            var update = UIRect.Create<UpdateScreen>();
            screens.Push(update);
            PlayerLoop.RunFrame();

            Button(update, "Update").OnClick.Invoke();
            RunFramesUntil(() => update.GetComponentsInChildren<UIButton>().Any(b => b.Text == "Try again" && b.gameObject.activeInHierarchy));
        }
    }
}
