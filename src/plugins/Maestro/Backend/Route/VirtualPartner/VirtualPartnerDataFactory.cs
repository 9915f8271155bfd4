/*
 * Builds virtual partner entries from route record JSON, deriving power per kilogram from average
 * power and weight.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
	public static class VirtualPartnerDataFactory
	{
		public static IReadOnlyList<VirtualPartnerData> ParseRouteRecords(IList<object> jsonArray) =>
			JsonConvertor.ParseList(jsonArray, ParseRecord);

		static VirtualPartnerData ParseRecord(IDictionary<string, object> json)
		{
			// Duration arrives as an int of milliseconds; the gender string goes through
			// UserDataFactory.ParseGender.
			var result = new VirtualPartnerData
			{
				ActivityId = JsonConvertor.GetInt(json, "workoutid"),
				UserName = JsonConvertor.GetString(json, "username"),
				UserGender = Sydenor.Backend.User.UserDataFactory.ParseGender(JsonConvertor.GetString(json, "usersex")),
				UserCareerLevelName = JsonConvertor.GetString(json, "careerlevel_name"),
				UserAvatarUrl = JsonConvertor.GetString(json, "useravatar"),
				UserFtp = JsonConvertor.GetInt(json, "userftp"),
				Duration = TimeSpan.FromMilliseconds(JsonConvertor.GetInt(json, "duration")),
				DeviceName = JsonConvertor.GetString(json, "devicename"),
				AverageSpeed = JsonConvertor.GetFloat(json, "speedavg"),
			};

			var power = JsonConvertor.GetFloat(json, "poweravg");
			var weight = JsonConvertor.GetFloat(json, "userweight");
			// A zero or negative weight gives 0 instead of dividing; 250 W at 75 kg gives about
			// 3.33.
			result.AveragePowerPerKg = weight <= 0 ? 0 : power / weight;

			return result;
		}
	}
}
