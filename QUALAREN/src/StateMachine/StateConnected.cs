/*
 * Handles the connected phase of the VPN connection state machine. On entry it disables SIB,
 * starts IP-info and billing loads, and starts a one-second timer. Each tick either counts down to
 * a scheduled IP change or reports elapsed connection time. Completion events from those loads,
 * server-selection changes and diagnostics requests arrive as HandleEvent overloads, and each
 * returns a Transition that keeps the state or moves to Disconnecting, Disconnected or Connecting.
 * Server-manager handlers and the timer feed work back by enqueuing events rather than
 * transitioning directly, and OnExit stops the timer and detaches those handlers.
 */
using GARVELIN;
using QUALAREN.Properties;
using ELDERIA;
using System;
using System.Timers;
using Nornevik.OSX.Util.Networking;

namespace QUALAREN.StateMachine
{
    internal class StateConnected : State
    {
        /// <summary>
        /// Ticks every 1000 ms once OnEntry enables it; disabled by OnExit or when the scheduled IP
        /// change fires.
        /// </summary>
        readonly Timer timerVPNConnectionDuration;
        /// <summary>
        /// Seeded from the IP-cycle setting at construction; in this class it can later only be
        /// cleared, so re-enabling the setting mid-session does not restore it.
        /// </summary>
        bool applyScheduledIPAddressChangeInCurrentSession;
        /// <summary>
        /// Set in OnEntry, after the awaited SIB call and the load requests, so elapsed time is
        /// measured from that point.
        /// </summary>
        DateTime timeConnected;
        /// <summary>
        /// In seconds, because the tick handler converts it with TimeSpan.FromSeconds; read once
        /// per entry, so later setting changes do not alter it for this session.
        /// </summary>
        int scheduledIPAddressChangeTimeout;
        /// <summary>
        /// Volatile because OnExit may set it while OnEntry is suspended at its await, and OnEntry
        /// checks it afterwards.
        /// </summary>
        volatile bool exited;

        public StateConnected(IManagerProvider managerProvider)
            : base(StateMachineStateId.Connected, managerProvider)
        {
            Logger.WriteLine(DebugSink.Debug, @"
*
*
* Entering CONNECTED state 
*
*
");
            // The flag is fixed at construction, so toggling the setting on while connected does
            // not start a countdown here.
            this.applyScheduledIPAddressChangeInCurrentSession = Settings.Default.IsIpCycleEnabled;
            // The timer only gets its handler here; it does not run until OnEntry enables it.
            this.timerVPNConnectionDuration = new Timer(1000);
            this.timerVPNConnectionDuration.Elapsed += this.TimerVPNConnectionDuration_Elapsed;
        }

        /// <summary>
        /// Async void, so the state machine does not wait for it: OnExit can run during the await,
        /// hence the exited checks.
        /// </summary>
        public override async void OnEntry()
        {
            await ManagerProvider.SIBManager.SibDisableAsync(false);
            if (this.exited)
            {
                return;
            }
            NetHelper.ListNetworkInterfaces();

            // Resets the retry counter that the LoadIpInfoCompletedEvent handler increments up to
            // 5 before LoadIpInfo starts a fresh round.
            ManagerProvider.VpnClientManager.ipInfoRetries = 0;
            ManagerProvider.VpnClientManager.DataLoader.LoadIpInfo();

            ManagerProvider.ProfileManager.BillingInfoLoad();
            this.scheduledIPAddressChangeTimeout = Settings.Default.IpCycle;
            // Clears the reconnect counter kept by StateDisconnectedWaiting, since a connection
            // was reached.
            StateDisconnectedWaiting.reconnectCount = 0;
            this.timeConnected = DateTime.Now;
            // Checked again before starting the timer and subscribing; if OnExit already ran,
            // doing these would leave a running timer and attached handlers that nothing removes.
            if (this.exited)
            {
                return;
            }
            this.timerVPNConnectionDuration.Enabled = true;
            this.EventsSubscribe();
        }

        void TimerVPNConnectionDuration_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: timeout 3600, connected for 3599.4 s gives remaining 0.6 s, which is
            // reported; the next tick gives a negative remaining and fires the cycle.
            TimeSpan connectedDuration = DateTime.Now.Subtract(this.timeConnected);

            if (this.applyScheduledIPAddressChangeInCurrentSession)
            {
                TimeSpan remaining = TimeSpan.FromSeconds(this.scheduledIPAddressChangeTimeout) - connectedDuration;

                if (remaining <= TimeSpan.Zero)
                {
                    // Disabled before enqueuing so later ticks do not enqueue repeated
                    // CycleIPTimerTickedEvent instances.
                    timerVPNConnectionDuration.Enabled = false;
                    this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new CycleIPTimerTickedEvent()));
                }
                else
                {
                    // The countdown value goes with true; otherwise the elapsed duration goes with
                    // false.
                    this.ManagerProvider.VpnClientManager.OnVPNConnectionDurationTimerTick(remaining, true);
                }
            }
            else
            {
                this.ManagerProvider.VpnClientManager.OnVPNConnectionDurationTimerTick(connectedDuration, false);
            }
        }

        public override void OnExit()
        {
            Logger.WriteLine(DebugSink.Debug, @"
*
*
* Leaving CONNECTED state 
*
*
");
            // Set first so a still-suspended OnEntry stops before re-enabling the timer or
            // subscribing.
            this.exited = true;
            this.timerVPNConnectionDuration.Enabled = false;
            this.EventsUnsubscribe();
        }

        public override Transition HandleEvent(CycleIPTimerTickedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(CycleIPTimerTickedEvent)");
            // Reconnect is requested (true), so cycling the IP disconnects and then connects
            // again.
            return new TransitionToStateDisconnecting(DisconnectRequestReason.CycleIPTimerTicked, true);
        }

        public override Transition HandleEvent(DisconnectRequestedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(DisconnectRequestedEvent)");
            return new TransitionToStateDisconnecting(e.Reason, e.AutoReconnect);
        }

        /// <summary>
        /// Compares the newly loaded public IP with the one recorded before connecting to confirm
        /// traffic now leaves through the VPN.
        /// </summary>
        public override Transition HandleEvent(LoadIpInfoCompletedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(LoadIpInfoCompletedEvent)");

            if (
                e.Success
            )
            {
                var ipInfo = e.IPInfo;

                if (ipInfo.IP == ManagerProvider.VpnClientManager.originalIP)
                {
                    // Example: retries 0..4 each schedule another load via the retry timer, so up
                    // to five retries happen; the sixth result that still matches the original IP
                    // falls to the else branch.
                    if (ManagerProvider.VpnClientManager.ipInfoRetries < 5)
                    {
                        ManagerProvider.VpnClientManager.ipInfoRetries++;
                        ServiceLocator.ClientLogger.WriteLine($"LoadIPInfo: IP has not changed from the original address ({ ManagerProvider.VpnClientManager.originalIP })! Retrying... Attempt { ManagerProvider.VpnClientManager.ipInfoRetries } of 5");
                        ManagerProvider.VpnClientManager.IpInfoRetryTimer.Enabled = true;
                    }
                    else
                    {
                        // Proceeding means disconnecting: always when the warning setting is off,
                        // otherwise only if the user answers OK.
                        var proceed = false;

                        if (Settings.Default.ShowWarningIPNotChanged)
                        {
                            ManagerProvider.VpnClientGui.FrontEvent();

                            var dialogResult = ManagerProvider.VpnClientGui.AskUserDisconnect();

                            if (dialogResult == DialogResult.OK)
                            {
                                proceed = true;
                            }
                        }
                        else
                        {
                            proceed = true;
                        }

                        if (proceed)
                        {
                            ManagerProvider.VpnClientGui.ShowBalloon("IP has not changed from the original address! Disconnecting to protect your identity...", true);
                            // AutoReconnect is false here, unlike the other disconnect
                            // transitions, so the client stays disconnected.
                            return new TransitionToStateDisconnecting(DisconnectRequestReason.EngineRequested, false);
                        }
                    }
                }
                else
                {
                    // Reached only when the IP differs from the original, meaning the tunnel
                    // changed the public address.
                    Logger.WriteLine(DebugSink.Progress, "Previous IP address: " + ManagerProvider.VpnClientManager.originalIP + "; New IP address: " + ipInfo.IP);

                    if (Settings.Default.IsSIBEnabled)
                    {
                        ServiceLocator.ClientLogger.WriteLine("Secure IP Bind enabled");
                    }
                    else
                    {
                        ServiceLocator.ClientLogger.WriteLine("Secure IP Bind not enabled");
                    }

                    ManagerProvider.VpnClientGui.SetNewIPCountry(ipInfo.IP, ipInfo.country_name, ipInfo.country_code, ManagerProvider.ServerManager.ConnectedServer.Title, ManagerProvider.ServerManager.ConnectedServer.FlagIconCode);
                    ManagerProvider.VpnClientManager.IpAddressNew = new IpAddressInfo(ipInfo.IP, Server.NewIspLocationNameGet(ManagerProvider.ServerManager.ConnectedServer.Title), ipInfo.country_code);
                }

                // Runs whenever the load succeeded and no disconnect was returned, including when
                // the IP is unchanged and a retry is pending or the user declined.
                ManagerProvider.VpnClientManager.GeoLocationSet(ipInfo);

                // Started only once; later IP-info completions leave a running refresh timer
                // alone.
                if (!ManagerProvider.VpnClientManager.StaticDataRefreshTimer.Enabled)
                {
                    ManagerProvider.VpnClientManager.StaticDataRefreshTimer.Enabled = true;
                }
            }
            else
            {
                // On a failed IP-info load, proceed becomes true only when ShowWarningNoConnection
                // is set, whatever the dialog returns; with the setting off the state is kept.
                var proceed = false;

                if (Settings.Default.ShowWarningNoConnection)
                {
                    var dialogResult = ManagerProvider.VpnClientGui.AskUserDisconnectReconnect();

                    if (dialogResult == DialogResult.OK)
                    {
                        proceed = true;
                    }
                    else
                    {
                        proceed = true;
                    }
                }

                if (proceed)
                {
                    ServiceLocator.ClientLogger.WriteLine("Disconnecting and reconnecting to repair limited or broken VPN connection...");
                    this.ManagerProvider.VpnClientGui.ShowBalloon("Disconnecting and reconnecting to repair limited or broken VPN connection...", true);
                    return new TransitionToStateDisconnecting(DisconnectRequestReason.Reconnection, true);
                }
            }

            // Reached for every path that did not return a disconnect transition.
            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(ServerChangedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(ServerChangedEvent)");
            return new TransitionToStateDisconnecting(DisconnectRequestReason.ServerChanged, true);
        }

        public override Transition HandleEvent(DisconnectedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(DisconnectedEvent)");
            // The tunnel dropped without a request, so this goes straight to Disconnected with a
            // reconnection reason instead of through Disconnecting.
            return new TransitionToStateDisconnected(DisconnectRequestReason.Reconnection, true);
        }

        public override Transition HandleEvent(DiagnosticsRequestedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(DiagnosticsRequestedEvent)");
            // The scheduled IP change is cancelled before diagnostics start.
            ManagerProvider.VpnClientManager.CancelScheduledIPAddressChange();
            ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsRun();
            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(DiagnosticsCompletedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(DiagnosticsCompletedEvent)");
            ManagerProvider.VpnClientManager.OnDiagnosticsCompleted(e.DiagnosticsCompletionStatus);
            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(DiagnosticsCancelRequestedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(DiagnosticsCancelRequestedEvent)");
            ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsCancel();
            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(ServerNotificationEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(ServerNotificationEvent)");

            VPNClientMessage message = e.Message;

            switch (message)
            {
                // Only a restart notification leaves this state, moving back to Connecting; every
                // other message keeps the current state.
                case VPNClientMessage.ConnectionReset_Restarting:
                    return new TransitionToStateConnecting(ConnectingReason.Engine_OpenVPN_Restart);
            }

            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(LoadStaticDataCompletedEvent e)
        {
            if (e.Success)
            {
                // The client timestamp is Unix seconds, converted only for logging.
                Logger.WriteLine(DebugSink.Debug, "Data load timestamp: Server: " + ManagerProvider.VpnClientManager.StaticData.timestamp + "; Client: " + DateTimeHelper.DateTimeFromUnixTimestampSeconds(ManagerProvider.VpnClientManager.StaticData.timestampClient));

                // Missing update info is logged and skipped; the config, plans, groups, servers
                // and load-balancing steps still run.
                if (ManagerProvider.VpnClientManager.StaticData.UpdateInfo == null)
                {
                    Logger.WriteLine(DebugSink.Debug, "WARNING: staticData.version == null");
                }
                else
                {
                    this.ManagerProvider.VpnClientManager.OnDataLoaded_Version(ManagerProvider.VpnClientManager.StaticData.UpdateInfo);
                }

                this.ManagerProvider.VpnClientManager.OnDataLoaded_ConfigFile(ManagerProvider.VpnClientManager.StaticData.config);

                StaticData staticData = this.ManagerProvider.VpnClientManager.StaticData;

                // plans[0] is indexed directly, so at least one plan is expected; the second and
                // third are read with string.Empty as the fallback.
                ManagerProvider.ProfileManager.BillingPlanInfo = new BillingPlanInfo(
                    staticData.plans[0], staticData.plans.ElementAtOrDefault(1, string.Empty), staticData.plans.ElementAtOrDefault(2, string.Empty)
                );
                
                // Groups are applied before servers, and load balancing last.
                this.ManagerProvider.VpnClientManager.OnDataLoaded_Groups();

                this.ManagerProvider.VpnClientManager.OnDataLoaded_Servers();

                this.ManagerProvider.VpnClientManager.OnDataLoaded_LoadBalancing();
            }
            else
            {
                ServiceLocator.ClientLogger.WriteLine("Failed to load static data");
            }

            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(ScheduledIPAddressChangeEnabledEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(ScheduledIPAddressChangeEnabledEvent)");

            // Enabling never starts a countdown in this session; it only tells the user it applies
            // on the next connection, and only when the current session is not already counting
            // down.
            if (e.Enabled)
            {
                if (!this.applyScheduledIPAddressChangeInCurrentSession)
                {
                    ManagerProvider.VpnClientGui.ShowMessageBox("Scheduled IP Address change will be applied upon the next connection", ServiceLocator.ApplicationInfo.ProductName, GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Information);
                }
            }
            else
            {
                // Disabling stops the countdown immediately: the next tick reports elapsed time
                // and never enqueues a cycle.
                this.applyScheduledIPAddressChangeInCurrentSession = false;
            }

            return new TransitionToSameState(this.Id);
        }

        public override Transition HandleEvent(ScheduledIPAddressChangeTimeoutChangedEvent e)
        {
            Logger.WriteLine(DebugSink.Debug, "StateConnected.HandleEvent(ScheduledIPAddressChangeTimeoutChangedEvent)");
            // The new timeout is not copied into scheduledIPAddressChangeTimeout, so the running
            // countdown is unchanged; only a warning is shown.
            this.ManagerProvider.VpnClientGui.ShowScheduledIPAddressChangeWarning(true);
            return new TransitionToSameState(this.Id);
        }

        /// <summary>
        /// Paired with EventsUnsubscribe in OnExit; the same method group references are used so
        /// removal detaches these exact handlers.
        /// </summary>
        void EventsSubscribe()
        {
            ServerManager serverManager = this.ManagerProvider.ServerManager;
            serverManager.ServerProviderSelectedChanged += this.ServerManager_ServerProviderSelectedChanged;
            serverManager.ServerSelectionModeChanged += this.ServerManager_ServerSelectionModeChanged;
        }

        void EventsUnsubscribe()
        {
            ServerManager serverManager = this.ManagerProvider.ServerManager;
            serverManager.ServerProviderSelectedChanged -= this.ServerManager_ServerProviderSelectedChanged;
            serverManager.ServerSelectionModeChanged -= this.ServerManager_ServerSelectionModeChanged;
        }

        void ServerManager_ServerProviderSelectedChanged(object sender, ServerProviderSelectedChangedEventArgs e)
        {
            try
            {
                // Re-selecting the same provider is ignored; a different one enqueues
                // ServerChangedEvent, which leads to a disconnect with reconnect.
                if (!e.IsSameServerProvider)
                {
                    this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(
                        new ServerChangedEvent()
                    ));
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerManager_ServerSelectionModeChanged(object sender, EventArgs e)
        {
            try
            {
                // Any selection-mode change triggers a reconnect, with no same-value check as in
                // the provider handler.
                this.OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(
                    new ServerChangedEvent()
                ));
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
    }
}
