/*
 * Starts a VPN connection on entry and turns every outcome into the next state transition. OnEntry
 * picks the server from NextServer, starts the connection task and listens for ConnectionFailed.
 * Start-task exceptions, proxy failures and delayed billing-info callbacks do not return
 * transitions directly. They queue events that come back through HandleEvent:
 * ConnectingFailedEvent, PPTPDialUpNotificationEvent, DisconnectRequestedEvent or
 * PostAuthenticationFailedEvent. Success arrives as ConnectedEvent or as a successful
 * OpenVPNConnectingCompletedEvent, and either one moves to Connected.
 */
using QUALAREN.Properties;
using GARVELIN;
using ELDERIA;
using System;
using System.Threading.Tasks;

namespace QUALAREN.StateMachine
{
    /// <summary>
    /// State entered while a connection is being set up. It starts the connection, maps failures
    /// from OpenVPN, PPTP, proxy and authentication to the next transition, and moves to Connected
    /// on success.
    /// </summary>
    internal class StateConnecting : State
    {
        /// <summary>
        /// Set once in the constructor and read only in OnEntry, where it decides whether a
        /// connection is started.
        /// </summary>
        readonly ConnectingReason connectingReason;
        /// <summary>
        /// Counts OpenVPN errors in random mode; a new instance starts from zero.
        /// </summary>
        private int _attemptCount;

        /// <summary>
        /// Stores the reason only; no connection work happens until OnEntry runs.
        /// </summary>
        public StateConnecting(IManagerProvider managerProvider, ConnectingReason connectingReason)
            : base(StateMachineStateId.Connecting, managerProvider)
        {
            this.connectingReason = connectingReason;
        }

        public override void OnEntry()
        {
            Logger.WriteLine(DebugSink.Debug, @"
*
*
* Entering CONNECTING state 
*
*
");
            // On an OpenVPN restart the tunnel process is already running, so nothing is started
            // and no ConnectionFailed handler is added.
            if (this.connectingReason != ConnectingReason.Engine_OpenVPN_Restart)
            {
                Server server = ManagerProvider.VpnClientManager.NextServer.ConnectionInfoGet();
                // The task is not awaited, so OnEntry returns while the connection is still
                // starting; its outcome arrives later as queued events.
                Task connectionStartTask = this.ManagerProvider.VpnClientManager.StartConnection(server);
                // Faults in the start task reach ConnectionStartExceptionHandler, which turns them
                // into queued events instead of throwing.
                TaskHelper.ContinueWith(connectionStartTask, this.ConnectionStartCompleted, this.ConnectionStartExceptionHandler);

                // The handler stays attached until OnExit, so proxy failures can queue disconnects
                // at any point while this state is active.
                this.EventsSubscribe();
            }
        }

        public override void OnExit()
        {
            Logger.WriteLine(DebugSink.Debug, @"
*
*
* Leaving CONNECTING state 
*
*
");
            // Runs even after a restart entry that never subscribed; removing a handler that was
            // never added does nothing.
            this.EventsUnsubscribe();
        }

        /// <summary>
        /// Subscribe and unsubscribe must name the same instance method so that the removal
        /// matches; otherwise a left state would keep queuing DisconnectRequestedEvents.
        /// </summary>
        void EventsSubscribe()
        {
            VpnClientManager vpnClientManager = this.ManagerProvider.VpnClientManager;
            vpnClientManager.ConnectionFailed += this.VpnClientManager_ConnectionFailed;
        }

        void EventsUnsubscribe()
        {
            VpnClientManager vpnClientManager = this.ManagerProvider.VpnClientManager;
            vpnClientManager.ConnectionFailed -= this.VpnClientManager_ConnectionFailed;
        }

        /// <summary>
        /// Passes the reason and auto-reconnect flag through unchanged; proxy failures queued by
        /// VpnClientManager_ConnectionFailed end up here with AutoReconnect false.
        /// </summary>
        public override Transition HandleEvent(DisconnectRequestedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(DisconnectRequestedEvent)");
            return new TransitionToStateDisconnecting(e.Reason, e.AutoReconnect);
        }

        /// <summary>
        /// A cancel is handled as a user-requested disconnect that never reconnects on its own.
        /// </summary>
        public override Transition HandleEvent(CancelRequestedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(CancelRequestedEvent)");
            return new TransitionToStateDisconnecting(DisconnectRequestReason.UserRequested, false);
        }

        /// <summary>
        /// Only the five messages in the switch move the state; any other message returns
        /// TransitionToSameState.
        /// </summary>
        public override Transition HandleEvent(ServerNotificationEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(ServerNotificationEvent)");

            VPNClientMessage message = e.Message;

            switch (message)
            {
                case VPNClientMessage.ServerFull:
                    // A full server is retried automatically only in random mode with IP change
                    // enabled. Otherwise the user is told and auto-reconnect is off.
                    bool proceed = this.ManagerProvider.VpnClientManager.ServerManager.IsRandomMode
                            && this.ManagerProvider.VpnClientManager.IPAddressChangeEnabled();

                    if (!proceed)
                    {
                        this.ManagerProvider.VpnClientGui.FrontEvent();

                        this.ManagerProvider.VpnClientGui.ShowMessageBox(
                            "The server " + this.ManagerProvider.VpnClientManager.ServerManager.ConnectedServer.Title + " currently has no available IP addresses. Please try another server.",
                            "Error", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error
                        );
                    }

                    // The same flag becomes AutoReconnect. Random mode with IP change gives
                    // (ConnectingFailed, true) and no box; a fixed server gives (ConnectingFailed,
                    // false) after the box.
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, proceed);

                // Unlike the inactivity timeout, this case brings the window forward and shows a
                // balloon before the auto-reconnecting disconnect.
                case VPNClientMessage.ExitedWithMessage:
                    this.ManagerProvider.VpnClientGui.FrontEvent();
                    this.ManagerProvider.VpnClientGui.ShowBalloon("OpenVPN connection failed", true);
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, true);

                case VPNClientMessage.ExitedInactivityTimeout:
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, true);

                // Uses its own disconnect reason and turns auto-reconnect off; no message is shown
                // from here.
                case VPNClientMessage.NoTapAdapters:
                    this.ManagerProvider.VpnClientGui.FrontEvent();
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed_NoTapAdapters, false);

                // Handled like an inactivity timeout: a silent disconnect with auto-reconnect.
                case VPNClientMessage.InitializationSequenceCompletedWithErrors:
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, true);
            }

            return new TransitionToSameState(this.Id);
        }

        /// <summary>
        /// Moving to Connected lets StateConnected.OnEntry start the IP lookup and the duration
        /// timer.
        /// </summary>
        public override Transition HandleEvent(ConnectedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(ConnectedEvent)");
            return new TransitionToStateConnected();
        }

        /// <summary>
        /// The state stays Connecting here. The billing reload calls BillingInfoLoadCompleted,
        /// which queues PostAuthenticationFailedEvent, and that event causes the actual disconnect.
        /// </summary>
        public override Transition HandleEvent(AuthenticationFailedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(AuthenticationFailedEvent)");
            this.ManagerProvider.VpnClientGui.FrontEvent();
            // The view shows the disconnected state while the state machine is still in
            // Connecting.
            this.ManagerProvider.VpnClientGui.FreezeViewDisconnected();

            ManagerProvider.ProfileManager.ProfileInfoReset();
            ManagerProvider.ProfileManager.BillingInfoLoad(this.BillingInfoLoadCompleted);
            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(ConnectingFailedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(ConnectingFailedEvent)");
            // OpenVPN errors below the attempt limit, or outside random mode, return null here.
            Transition transitionNext = null;
            ConnectingFailedReason connectingFailedReason = e.ConnectingFailedReason;
            switch (connectingFailedReason)
            {
                // Goes straight to Disconnected, skipping Disconnecting, with no auto-reconnect.
                case ConnectingFailedReason.NotAuthenticated:
                    transitionNext = new TransitionToStateDisconnected(DisconnectRequestReason.ConnectingFailed, false);
                    break;
                case ConnectingFailedReason.OpenVpnError:
                    // Outside random mode nothing is counted, so every OpenVPN error there returns
                    // null.
                    if (this.ManagerProvider.VpnClientManager.ServerManager.IsRandomMode)
                    {
                        this._attemptCount++;
                        // Example: with a limit of 3, the first two errors return null and the
                        // third disconnects with auto-reconnect.
                        if (this._attemptCount >= Settings.Default.OpenVpnReconnectAttemptCount)
                        {
                            transitionNext = new TransitionToStateDisconnecting(DisconnectRequestReason.OpenVpnError, true);
                        }
                    }
                    break;
                case ConnectingFailedReason.Unknown:
                    // ConnectionStartExceptionHandler queues ConnectingFailedReason.Unknown
                    // for any other start failure.
                    transitionNext = new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, false);
                    break;
                default:
                    // Any reason not listed above throws instead of choosing a transition.
                    throw new EnumerationValueNotValidException("ConnectingFailedReason");
            }

            return transitionNext;
        }

        public override Transition HandleEvent(PPTPDialUpNotificationEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(PPTPDialUpNotification = {0})", e.PPTPDialUpNotification);
            switch (e.PPTPDialUpNotification)
            {
                case PPTPDialUpNotification.HMAVPNConnectionNotFound:
                    {
                        this.ManagerProvider.VpnClientGui.ShowThrobber(false);
                        string message = "Failed to establish PPTP Connection. " + e.MessageText;
                        ServiceLocator.ClientLogger.WriteLine(message);
                        this.ManagerProvider.VpnClientGui.ShowMessageBox(message, "IXRIRA! Pro VPN", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
                        return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, false);
                    }
                // Reached through ConnectionStartExceptionHandler, which queues this notification
                // for a RASComponentsInitializationException thrown by the start task.
                case PPTPDialUpNotification.RASComponentsInitializationFailed:
                    {
                        this.ManagerProvider.VpnClientGui.ShowThrobber(false);
                        string us = "Failed to establish PPTP Connection. " + e.MessageText;
                        ServiceLocator.ClientLogger.WriteLine(us);
                        this.ManagerProvider.VpnClientGui.ShowMessageBox(us, "IXRIRA! Pro VPN", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
                        return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, false);
                    }
                // Unlike the two cases above, this one shows no message box and does not leave the
                // state directly.
                case PPTPDialUpNotification.DialingFailed:
                    {
                        this.ManagerProvider.VpnClientGui.ShowThrobber(false);
                        string message;
                        message = "Failed to establish PPTP Connection. " + e.MessageText;
                        ServiceLocator.ClientLogger.WriteLine(message);
                        // The transition is decided later in PptpDialingFailed, after billing info
                        // has loaded.
                        ManagerProvider.ProfileManager.BillingInfoLoad(this.PptpDialingFailed);
                        return new TransitionToSameState(this.Id);
                    }
            }
            // Any PPTP notification not listed above throws.
            throw new EnumerationValueNotValidException("PPTPDialUpNotification");
        }

        /// <summary>
        /// Goes straight to Disconnected without auto-reconnect, skipping Disconnecting.
        /// </summary>
        public override Transition HandleEvent(ServiceFailedToStartEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(ServiceFailedToStartEvent)");
            this.ManagerProvider.VpnClientGui.FrontEvent();
            return new TransitionToStateDisconnected(DisconnectRequestReason.ServiceFailedToStart, false);
        }

        /// <summary>
        /// Ends in Disconnecting with no auto-reconnect; only the window is brought forward.
        /// </summary>
        public override Transition HandleEvent(ManagementInterfaceNotRespondingEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnecting.HandleEvent(ManagementInterfaceNotRespondingEvent)");
            this.ManagerProvider.VpnClientGui.FrontEvent();
            return new TransitionToStateDisconnecting(DisconnectRequestReason.ManagementInterfaceNotResponding, false);
        }

        /// <summary>
        /// A static data reload finishing during Connecting is ignored; StateConnected handles it.
        /// </summary>
        public override Transition HandleEvent(LoadStaticDataCompletedEvent e)
        {
            return new TransitionToSameState(this.Id);
        }

        /// <summary>
        /// A success here has the same effect as ConnectedEvent. A failure disconnects with
        /// auto-reconnect.
        /// </summary>
        public override Transition HandleEvent(OpenVPNConnectingCompletedEvent e)
        {
            if (e.Success)
            {
                return new TransitionToStateConnected();
            }
            else
            {
                return new TransitionToStateDisconnecting(DisconnectRequestReason.ConnectingFailed, true);
            }
        }

        public override Transition HandleEvent(PostAuthenticationFailedEvent e)
        {
            // The reason and flag come from the callbacks. BillingInfoLoadCompleted sends
            // AuthenticationFailed, and PptpDialingFailed sends ConnectingFailed.
            return new TransitionToStateDisconnecting(e.DisconnectRequestReason, e.AutoReconnect);
        }

        /// <summary>
        /// Raised by VpnClientManager, so exceptions are caught here rather than passed back to it.
        /// </summary>
        void VpnClientManager_ConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            try
            {
                // Any other ConnectionFailedReason is ignored, and the state keeps waiting.
                switch (e.ConnectionFailedReason)
                {
                    case ConnectionFailedReason.ProxyAuthenticationFailed:
                        // For authentication failure the message is shown before the disconnect is
                        // queued; the two timeout cases queue first.
                        ServiceLocator.MessageService.MessageShow("The proxy server has rejected your authentication credentials. Please check the Username and Password you specified in the Proxy Settings view and try again.", "Proxy authentication failed", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
                        this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(
                            new DisconnectRequestedEvent(DisconnectRequestReason.ProxyAuthenticationFailed, false)
                        ));
                        break;
                    case ConnectionFailedReason.ProxyConnectionTimeout:
                        this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(
                            new DisconnectRequestedEvent(DisconnectRequestReason.ConnectingFailed, false)
                        ));
                        ServiceLocator.MessageService.MessageShow("Unable to contact proxy server at that location. Please check the proxy server hostname/IP and port are correct.", "Proxy connection error", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
                        break;
                    case ConnectionFailedReason.ProxyNetworkUnreachable:
                        this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(
                            new DisconnectRequestedEvent(DisconnectRequestReason.ConnectingFailed, false)
                        ));
                        ServiceLocator.MessageService.MessageShow("Unable to establish a connection to the proxy server. Please check your connection to the internet.", "Proxy connection error", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the message boxes or from queuing are reported here and do not
                // reach VpnClientManager.
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Does nothing; a start task that completes normally changes no state by itself.
        /// </summary>
        void ConnectionStartCompleted()
        {
        }

        /// <summary>
        /// Turns start-task faults into queued events instead of transitions. Example: a
        /// NotAuthenticatedException becomes ConnectingFailedEvent(NotAuthenticated), which
        /// HandleEvent maps to Disconnected without auto-reconnect.
        /// </summary>
        bool ConnectionStartExceptionHandler(Exception ex)
        {
            if (ex is NotAuthenticatedException)
            {
                NotAuthenticatedException notAuthenticatedException = (NotAuthenticatedException)ex;
                Logger.WriteLine(DebugSink.Debug, "NotAuthenticatedException caught: {0}. User: {1}", notAuthenticatedException.Message, notAuthenticatedException.UserName);
                this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectingFailedEvent(ConnectingFailedReason.NotAuthenticated, ex.Message)));
            }
            else if (ex is RASComponentsInitializationException)
            {
                Logger.WriteLine(DebugSink.Debug, "RASComponentsInitializationException caught: {0}", ex.Message);
                this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new PPTPDialUpNotificationEvent(PPTPDialUpNotification.RASComponentsInitializationFailed, ex.Message)));
            }
            else
            {
                // Unrecognised exceptions are reported and also queued as Unknown, which ends in
                // Disconnecting without auto-reconnect.
                ServiceLocator.ExceptionManager.Handle(ex);
                this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectingFailedEvent(ConnectingFailedReason.Unknown, String.Empty)));
            }
            // Always returns true, whatever type the exception is.
            return true;
        }

        /// <summary>
        /// Runs after the billing reload started by HandleEvent(AuthenticationFailedEvent).
        /// </summary>
        void BillingInfoLoadCompleted()
        {
            bool active = false;
            ProfileManager profileManager = ManagerProvider.ProfileManager;

            if (profileManager.HasActiveProfile)
            {
                // The timed box reconnects unless the user closes it; without an active profile
                // there is no reconnect.
                MessageBoxExResult messageBoxResult = ServiceLocator.MessageService.MessageWithTimerShow(Resources.ServerConnectivityProblem, Resources.ServerConnectFail);
                // Example: the box times out, so active is true and the disconnect
                // auto-reconnects; the user closes it, so active is false and no reconnect
                // follows.
                active = !messageBoxResult.ClosedByUser;
            }

            this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new PostAuthenticationFailedEvent(active, DisconnectRequestReason.AuthenticationFailed)));
        }

        private void PptpDialingFailed()
        {
            ProfileManager profileManager = ManagerProvider.ProfileManager;

            // Reconnects only with an active profile; without one, billing info is reset first.
            var reconnect = profileManager.HasActiveProfile;
            if (!reconnect)
            {
                profileManager.BillingInfoReset();
            }

            // Queued rather than returned, because this callback runs outside HandleEvent; the
            // transition is made in HandleEvent(PostAuthenticationFailedEvent).
            this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new PostAuthenticationFailedEvent(reconnect, DisconnectRequestReason.ConnectingFailed)));
        }
    }
}
