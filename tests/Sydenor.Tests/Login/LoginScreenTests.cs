/*
 * Builds a headless Unity login screen over fake services and drives its login box the way a user
 * would. The constructor binds the player loop to the test thread and registers a recording
 * messenger, storage, FakeLoginManager and an ApiManager whose HttpClient goes to a FakeApiServer.
 * It points IoC at that dictionary, then creates the event system, flash messages and a 1024x576
 * LoginScreenDesktop. LogIn types, clicks and waits for the attempt to end, and the tests check
 * field errors, flash messages and the server's recorded requests. Dispose destroys every created
 * object and runs one frame so Unity carries out the destruction.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Tests.Api;
using Sydenor.UI.Login;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Login
{
    /// <summary>The desktop login screen: its login box checked and answered on screen; the password goes to the
    /// fake API server through ApiGetTokenPassword.</summary>
    [Collection("IoC")]
    public class LoginScreenTests : IDisposable
    {
        private readonly FakeApiServer server = new FakeApiServer();
        private readonly List<GameObject> shown = new List<GameObject>();
        private readonly LoginBoxViewDesktop box;

        static LoginScreenTests() => AppConfig.Load();

        public LoginScreenTests()
        {
            PlayerLoop.BindToCurrentThread();
            var messenger = new RecordingMessenger();
            var config = new OAuth2Config { ServerUri = new Uri("http://api.test/"), AccessTokenUri = "oauth2/token", ClientId = "client", ClientSecret = "secret" };
            var services = new Dictionary<Type, object>
            {
                { typeof(IEventAggregator), messenger },
                { typeof(IStorageManager), new StorageManager() },
                { typeof(ILoginManager), new FakeLoginManager() },
                { typeof(ApiManager), new ApiManager(messenger, new HttpClient(server), config) },
            };
            // A type missing from the dictionary resolves to null instead of throwing.
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : null;
            // The lambda reads the dictionary on every call, so this entry, added after the
            // assignment, is still found. AppSettingsManager is constructed with IoC already set.
            services[typeof(AppSettingsManager)] = new AppSettingsManager();

            shown.Add(new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)));
            var flashMessages = new GameObject("FlashMessages", typeof(RectTransform), typeof(FlashMessagesController));
            shown.Add(flashMessages);
            var screen = UIRect.Create<LoginScreenDesktop>();
            shown.Add(screen.gameObject);
            screen.Size = new Vector2(1024, 576);
            // Three frames are run before the box is looked up among the screen's children.
            RunFrames(3);
            box = screen.GetComponentInChildren<LoginBoxViewDesktop>();
        }

        public void Dispose()
        {
            shown.ForEach(go => UnityEngine.Object.Destroy(go));
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Runs at most count frames and stops early once until returns true; the condition is
        /// checked before each frame. With a condition, each frame is followed by a 10 ms sleep, so
        /// 300 frames allow at least three seconds of wall time.
        /// </summary>
        private static void RunFrames(int count, Func<bool> until = null)
        {
            for (int i = 0; i < count && !(until?.Invoke() ?? false); i++)
            {
                PlayerLoop.RunFrame();
                if (until != null) Thread.Sleep(10);
            }
        }

        private void LogIn(string email, string password)
        {
            Assert.True(UserInput.Type(box.nameInput.gameObject, email));
            Assert.True(UserInput.Type(box.passwordInput.gameObject, password));
            Assert.True(UserInput.Click(box.loginButton.gameObject));
            // Waits for the login button to be interactable again. If it never stops being
            // interactable after the click, the loop ends without running a frame.
            RunFrames(300, () => box.loginButton.Interactable);
        }

        [Fact]
        public void EmptyFieldsAreAnsweredBesideThemAndNothingIsSent()
        {
            LogIn("", "");

            Assert.Equal("Enter your e-mail", box.nameInput.ErrorLabel.Text);
            Assert.Equal("Enter your password", box.passwordInput.ErrorLabel.Text);
            // Validation stops the attempt before any API call, so the fake server records no
            // request.
            Assert.Empty(server.Requests);
        }

        [Fact]
        public void AWrongPasswordIsAnsweredInAnErrorMessage()
        {
            LogIn("anna@example.com", "wrong");

            // The refused password shows as exactly one flash message, not as field errors, after
            // a single token POST.
            var message = Assert.Single(UnityEngine.Object.FindObjectsOfType<UIFlashMessage>());
            Assert.Equal("Wrong e-mail or password", message.MessageLabel.Text);
            Assert.True(string.IsNullOrEmpty(box.nameInput.ErrorLabel.Text));
            Assert.True(string.IsNullOrEmpty(box.passwordInput.ErrorLabel.Text));
            Assert.Equal("POST /oauth2/token", Assert.Single(server.Requests));
        }
    }
}
