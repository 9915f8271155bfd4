/*
 * Apple TV variant of the login screen. It uses LoginBoxViewAppleTv with the desktop user list,
 * moves the login box and user list after the base layout, and builds a directional navigation
 * graph linking the form, user tiles, manage button and language dropdown.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Login;
using Sydenor.UI.Login.User;
using PeldaRia.UI;

namespace Sydenor.UI.Login 
{
    public class LoginScreenAppleTv : LoginScreenBase
    {
        public override bool NavigateToHome => true;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Overrides the base placement after base.LayoutChildren has run. For a Height of
            // 1080, the box top moves from 1080 × 0.5 − 348 = 192 to 240.
            loginBox.Top = Height * 0.5f - 300;

            // Places the user list 270 units above the bottom, instead of the base 226.
            userList.Top = Height - 270;
        }

        protected override LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewAppleTv>(transform, "loginBox");
        }

        /// <summary>
        /// The graph is cleared and rebuilt on every call, so nodes for removed users or a changed
        /// manage mode do not linger.
        /// </summary>
        protected override void UpdateNavigation()
        {
            Navigation.Clear();
            
            // The cast holds because CreateLoginBox in this class returns a LoginBoxViewAppleTv.
            LoginBoxViewAppleTv loginBoxViewAppleTv = (LoginBoxViewAppleTv) loginBox;
            UINavigation.Node username = Navigation.Add(loginBoxViewAppleTv.nameInput.InputFieldComponent);
            UINavigation.Node password = Navigation.Add(loginBoxViewAppleTv.passwordInput.InputFieldComponent);
            UINavigation.Node remember = Navigation.Add(loginBoxViewAppleTv.rememberCheckbox.ToggleComponent);
            UINavigation.Node login = Navigation.Add(loginBoxViewAppleTv.loginButton.ButtonComponent);
            var userListNodes = UserListNavigation();
            var firstUser = userListNodes.Count > 0 ? userListNodes[0] : null;
            UINavigation.Node manage = Navigation.Add(manageUsersButton.ButtonComponent);
            UINavigation.Node lang = Navigation.Add(languageDropdown.ButtonComponent);
            
            username.Set(down: password);
            password.Set(up: username, down: remember);
            remember.Set(up: password, down: login);
            // With no user tiles, moving down from the login button goes straight to the manage
            // button. Otherwise it lands on the first tile, and every tile leads up to login and
            // down to manage.
            login.Set(up: remember, down: firstUser ?? manage);
            userListNodes.ForEach(node => node.Set(up: login, down: manage));
            // Manage and language link to each other both left and right. Moving down from either
            // wraps to the username field.
            manage.Set(left: lang, right: lang, up: firstUser ?? login, down: username);
            lang.Set(right: manage, left: manage, up: firstUser ?? login, down: username);

            Navigation.Default = username;

            Navigation.UpdateTopology();
        }

        protected override UserListViewBase CreateUserList()
        {
            return UIRect.Create<UserListViewDesktop>(transform, "userList");
        }
    }
}
