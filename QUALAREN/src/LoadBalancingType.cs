/*
 * Scopes for load balancing, from City (zero) to SelectedServers.
 */
namespace QUALAREN
{
    public enum LoadBalancingType
    {
        City,
        State,
        Country,
        Location,
        SelectedServers
    }
}
