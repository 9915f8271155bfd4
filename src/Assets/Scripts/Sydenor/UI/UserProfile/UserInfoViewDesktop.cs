/*
 * Desktop profile panel that uses the base sizes, spacing and layout unchanged.
 */
namespace Sydenor.UI.UserProfile
{
    public class UserInfoViewDesktop : UserInfoViewBase
    {
    }
}
