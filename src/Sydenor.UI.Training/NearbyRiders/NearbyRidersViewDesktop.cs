/*
 * Desktop panel that shows 10 rows at UI scale 1 and fewer at larger scales: 8 at 1.1, then one
 * fewer per step, down to 4 at 1.5. Scales are matched by exact float equality, so any other
 * value, such as 1.25, falls back to 10.
 */
namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewDesktop : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 10;

        public override int GetItemDisplayLimit(float globalScale)
        {
            if (1f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit;
            }
            if (1.1f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 2;
            }
            if (1.2f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 3;
            }
            if (1.3f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 4;
            }
            if (1.4f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 5;
            }
            if (1.5f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 6;
            }

            return DefaultItemDisplayLimit;
        }
    }
}
