/*
 * Mobile user list that surrounds the user views with one blank page on each side and can open at
 * a chosen page. The blank pages are a third of the list width, matching the three visible pages
 * set by LoginScreenMobile.
 */
using System.Collections.Generic;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia.UI;

namespace Sydenor.UI.Login.User
{
    public class UserListViewMobile : UserListViewBase
    {
        public override void SetUsers(IReadOnlyList<UserData> users)
        {
            RemoveAllPages();

            int userIndex = -1;
            int i = 0;
            // The leading blank page means the first user view sits at page index 1.
            AddBlankPage();

            foreach (UserData user in users)
            {
                var userView = CreateUserView(user, "UserView_" + i++);
                
                // PageCount - 1 is read before AddPage, so it points at the page just before the
                // matching view; for the first user that is the leading blank at 0.
                if (controller.LastLoggedUserId == user.Id)
                    userIndex = PageCount - 1;
                    
                AddPage(userView);
            }

            AddBlankPage();

            // ShowPage runs only when some user's Id equalled LastLoggedUserId.
            if (userIndex >= 0)
                ShowPage(userIndex);
        }

        private void AddBlankPage()
        {
            var blank = UIRect.Create<UIView>(transform);
            // Sized from the list's Width at the moment SetUsers runs, for example 480 gives 160.
            blank.Size = new UnityEngine.Vector2(Width / 3, Height);
            AddPage(blank);
        }
    }
}
