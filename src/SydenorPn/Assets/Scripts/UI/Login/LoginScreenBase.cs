/*
 * Abstract base for the login screens. Awake adds a LoginScreenController. Initialize wires its
 * callbacks, then creates the background, the subclass's user list and login box, the manage-users
 * button, the language dropdown, the version label, the waiting indicator and a navigation
 * component. Login requests flow from the box to LoginAsync on the controller, and the
 * controller's LoginStarted and LoginFailed callbacks toggle the waiting indicator and push
 * validation errors back to the box. Start builds the navigation graph, and it is rebuilt whenever
 * a user is removed or manage mode changes. LayoutChildren places elements relative to the screen
 * center and edges.
 */
using System.Collections.Generic;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.User;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login
{
    public abstract class LoginScreenBase : BaseScreen
    {
        private const string BackgroundImagePath = "Images/Backgrounds/background_login";
        public const int ScreenInset = 20;
        public const int InnerWidth = 560;
        /// <summary>
        /// Caps how many user tiles the list shows at once, through VisiblePageCount in
        /// LayoutChildren.
        /// </summary>
        public const int MaxUsersOnScreen = 5;
        
        protected LoginScreenController screenController;

        protected UIRawImage backgroundImage;
        protected UIDropdown languageDropdown;
        protected UIButton manageUsersButton;
        protected UserListViewBase userList;
        protected UILabel versionLabel;
        protected UIWaitingIndicatorView waitingScreen;
        
        protected LoginBoxViewBase loginBox;

        protected UINavigation Navigation;
        
        protected abstract LoginBoxViewBase CreateLoginBox();
        protected abstract UserListViewBase CreateUserList();
        protected abstract void UpdateNavigation();
        
        protected override void Awake()
        {
            base.Awake();

            // Initialize assigns callbacks on this controller and reads from it, so it depends on
            // this field being set.
            screenController = AddComponent<LoginScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both callbacks re-apply the controller's validator to the login box, so field errors
            // appear or clear whether a login starts or fails.
            screenController.LoginStarted = () =>
            {
                waitingScreen.Show();
                loginBox.OnValidation(screenController.LoginInputValidator);
            };
            
            screenController.LoginFailed = () =>
            {
                waitingScreen.Hide();
                loginBox.OnValidation(screenController.LoginInputValidator);
            };

            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture2D>(BackgroundImagePath);
            
            userList = CreateUserList();
            userList.UserSelected = screenController.LoginById;
            userList.UserRemoved = OnUserRemoved;
            userList.Height = 126;
            // When the last user is removed there is nothing left to manage, so manage mode is
            // switched off, which also resets the button and navigation.
            userList.LastItemRemoved = () =>
            {
                ToggleManageMode(false);
            };

            // Created by the subclass, then wired to the controller and given its width in
            // InitLoginBox.
            loginBox = CreateLoginBox();
            InitLoginBox();
            
            manageUsersButton = ButtonFactory.CreateBlack(transform, I18n.Other.Get("loginToggleUserEditButton"));
            manageUsersButton.Width = 148;
            manageUsersButton.OnClick.AddListener(OnManageUsersButtonClicked);
            
            languageDropdown = DropdownFactory.Create(transform);
            languageDropdown.name = "languageDropdown";
            languageDropdown.AddItems(screenController.GetSupportedLanguagesNames());
            languageDropdown.Width = 148;
            // The dropdown starts on the first supported language. Its button is made
            // non-interactable and its label drawn in half-transparent white.
            languageDropdown.SelectedIndex = 0;
            languageDropdown.OnValueChanged.AddListener(screenController.LanguageChanged);
            languageDropdown.Label.Color = new Color(1, 1, 1, 0.5f);
            languageDropdown.ButtonComponent.interactable = false;
            
            versionLabel = LabelFactory.Create(transform, "v" + Application.version);
            versionLabel.Alignment = TextAnchor.UpperRight;
            versionLabel.Font = Fonts.WorkSansBlack;
            versionLabel.Width = 150;
            
            waitingScreen = UIRect.Create<UIWaitingIndicatorView>(transform, "waitingScreen");
            waitingScreen.SetTarget(this);
            
            Navigation = AddComponent<UINavigation>();
            // Before navigation moves, OnNavigationUpdated scrolls the selected element into view.
            Navigation.BeforeContainerMove = OnNavigationUpdated;
        }

        protected override void Start()
        {
            base.Start();
            // Navigation is built in Start, after Initialize has created every element it links.
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            UIUtils.SetImageSizeToFill(backgroundImage, Width, Height);
            backgroundImage.Center = Size / 2;
            
            LayoutParams borders = new LayoutParams(0, 1, 0, 1, ScreenInset, ScreenInset, ScreenInset, ScreenInset);

            manageUsersButton.Layout(borders);
            // The manage button's left edge sits 280 left of center, and the dropdown's right edge
            // sits 280 right of center. At Width 1280 the button starts at 360, and the 148-wide
            // dropdown spans 772 to 920.
            manageUsersButton.Left = Width * 0.5f - 280;

            languageDropdown.Layout(borders);
            languageDropdown.Left = Width * 0.5f - languageDropdown.Width + 280;

            versionLabel.Layout(1, 0, 1, 0, 0, 30, ScreenInset + 9, 0);
            
            loginBox.Layout(0.5f, 0.5f, 0.5f, 0.5f, ScreenInset, ScreenInset, ScreenInset, ScreenInset);
            // At a Height of 720 this puts the login box top at 360 − 348 = 12.
            loginBox.Top = Height * 0.5f - 363 + 15;

            userList.VisiblePageCount = Mathf.Min(MaxUsersOnScreen, userList.PageCount);
            const float MaxHeight = 580;
            // Each user tile gets 580 / 5 = 116 units, capped at 580 in total. Three users give
            // 348, and seven users give 580.
            const float ItemWidth = MaxHeight / 5;
            userList.Width = Mathf.Min(MaxHeight, userList.PageCount * ItemWidth);
            userList.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
            userList.Top = Height - 226;
        }

        /// <summary>
        /// The removed id is not used here. The screen only re-lays out and rebuilds navigation so
        /// the removed tile drops out.
        /// </summary>
        private void OnUserRemoved(int userId)
        {
            this.NeedsLayoutChildren = true;
            UpdateNavigation();
        }

        private void OnManageUsersButtonClicked()
        {
            ToggleManageMode(!userList.ManageMode);
        }

        protected void ToggleManageMode(bool enable)
        {
            userList.SetManageMode(enable);
            if (enable)
            {
                manageUsersButton.Text = I18n.Other.Get("loginUserEditDoneButton");
                manageUsersButton.BackgroundColor = Colors.Green;
            }
            else
            {
                manageUsersButton.Text = I18n.Other.Get("loginToggleUserEditButton");
                manageUsersButton.BackgroundColor = Colors.Black;
            }

            UpdateNavigation();
        }
        
        protected virtual void InitLoginBox()
        {
            loginBox.FacebookButtonClicked = screenController.LoginWithFacebook;
            loginBox.TwitterButtonClicked = screenController.LoginWithTwitter;
            loginBox.LoginButtonClicked = OnLoginButtonClicked;
            loginBox.ForgottenPasswordButtonClicked = screenController.ForgottenPassword;
            loginBox.Width = 224;
        }

        /// <summary>
        /// The login button stays disabled while LoginAsync is awaited, which blocks repeat
        /// submissions. The Enter key in the password field also reaches this handler.
        /// </summary>
        protected async void OnLoginButtonClicked(string username, string password, bool rememberMe)
        {
            loginBox.loginButton.Interactable = false;
            await screenController.LoginAsync(username, password, rememberMe);
            loginBox.loginButton.Interactable = true;
        }

        /// <summary>
        /// When the selected element sits inside a scroll view, its rect in the content's
        /// coordinates is passed to ScrollTo to bring it into view. Elements outside any scroll
        /// view are left alone.
        /// </summary>
        protected void OnNavigationUpdated()
        {
            UIRect selectedRect = Navigation.Selected.Rect;
            UIScrollView scrollView = selectedRect?.GetComponentInParent<UIScrollView>();
            if (scrollView != null && selectedRect.TryGetPositionInParent(scrollView.Content, out Vector2 pos))
            {
                Rect rect = new Rect(pos, selectedRect.Size);
                scrollView.ScrollTo(rect, false);
            }
        }

        /// <summary>
        /// Adds one navigation node per page that is a UserView. In manage mode each node targets
        /// the tile's remove button instead of the tile itself. Neighbours are then chained left
        /// and right, with null at both ends, so navigation does not wrap. The caller sets the up
        /// and down links.
        /// </summary>
        protected List<UINavigation.Node> UserListNavigation()
        {
            var userListNodes = new List<UINavigation.Node>();
            for (int i = 0; i < userList.PageCount; i++)
            {
                if (userList.GetPage(i) is UserView user)
                {
                    userListNodes.Add(Navigation.Add(userList.ManageMode ? user.Avatar.RemoveButton.ButtonComponent : user.ButtonComponent));
                }
            }

            for (int i = 0; i < userListNodes.Count; i++)
            {
                userListNodes[i].Set(left: i > 0 ? userListNodes[i - 1]: null, right: i < userListNodes.Count - 1 ? userListNodes[i + 1] : null);
            }
            
            return userListNodes;
        }
    }
}
