/*
 * Models a gear as front and rear tooth counts and keeps a list of gears sorted by ratio, filled
 * with a default road set on first use and free of duplicate ratios when gears are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.DeviceSet
{
	public class GearData : IComparable<GearData>
	{
		public const int MinFrontTeethCount = 1;
		public const int MinRearTeethCount = 1;
		
		public int Front;
		public int Rear;

		/// <summary>
		/// Front over rear teeth as a double, e.g. 50/10 gives 5.0.
		/// </summary>
		public double Ratio => 1.0d * Front / Rear;

		/// <summary>
		/// Cross-multiplies instead of comparing Ratio, avoiding floating point: 50/10 against
		/// 53/11 compares 550 with 530, so 50/10 sorts higher; equal ratios such as 34/17 and 50/25
		/// compare as 0.
		/// </summary>
		public int CompareTo(GearData obj) => (Front * obj.Rear).CompareTo(obj.Front * Rear);
	}

	public class GearSet
	{
		private const double gearsEpsilon = 0.01;
		
		private List<GearData> gears;

		/// <summary>
		/// Fills the list with the defaults on first read; later reads return that same list.
		/// </summary>
		public IEnumerable<GearData> Gears => gears ?? (gears = DefaultGears());

		public static List<GearData> DefaultGears()
		{
			var g = new List<GearData>()
			{
				new GearData {Front = 53, Rear = 11},
				new GearData {Front = 50, Rear = 10},
				new GearData {Front = 50, Rear = 11},
				new GearData {Front = 50, Rear = 12},
				new GearData {Front = 50, Rear = 13},
				new GearData {Front = 50, Rear = 14},
				new GearData {Front = 50, Rear = 15},
				new GearData {Front = 50, Rear = 17},
				new GearData {Front = 50, Rear = 19},
				new GearData {Front = 50, Rear = 23},
				new GearData {Front = 34, Rear = 11},
				new GearData {Front = 34, Rear = 12},
				new GearData {Front = 34, Rear = 13},
				new GearData {Front = 34, Rear = 14},
				new GearData {Front = 34, Rear = 15},
				new GearData {Front = 34, Rear = 17},
				new GearData {Front = 34, Rear = 19},
				new GearData {Front = 34, Rear = 21},
				new GearData {Front = 34, Rear = 23},
				new GearData {Front = 34, Rear = 25},
				new GearData {Front = 34, Rear = 27},
				new GearData {Front = 34, Rear = 30},
				new GearData {Front = 34, Rear = 34}
			};
			// Sorts by ascending ratio through CompareTo, so 34/34 comes first and 50/10 last.
			g.Sort();
			return g;
		}

		public bool AddGear(GearData gear)
		{
			// Reading Gears first ensures the list exists before Add. A gear equal in ratio to an
			// existing one is rejected even if its teeth differ.
			if (Gears.Any(g => g.CompareTo(gear) == 0))
			{
				return false;
			}
			gears.Add(gear);
			gears.Sort();
			return true;
		}

		public void RemoveGear(GearData gear)
		{
			// List.Remove uses GearData's default reference equality, so only that very instance
			// is removed; before the list exists nothing happens.
			gears?.Remove(gear);
		}
	}
}
