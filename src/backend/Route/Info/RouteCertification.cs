/*
 * Ranks the quality of a route, from New up to Premium.
 */
namespace Sydenor.Backend.Route.Info
{
    public enum RouteCertification
    {
        New,
        Poor,
        Verified,
        Certified,
        Premium
    }
}
