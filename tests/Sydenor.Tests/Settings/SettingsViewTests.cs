/*
 * Tests SettingsViewDesktop in headless Unity over real file storage. Each test instance wipes
 * AppConfig.DataDir and builds storage, a UserDao, an AppSettingsManager and a UserManager for
 * user 42. It serves them through a dictionary-backed IoC resolver and records published messages
 * in RecordingMessenger. ShowView creates the view next to an EventSystem and runs three frames.
 * Pick opens a dropdown by click, clicks the item with the given text, then runs a frame. Dispose
 * destroys every GameObject a test created and runs one frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Api;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sounds;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Settings
{
    /// <summary>The settings view of the desktop screen over the file storage: what the user picks is saved, announced
    /// to what applies it, and shown again.</summary>
    [Collection("IoC")]
    public class SettingsViewTests : IDisposable
    {
        private const int UserId = 42;
        private readonly RecordingMessenger messenger = new RecordingMessenger();
        private readonly UserDao userDao;
        private readonly AppSettingsManager appSettingsManager;

        /// <summary>
        /// Loaded once for the class, before any instance constructor reads AppConfig.DataDir.
        /// </summary>
        static SettingsViewTests() => AppConfig.Load();

        public SettingsViewTests()
        {
            PlayerLoop.BindToCurrentThread();
            // Deleting the data folder gives each test empty storage, so settings saved by one
            // test cannot show in the next. Tests in the IoC collection do not run at the same
            // time.
            if (Directory.Exists(AppConfig.DataDir)) Directory.Delete(AppConfig.DataDir, true);
            var storage = new StorageManager();
            userDao = new UserDao(storage);
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), messenger }, { typeof(IStorageManager), storage }, { typeof(UserDao), userDao } };
            // The resolver reads the dictionary on every call. That is why AppSettingsManager and
            // UserManager, added after the manager's Init, are still found later.
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : null;
            appSettingsManager = new AppSettingsManager();
            appSettingsManager.Init();
            services[typeof(AppSettingsManager)] = appSettingsManager;
            services[typeof(IUserManager)] = new UserManager(new UserData { Id = UserId, Username = "anna" }, true);
        }

        private readonly List<GameObject> shown = new List<GameObject>();

        public void Dispose()
        {
            // Unity destroys objects at the end of a frame, so one frame is run after the Destroy
            // calls.
            shown.ForEach(go => UnityEngine.Object.Destroy(go));
            PlayerLoop.RunFrame();
        }

        private SettingsViewBase ShowView()
        {
            shown.Add(new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)));
            var view = UIRect.Create<SettingsViewDesktop>();
            shown.Add(view.gameObject);
            view.Size = new Vector2(368, 800);
            // Three frames are run before the view is returned, and every assertion and click
            // comes after them.
            for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
            return view;
        }

        private static void Pick(PeldaRia.UI.Dropdown.UIDropdown dropdown, string item)
        {
            Assert.True(UserInput.Click(dropdown.gameObject));
            // First throws if no item has the given text, which fails the test.
            var index = Enumerable.Range(0, dropdown.ItemCount).First(i => dropdown.GetItem(i).Text == item);
            Assert.True(UserInput.Click(dropdown.GetItem(index).gameObject));
            PlayerLoop.RunFrame();
        }

        [Fact]
        public void TheViewShowsTheSavedSettingsAndSavesNothingWhileFilled()
        {
            userDao.SaveSettings(new UserSettingsData { Id = UserId, PowerUnit = PowerUnit.Ftp, RouteAutoPause = false, RaceMode = true, UIScale = 1.2f });
            appSettingsManager.Change(s => s.VideoQuality = 1080);
            // Cleared after setup, so only messages published while the view is shown and filled
            // can count. The test expects none: filling from saved settings must neither save nor
            // announce.
            messenger.Published.Clear();

            var view = ShowView();

            // The dropdown index is expected to equal the PowerUnit enum value.
            Assert.Equal((int) PowerUnit.Ftp, view.PowerUnitDropdown.SelectedIndex);
            Assert.False(view.AutoPauseToggle.IsOn);
            Assert.Equal("1080p", view.VideoQualityDropdown.Text);
            // A UIScale of 1.2 is shown as "120 %".
            Assert.Equal("120 %", view.UIScaleDropdown.Text);
            Assert.False(view.RealityLevelDropdown.ButtonComponent.interactable);
            Assert.Empty(messenger.Published);
        }

        [Fact]
        public void APickedVideoQualityIsSavedAndAnnounced()
        {
            var view = ShowView();

            Pick(view.VideoQualityDropdown, "1080p");

            Assert.Equal(1080, appSettingsManager.Get().VideoQuality);
            // A fresh AppSettingsDao reads from disk, proving the choice was written there and not
            // only held in memory.
            Assert.Equal(1080, new AppSettingsDao().Load().VideoQuality);
            Assert.Equal(1080, Assert.Single(messenger.Published.OfType<VideoQualityChangedMessage>()).VideoQuality);
        }

        [Fact]
        public void APickedUIScaleIsSavedInTheUsersSettingsAndAnnounced()
        {
            var view = ShowView();

            Pick(view.UIScaleDropdown, "130 %");

            // The UI scale goes into the user's own settings through UserDao, not into the app
            // settings.
            Assert.Equal(1.3f, userDao.LoadSetings(UserId).UIScale);
            Assert.Single(messenger.Published.OfType<UIScaleChangedMessage>());
        }

        [Fact]
        public void SoundsSwitchedOffAreSavedAndTheClickSoundStops()
        {
            var sounds = new GameObject("Sounds").AddComponent<SoundsController>();
            shown.Add(sounds.gameObject);
            var view = ShowView();
            Assert.True(sounds.AllowsClickSound);

            // One click on the toggle switches sounds off, since they start on as the assertion
            // just before shows.
            Assert.True(UserInput.Click(view.EnableSoundsToggle.gameObject));

            Assert.False(sounds.AllowsClickSound);
            Assert.False(new AppSettingsDao().Load().SoundsEnabled);
        }
    }
}
