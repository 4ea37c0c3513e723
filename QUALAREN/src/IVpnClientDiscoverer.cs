/*
 * Returns a read-only list of VpnClientInfo, given a client manager and a data loader.
 */
using System.Collections.ObjectModel;
using QUALAREN.DataAccess;

namespace QUALAREN
{
    public interface IVpnClientDiscoverer
    {
        ReadOnlyCollection<VpnClientInfo> Discover(VpnClientManager vpnClientManager, IDataLoader dataLoader);
    }
}
