/*
 * Plays a click sound whenever Submit or Cancel is pressed, if sounds are enabled in the app
 * settings. Start creates a single non-autoplaying audio source at half volume and reads the
 * settings. It then enables or disables the component to match those settings, and a disabled
 * component no longer checks input. PlayClick can also be called directly; it skips playback when
 * the object is inactive, a sound is already playing, or sounds are off.
 */
using System;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Sounds
{
    public class SoundsController : MonoBehaviour
    {
        private AudioSource audioSource;

        public bool AllowsClickSound
        {
            get { return settings.SoundsEnabled; }
        }

        /// <summary>
        /// Static and lazy, so the clip is loaded from Resources once and shared by every instance.
        /// </summary>
        private static readonly Lazy<AudioClip> clickClip =
            new Lazy<AudioClip>(() => Resources.Load<AudioClip>("Sounds/multimedia_click"));

        private AppSettingsData settings;

        void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.volume = 0.5f;
            audioSource.playOnAwake = false;
            
            settings = Caliburn.Micro.IoC.Get<AppSettingsManager>().Get();
            SetEnabled(settings.SoundsEnabled);
        }

        void Update()
        {
            if (Input.GetButtonDown("Submit") ||
                Input.GetButtonDown("Cancel"))
            {
                PlayClick();
            }
        }

        public void PlayClick()
        {
            // A click requested while one is still playing is dropped, not queued or restarted.
            if (!gameObject.activeSelf || audioSource.isPlaying || !AllowsClickSound)
                return;

            audioSource.clip = clickClip.Value;
            audioSource.Play();
        }

        public void SetEnabled(bool enabled)
        {
            // Disabling the component stops its Update from running, which stops the key-press
            // clicks; direct PlayClick calls still check the setting themselves.
            base.enabled = enabled;
        }
    }
}
