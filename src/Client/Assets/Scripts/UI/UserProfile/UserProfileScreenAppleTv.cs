/*
 * Apple TV profile screen, which is the desktop screen without the edit-profile button.
 */
namespace Sydenor.UI.UserProfile {
    public class UserProfileScreenAppleTv : UserProfileScreenDesktop {

        protected override void Initialize() {
            base.Initialize();
            EditProfileButton.Hidden = true;
        }
    }
}
