/*
 * Paged list of remembered-user views that fills itself on Initialize through a
 * UserListViewController added to the same GameObject. It creates one UserView per user, keeps
 * each view's manage mode in step with its own, and on a remove click updates the backend, drops
 * the page and raises events for the selection and removal.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    public class UserListViewBase : UIPageView
    {
        public Action<int> UserSelected;
        public Action<int> UserRemoved;
        public Action LastItemRemoved;

        public bool ManageMode { get; private set; }

        protected UserListViewController controller;

        protected override void Initialize()
        {
            base.Initialize();

            controller = gameObject.AddComponent<UserListViewController>();
            // Adding the controller and calling LoadData immediately means SetUsers runs during
            // this Initialize.
            controller.LoadData();
        }

        public virtual void SetManageMode(bool manageMode)
        {
            ManageMode = manageMode;

            // Only UserView pages change; other page types, such as mobile blank pages, are
            // skipped by the type test.
            for (int i = 0; i < PageCount; i++)
                if (GetPage(i) is UserView view)
                    view.ManageMode = manageMode;
        }

        public virtual void SetUsers(IReadOnlyList<UserData> users)
        {
            // Replaces all pages, so calling it again rebuilds the list; view names follow list
            // order as UserView_0, UserView_1 and so on.
            RemoveAllPages();

            int i = 0;
            foreach (UserData user in users)
            {
                AddPage(CreateUserView(user, "UserView_" + i++));
            }
        }

        protected virtual UserView CreateUserView(UserData user, string name)
        {
            var view = UIRect.Create<UserView>(transform);

            view.SetUserData(user);

            view.RemoveButtonClicked = OnRemoveButtonClicked;
            view.Clicked = id => { UserSelected?.Invoke(id); };

            // New views inherit the list's current mode so views added later match SetManageMode.
            view.ManageMode = ManageMode;
            view.name = name;

            return view;
        }

        private void OnRemoveButtonClicked(int userId)
        {
            // The remembered entry is removed through the controller first, and then only the
            // first page with a matching id is dropped.
            controller.RemoveRememberMe(userId);

            for (int i = 0; i < PageCount; i++)
            {
                if (GetPage(i) is UserView view && view.UserId == userId)
                {
                    RemovePage(i);
                    break;
                }
            }

            // Checks for any UserView rather than PageCount, so lists that also hold non-user
            // pages still detect the last user; LastItemRemoved is raised before UserRemoved.
            if (!HasUserViews())
                LastItemRemoved?.Invoke();

            UserRemoved?.Invoke(userId);
        }

        private bool HasUserViews()
        {
            for (int i = 0; i < PageCount; i++)
                if (GetPage(i) is UserView)
                    return true;
            return false;
        }
    }
}
