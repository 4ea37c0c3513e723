/*
 * Internal contract in this namespace, distinct from System.IServiceProvider, exposing the server
 * and VPN client services.
 */
namespace QUALAREN.Services
{
    internal interface IServiceProvider
    {
        ServerService ServerService { get; }

        VpnClientService VpnClientService { get; }
    }

}
