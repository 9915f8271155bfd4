/*
 * Checks for and installs application updates. CheckForUpdate downloads a small version file,
 * parses it, compares its version with the running app and, when the file's version is newer,
 * publishes UpdateAvailableMessage. DownloadInstaller then fetches the installer named by the
 * file's Url, and StartInstaller launches it and quits the app. UpdateInfo from a successful check
 * is needed before downloading, and a completed download is needed before installing.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Sydenor.Backend.Updater
{
    /*SydenorInstallerVersion.txt format:
     *Version: vvv
     *Url: ddd
     *Description: ggg
     */
    public class Updater
    {
        private readonly IEventAggregator messenger;

        public VersionFileInfo UpdateInfo { get; private set; }

        public bool IsUpdateInfoDownloaded
        {
            get { return this.UpdateInfo != null; }
        }

        public bool IsNewVersionAvailable { get; private set; }

        /// <summary>
        /// Reports 0 when no download is active; the downloader is dropped when a download ends, so
        /// this returns to 0 afterwards.
        /// </summary>
        public long InstallerFullFileSize
        {
            get
            {
                if (installerDownloader == null)
                    return 0;
                return (long)installerDownloader.ContentLength;
            }
        }

        public long InstallerDownloadedSize
        {
            get
            {
                if (installerDownloader == null)
                    return 0;
                return installerDownloader.DownloadedBytes;
            }
        }

        public InstallerFileDownloadStatus InstallerDownloadStatus { get; private set; }

        public bool CheckInProgress { get; private set; }

        public Updater()
        {
            this.messenger = IoC.Get<IEventAggregator>();
        }

        private System.IO.MemoryStream CreateMemoryStream()
        {
            _fileContent = new byte[1024 * 100];
            return new System.IO.MemoryStream(_fileContent);
        }

        /// <summary>
        /// async void, so all failures are caught here. CheckInProgress stops a second check from
        /// starting while one is running.
        /// </summary>
        public async void CheckForUpdate()
        {
            if (CheckInProgress)
                return;

            CheckInProgress = true;
            try
            {
                await CheckForUpdateInner();
            }
            catch (Exception ex)
            {
                log.Error("CheckForUpdate failed.", ex);
            }
            CheckInProgress = false;
        }

        private string GetInstallerFileLocalPath()
        {
            return Path.Combine(AppConfig.DataDir, "SydenorInstaller.dmg");
        }

        private string GetInstallerInfoFileLocalPath()
        {
            return Path.Combine(AppConfig.DataDir, "SydenorInstallerVersion.txt");
        }

        public void StartInstaller()
        {
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded)
            {
                System.Diagnostics.Process.Start(GetInstallerFileLocalPath());
                PeldaRia.Scripts.Utils.ApplicationUtils.Quit();
            }
        }

        private byte[] _fileContent;
        private DownloaderToFile installerDownloader;

        /// <summary>
        /// Ignored while a download runs or after one succeeded, so only the initial state or
        /// Failed start a new download. It dereferences UpdateInfo, so a successful check must come
        /// first.
        /// </summary>
        public async void DownloadInstaller()
        {
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
                return;

            InstallerDownloadStatus = InstallerFileDownloadStatus.DownloadInProgress;

            installerDownloader = new DownloaderToFile(this.UpdateInfo.Url, GetInstallerFileLocalPath());
            DownloaderResult result = null;
            // The blocking DownloadSync runs on the thread pool so the caller is not blocked.
            await Task.Run(() => result = installerDownloader.DownloadSync());
            installerDownloader = null;



            // NotModified also counts as downloaded, because the installer file from an earlier
            // download is still present.
            if (result.Status == DownloaderResultStatus.Downloaded || result.Status == DownloaderResultStatus.NotModified)
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Downloaded;
            }
            else
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Failed;
            }
        }

        private async Task CheckForUpdateInner()
        {

            var loader = new DownloaderToFile(AppConfig.UpdaterUrlMac, GetInstallerInfoFileLocalPath());

            DownloaderResult result = await loader.DownloadAsync();

            // Any status other than Downloaded, including NotModified, ends the check without
            // parsing.
            if (result.Status != DownloaderResultStatus.Downloaded)
            {
                log.Warn("Update file info download failed");
                return;
            }

            UpdateInfo = this.ParseVersionFile(this.GetInstallerInfoFileLocalPath());
            if (UpdateInfo == null || !UpdateInfo.IsComplete)
            {
                log.Error("Server version file incomplete.");
                return;
            }
            string currentVersion = UnityEngine.Application.version;
            // The app is treated as up to date unless the server version compares strictly
            // greater, so equal versions publish nothing.
            if (VersionComparer.Compare(UpdateInfo.Version, currentVersion) <= 0)
            {
                this.IsNewVersionAvailable = false;
                log.Info("App is up to date version:"+ UpdateInfo.Version);
                return;
            }

            this.IsNewVersionAvailable = true;
            this.messenger.BeginPublishOnUIThread(new UpdateAvailableMessage(UpdateInfo));
        }


        /// <summary>
        /// Reads key: value lines until a Description key. The line after it is skipped, and the
        /// text up to the next line starting with '#' becomes the default description. The method
        /// then looks for a section starting with '#' followed by the current language and, if one
        /// exists, uses its text instead. Without a Description key, only Version and Url are
        /// filled.
        /// </summary>
        private VersionFileInfo ParseVersionFile(string file)
        {
            var info = new VersionFileInfo();
            using (var reader = System.IO.File.OpenText(file))
            {
                string line = null;

                bool isReady = false;

                while (!isReady && (line = reader.ReadLine()) != null)
                {
                    ParseLine(line, out string key, out string value);
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    switch (key.ToLowerInvariant())
                    {
                        case "version":
                            info.Version = value;
                            break;
                        case "url":
                            info.Url = value;
                            break;
                        case "description":
                            isReady = true;
                            break;

                    }

                }

                if (!isReady)
                    return info;
                //skipping line with "# en", it goes by default
                reader.ReadLine();

                info.Description = ReadDescription(reader, ref line);

                string locKey = "#" + I18n.Instance.Lang;

                // The line that ended the default description is tested first, so a language
                // section placed right after it is found.
                while (line != null && !line.StartsWith(locKey))
                {
                    line = reader.ReadLine();
                }

                if (line != null)
                {
                    info.Description = ReadDescription(reader, ref line);
                }

                return info;
            }
        }

        /// <summary>
        /// Splits at the first colon, so a value that itself contains colons keeps them. Lines with
        /// no colon, or with a colon as the first character, give a null key and are skipped by the
        /// caller.
        /// </summary>
        private static void ParseLine(string line, out string key, out string value)
        {
            key = null;
            value = null;
            int n = line.IndexOf(":");
            if (n <= 0)
                return;
            key = line.Substring(0, n).Trim();
            value = line.Substring(n + 1).Trim();
        }

        /// <summary>
        /// Appends a newline after every line. It leaves in line the '#' line that stopped it, or
        /// null at end of file, and the caller relies on this.
        /// </summary>
        private static string ReadDescription(StreamReader reader, ref string line)
        {
            string description = "";
            while ((line = reader.ReadLine()) != null && !line.StartsWith("#"))
            {
                description += line + Environment.NewLine;
            }
            return description;
        }
        private static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

    }
}
