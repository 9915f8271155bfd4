/*
 * Gives access to the current user and settings; as an IRefreshable it also provides RefreshAsync.
 */
using System;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public interface IUserManager : IRefreshable
    {
        UserData GetUser();
        /// <summary>
        /// Calls through this interface get noSync = false from this declaration when the argument
        /// is omitted.
        /// </summary>
        void SaveUser(UserData user, bool noSync = false);
        UserSettingsData GetSettings();
        /// <summary>
        /// Takes a function that receives the settings and returns a bool.
        /// </summary>
        void ChangeSettingsIf(Func<UserSettingsData, bool> changeFunc);
    }
}
