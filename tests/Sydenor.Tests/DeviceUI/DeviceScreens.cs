/*
 * Builds the device backend the app's screens rely on: a main device adapter with its simulated
 * trainer, heart-rate strap and speed/cadence sensor, and a bike manager for user 1 that stores
 * into an in-memory dictionary. It also builds a 1280×720 UI root with a screens controller and a
 * stretched flash-message layer. IoC resolves the messenger, a fixed user, the storage, the bike
 * manager and the adapter. The tests drive everything by running engine frames through Wait and
 * Open, and read the results through Named, Texts and FlashTexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Storage.KeyValueStorage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using UnityEngine.Headless;

namespace Sydenor.Tests.DeviceUI
{
    /// <summary>
    /// The app's device backend as the UIController sets it up (MainDeviceAdapter over the BLE plugin's stand-in with
    /// its simulated trainer, heart-rate strap and speed/cadence sensor, a BikeManager storing in memory) and a
    /// screens controller with flash messages, in the engine stand-in.
    /// </summary>
    public sealed class DeviceScreens : IDisposable
    {
        public const string Trainer = "5D1E0001-0000-4000-8000-53494D554C41";
        public const string HeartRateStrap = "5D1E0002-0000-4000-8000-53494D554C41";
        public const string SpeedCadenceSensor = "5D1E0003-0000-4000-8000-53494D554C41";

                private readonly GameObject root = new GameObject("UI");
        public readonly EventAggregator Messenger = new EventAggregator();
        public readonly MainDeviceAdapter Adapter;
        public readonly BikeManager BikeManager;
        public readonly ScreensController Screens;
        public readonly FlashMessagesController FlashMessages;

        public DeviceScreens()
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            var storage = new KeyValueStorageManager(new DictionaryValueStorage());
            var users = new FakeUserManager(new UserData { Username = "anna@example.com", UnitSystem = UnitSystem.Metric, Weight = 70 });
            // The IoC lambda captures these locals, so it gives null for the bike manager and the
            // adapter until they are assigned below.
            BikeManager bikeManager = null;
            MainDeviceAdapter adapter = null;
            IoC.GetInstance = (type, key) =>
                type == typeof(IEventAggregator) ? Messenger : type == typeof(IUserManager) ? users : type == typeof(IStorageManager) ? storage :
                type == typeof(BikeManager) ? bikeManager : type == typeof(MainDeviceAdapter) ? adapter : (object)null;
            Adapter = adapter = new MainDeviceAdapter(DeviceEnvironment.GetInstance());
            // Construction fails with a TimeoutException if the adapter is not on within 8 s.
            Assert(Wait(() => Adapter.State == DeviceAdapterState.On), "the adapter is on");
            // Created after the adapter is on and assigned to the local, so IoC hands out this
            // same instance.
            BikeManager = bikeManager = new BikeManager(1, DeviceEnvironment.GetInstance(), Adapter);

            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            Screens = root.AddComponent<ScreensController>();
            var flash = new GameObject("FlashMessages");
            flash.transform.parent = root.transform;
            var rect = flash.AddComponent<RectTransform>();
            // Zero-to-one anchors with a zero size delta make the flash layer fill the whole root.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            FlashMessages = flash.AddComponent<FlashMessagesController>();
        }

        public void Dispose()
        {
            // The engine carries out Destroy at the end of a frame, so a frame is run before the
            // backend is disposed.
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
            // The bike manager is disposed before the adapter whose devices it holds, and a last
            // frame lets that teardown run.
            BikeManager.Dispose();
            Adapter.Dispose();
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Throws a TimeoutException rather than an xunit failure. This file uses the name for its
        /// own check.
        /// </summary>
        private static void Assert(bool condition, string what)
        {
            if (!condition) throw new TimeoutException(what);
        }

        /// <summary>Runs frames until the condition holds or the time is up.</summary>
        public static bool Wait(Func<bool> condition, double seconds = 8)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Pushes the screen and runs its first frames.</summary>
        public T Open<T>(T screen) where T : UIScreen
        {
            Screens.Push(screen);
            // Three frames give the screen's setup a chance to run before the test inspects it.
            for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
            return screen;
        }

        /// <summary>Connects a peripheral of the plugin's stand-in through the app's adapter.</summary>
        public BaseDevice Connect(string address)
        {
            // The device info carries only the BLE interface and the address.
            var device = Adapter.CreateDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, address).Build());
            Assert(Wait(() => device.ConnectionStatus == DeviceConnectionStatus.Connected), "connected");
            return device;
        }

        public string[] FlashTexts() => FlashMessages.GetComponentsInChildren<UIFlashMessage>().Select(m => m.Text).ToArray();

        public static T Named<T>(Component parent, string name) where T : Component =>
            parent.GetComponentsInChildren<T>().Single(c => c.name == name);

        /// <summary>The texts of a view's labels, in the order of the tree.</summary>
        public static List<string> Texts(Component view) =>
            view.GetComponentsInChildren<UILabel>().Where(l => !l.Hidden && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text).ToList();

        /// <summary>
        /// Returns the same user data on each call. Saves and settings changes are ignored.
        /// </summary>
        private sealed class FakeUserManager : IUserManager
        {
            private readonly UserData user;
            public FakeUserManager(UserData user) => this.user = user;
            public UserData GetUser() => user;
            public void SaveUser(UserData user, bool noSync = false) { }
            public UserSettingsData GetSettings() => new UserSettingsData();
            public void ChangeSettingsIf(Func<UserSettingsData, bool> changeFunc) { }
            public Task RefreshAsync() => Task.CompletedTask;
        }
    }
}
