/*
 * Contract for the VPN client manager. It exposes the server and credentials managers, the state
 * machine and its transition notifier, and the original and new IP address, each with a change
 * event. It also gives the available and selected client names and a settable OpenVPN config
 * string. Connect, Reconnect and Disconnect drive connections, beside StartupLoad and the IP
 * change switches. Events report termination, duration updates, client selection and reconnect
 * waits.
 */
using System.Collections.ObjectModel;
using System;
using QUALAREN.StateMachine;

namespace QUALAREN
{
    public interface IVpnClientManager
    {
        # region Properties

        ServerManager ServerManager { get; }

        IStateTransitionNotifier StateTransitionNotifier { get; }

        CredentialsManager CredentialsManager { get; }

        IpAddressInfo IpAddressOriginal { get; }

        event EventHandler IpAddressOriginalChanged;

        IpAddressInfo IpAddressNew { get; }

        event EventHandler IpAddressNewChanged;

        ReadOnlyCollection<String> VpnClientNames { get; }

        String VpnClientSelected { get; set; }

        string OpenVpnClientConfigData { get; set; }

        IStateMachine StateMachine { get; }
        # endregion

        event EventHandler Terminated;

        event EventHandler<VPNConnectionDurationUpdatedEventArgs> VPNConnectionDurationUpdated;

        event EventHandler<VPNClientSelectedEventArgs> VpnClientSelectedChanged;

        event EventHandler<WaitingForReconnectNotificationEventArgs> WaitingForReconnectNotification;

        void Connect();

        void Reconnect();

        void Disconnect();

        void StartupLoad();

        void IPAddressChangeEnable();

        void IPAddressChangeDisable();
    }
}
