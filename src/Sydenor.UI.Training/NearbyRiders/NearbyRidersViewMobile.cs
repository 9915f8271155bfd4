/*
 * Mobile panel that shows 5 rows at UI scale 1, 4 at 1.1 and 3 at 1.2 or 1.3; any scale not
 * matched exactly, including larger ones, gets the default 5.
 */
namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewMobile : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 5;

        public override int GetItemDisplayLimit(float globalScale)
        {
            if (1f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit;
            }
            if (1.1f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 1;
            }
            if (1.2f.Equals(globalScale) || 1.3f.Equals(globalScale))
            {
                return DefaultItemDisplayLimit - 2;
            }

            return DefaultItemDisplayLimit;
        }
    }
}
