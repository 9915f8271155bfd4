using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Activities
{
    /// <summary>The time in the user's zones shown on the activity detail (ActivityHelper).</summary>
    public class ActivityZonesTests
    {
        private static List<UserZoneData> Zones(params int[] bounds) =>
            bounds.Select(b => new UserZoneData { Value = b }).ToList();

        [Fact]
        public void ASampleIsInTheFirstZoneWhoseBoundIsAboveIt_TheLastZoneTakesTheRest()
        {
            var zones = Zones(120, 140, 160, 175, 190);

            Assert.Equal(0, ActivityHelper.GetZone(zones, 100));
            Assert.Equal(1, ActivityHelper.GetZone(zones, 120));
            Assert.Equal(4, ActivityHelper.GetZone(zones, 500));
        }

        [Fact]
        public void TimeInZonesCountsTheSamplesOfEachZone_SkippingMissingOnes()
        {
            var samples = new List<double> { 100, double.NaN, 130, 150, 200, 200 };

            Assert.Equal(new double[] { 1, 1, 1, 0, 2 }, ActivityHelper.GetTimeInZones(Zones(120, 140, 160, 175, 190), samples));
            Assert.Equal(new double[] { 20, 20, 20, 0, 40 }, ActivityHelper.GetPercentTimeInZones(Zones(120, 140, 160, 175, 190), samples));
        }

        [Fact]
        public void IntegerPercentagesCarryTheRoundingSoTheyAddUpTo100()
        {
            var percents = ActivityHelper.GetIntegerPercentTimeInZones(Zones(100, 200, 300), new List<double> { 50, 150, 250 });

            Assert.Equal(new[] { 33, 34, 33 }, percents);
        }
    }
}
