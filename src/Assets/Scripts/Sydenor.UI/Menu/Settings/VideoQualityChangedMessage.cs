namespace Sydenor.UI.Menu.Settings {
    public class VideoQualityChangedMessage {
        public int VideoQuality {
            get;
            private set;
        }

        public VideoQualityChangedMessage(int quality) {
            VideoQuality = quality;
        }
    }
}
