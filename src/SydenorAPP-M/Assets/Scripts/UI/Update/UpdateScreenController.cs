/*
 * Connects the update screen to the Updater service fetched from the IoC container. On Awake it
 * gets the Updater and the screen it belongs to. Start hands over the changelog text. Each frame
 * it copies the download status to the screen and, during a download with a known total size, the
 * progress. Button clicks either start the download or launch the installer.
 */
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Update
{
    public class UpdateScreenController : BaseScreenController
    {
        private Updater updater;
        private UpdateScreen screen;

        protected override void Awake()
        {
            base.Awake();
            updater = IoC.Get<Updater>();
            SetCrashHandlerScreenName("update");
            screen = GetScreen<UpdateScreen>();
        }

        protected override void Start()
        {
            base.Start();
            screen.SetChangelog(updater.UpdateInfo.Description);
        }

        void Update()
        {
            // Polling every frame is affordable because ShowStatus returns early when the status
            // has not changed.
            screen.ShowStatus(updater.InstallerDownloadStatus);

            // The size check keeps UpdateProgress from dividing by a zero total before the size is
            // known.
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress && updater.InstallerFullFileSize > 0)
            {
                screen.UpdateProgress(updater.InstallerDownloadedSize, updater.InstallerFullFileSize);
            }
        }

        public void UpdateAction()
        {
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.None || updater.InstallerDownloadStatus == InstallerFileDownloadStatus.Failed)
            {
                updater.DownloadInstaller();
            }

            // The status is read again after the download branch, so a single click runs only the
            // branch that matches the state at that moment.
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded)
            {
                updater.StartInstaller();
            }
        }
    }
}
