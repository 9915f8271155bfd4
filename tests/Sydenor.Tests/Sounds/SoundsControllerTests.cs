/*
 * Checks that the click sound plays when Submit is pressed and stays silent once sounds are turned
 * off in the settings. Caliburn's IoC lookup is wired to in-memory key-value storage, a message
 * recorder and the settings manager. Frames are then run so the controller can set itself up, and
 * the AudioSource's clip is read after the input is driven.
 */
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Storage.KeyValueStorage;
using Sydenor.Tests.Activities;
using Sydenor.UI.Sounds;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Sounds
{
    /// <summary>The click sound of the UI, on the engine stand-in's frame loop, with the app's sound setting.</summary>
    [Collection("IoC")]
    public class SoundsControllerTests
    {
        [Fact]
        public void ASubmitPressPlaysTheClick_NotOnceSoundsAreTurnedOff()
        {
            var storage = new KeyValueStorageManager(new DictionaryValueStorage());
            var messenger = new MessageRecorder();
            // The lambda captures this variable, so lookups made after the manager is constructed
            // below return that manager.
            AppSettingsManager settings = null;
            IoC.GetInstance = (type, key) =>
                type == typeof(IStorageManager) ? storage : type == typeof(IEventAggregator) ? messenger : type == typeof(AppSettingsManager) ? settings : (object)null;
            settings = new AppSettingsManager();
            var go = new GameObject("Sounds");
            var sounds = go.AddComponent<SoundsController>();
            // One frame runs before the AudioSource is read, so the component's start-up has
            // happened.
            PlayerLoop.RunFrame();
            var audio = go.GetComponent<AudioSource>();

            HeadlessInput.SetButton("Submit", true);
            PlayerLoop.RunFrame();
            HeadlessInput.SetButton("Submit", false);
            Assert.Equal("multimedia_click", audio.clip?.name);

            // The clip is cleared so that a null afterwards shows PlayClick set nothing while
            // sounds are off.
            audio.clip = null;
            settings.Change(s => s.SoundsEnabled = false);
            sounds.PlayClick();
            Assert.Null(audio.clip);

            Object.Destroy(go);
            PlayerLoop.RunFrame();
        }
    }
}
