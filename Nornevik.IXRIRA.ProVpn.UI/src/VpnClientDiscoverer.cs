/*
 * Supplies the two VPN client kinds the UI offers, OpenVPN and PPTP, each as a VpnClientInfo that
 * pairs a display name with a factory. The factories are lambdas, so discovery builds no client.
 * Each call of a factory creates a new client bound to the given manager and to the service
 * locator's dispatcher.
 */
using QUALAREN;
using QUALAREN.DataAccess;
using ELDERIA;
using Nornevik.IXRIRA.ProVpn.VpnClients;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class VpnClientDiscoverer : IVpnClientDiscoverer
    {
        public VpnClientDiscoverer()
        {
        }

        System.Collections.ObjectModel.ReadOnlyCollection<VpnClientInfo> IVpnClientDiscoverer.Discover(VpnClientManager vpnClientManager, IDataLoader dataLoader)
        {
            // The array order is the order of the returned collection: OpenVPN first, then PPTP.
            return new[]
            {
                OpenVpnClientInfoCreate(vpnClientManager),
                PptpClientInfoCreate(vpnClientManager, dataLoader)
            }.ToReadOnly();
        }

        private VpnClientInfo OpenVpnClientInfoCreate(VpnClientManager vpnClientManager)
        {
            return new VpnClientInfo
            (
                "OpenVPN",
                () => new OpenVpnClient(vpnClientManager, ServiceLocator.Dispatcher, vpnClientManager.OpenVpnClientConfigData)
            );
        }

        private VpnClientInfo PptpClientInfoCreate(VpnClientManager vpnClientManager, IDataLoader dataLoader)
        {
            return new VpnClientInfo
            (
                "PPTP",
                () => new PPTPClient(vpnClientManager, dataLoader, ServiceLocator.Dispatcher)
            );
        }
    }
}
