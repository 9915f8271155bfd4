/*
 * Desktop user list, with all behaviour taken unchanged from UserListViewBase.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Login.User
{
    public class UserListViewDesktop : UserListViewBase
    {
    }
}
