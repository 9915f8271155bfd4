/*
 * Gives the fields routes can be sorted by, and the sort direction.
 */
namespace Sydenor.UI.ChangeRoute.Routes
{
    public enum RouteOrderType
    {
        Name,
        Distance,
        Rating,
        AverageGrade,
        MaxGrade
    }

    public enum RouteOrder
    {
        Ascending,
        Descending
    }
}
