/*
 * Builds web links for a logged-in user. Each GetUrlFor* wrapper picks a SydenorUrlAction and an
 * optional query pair and calls GetLoggedUrl. GetLoggedUrl joins AppConfig.MyWeb and
 * "/redirect/access" with the action number, the user name and two keys from GetUrlKey. The first
 * key is a hex MD5 digest of the current local time and machine name. The second key hashes the
 * user name, the first key and a fixed suffix, so both keys change on every call. The login and
 * password-reset links are built without these keys.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
	public class SydenorUris
	{
		public static string GetUrlForTrainingDiary(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.TrainingDiary, loggedUserName);
		}

		public static string GetUrlForEditUser(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.EditUser, loggedUserName);
		}

		public static string GetUrlForRouteDetail(string loggedUserName, int routeID)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowRouteDetail, loggedUserName, "routeid=" + routeID);
		}

		public static string GetUrlForChallengeDetail(string loggedUserName, int challengeId)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowChallenge, loggedUserName, "challengeid=" + challengeId);
		}

		public static string GetUrlForCareerDetail(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowCareer, loggedUserName);
		}

		public static string GetUrlForWorkoutDetail(string loggedUserName, int workoutID)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowWorkoutDetail, loggedUserName, "workoutid=" + workoutID);
		}

		public static string GetUrlForFriendsManagement(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.FriendsManagement, loggedUserName);
		}

		public static string GetUrlForBuyOrExtendLicence(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.BuyOrExtendLicence, loggedUserName);
		}

		public static string GetUrlForActivityDetail(string loggedUserName, int activityId)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowActivityDetail, loggedUserName, "activityid=" + activityId);
		}

		public static string GetUrlForCreateOnlineRace(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.CreateOnlineRace, loggedUserName);
		}

		public static string GetUrlForOnlineRaceDetail(string loggedUserName, int raceId)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowOnlineRaceDetail, loggedUserName, "raceid=" + raceId);
		}

		public static string GetUrlForCloudSettings(string loggedUserName)
		{
			return GetLoggedUrl(SydenorUrlAction.CloudSettings, loggedUserName);
		}

		public static string GetUrlForUserDetail(string loggedUserName, string targetUserName = null)
		{
			// When targetUserName is null, the link targets the logged-in user.
			return GetLoggedUrl(SydenorUrlAction.ShowUserDetail, loggedUserName, "targetuser=" + (targetUserName ?? loggedUserName));
		}
	
		private static string GetLoggedUrl(SydenorUrlAction action, string loggedUser, string customParameter = null) {

			var key = GetUrlKey(loggedUser);
			string username = loggedUser;
			string keyFirst = key.Item1;
			string keySecond = key.Item2; 

			// A non-empty custom parameter gets a leading ampersand, so "routeid=42" becomes
			// "&routeid=42"; otherwise nothing is appended.
			if (string.IsNullOrEmpty (customParameter)) {
				customParameter = "";
			} else {
				customParameter = "&" + customParameter;
			}

			// The enum's explicit number is what goes into actionto, so ShowRouteDetail sends 10,
			// and renumbering the enum changes the links.
			int u7_Action = (int) action;

			// Result shape: MyWeb +
			// "/redirect/access?actionto=10&username=<name>&key=<first>&controlKey=<second>&routeid=42".
			return string.Format(
							"{0}/redirect/access?actionto={1}&username={2}&key={3}&controlKey={4}{5}",
							AppConfig.MyWeb, u7_Action, username, keyFirst, keySecond, customParameter);
		}

		public static string GetUrlForLogin(OAuth2Config config, string redirectUri, string state, string actionHint)
		{
			string uri = config.ServerUri.ToString();
			// The authorize path is appended directly to ServerUri's text, so a ServerUri with a
			// path must end in a slash to keep that path; remember_me_hint is always sent as yes.
			return uri + "oauth2/authorize?response_type=code" + "&client_id=" + config.ClientId + "&scope=" + config.Scope + "&redirect_uri=" + redirectUri + "&state=" + state + "&remember_me_hint=yes&action_hint=" + actionHint;
		}

		public static string GetUrlForPasswordReset()
		{
			return AppConfig.MyWeb + "/login/reset";
		}

		private static ( string, string ) GetUrlKey(string userName) {

			DateTime now = DateTime.Now;
			string hostName = Environment.MachineName;
			// Milliseconds are appended without padding, so 5 ms adds one digit and 250 ms adds
			// three; the whole string is lowercased before hashing.
			var incompleteSecondKey = $"{now:yyyyMMddHHmmss}{now.Millisecond}{hostName}".ToLower();

			//first key should be MD5 hash value
			var firstKey = GetHashStringFormatMD5(incompleteSecondKey);
			firstKey = firstKey.ToLower();
			// this would be CORRECTED 2nd control key
			var secondKey = GetHashStringFormatMD5(userName + firstKey + "CONTROL_KEY_SALT");
			// The second key depends on the first, so both must come from the same call; the fixed
			// "CONTROL_KEY_SALT" suffix is part of the hashed text.
			secondKey = secondKey.ToLower();
			return (firstKey, secondKey);
		}

		private static string GetHashStringFormatMD5(string st) {

			//CREATE MD5 ENCRYPTOR  AND COMPUTE HASH 
			return GetHashStringFormatMD5(st, Encoding.UTF8);
		}

		private static string GetHashStringFormatMD5(string st, Encoding code) {

			MD5 md5 = MD5.Create();
			md5.Initialize();
			byte[] hashvalue = md5.ComputeHash(code.GetBytes(st));
			char[] num = new char[] { '0', 'A' };
			StringBuilder mojetoCislo = new StringBuilder(hashvalue.Length);
			// Each byte becomes two uppercase hex digits, high nibble first: 0x3C gives '3' and
			// then 'C' (0x0C - 0x0A + 'A'), so the 16-byte digest yields 32 characters, which the
			// callers lowercase.
			for (int i = 0; i < hashvalue.Length; i++)
			{
				byte d = (byte)(((hashvalue[i] & 0xF0) >> 4));
				if (d < 0x0A)
					mojetoCislo.Append((char)(num[0] + d));
				else
					mojetoCislo.Append((char)(num[1] + d - 0x0a));

				d = ((byte)(hashvalue[i] & 0x0F));
				if (d < 0x0A)
					mojetoCislo.Append((char)(num[0] + d));
				else
					mojetoCislo.Append((char)(num[1] + d - 0x0a));
			}

			return mojetoCislo.ToString();
		}

		/// <summary>
		/// Explicit values with gaps (no 3, 4, 6, 9 or 17); each value is sent as a plain number in
		/// the actionto parameter.
		/// </summary>
		private enum SydenorUrlAction
		{
			TrainingDiary = 1,
			EditUser = 2,
			BuyOrExtendLicence = 5,
			CreateOnlineRace = 7,
			ShowChallenge = 8,
			ShowRouteDetail = 10,
			ShowUserDetail = 11,
			ShowWorkoutDetail = 12,
			ShowCareer = 13,
			FriendsManagement = 14,
			ShowOnlineRaceDetail = 15,
			ShowActivityDetail = 16,
			CloudSettings = 18,
		}
	}
}
