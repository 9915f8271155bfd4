/*
 * Holds the category and name criteria for a route search.
 */
namespace Sydenor.Backend.Route
{
	public class RouteSearchFilter
	{
		public int CategoryId { get; set; }

		public string Name { get; set; }
	}
}
