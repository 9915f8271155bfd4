/*
 * Portrait phone variant of the login screen, built on the desktop version so it keeps the sign-up
 * button and navigation setup. Initialize hides the language and manage-users controls and adds a
 * background mask, and LayoutChildren centres the login box and stacks the user list directly
 * above the bottom sign-up button.
 */
using System;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login
{
    public class LoginScreenMobile : LoginScreenDesktop
    {
        private const string BackgroundMaskImagePath = "Images/Backgrounds/background_login_mask";

        protected UIRawImage backgroundMaskImage;

        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override void Initialize()
        {
            base.Initialize();

            backgroundMaskImage = UIRect.Create<UIRawImage>(transform, "backgroundMaskImage");
            backgroundMaskImage.Texture = Resources.Load<Texture2D>(BackgroundMaskImagePath);
            // The mask does not take raycasts, so pointer input passes through it to controls
            // below.
            backgroundMaskImage.RawImageComponent.raycastTarget = false;

            languageDropdown.Active = false;
            manageUsersButton.Active = false;

            userList.Height = 170;
            // Higher sibling indices draw later in Unity UI, so the mask at index 2 draws over the
            // user list at index 1.
            userList.transform.SetSiblingIndex(1);
            backgroundMaskImage.transform.SetSiblingIndex(2);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Width is 70% of the screen capped at 288, for example 360 gives 252 and 480 gives
            // 288; Left then centres the box.
            loginBox.Width = Math.Min(Width * 0.7f, 288);
            loginBox.Left = (Width * 0.5f) - (loginBox.Width * 0.5f);
            loginBox.Top = 30;

            backgroundImage.Center += new Vector2(150, 0);

            backgroundMaskImage.Height = backgroundImage.Height;
            backgroundMaskImage.Width = 854;
            backgroundMaskImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            versionLabel.Layout(1, 0, 1, 0, 0, 10, 10, 0);

            // Measured from the top, this leaves 30 below the button; with Height 640 and a button
            // height of 40 it gives 570.
            signUpButton.Top = Height - signUpButton.Height - 30;

            userList.VisiblePageCount = 3;
            userList.Width = 480;
            userList.CenterX = Width * 0.5f;
            // Places the 170-high list 25 above the sign-up button, for example 570 - 170 - 25 =
            // 375.
            userList.Top = signUpButton.Top - userList.Height - 25;
        }

        protected override UserListViewBase CreateUserList()
        {
            return UIRect.Create<UserListViewMobile>(transform, "userList");
        }

        protected override LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewMobile>(transform, "loginBox");
        }
    }
}
