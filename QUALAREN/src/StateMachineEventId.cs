/*
 * Identifies the events fed to the client state machine: data loading, connection control, OpenVPN
 * and PPTP notices, speed tests, diagnostics, IP changes and termination. Values are implicit,
 * starting at zero with LoadIpInfoRequested, so inserting a member shifts every later number.
 */
namespace QUALAREN
{
    public enum StateMachineEventId
    {
        LoadIpInfoRequested,

        LoadIpInfoCompleted,

        LoadStaticDataCompleted,

        LoadLoadBalancingDataRequested,

        LoadLoadBalancingDataCompleted,

        LoadBillingInfoCompleted,

        ConnectRequested,

        ConnectingFailed,

        Connected,

        AuthenticationFailed,

        LoginFormClosing,

        DisconnectRequested,

        Disconnected,

        DisconnectingFailed,

        ReloadRequested,

        ServiceFailedToStart,

        OpenVPNServiceNotification,

        ManagementInterfaceNotResponding,

        OpenVPNConnectingCompleted,

        CancelRequested,

        CycleIPTimerTicked,

        ServerNotification,

        ServerChanged,

        InitialServerSelected,

        ProtocolChanged,

        ManagementSocketNotification,

        SpeedTestRequested,

        SpeedTestCompleted,

        DiagnosticsRequested,

        DiagnosticsCancelRequested,

        DiagnosticsCompleted,

        PPTPAuthenticationRequested,

        PPTPAuthenticationCompleted,

        AuthenticationCancelationRequested,

        PPTPAuthenticationCanceled,

        PPTPDialUpNotification,

        ScheduledIPAddressChangeEnabled,

        ScheduledIPAddressChangeTimeoutChanged,

        TerminateRequested,

        Terminated,

        /// <summary>
        /// Sits after Terminated, so it takes value 40 and PostAuthenticationFailed takes 41.
        /// Adding members only at the end leaves all existing numbers unchanged.
        /// </summary>
        IpInfoStaticDataLoadCompleted,

        PostAuthenticationFailed,

    }
}
