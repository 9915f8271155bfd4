// Stand-in of the updater's files (AppConfig.UpdaterUrlDesktop/Mac point here): /update/app_ar_desktop_update.txt
// and /update/app_ar_mac_update.txt give the version file of data/update.txt ("{server}" replaced by this server's
// address), /update/SydenorInstaller.dmg the installer it names: a file of text made at start, large enough for
// the download to show progress.
using System.IO;
using System.Text;

namespace ApiServer
{
    public sealed class UpdateHandler : IHandler
    {
        readonly string versionFile;
        readonly string installer;

        public UpdateHandler(string versionFileTemplate, string serverUrl)
        {
            versionFile = File.ReadAllText(versionFileTemplate).Replace("{server}", serverUrl);
            string version = "";
            foreach (string line in versionFile.Split('\n'))
                if (line.StartsWith("Version:")) version = line.Substring(8).Trim();
            var text = new StringBuilder();
            for (int block = 0; text.Length < 256 * 1024; block++)
                text.Append($"Sydenor installer stand-in, version {version}, block {block:D6}\n");
            installer = text.ToString();
        }

        public Answer Handle(Request r)
        {
            if (r.Method != "GET") return Answer.NotFound(r);
            switch (r.Path)
            {
                case "/update/app_ar_desktop_update.txt":
                case "/update/app_ar_mac_update.txt":
                    return new Answer { ContentType = "text/plain", Body = versionFile };
                case "/update/SydenorInstaller.dmg":
                    return new Answer { ContentType = "application/octet-stream", Body = installer };
                default:
                    return Answer.NotFound(r);
            }
        }
    }
}
