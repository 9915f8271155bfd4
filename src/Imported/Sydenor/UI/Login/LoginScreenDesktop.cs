/*
 * Desktop login screen layout that adds a sign-up button to the base screen and wires keyboard or
 * controller navigation between every control. UpdateNavigation links each node to its neighbours
 * explicitly, with the remembered-user nodes inserted between the forgotten-password link and the
 * bottom button row.
 */
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Login
{
    public class LoginScreenDesktop : LoginScreenBase
    {
        protected UIButton signUpButton;

        protected override void Initialize()
        {
            base.Initialize();

            signUpButton = ButtonFactory.CreateBlue(
                transform, I18n.Other.Get("loginSignUpButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            signUpButton.Width = 148;
            // Clicks go straight to the controller's browser-based sign-up flow.
            signUpButton.OnClick.AddListener(screenController.SignUp);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutParams lp = new LayoutParams(0.5f, 1, 0.5f, 1, 20, 20, 20, 20);
            signUpButton.Layout(lp);
        }

        protected override void UpdateNavigation()
        {
            Navigation.Clear();

            // The cast requires CreateLoginBox to return a LoginBoxViewDesktop, which this class
            // and LoginScreenMobile do through their CreateLoginBox overrides.
            LoginBoxViewDesktop box = (LoginBoxViewDesktop) loginBox;

            var facebook = Navigation.Add(box.facebookButton.ButtonComponent);
            var twitter = Navigation.Add(box.twitterButton.ButtonComponent);
            var username = Navigation.Add(box.nameInput.InputFieldComponent);
            var password = Navigation.Add(box.passwordInput.InputFieldComponent);
            var remember = Navigation.Add(box.rememberCheckbox.ToggleComponent);
            var login = Navigation.Add(box.loginButton.ButtonComponent);
            var forget = Navigation.Add(box.forgottenPassword.ButtonComponent);
            // Holds one node per remembered user; it can be empty, in which case firstUser is
            // null.
            var users = UserListNavigation();
            var firstUser = users.Count > 0 ? users[0] : null;
            var manage = Navigation.Add(manageUsersButton.ButtonComponent);
            var signUp = Navigation.Add(signUpButton.ButtonComponent);
            var language = Navigation.Add(languageDropdown.ButtonComponent);

            // links to adjacent nodes are set explicitly which is needed for desktop.
            facebook.Set(twitter, signUp, twitter, username);
            // Across these calls the second and fourth arguments form a vertical chain: social
            // buttons, username, password, remember, login, forgotten password, then the first
            // user (or the manage button when there are no users), and the bottom row's fourth
            // slot wraps back to facebook.
            twitter.Set(facebook, signUp, facebook, username);
            username.Set(null, facebook, null, password);
            password.Set(null, username, null, remember);
            remember.Set(null, password, null, login);
            login.Set(null, remember, null, forget);
            forget.Set(null, login, null, firstUser ?? manage);

            // Every user node has the same back link to forget and forward link to manage.
            users.ForEach((node) =>
            {
                node.Set(null, forget, null, manage);
            });

            // In the bottom row the first and third arguments form a cycle: manage, signUp and
            // language each point to the other two, and their back links go to the first user or,
            // with no users, to forget.
            manage.Set(language, firstUser ?? forget, signUp, facebook);
            signUp.Set(manage, firstUser ?? forget, language, facebook);
            language.Set(signUp, firstUser ?? forget, manage, facebook);

            // Focus starts on the username field, and the topology is rebuilt only after all links
            // are set.
            Navigation.Default = username;
            Navigation.UpdateTopology();
        }

        protected override UserListViewBase CreateUserList()
        {
            return UIRect.Create<UserListViewDesktop>(transform, "userList");
        }

        protected override LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewDesktop>(transform, "loginBox");
        }
    }
}
