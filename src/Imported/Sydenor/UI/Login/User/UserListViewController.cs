/*
 * Connects the user list view to the login manager, loading remembered users into the view and
 * forwarding remove requests. It must sit on the same GameObject as a UserListViewBase.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using Sydenor.UI.Login.User;

namespace Sydenor.UI.Login.User
{
    public class UserListViewController : ViewController
    {
        private ILoginManager loginManager;
        private AppSettingsManager appSettingsManager;
        public int LastLoggedUserId { get { return -1; } }

        private UserListViewBase view;

        protected override void Awake()
        {
            base.Awake();

            // AddComponent on an active GameObject runs Awake at once, so these services are ready
            // when UserListViewBase calls LoadData right after adding this component.
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
        }

        public void LoadData()
        {
            // The view is looked up here, not in Awake, and passed the remembered-user list
            // through SetUsers.
            view = GetComponent<UserListViewBase>();

            IReadOnlyList<UserData> users = loginManager.GetRememberedUsers();
            view.SetUsers(users);
        }

        public void RemoveRememberMe(int userId)
        {
            // Changes only the backend record; removing the matching page is done by the calling
            // view.
            loginManager.RemoveRememberMe(userId);
        }
    }
}
