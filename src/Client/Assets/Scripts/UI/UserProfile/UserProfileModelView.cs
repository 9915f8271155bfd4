/*
 * Supplies the rider model settings for the profile screen's 3D preview, by overriding hooks of
 * RiderModelViewBase. Gender picks the model prefab and its offsets, the rotation angle grows with
 * time, and the size is fixed at 300.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile {
    public class UserProfileModelViewBase : RiderModelViewBase {
        protected override void Initialize() {
            base.Initialize();
        }

        protected override GameObject GetModelGameObject(UserGender gender) {
            if (gender == UserGender.Male) {
                return Resources.Load<GameObject>("Models/Biker/SydenorMale");
            }
            // Any gender other than Male falls through to the female model, and the same applies
            // in the offset methods below.
            return Resources.Load<GameObject>("Models/Biker/SydenorFemale");
        }

        protected override Vector3 RotPoint() {
            if (gender == UserGender.Male) {
                return new Vector3(-150f, 0f, 0f);
            }
            return new Vector3(-150f, 0f, -200f);
        }

        protected override Vector3 GetModelPosition() {
            if (gender == UserGender.Male) {
                return new Vector3(160f, -500f, -1000f);
            }
            return new Vector3(160f, -250f, -1000f);
        }

        protected override Quaternion GetModelRotation() {
            // The model starts at 75 degrees and turns 30 degrees per second of Time.time, so
            // after 2 seconds the yaw is 135.
            return Quaternion.Euler(0f, 75f + Time.time * 30f, 0f);
        }

        protected override int GetModelSize() => 300;
    }
}
