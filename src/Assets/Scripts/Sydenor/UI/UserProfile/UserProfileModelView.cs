/*
 * Supplies the rider model for the profile screen. The prefab, pivot and position depend on the
 * gender, and the size is fixed at 300. The rotation turns the model about its vertical axis at 30
 * degrees per second of game time from a 75 degree start, so at 3 seconds it faces 165 degrees.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserProfileModelView : RiderModelViewBase
    {
        protected override GameObject GetModelGameObject(UserGender gender)
        {
            if (gender == UserGender.Male)
                return Resources.Load<GameObject>("Models/Biker/SydenorMale");
            else
                return Resources.Load<GameObject>("Models/Biker/SydenorFemale");
        }

        protected override Vector3 RotPoint()
        {
            if (gender == UserGender.Male)
                return new Vector3(-150, 0, 0);
            else
                return new Vector3(-150, 0, -200);
        }

        protected override Vector3 GetModelPosition()
        {
            if (gender == UserGender.Male)
                 return new Vector3(160, -500, -1000);
            else
                return new Vector3(160, -250, -1000);
        }

        protected override Quaternion GetModelRotation()
        {
            return Quaternion.Euler(0, 75 + Time.time * 30, 0);
        }

        protected override int GetModelSize()
        {
            return 300;
        }
    }
}
