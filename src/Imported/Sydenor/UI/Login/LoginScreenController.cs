/*
 * Runs the login screen's behaviour: password, remembered-user and browser-based (Facebook,
 * Twitter, sign-up) logins, the language picker and the switch to the dashboard. Services come
 * from the IoC container in Awake, and Start registers the empty-field checks that LoginAsync
 * applies to its inputs. Each successful login path records an exit type in the screen analytics,
 * and GoToDashboard sends that batch before the parent UIController swaps screens. Browser logins
 * share one local HTTP server held in loginServer, and each new attempt replaces it. Errors are
 * reported as bottom flash messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    public class LoginScreenController : BaseScreenController
    {
        private ILoginManager loginManager;
        private LoginHttpServer loginServer;
        private PlatformMethods platformMethods;
        private AppSettingsManager appSettingsManager;

        private LoginScreenAnalytics screenAnalytics;

        /// <summary>
        /// The keys "username" and "password" registered in Start must match the dictionary keys
        /// passed to ValidateAll in LoginAsync.
        /// </summary>
        public readonly InputValidator LoginInputValidator = new InputValidator();

        /// <summary>
        /// LoginStarted fires at the start of every LoginAsync call, and LoginFailed fires when
        /// that call ends without success, including when validation rejects the input.
        /// </summary>
        public Action LoginStarted;
        public Action LoginFailed;

        private I18n i18n;
        /// <summary>
        /// This order is the shared index space for GetSupportedLanguagesNames,
        /// GetCurrentLanguageIndex and LanguageChanged.
        /// </summary>
        private string[] supportedLangs;

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("login");

            screenAnalytics = new LoginScreenAnalytics();

            // Resolved in Awake so they exist before Start and before any button handler can run.
            loginManager = IoC.Get<ILoginManager>();
            platformMethods = IoC.Get<PlatformMethods>();
            appSettingsManager = IoC.Get<AppSettingsManager>();

            i18n = I18n.Instance;
            supportedLangs = i18n.SupportedLangs;
        }

        protected override void Start()
        {
            base.Start();

            // The pattern "^$" matches only an empty string, so a blank field is the one case that
            // produces the attached message.
            List<Condition> usernameConditions = new List<Condition>()
            {
                new ConditionPattern(@"^$", I18n.Other.Get("loginEmptyUsernameFieldError"))
            };

            List<Condition> passwordConditions = new List<Condition>()
            {
                new ConditionPattern(@"^$", I18n.Other.Get("loginEmptyPasswordFieldError"))
            };

            LoginInputValidator.AddValidation("username", usernameConditions);
            LoginInputValidator.AddValidation("password", passwordConditions);
        }

        /// <summary>
        /// Logs in a remembered user by id; a false result from the login manager shows an error
        /// and stays on this screen.
        /// </summary>
        public async void LoginById(int userId)
        {
            if (loginManager.Login(userId))
            {
                screenAnalytics.ExitType(LoginScreenAnalytics.LoginScreenExit.Remembered);

                // Awaiting the delay lets the caller return first, so the dashboard switch runs in
                // a later continuation rather than inside the caller's stack.
                await Task.Delay(1);

                GoToDashboard();
            }
            else
            {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": cannot log in the user.");
            }
        }

        public async Task LoginAsync(string username, string password, bool rememberMe)
        {
            screenAnalytics.PasswordClick();

            LoginStarted?.Invoke();

            bool success = false;

            try
            {
                // If validation fails, no request is made and success stays false, so only
                // LoginFailed is raised here.
                if (LoginInputValidator.ValidateAll(new Dictionary<string, string>
                    {
                        {"username", username},
                        {"password", password}
                    }
                ))
                {
                    await loginManager.LoginByPassword(username, password, rememberMe);
                    success = true;
                }
            }
            catch (OAuth2InvalidClientException e)
            {
                ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
            }
            catch (OAuth2InvalidGrantException e)
            {
                ShowErrorFlashMessage(I18n.Other.Get("loginInvalidPasswordError"));
            }
            catch (ApiNetworkException e)
            {
                ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " (" + e.Message + ")");
            }
            catch (BackendException e)
            {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + e.Message);
            }

            // Exceptions other than the four caught types leave the method through the returned
            // Task, so neither the dashboard switch nor LoginFailed happens.
            if (success)
            {
                screenAnalytics.ExitType(LoginScreenAnalytics.LoginScreenExit.Password);
                GoToDashboard();
            }
            else
            {
                LoginFailed?.Invoke();
            }
        }

        public void LoginWithFacebook()
        {
            screenAnalytics.FaceBookClick();
            // StartLoginWithBrowser is async void, so this returns as soon as the browser has been
            // opened.
            StartLoginWithBrowser(LoginByBrowserMethod.Facebook);
        }

        public void LoginWithTwitter()
        {
            screenAnalytics.TwitterClick();
            StartLoginWithBrowser(LoginByBrowserMethod.Twitter);
        }

        public void SignUp()
        {
            screenAnalytics.SignUpClick();
            StartLoginWithBrowser(LoginByBrowserMethod.SignUp);
        }

        public void ForgottenPassword()
        {
            UnityEngine.Application.OpenURL(SydenorUris.GetUrlForPasswordReset());
        }

        /// <summary>
        /// Maps each language code to its English culture name in the same order, for example a
        /// list of two codes gives two names at the same indices; an unknown code makes the
        /// CultureInfo constructor throw.
        /// </summary>
        public string[] GetSupportedLanguagesNames()
        {
            return supportedLangs.Select(
                (shortName) =>
                {
                    return new System.Globalization.CultureInfo(shortName).EnglishName;
                }
            ).ToArray();
        }

        public int GetCurrentLanguageIndex()
        {
            // Returns -1 when the current language is not in the supported list.
            return Array.IndexOf(supportedLangs, i18n.Lang);
        }

        public void LanguageChanged(int index)
        {
            // The index must be within supportedLangs, otherwise the array access throws before
            // any setting changes.
            string lang = supportedLangs[index];

            i18n.SetLang(lang);
            // Persists the choice in the app settings as well as applying it to the live i18n
            // instance.
            appSettingsManager.Change((s) => s.Lang = lang);

            // Strings such as the validator messages were fetched in Start, so the screen is shown
            // again after the switch.
            ReloadLogin();
        }


        private void AbortLoginServer()
        {
            loginServer?.Abort();
            loginServer = null;
        }

        private void GoToDashboard()
        {
            // The remembered-user count is added before Send so it is part of the batch sent with
            // the exit type.
            screenAnalytics.UsersCount(loginManager.GetRememberedUsers().Count);
            screenAnalytics.Send();

            GetComponentInParent<UIController>().ShowDashboard();
        }

        private void ReloadLogin()
        {
            GetComponentInParent<UIController>().ShowLogin();
        }

        private void ShowErrorFlashMessage(string text)
        {
            FlashMessageFactory.CreateError(text, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
        }

        private async void StartLoginWithBrowser(LoginByBrowserMethod loginMethod)
        {
            // Only one local server is kept at a time, so any earlier attempt's server is aborted
            // before a new one is created.
            AbortLoginServer();
            loginServer = new LoginHttpServer();

            try
            {
                loginServer.Start();

                UnityEngine.Application.OpenURL(
                    loginManager.GetLoginUrl(loginServer, loginMethod)
                );
            }
            catch (Exception e)
            {
                // Covers both a failed server start and a failure building or opening the login
                // URL; the attempt ends here.
                ShowErrorFlashMessage("Cannot start local HTTP server.");
                log.Error(e, "Cannot start local HTTP server.");
                return;
            }

            try
            {
                await loginServer.WaitForRequestAsync();
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            // The request arrives after the user finishes in the external browser, so the app
            // window is raised before the login continues.
            platformMethods.BringAppWindowToFront();

            bool success = false;

            try
            {
                await loginManager.LoginByBrowserAsync(loginServer);
                success = true;
            }
            catch (ApiNetworkException e)
            {
                // After a network error success stays false and the method ends without the
                // dashboard, the same as the return in the next handler.
                ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " (" + e.Message + ")");
            }
            catch (BackendException e)
            {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + e.Message);
                return;
            }

            if (success)
            {
                // Any method other than these three records no exit type but still goes to the
                // dashboard.
                switch (loginMethod)
                {
                    case LoginByBrowserMethod.Facebook:
                        screenAnalytics.ExitType(LoginScreenAnalytics.LoginScreenExit.Facebook);
                        break;
                    case LoginByBrowserMethod.SignUp:
                        screenAnalytics.ExitType(LoginScreenAnalytics.LoginScreenExit.SignUp);
                        break;
                    case LoginByBrowserMethod.Twitter:
                        screenAnalytics.ExitType(LoginScreenAnalytics.LoginScreenExit.Twitter);
                        break;
                }

                GoToDashboard();
            }
        }
    }
}
