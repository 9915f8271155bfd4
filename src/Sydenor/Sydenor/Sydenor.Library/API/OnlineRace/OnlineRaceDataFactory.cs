/*
 * Turns parsed JSON dictionaries from the online race endpoints into OnlineRaceData and
 * OnlineRaceRiderData objects. List parsing runs each array element through ParseOnlineRace.
 * Detail parsing reuses ParseOnlineRace on a nested "onlinerace" object and then attaches the
 * "racers" array, parsed rider by rider. Status strings become enums through two private switches
 * that fall back to Unknown.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User;

namespace Sydenor.Backend.OnlineRace
{
	// Factory for OnlineRaceData class instances
	public static class OnlineRaceDataFactory
	{
		public static List<OnlineRaceData> ParseOnlineRaces(IList<object> jsonArray)
		{
			return jsonArray.ParseList(ParseOnlineRace);
		}

		// Parse OnlineRaceData from JSON
		public static OnlineRaceData ParseOnlineRace(IDictionary<string, object> json)
		{
			// Registered user ids come from "registeredusers" as plain ints. The Racers list is
			// not set here and is filled only by ParseOnlineRaceDetail.
			return new OnlineRaceData
			{
				Id = json.GetInt("raceid"),
				Name = json.GetString("name"),
				Status = ParseOnlineRaceStatus(json.GetString("status")),
				RouteId = json.GetInt("routeid"),
				RouteProfileUrl = json.GetString("routeprofile"),
				Distance = json.GetDouble("distance"),
				StartTimeUtc = json.GetDateTimeUtc("starttime"),
				OwnerName = json.GetString("owner"),
				OwnerAvatarUrl = json.GetString("owneravatar"),
				Capacity = json.GetInt("capacity"),
				SmartTrainersOnly = json.GetBool("devicefilter"),
				PasswordRequired = json.GetBool("passwordrequired"),
				RacerIds = json.GetJsonArray("registeredusers").ParseList<object, int>(JsonConvertor.ParseInt),
			};
		}

		// Parse OnlineRaceData from JSON describing race detail
		public static OnlineRaceData ParseOnlineRaceDetail(IDictionary<string, object> json)
		{
			// Detail JSON wraps the race in an "onlinerace" object next to a "racers" array, so
			// the race fields are read from the nested object and the riders are added afterwards.
			OnlineRaceData onlineRace = ParseOnlineRace(json.GetJsonObject("onlinerace"));
			onlineRace.Racers = json.GetJsonArray("racers").ParseList(ParseOnlineRaceRiderData);
			return onlineRace;
		}

		// Parse OnlineRaceRiderData from JSON
		public static OnlineRaceRiderData ParseOnlineRaceRiderData(IDictionary<string, object> json)
		{
			// SkinColor and JerseyColor both fall back to the same "E0AB69" string when GetString
			// yields null. The other fields are taken as read.
			return new OnlineRaceRiderData
			{
				UserId = json.GetInt("userid"),
				Name = json.GetString("username"),
				AvatarUrl = json.GetString("avatar"),
				Status = ParseOnlineRaceRiderStatus(json.GetString("status")),
				CountryCode = json.GetString("countrycode"),
				CarrerLevelName = json.GetString("careerlevel_name"),
				CarrerLevelColor = json.GetString("careerlevel_color"),
				Distance = json.GetDouble("distance"),
				Ftp = json.GetInt("ftp"),
				Age = json.GetInt("age"),
				Gender = UserDataFactory.ParseGender(json.GetString("gender")),
				SkinColor = json.GetString("skincolor") ?? "E0AB69",
				JerseyColor = json.GetString("jersey_color") ?? "E0AB69",
				JerseyId = json.GetInt("jersey_id"),
                CareerlevelLogoHorizontal = json.GetString("careerlevel_logo_horizontal")
			};
		}

		// Translate the status to OnlineRaceStatus
		private static OnlineRaceStatus ParseOnlineRaceStatus(string strStatus)
		{
			// Matching is exact and case-sensitive. For example, "Running" or null reaches the
			// default branch and gives Unknown instead of throwing.
			switch (strStatus)
			{
				case "planned": return OnlineRaceStatus.Planned;
				case "entering": return OnlineRaceStatus.Entering;
				case "running": return OnlineRaceStatus.Running;
				case "finished": return OnlineRaceStatus.Finished;

				default: return OnlineRaceStatus.Unknown;
			}
		}

		// Translate the status to OnlineRaceRiderStatus
		private static OnlineRaceRiderStatus ParseOnlineRaceRiderStatus(string strStatus)
		{
			// "dnf" and "dns" map to their own enum values. Any other string, including null,
			// yields Unknown.
			switch (strStatus)
			{
				case "registered": return OnlineRaceRiderStatus.Registered;
				case "waiting": return OnlineRaceRiderStatus.Waiting;
				case "running": return OnlineRaceRiderStatus.Running;
				case "finished": return OnlineRaceRiderStatus.Finished;
				case "dnf": return OnlineRaceRiderStatus.Dnf;
				case "dns": return OnlineRaceRiderStatus.Dns;

				default: return OnlineRaceRiderStatus.Unknown;
			}
		}
	}
}
