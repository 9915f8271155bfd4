/*
 * Sets up the rider model shown in the virtual partners panel: a male or female biker prefab from
 * Resources, an offset for each gender, a fixed 75 degree turn about the vertical axis, and size
 * 100.
 */
using Sydenor.UI.Common;
using UnityEngine;
using Sydenor.Backend.User;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersModelView : RiderModelViewBase
	{
		protected override GameObject GetModelGameObject(UserGender gender)
		{
			// Any gender other than Male gets the female prefab and, below, the female offset.
			return gender == UserGender.Male ? Resources.Load<GameObject>("Models/Biker/SydenorMale") : Resources.Load<GameObject>("Models/Biker/SydenorFemale");
		}

		protected override Vector3 GetModelPosition()
		{
			return gender == UserGender.Male ? new Vector3(80, -190, -100) : new Vector3(0, -110, -100);
		}

		protected override Quaternion GetModelRotation()
		{
			return Quaternion.Euler(0, 75, 0);
		}

		protected override int GetModelSize()
		{
			return 100;
		}
	}
}
