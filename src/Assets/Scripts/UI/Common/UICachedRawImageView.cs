/*
 * Raw image view that shows the image for Url, read from MediaCache, and swaps in new bytes
 * whenever the cache reports a refresh for that same URL. Setting Url loads at once. IsLoaded
 * turns true and Loaded fires each time bytes decode into a texture.
 */
using Sydenor.Backend.Http;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common {
    public class UICachedRawImageView : UIRawImageView {
        // Parameters
        public System.Action Loaded;
        private string url;

        // State of this view
        public bool IsLoaded { get; private set; }

        // URL of the image displayed
        public string Url {
            get { return url; }
            set {
                // Assigning the same URL again does not reload.
                if (url == value) { return; }

                url = value;
                ReloadUrl();
            }
        }

        protected override void Initialize () {
            base.Initialize();
            IsLoaded = false;

            // Kept subscribed for the view's lifetime and removed in OnDestroy.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnDestroy() {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            base.OnDestroy();
        }

        void LoadUrlData(byte[] data) {
            // Only a current texture with a negative instance ID is destroyed before the new one
            // is decoded.
            if (Texture != null && Texture.GetInstanceID() < 0) {
                Destroy(Texture);
            }

            Texture2D t = PeldaRia.Utils.UIUtils.CreateTexture(data);
            // If decoding yields null, the Texture assignment, IsLoaded and Loaded are all
            // skipped.
            if (t == null) { return; }

            Texture = t;
            IsLoaded = true;
            Loaded?.Invoke();
        }
        private void ReloadUrl () {
            if (string.IsNullOrEmpty(url)) { return; }
            byte[] data = MediaCache.Get(Url);
            LoadUrlData(data);
        }

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e) {
            if (e.Url != Url) { return; }
            LoadUrlData(e.Data);
        }
    }
}
