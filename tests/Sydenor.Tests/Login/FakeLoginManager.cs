using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;

namespace Sydenor.Tests.Login
{
    /// <summary>A login manager for the login screen's views: the remembered users given, the ones forgotten recorded,
    /// and the password path only as far as the token (ApiGetTokenPassword through IoC's ApiManager).</summary>
    internal sealed class FakeLoginManager : ILoginManager
    {
        /// <summary>
        /// Filled by the tests before the views read them; RemoveRememberMe never takes users out
        /// of this list.
        /// </summary>
        public readonly List<UserData> RememberedUsers = new List<UserData>();
        public readonly List<int> Forgotten = new List<int>();

        /// <summary>
        /// Nobody is ever logged in: IsLogged is always false and LoggedUserId is 0.
        /// </summary>
        public bool IsLogged => false;
        public int LoggedUserId => 0;
        public void LoginLastLoggedUser() { }
        public bool Login(int userId) => false;
        /// <summary>
        /// Only the token request is sent and rememberMe is ignored; the caller sees the request's
        /// outcome through the returned task.
        /// </summary>
        public Task LoginByPassword(string username, string password, bool rememberMe) => new ApiGetTokenPassword(username, password).SendAsync();
        /// <summary>
        /// Both browser login paths throw, so a test that reaches them fails.
        /// </summary>
        public string GetLoginUrl(LoginHttpServer server, LoginByBrowserMethod loginMethod) => throw new NotSupportedException();
        public Task LoginByBrowserAsync(LoginHttpServer server) => throw new NotSupportedException();
        public void InitAfterLogin() { }
        public void Logout() { }
        public IReadOnlyList<UserData> GetRememberedUsers() => RememberedUsers.AsReadOnly();
        /// <summary>
        /// Only records the id; the remembered list stays as it is.
        /// </summary>
        public void RemoveRememberMe(int id) => Forgotten.Add(id);
    }
}
