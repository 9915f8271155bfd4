/*
 * Reuses the category list operation but requests the route categories URI.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRouteCategories : ApiOperationGetCategories
    {
        protected override string Uri => "/route/categories";
    }
}
