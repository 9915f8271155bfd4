/*
 * Holds one route record that can be ridden against as a virtual partner, plus a local selection
 * flag.
 */
using System;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
	public class VirtualPartnerData
	{
		public int ActivityId;

		public string UserName;
		public UserGender UserGender;
		public string UserCareerLevelName;
		public string UserAvatarUrl;
		public int UserFtp;

		public TimeSpan Duration;
		public string DeviceName;
		public float AveragePowerPerKg;

		public float AverageSpeed;
		/// <summary>
		/// NonSerialized, so serializers that honour the attribute leave the selection out.
		/// </summary>
		[NonSerialized]
		public bool Selected;
	}
}
