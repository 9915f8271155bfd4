/*
 * Mobile model view that keeps the base prefab and rotation but uses smaller offsets and a smaller
 * size (170 instead of 300).
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.UserProfile {
    public class UserProfileModelViewMobile : UserProfileModelViewBase {
        protected override Vector3 RotPoint() {
            if (gender == UserGender.Male) {
                return new Vector3(-70f, 0f, 0f);
            }
            return new Vector3(-80f, 0f, -100f);
        }

        protected override Vector3 GetModelPosition() {
            if (gender == UserGender.Male) {
                return new Vector3(120f, -410f, -1000f);
            }
            return new Vector3(120f, -275f, -1000f);

        }


        protected override int GetModelSize() => 170;

    }
}
