/*
 * Shows an image identified by URL and fed from MediaCache. Setting Url reads the cached bytes at
 * once, and later cache refresh events for the same URL replace the sprite. Loaded fires after
 * each successful decode.
 */
using Sydenor.Backend.Http;
using PeldaRia.UI;
using UnityEngine;
using SydenorUIUtils = PeldaRia.Utils.UIUtils;
namespace Sydenor.UI.Common
{
    public class UICachedImageView : UIImageView
    {
        public System.Action Loaded;
        private string url;
        public string Url {
            get {
                return url;
            }
            set {
                if (url == value) {
                    return;
                }
                url = value;
                // Only a changed URL triggers a reload; IsLoaded drops to false until new data
                // decodes.
                ReloadUrl();
            }
        }
        public bool IsLoaded { get; private set; }
        protected override void Initialize()
        {
            base.Initialize();
            IsLoaded = false;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }
        protected override void OnDestroy()
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            base.OnDestroy();
        }
        private void LoadUrlData(byte[] data)
        {
            // Frees the previous runtime-created texture before the sprite is replaced.
            if (Sprite != null && Sprite.texture != null && Sprite.texture.GetInstanceID() < 0) {
                Object.Destroy(Sprite.texture);
            }
            Sprite sprite = SydenorUIUtils.CreateSprite(data);
            // Undecodable or missing data leaves IsLoaded false and Loaded unfired.
            if (sprite == null) {
                return;
            }
            Sprite = sprite;
            IsLoaded = true;
            Loaded?.Invoke();
        }
        private void ReloadUrl()
        {
            IsLoaded = false;
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            var data = MediaCache.Get(Url);
            LoadUrlData(data);
        }
        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Events for other URLs are ignored.
            if (e.Url != Url) {
                return;
            }
            LoadUrlData(e.Data);
        }
    }
}
