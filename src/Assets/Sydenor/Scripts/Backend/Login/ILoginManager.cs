/*
 * Defines the login contract: state queries for the signed-in user, several ways to sign in
 * (stored user, password, browser), setup after login, logout and a remembered-users list.
 * LoginByBrowserMethod selects which browser flow GetLoginUrl builds a URL for.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login
{
    public enum LoginByBrowserMethod
    {
        SignUp,
        Facebook,
        Twitter
    }

    public interface ILoginManager
    {
        bool IsLogged { get; }
        int LoggedUserId { get; }

        void LoginLastLoggedUser();

        bool Login(int userId);

        /// <summary>
        /// The rememberMe flag is the input that decides whether the user can later appear in
        /// GetRememberedUsers.
        /// </summary>
        Task LoginByPassword(string username, string password, bool rememberMe);

        string GetLoginUrl(LoginHttpServer server, LoginByBrowserMethod loginMethod);

        Task LoginByBrowserAsync(LoginHttpServer server);

        void InitAfterLogin();

        void Logout();

        IReadOnlyList<UserData> GetRememberedUsers();

        /// <summary>
        /// Takes a user id, the same kind of value that the Login(int) method accepts.
        /// </summary>
        void RemoveRememberMe(int id);
    }
}
