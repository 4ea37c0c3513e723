/*
 * Internal accessor handing out the concrete manager objects: profile, VPN client, both
 * diagnostics kinds, servers, credentials, proxy and SIB. It also gives the IVPNClientGUI
 * instance. Every member is a read-only property.
 */
using QUALAREN.Diagnostics;
using QUALAREN.Managers;
using GARVELIN;

namespace QUALAREN
{
    internal interface IManagerProvider
    {
        IVPNClientGUI VpnClientGui { get; }

        ProfileManager ProfileManager { get; }

        VpnClientManager VpnClientManager { get; }

        DiagnosticsManager DiagnosticsManager { get; }

        EnvironmentDiagnosticsManager EnvironmentDiagnosticsManager { get; }

        ServerManager ServerManager { get; }

        CredentialsManager CredentialsManager { get; }

        ProxyServerManager ProxyServerManager { get; }
        
        SIBManager SIBManager { get; }
    }
}
