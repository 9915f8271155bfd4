/*
 * Tracks which user is logged in and persists two values. Each user's refresh token is stored
 * encrypted in that user's RememberMe setting, and the app settings hold the id of the user to log
 * in automatically, kept only when remember-me was chosen. Logins come from a password, a browser
 * redirect through LoginHttpServer, or a stored token; the caller then runs InitAfterLogin to
 * start refreshing. Messages from the API layer keep stored tokens current when they are refreshed
 * and clear them on a forced logout.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using UnityEngine.CrashReportHandler;

namespace Sydenor.Backend.Login {
  public class LoginManager : ILoginManager,
    IHandle<ApiRefreshTokenChangedMessage>,
    IHandle<ApiForceLogoutMessage> {

    public LoginManager(ApiManager apiManager, AppSettingsManager settingsManager, UserContainer userContainer, RefreshManager refreshManager, IEventAggregator messenger) {
      this.apiManager = apiManager;
      this.settingsManager = settingsManager;
      this.userContainer = userContainer;
      this.refreshManager = refreshManager;
      userDao = IoC.Get<UserDao>();
      messenger.Subscribe(this);
    }


    /// <summary>
    /// Zero means nobody is logged in.
    /// </summary>
    public bool IsLogged => loggedUserId > 0;
    public int LoggedUserId => loggedUserId;


    public void LoginLastLoggedUser() {
      var appSettings = settingsManager.Get();
      var userId = appSettings.LoggedUser;
      if (userId <= 0) {
        return;
      }
      LoginUserById(userId);
    }


    /// <summary>
    /// A remembered login implies remember-me, so the id is stored as the next automatic login.
    /// </summary>
    public bool Login(int userId) {
      var logged = LoginUserById(userId);
      if (!logged) {
        return false;
      }
      SaveLoggedUser();
      return true;
    }


    public async Task LoginByPassword(string username, string password, bool rememberMe) {
      var token = await new ApiGetTokenPassword(username, password).SendAsync();
      await LoginUserByToken(token, rememberMe);
    }


    public string GetLoginUrl(LoginHttpServer server, LoginByBrowserMethod loginMethod) {
      var actionHint = loginMethod.ToActionHint();
      return SydenorUris.GetUrlForLogin(apiManager.Config, server.RedirectUri, server.State, actionHint);
    }


    /// <summary>
    /// The checks run in order: a response must exist, its state must equal the one the server
    /// generated, and it must carry a code. Only then is the code exchanged for a token. OAuth
    /// client and grant failures become BackendException; other exceptions pass through.
    /// </summary>
    public async Task LoginByBrowserAsync(LoginHttpServer server) {
      var response = server.Response;
      if (response == null) {
        throw new BackendException("No response query.");
      }
      if (response.State != server.State) {
        throw new BackendException("State mismatch.");
      }
      var error = response.GetError();
      if (error != null) {
        throw new BackendException(error);
      }

      OAuth2Token token = null;
      try {
        token = await new ApiGetTokenAuthorizationCode(server.RedirectUri, response.Code).SendAsync();
      } catch (OAuth2InvalidClientException e) {
        log.Warn("API: failed to get OAuth token - not supported client: " + e.Message);
        throw new BackendException("Failed to get OAuth token - not supported client: " + e.Message);
      } catch (OAuth2InvalidGrantException e) {
        log.Warn( "API: failed to get OAuth token by authorization code: " + e.Message);
        throw new BackendException("Failed to get OAuth token by authorization code: " + e.Message);
      }
      await LoginUserByToken(token, response.RememberMe);
    }


    public void InitAfterLogin() {
      userContainer.Init();
      refreshManager.Enabled = true;
    }


    /// <summary>
    /// Refreshing stops before the state is reset. With the flag cleared, SaveLoggedUser stores 0;
    /// the user's RememberMe setting is not touched here.
    /// </summary>
    public void Logout() {
      refreshManager.Enabled = false;
      loggedUserId = 0;
      loggedUserRememberMe = false;

      userContainer.RemoveAll();
      apiManager.Logout();

      SaveLoggedUser();

      CrashReportHandler.SetUserMetadata("username", null);
      CrashReportHandler.SetUserMetadata("userId", null);
    }


    public IReadOnlyList<UserData> GetRememberedUsers() {
      var users = userDao.GetAll();
      users.RemoveAll(u => string.IsNullOrEmpty(GetRememberMe(u.Id)));
      return users.AsReadOnly();
    }


    public void RemoveRememberMe(int id) {
      SaveRememberMe(id, null);
    }


    /// <summary>
    /// When the message concerns the logged user with remember-me on, the new token is stored
    /// through the user manager's settings. For any other user, the token is written through the
    /// DAO, creating settings if needed. This includes the case where no IUserManager exists, since
    /// isLoggedUser then stays false. The logged user without remember-me gets nothing stored.
    /// </summary>
    void IHandle<ApiRefreshTokenChangedMessage>.Handle(ApiRefreshTokenChangedMessage m) {
      var isLoggedUser = false;
      userContainer.Get<IUserManager>()?.ChangeSettingsIf(s => {
        isLoggedUser = s.Id == m.UserId;
        if (!isLoggedUser || string.IsNullOrEmpty(s.RememberMe)) {
          return false;
        }
        s.RememberMe = EncryptRememberMe(m.RefreshToken);
        return true;
      });
      if (isLoggedUser) {
        return;
      }
      // update current token [RDV-29100]
      SaveRememberMe(m.UserId, m.RefreshToken);
    }


    void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message) {
      SaveRememberMe(message.UserId, null);
    }


    /// <summary>
    /// The token is used here only for its refresh token. If fetching the user fails, the API
    /// session is logged out before the exception is rethrown.
    /// </summary>
    private async Task LoginUserByToken(OAuth2Token token, bool rememberMe) {
      if (token == null) {
        throw new ArgumentNullException(nameof(token));
      }
      UserData user = null;
      try {
        user = await new ApiOperationGetUser().SendAsync(true);
      } catch (Exception) {
        apiManager.Logout();
        throw;
      }
      userDao.Save(user);

      loggedUserId = user.Id;
      loggedUserRememberMe = rememberMe;
      apiManager.SetUserId(user.Id);
      // Without remember-me the stored token is cleared, and SaveLoggedUser then writes 0.
      SaveRememberMe(user.Id, loggedUserRememberMe ? token.RefreshToken : null);
      SaveLoggedUser();
      userContainer.Configure(user, true);
    }


    private bool LoginUserById(int userId) {
      // A failed decryption returns null, which fails the login just like a missing token.
      var token = DecryptRememberMe(GetRememberMe(userId));
      var logged = !string.IsNullOrEmpty(token);
      if (!logged) {
        return false;
      }
      var user = userDao.Load(userId);
      if (user == null) {
        return false;
      }
      apiManager.LoginRemembered(token, user.Id);
      // Always true at this point, so a remembered login stays remembered.
      loggedUserRememberMe = logged;
      loggedUserId = userId;
      userContainer.Configure(user, false);
      return true;
    }


    private string GetRememberMe(int userId) {
      var settings = userDao.LoadSetings(userId, false);
      return settings?.RememberMe;
    }


    private void SaveRememberMe(int userId, string refreshToken) {
      var settings = userDao.LoadSetings(userId, true);
      var rememberMe = EncryptRememberMe(refreshToken);
      // Skips the write when the encrypted value already matches the stored one.
      if (settings.RememberMe == rememberMe) {
        return;
      }

      settings.RememberMe = rememberMe;
      userDao.SaveSettings(settings);
    }


    private void SaveLoggedUser() {
      // For example, user 42 with remember-me stores 42, while without it 0 is stored and
      // LoginLastLoggedUser does nothing on the next start.
      var userId = loggedUserRememberMe ? loggedUserId : 0;
      settingsManager.ChangeIf(s => {
        if (s.LoggedUser == userId) {
          return false;
        }
        s.LoggedUser = userId;
        return true;
      });
    }


    private static string EncryptRememberMe(string token) {
      return SimpleCryptor.EncryptAscii(token);
    }


    private static string DecryptRememberMe(string token) {
      try {
        return SimpleCryptor.DecryptAscii(token);
      } catch (Exception e) {
        log.Error(e, "DecryptRememberMe failed with: " + e.Message);
      }
      return null;
    }


    private readonly ApiManager apiManager;
    private readonly AppSettingsManager settingsManager;
    private readonly UserContainer userContainer;
    private readonly RefreshManager refreshManager;
    private readonly UserDao userDao;
    private int loggedUserId;
    private bool loggedUserRememberMe;

    private static readonly NLogger log = SydenorLogger.GetLogger();
  }

}
