/*
 * Desktop model view that keeps every base setting unchanged.
 */
namespace Sydenor.UI.UserProfile {
    public class UserProfileModelViewDesktop : UserProfileModelViewBase {
        public UserProfileModelViewDesktop() {
        }
    }
}
