/*
 * Builds a UserData from the server's user JSON dictionary, reading each field through
 * JsonConvertor with a fallback for missing keys. Private helpers parse the nested objects: career
 * level, subscription with its trial, and heart-rate and power zones. Enum-like strings are
 * matched exactly, and any unrecognized value maps to a fixed fallback.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.User.Subscription;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.User {
	public static class UserDataFactory {

		public static UserData ParseUser(IDictionary<string, object> json) {
			// When a key is missing, CountryCode defaults to us and is lower-cased, and
			// EmailVerified defaults to true; missing or null colors fall back to the UserData
			// constants. Only Ftp goes through MmdFtp.GetValidOrDefault, while weight and height
			// are taken as sent.
			var user = new UserData {
				Id = JsonConvertor.GetInt(json, "userid", 0),
				LastUpdate = JsonConvertor.GetLong(json, "lastupdate", 0),
				Username = JsonConvertor.GetString(json, "username", null),
				LastName = JsonConvertor.GetString(json, "lastname", null),
				FirstName = JsonConvertor.GetString(json, "firstname", null),
				Gender = ParseGender(JsonConvertor.GetString(json, "sex", null)),
				AvatarUrl = JsonConvertor.GetString(json, "avatar", null),
				CountryCode = JsonConvertor.GetString(json, "countryid", "us")?.ToLowerInvariant(),
				LanguageCode = JsonConvertor.GetString(json, "lang", "en"),
				UnitSystem = ParseUnitSystem(JsonConvertor.GetString(json, "units", null)),
				Weight = JsonConvertor.GetFloat(json, "weight", UserData.MmdWeight.Default),
				Height = JsonConvertor.GetInt(json, "height", UserData.MmdHeight.Default),
				Ftp = UserData.MmdFtp.GetValidOrDefault(JsonConvertor.GetInt(json, "ftp", UserData.MmdFtp.Default)),
				SkinColor = JsonConvertor.GetString(json, "skincolor", null) ?? UserData.DefaultSkinColor,
				JerseyId = JsonConvertor.GetInt(json, "jersey_id", 0),
				JerseyColor = JsonConvertor.GetString(json, "jersey_color", null) ?? UserData.DefaultJerseyColor,
				IsLimited = JsonConvertor.GetBool(json, "limited", false),
				Email = JsonConvertor.GetString(json, "email", null),
				EmailVerified = JsonConvertor.GetBool(json, "emailvalidated", true),
				Career = ParseCareer(JsonConvertor.GetJsonObject(json, "careerlevel")),
				Subscription = ParseSubscription(JsonConvertor.GetJsonObject(json, "subscription")),
			};
			// Both the heart-rate and the power zones come from arrays inside one zones object.
			var zones = JsonConvertor.GetJsonObject(json, "zones");
			user.HrZones = ParseZones(JsonConvertor.GetJsonArray(zones, "hr"));
			user.PowerZones = ParseZones(JsonConvertor.GetJsonArray(zones, "power"));

			return user;
		}

		public static UserGender ParseGender(string strSex) {
			// Any value other than female, including null, yields Male.
			return strSex == "female" ? UserGender.Female : UserGender.Male;
		}

		private static UnitSystem ParseUnitSystem(string strSex) {
			// Any value other than metric yields English.
			return strSex == "metric" ? UnitSystem.Metric : UnitSystem.English;
		}

		private static UserCareerData ParseCareer(IDictionary<string, object> json) {
			return new UserCareerData {
				Order = JsonConvertor.GetInt(json, "order", 0),
				Name = JsonConvertor.GetString(json, "name", null),
				LogoHorizontalUrl = JsonConvertor.GetString(json, "logo_horizontal", null),
				LogoVerticalUrl = JsonConvertor.GetString(json, "logo_vertical", null),
				LevelsCount = JsonConvertor.GetInt(json, "levelscount", 0),
				CurrentLevelColor = JsonConvertor.GetString(json, "color", null),
			};
		}

		private static List<UserZoneData> ParseZones(IList<object> json) {
			return json.ParseList(ParseZone);
		}

		private static UserZoneData ParseZone(IDictionary<string, object> json) {
			// Value is read from the abs key and is the boundary that GetZone compares against.
			return new UserZoneData {
				Color = JsonConvertor.GetString(json, "color", null),
				Value = JsonConvertor.GetInt(json, "abs", 0),
			};
		}

		private static UserSubscriptionData ParseSubscription(IDictionary<string, object> json) {
			var output = new UserSubscriptionData {
				Type = ParseSubscriptionType(JsonConvertor.GetString(json, "type", null)),
				RemainingTime = JsonConvertor.GetInt(json, "remainingtime", 0),
				DeviceAllowed = JsonConvertor.GetBool(json, "deviceallowed", true),
				IsOwner = JsonConvertor.GetBool(json, "isowner", true),
			};
			// The parameter is reused for the nested trial object. Trial already exists from the
			// UserSubscriptionData initializer, so only its fields are set.
			json = JsonConvertor.GetJsonObject(json, "trial");
			output.Trial.Type = ParseTrialType(JsonConvertor.GetString(json, "type", null));
			output.Trial.RemainingTime = JsonConvertor.GetInt(json, "remainingtime", 0);
			return output;
		}

		private static UserSubscriptionType ParseSubscriptionType(string value) {
			// Matching is case-sensitive, and anything else, including null, gives None.
			switch (value) {
				case "STANDARD":
					return UserSubscriptionType.Standard;
				case "PREMIUM":
					return UserSubscriptionType.Premium;
				default:
					return UserSubscriptionType.None;
			}
		}

		private static UserTrialType ParseTrialType(string value) {
			// Same exact matching; unknown strings give None, which HasTrial treats as having no
			// trial.
			switch (value) {
				case "FIRSTRIDE":
					return UserTrialType.FirstRide;
				case "VERIFYEMAIL":
					return UserTrialType.VerifyEmail;
				case "TRIAL":
					return UserTrialType.Trial;
				case "TRIAL_DEVICE":
					return UserTrialType.TrialDevice;
				default:
					return UserTrialType.None;
			}
		}
	}
}
