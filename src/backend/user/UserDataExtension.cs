/*
 * Maps a value to a zone index, treating each zone's Value as its upper boundary.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.User {
	public static class UserDataExtension {

		/// <summary>
		/// Returns the first index whose Value exceeds the value, and otherwise the last index; an
		/// empty list gives -1. Example with boundaries 100, 140 and 170: a value of 120 gives 1,
		/// and 200 gives 2.
		/// </summary>
		public static int GetZone(this IReadOnlyList<UserZoneData> zones, double value) {
			for (int i = 0; i < zones.Count; i++) {
				if (value < zones[i].Value) {
					return i;
				}
			}
			return zones.Count - 1;
		}
	}
}
