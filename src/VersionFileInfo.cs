/*
 * Holds the values parsed from the update version file; it counts as complete once Version and Url
 * are non-empty, while Description is optional.
 */
namespace Sydenor.Backend.Updater
{
    public class VersionFileInfo
    {
        public string Version { get; set; }

        public string Url { get; set; }

        public string Description { get; set; }

        public bool IsComplete
        {
            get
            {
                return
                    !string.IsNullOrEmpty(this.Version) &&
                    !string.IsNullOrEmpty(this.Url);
            }
        }
    }

}
