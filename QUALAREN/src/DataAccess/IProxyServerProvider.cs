/*
 * Exposes a single getter returning an IProxyServer.
 */
using ELDERIA;

namespace QUALAREN.DataAccess
{
    public interface IProxyServerProvider
    {
        IProxyServer ProxyServerGet();
    }
}
