/*
 * Gives the fields online races can be sorted by, and the sort direction.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
    public enum OnlineRaceOrderType
    {
        StartTime,
        RaceLength
    }

    public enum OnlineRaceOrder
    {
        Ascending,
        Descending
    }
}
