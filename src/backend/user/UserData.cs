/*
 * Serializable profile of a user, both as stored locally and as exchanged with the server. It
 * holds default appearance colors and MinMaxDefault descriptors for weight, height and FTP.
 * LastUpdate acts as a version number that UserManager compares with the server copy to decide
 * which side is newer.
 */
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.User {

	[Serializable]
	public class UserData : BaseData {

		public const string DefaultSkinColor = "E0AB69";
		public const string DefaultJerseyColor = "FACF05";

		/// <summary>
		/// UserDataFactory reads the Default values of these descriptors when the server omits a
		/// field.
		/// </summary>
		[NonSerialized]
		public static readonly MinMaxDefault<float> MmdWeight = new MinMaxDefault<float>(20, 150, 75);
		[NonSerialized]
		public static readonly MinMaxDefault<int> MmdHeight = new MinMaxDefault<int>(100, 300, 180);
		[NonSerialized]
		public static readonly MinMaxDefault<int> MmdFtp = new MinMaxDefault<int>(50, 500, 200);

		public long LastUpdate;
		public string Username;
		public string FirstName;
		public string LastName;
		public UserGender Gender;
		public string AvatarUrl;
		public string Email;
		public bool EmailVerified;
		public string CountryCode;
		public string LanguageCode;
		public UnitSystem UnitSystem;
		public float Weight;
		public int Height;
		public int Ftp;
		public string JerseyColor = DefaultJerseyColor;
		public int JerseyId;
		public string SkinColor = DefaultSkinColor;
		public bool IsLimited;
		public UserCareerData Career;
		public List<UserZoneData> HrZones;
		public List<UserZoneData> PowerZones;
		public UserSubscriptionData Subscription;

		/// <summary>
		/// Makes LastUpdate strictly greater than before, so a local edit always outranks the copy
		/// it came from. Example: with timestamp 1000, a LastUpdate of 900 becomes 1000, while 1000
		/// or 1005 become 1001 or 1006.
		/// </summary>
		internal void SetLastUpdateAsLocallyChanged() {
			var timestamp = DateTimeUtils.UnixTimestamp;
			if (LastUpdate >= timestamp) {
				LastUpdate += 1;
			} else {
				LastUpdate = timestamp;
			}
		}
	}
}
