/*
 * Lists why a disconnect can be requested: by the user or engine, after loading steps, on service,
 * connection, authentication or reconnection failures, or after a server change.
 */
using Nornevik.IXRIRA.ProVpn.Engine;

namespace QUALAREN.StateMachine
{
    public enum DisconnectRequestReason
    {
        UserRequested,
        EngineRequested,
        LoadingCompleted,
        ServiceFailedToStart,
        ManagementInterfaceNotResponding,
        ConnectingFailed,
        ConnectingFailed_NoTapAdapters,
        AuthenticationFailed,
        ProxyAuthenticationFailed,
        CycleIPTimerTicked,
        Reconnection,
        ReconnectionFailed,
        OpenVpnError,
        ServerChanged,
        LoadBillingInfoFailed,
        LoadIPInfoFailed,
        LoadLoadBalancingCompleted,
        Disconnected
    }
}
