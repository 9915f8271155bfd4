/*
 * Reads typed values out of JSON that has already been parsed into nested dictionaries and lists,
 * and writes simple values and arrays back out as JSON text. Every Get* accessor goes through
 * GetParsedValue. A missing key, a null value or a null dictionary gives the caller's default. Any
 * present value goes to a Parse* converter that uses invariant culture and throws when conversion
 * fails. ParseList maps a JSON array through a per-element function and drops null results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api
{
	/// <summary>
	/// Helpers to read json and parse values from json.
	/// All functions get an object parsed by fastJSON.JSON.Parse() func.
	/// </summary>
	public static class JsonConvertor
	{
		#region Basic Serialization

		/// <summary>
		/// Invariant culture keeps the output independent of the device locale, so 1.5 is always
		/// written with a dot; a null value gives an empty string.
		/// </summary>
		public static string Format(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Format array body to JSON (join by ',' and surround by '[' ']').
		/// </summary>
		public static string FormatArray<T>(IEnumerable<T> values)
		{
			// A null sequence gives null rather than "[]", while an empty sequence gives "[]".
			if (values == null)
				return null;

			var joined = string.Join(",", values.Select(v => FormatArrayElement(v)));
			return "[" + joined + "]";
		}

		private static string FormatArrayElement(object value)
		{
			// The backslash is escaped first so that the backslashes added by the later quote,
			// newline, carriage return and tab replacements are not doubled again.
			if (value is string s)
				return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
			// Booleans need their own case because Format would produce "True" or "False", which
			// are not JSON literals.
			if (value is bool b)
				return b ? "true" : "false";
			return Format(value);
		}


		public static object GetValue(IDictionary<string, object> json, string key)
		{
			if (json == null)
				return null;

			// A missing key and a key mapped to null both come back as null, so callers cannot
			// tell them apart.
			return json.TryGetValue(key, out var value) ? value : null;
		}

		/// <summary>
		/// Also returns null when the value exists but is not an object, not only when it is
		/// missing.
		/// </summary>
		public static IDictionary<string, object> GetJsonObject(this IDictionary<string, object> json, string key)
		{
			return GetValue(json, key) as IDictionary<string, object>;
		}

		public static IList<object> GetJsonArray(this IDictionary<string, object> json, string key)
		{
			return GetValue(json, key) as IList<object>;
		}


		public static string GetString(this IDictionary<string, object> json, string key, string defVal = null)
		{
			// Any non-null value becomes text through ToString, so a stored number 5 gives "5"
			// rather than the default.
			return GetParsedValue(json, key, v => v.ToString(), defVal);
		}


		public static int ParseInt(object value)
		{
			// Convert.ToInt32 rounds fractional numbers to even, so 2.5 gives 2 and 3.5 gives 4; a
			// string such as "12" is parsed, and an unparsable string throws FormatException.
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static int GetInt(this IDictionary<string, object> json, string key, int defVal = default)
		{
			return GetParsedValue(json, key, ParseInt, defVal);
		}

		public static long ParseLong(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Unlike GetInt, this is not an extension method, so it is called as
		/// JsonConvertor.GetLong(json, key).
		/// </summary>
		public static long GetLong(IDictionary<string, object> json, string key, long defVal = default)
		{
			return GetParsedValue(json, key, ParseLong, defVal);
		}

		public static double ParseDouble(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public static double GetDouble(this IDictionary<string, object> json, string key, double defVal = default)
		{
			return GetParsedValue(json, key, ParseDouble, defVal);
		}

		public static float ParseFloat(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(IDictionary<string, object> json, string key, float defVal = default)
		{
			return GetParsedValue(json, key, ParseFloat, defVal);
		}

		public static bool ParseBool(object value)
		{
			// Accepts a real boolean, a string "true" or "false" in any letter case, or a number
			// where any non-zero value means true.
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public static bool GetBool(this IDictionary<string, object> json, string key, bool defVal = default)
		{
			return GetParsedValue(json, key, ParseBool, defVal);
		}

		public static DateTime GetDateTimeUtc(this IDictionary<string, object> json, string key, DateTime defVal = default)
		{
			return GetParsedValue(json, key, ParseDateTimeUtc, defVal);
		}

		public static DateTime ParseDateTimeUtc(object value)
		{
			// The text must match "yyyy-MM-dd HH:mm:ss" exactly or FormatException is thrown; the
			// parsed clock time is then labelled UTC without being shifted.
			DateTime local = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			return DateTime.SpecifyKind(local, DateTimeKind.Utc);
		}

		public static DateTime GetDate(IDictionary<string, object> json, string key, DateTime defVal = default)
		{
			return GetParsedValue(json, key, ParseDate, defVal);
		}

		public static DateTime ParseDate(object value)
		{
			// Same exact-layout rule with the date only; the result is midnight of that day
			// labelled Local, unlike ParseDateTimeUtc.
			DateTime local = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
			return DateTime.SpecifyKind(local, DateTimeKind.Local);
		}
		#endregion


		#region Complex Json

		public static List<T> ParseList<J, T>(this IEnumerable<object> jsonArray, Func<J, T> parseFunc)
		{
			// The sequence is enumerated twice, once by Count() and again by the loop below.
			int count = jsonArray == null ? 0 : jsonArray.Count();
			List<T> result = new List<T>(count);
			// A null or empty array gives an empty list, never null.
			if (count <= 0)
				return result;

			// The foreach casts each element to J, so an element of another type throws
			// InvalidCastException.
			foreach (J jsonObj in jsonArray)
			{
				T parsed = parseFunc(jsonObj);
				// Null results from parseFunc are skipped, so the list can be shorter than the
				// input array.
				if (parsed != null)
					result.Add(parsed);
			}

			return result;
		}

		public static List<T> ParseList<T>(this IEnumerable<object> jsonArray, Func<IDictionary<string, object>, T> parseFunc)
		{
			return ParseList<IDictionary<string, object>, T>(jsonArray, parseFunc);
		}

		/// <summary>
		/// Getter of simple value.
		/// Get value (or defVal), pass it to parseFunc to get parsed value.
		/// </summary>
		/// <returns>The parsed value.</returns>
		/// <param name="json">JSON object.</param>
		/// <param name="key">Key.</param>
		/// <param name="parseFunc">Parse func.</param>
		/// <param name="defVal">Def value.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		private static T GetParsedValue<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc, T defVal = default)
		{
			object val = GetValue(json, key);

			// Only a null value falls back to defVal; a present value that fails to convert throws
			// from parseFunc instead of returning the default.
			if (val == null)
			{
				return defVal;
			}

			return parseFunc(val);
		}

		#endregion

	}
}
