/*
 * Manages the idle, not-connected state of the connection state machine. On entry, the disconnect
 * reason decides what happens: show a dialog, offer the PPTP fallback, install an adapter, or
 * enqueue a ConnectRequestedEvent. Connect requests, whether from the engine or the user, go
 * through HandleEvent(ConnectRequestedEvent). It validates credentials and proxy settings, may
 * divert to Loading for fresh load-balancing data, then picks the next server and moves to
 * Connecting or Authentication. Static-data, speed-test and diagnostics events are also handled
 * here, mostly by calling managers and staying in the same state. The reconnect counter that this
 * state reads and resets is a static field of StateDisconnectedWaiting.
 */
using System.Linq;
using QUALAREN.Diagnostics;
using QUALAREN.Managers;
using QUALAREN.Properties;
using GARVELIN;
using ELDERIA;

namespace QUALAREN.StateMachine
{
  internal class StateDisconnected : State
  {
    /// <summary>
    /// Why the machine entered this state; OnEntry branches on it, and it is only assigned in the
    /// constructor.
    /// </summary>
    private DisconnectRequestReason disconnectReason;
    /// <summary>
    /// Only read by the AuthenticationFailed branch of OnEntry, where it must be true for an
    /// automatic retry.
    /// </summary>
    private bool autoReconnect;

    /// <summary>
    /// autoReconnect defaults to false, so callers that omit it never get the AuthenticationFailed
    /// retry.
    /// </summary>
    public StateDisconnected(IManagerProvider managerProvider, DisconnectRequestReason disconnectReason, bool autoReconnect = false) 
      : base(StateMachineStateId.Disconnected, managerProvider)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Entering DISCONNECTED state \n*\n*\ndisconnectReason = {0}, autoReconnect = {1}", disconnectReason.ToString(), autoReconnect.ToString());

      this.disconnectReason = disconnectReason;
      this.autoReconnect = autoReconnect;
    }

    /// <summary>
    /// Called when state is entered.
    /// </summary>
    public override void OnEntry()
    {
      // OnEntry returns nothing, so a reconnect is requested by enqueueing a ConnectRequestedEvent
      // rather than by returning a transition. Reasons without a case here do nothing.
      switch (disconnectReason)
      {
        case DisconnectRequestReason.LoadingCompleted:
          {
            // Auto-connect needs both the saved setting and an active profile; otherwise nothing
            // is queued and the state stays idle.
            if (Settings.Default.IsAutoConnect && 
                ManagerProvider.ProfileManager.HasActiveProfile)
            {
              OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
            }              
          }
          break;
        case DisconnectRequestReason.ServiceFailedToStart:
          {
            ManagerProvider.VpnClientGui.FrontEvent();
            DialogResult dialogResult =
              ManagerProvider.VpnClientGui.ShowMessageBox("Failed to start OpenVPN service. Would you like to use PPTP protocol instead?",
                "OpenVPN", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (dialogResult == DialogResult.Yes)
            {
              // Accepting switches the selected client and saves settings before queueing the
              // retry, so the new connect request runs with the new client selection.
              ManagerProvider.VpnClientManager.VpnClientSelected = Constants.VpnClientNames.Pptp;
              Settings.Default.Save();

              OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
            }
            else // (dialogResult == DialogResult.No)
            {
              // Declining only shows an error dialog; no retry is queued and the state stays idle.
              ManagerProvider.VpnClientGui.ShowMessageBox("OpenVPN Service failed to start. Please contact support or try PPTP protocol instead.",
                "OpenVPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
          break;
        case DisconnectRequestReason.ManagementInterfaceNotResponding:
          {
            // When this check passes, the engine retries silently without asking the user;
            // otherwise the user is offered the same PPTP fallback as above.
            if (ManagerProvider.VpnClientManager.IsRandomServerAndIPAddressChange())
            {
              OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
            }
            else
            {
              DialogResult dialogResult =
              ManagerProvider.VpnClientGui.ShowMessageBox("OpenVPN Management Interface is not responding. You can try to restart IXRIRA, or use PPTP protocol.\r\n\r\nWould you like to use PPTP protocol instead?", 
                  "OpenVPN", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

              if (dialogResult == DialogResult.Yes)
              {
                ManagerProvider.VpnClientManager.VpnClientSelected = Constants.VpnClientNames.Pptp;
                Settings.Default.Save();

                OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
              }
              else // (dialogResult == DialogResult.No)
              {
                ManagerProvider.VpnClientGui.ShowMessageBox(
                  "OpenVPN Management Interface is not responding. Please contact support or try PPTP protocol instead:\r\n\r\n",
                  "OpenVPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
            }
          }
          break;
        case DisconnectRequestReason.AuthenticationFailed:
          // Retries only when IP address changing is enabled and autoReconnect was passed as true,
          // for example by StateDisconnecting after a DisconnectedEvent while _autoReconnect was
          // set.
          if (ManagerProvider.VpnClientManager.IPAddressChangeEnabled() && autoReconnect)
          {
            OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
          }
          break;
        // IP-info and billing-info load failures take no action and leave the state idle.
        case DisconnectRequestReason.LoadIPInfoFailed:
          break;
        case DisconnectRequestReason.LoadBillingInfoFailed:
          break;
        case DisconnectRequestReason.CycleIPTimerTicked:
          // Engine-sourced, so HandleEvent skips both the load-balancing age check and the
          // random-server warning for this request.
          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine, "Changing IP Address...")));
          break;
        case DisconnectRequestReason.OpenVpnError:
          {
            // Reports the configured attempt count; for example, a setting of 3 gives "Open VPN
            // failed to connect 3 time(s)."
            string connectionStatusMessage = string.Format("Open VPN failed to connect {0} time(s).", Settings.Default.OpenVpnReconnectAttemptCount);
            OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine, connectionStatusMessage)));
          }
          break;
        case DisconnectRequestReason.ServerChanged:
          // Marked as user-sourced, so unlike the engine requests this one goes through the
          // load-balancing age check and the random-server warning in HandleEvent.
          ManagerProvider.VpnClientGui.ShowBalloon("Changing VPN location...", false);
          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.User, "Changing VPN location...")));
          break;
        case DisconnectRequestReason.ConnectingFailed_NoTapAdapters:
          // No connect request is queued after starting the adapter install.
          ManagerProvider.VpnClientManager.InstallTapWin32();
          break;
        case DisconnectRequestReason.Reconnection:
          // Logs the counter shared with StateDisconnectedWaiting, then requests a user-sourced
          // reconnect.
          Logger.WriteLine(DebugSink.DebugOutput, "case DisconnectRequestReason.Reconnection. reconnectCount = {0}", StateDisconnectedWaiting.reconnectCount);
          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.User, "Changing IP Address...")));
          break;
        case DisconnectRequestReason.LoadLoadBalancingCompleted:
          // Re-issued as engine-sourced, so HandleEvent skips the age check that would otherwise
          // route a user request to Loading.
          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
          break;
        case DisconnectRequestReason.ReconnectionFailed:
          // The message reads the shared counter before it is reset, so it shows the number of
          // attempts made. The reset lets the next cycle start again under the MAX_RECONNECTS
          // limit checked in StateDisconnecting.
          ManagerProvider.VpnClientGui.ShowMessageBox("Failed to connect to server after " + StateDisconnectedWaiting.reconnectCount + " attempts. Please try connecting again after a few minutes.",
            ServiceLocator.ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
          StateDisconnectedWaiting.reconnectCount = 0;
          break;
      }
    }

    /// <summary>
    /// Called when state is left.
    /// </summary>
    public override void OnExit()
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Leaving DISCONNECTED state \n*\n*\n");
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, which keeps the machine in this
    /// state or sends it to Loading. Most failing checks have already shown their own message.
    /// </summary>
    public override Transition HandleEvent(ConnectRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnected.HandleEvent(ConnectRequestedEvent)");

      Transition transition = null;
      // Engine-sourced requests skip the load-data age check and the random-server warning; user
      // requests go through both.
      bool eventSourceEngine = e.EventSource == EventSource.Engine;

      if (!UserNameCheck())
      {
        transition = new TransitionToSameState(Id);
      }
      else if (!PasswordCheck())
      {
        transition = new TransitionToSameState(Id);
      }
      else if (!ProxySettingsCheck())
      {
        transition = new TransitionToSameState(Id);
      }
      else if (!eventSourceEngine && !LoadInfoCheck())
      {
        // Stale load-balancing data on a user request sends the machine to Loading instead of
        // connecting.
        transition = new TransitionToStateLoading(LoadDataType.LoadBalancing);
      }
      else if (!eventSourceEngine && !UserWarningCheck(e.EventSource))
      {
        transition = new TransitionToSameState(Id);
      }
      else // (eventSourceEngine || UserWarningCheck(e.EventSource))
      {
        VpnClientManager vcm = ManagerProvider.VpnClientManager;
        ServerManager serverManager = vcm.ServerManager;

        ServerBase nextServer;

        // ServerNextGetTry receives whether the request is engine-sourced and fills nextServer.
        // Any result other than the two handled cases leaves transition null, and null is what
        // gets returned.
        switch (serverManager.ServerNextGetTry(eventSourceEngine, out nextServer))
        {
          case ServerNextGetResult.Success:
            vcm.NextServer = nextServer;
            Logger.WriteLine(DebugSink.DebugOutput, "Server we will try to connect to: ");
            Server.PrintFields(vcm.NextServer.ConnectionInfoGet());
            
            // Only the client named "OpenVPN" goes straight to Connecting; any other selection
            // goes through Authentication first. Either way, the reason records whether the engine
            // or the user started the request.
            if (vcm.VpnClientSelected == "OpenVPN")
            {
              transition = new TransitionToStateConnecting(eventSourceEngine? ConnectingReason.Engine : ConnectingReason.Manual);
            }
            else
            {
              transition = new TransitionToStateAuthentication(eventSourceEngine ? AuthenticationReason.VPNConnectionAuto : AuthenticationReason.VPNConnectionManual);
            }

            break;
          case ServerNextGetResult.RandomSelectionEmpty:
            Logger.WriteLine(DebugSink.DebugOutput, "Randomly picked server is NULL");
            ManagerProvider.VpnClientGui.FrontEvent();
            // The text depends on the selection mode: in RandomCustom the custom list yielded no
            // server, otherwise the random list did.
            ServiceLocator.MessageService.MessageShow((serverManager.ServerSelectionMode == ServerSelectionMode.RandomCustom)? "No servers were selected from the custom server list." : "No servers were available for random list.", "Unable to proceed");
            transition = new TransitionToSameState(Id);
            break;
        }
      }

      // The proxy report is logged on every path, including failed validation, just before
      // returning.
      string status = ManagerProvider.ProxyServerManager.GetProxySettingsReport();
      ServiceLocator.ClientLogger.WriteLine(status);
      Logger.WriteLine(DebugSink.DebugOutput, status);

      return transition;
    }

    public override Transition HandleEvent(SpeedTestRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnected.HandleEvent(SpeedTestRequestedEvent): SpeedTestType = " + e.SpeedTestType);

      // PingOnly goes straight to the speed test, Express and Full both start with Authentication
      // for the speed guide test, and any other value keeps the current state.
      switch (e.SpeedTestType)
      {
        case SpeedTestType.PingOnly:
          return new TransitionToStateSpeedTest();
        case SpeedTestType.Express:
          return new TransitionToStateAuthentication(AuthenticationReason.SpeedGuideTest);
        case SpeedTestType.Full:
          return new TransitionToStateAuthentication(AuthenticationReason.SpeedGuideTest);
        default:
          return new TransitionToSameState(Id);
      }

    }

    public override Transition HandleEvent(LoadStaticDataCompletedEvent e)
    {
      // On success, data is applied in this order: version info (skipped with a warning when
      // missing), config file, billing plans, groups, servers, then load balancing. Success and
      // failure both keep the current state.
      if (e.Success)
      {
        Logger.WriteLine(DebugSink.DebugOutput, "Data load timestamp: Server: " + ManagerProvider.VpnClientManager.StaticData.timestamp + "; Client: " + DateTimeHelper.DateTimeFromUnixTimestampSeconds(ManagerProvider.VpnClientManager.StaticData.timestampClient).ToString());
        if (ManagerProvider.VpnClientManager.StaticData.UpdateInfo == null)
        {
          Logger.WriteLine(DebugSink.DebugOutput, "WARNING: staticData.version == null");
        }
        else
        {
          ManagerProvider.VpnClientManager.OnDataLoaded_Version(ManagerProvider.VpnClientManager.StaticData.UpdateInfo);
        }
        ManagerProvider.VpnClientManager.OnDataLoaded_ConfigFile(ManagerProvider.VpnClientManager.StaticData.config);
        StaticData staticData = ManagerProvider.VpnClientManager.StaticData;
        // plans must hold at least one entry or the indexer throws; the second and third entries
        // get string.Empty as their fallback value.
        ManagerProvider.ProfileManager.BillingPlanInfo = new BillingPlanInfo(staticData.plans[0], staticData.plans.ElementAtOrDefault(1, string.Empty), staticData.plans.ElementAtOrDefault(2, string.Empty));
        ManagerProvider.VpnClientManager.OnDataLoaded_Groups();
        ManagerProvider.VpnClientManager.OnDataLoaded_Servers();
        ManagerProvider.VpnClientManager.OnDataLoaded_LoadBalancing();
      }
      else
      {
        ServiceLocator.ClientLogger.WriteLine("Failed to load static data");
      }
      return new TransitionToSameState(Id);
    }

    public override Transition HandleEvent(DiagnosticsRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnected.HandleEvent(DiagnosticsRequestedEvent)");
      // Any scheduled IP change is cancelled before diagnostics start.
      ManagerProvider.VpnClientManager.CancelScheduledIPAddressChange();
      ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsRun();
      return new TransitionToSameState(Id);
    }

    public override Transition HandleEvent(DiagnosticsCompletedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnected.HandleEvent(DiagnosticsCompletedEvent)");
      ManagerProvider.VpnClientManager.OnDiagnosticsCompleted(e.DiagnosticsCompletionStatus);
      return new TransitionToSameState(Id);
    }

    public override Transition HandleEvent(DiagnosticsCancelRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnected.HandleEvent(DiagnosticsCancelRequestedEvent)");
      ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsCancel();
      return new TransitionToSameState(Id);
    }

    #region Private methods
    private bool UserNameCheck()
    {
      bool ok = true;

      // Only an exactly empty name fails, so a whitespace-only name passes. On failure the Connect
      // button is re-enabled and focus moves to the username field.
      if (ManagerProvider.VpnClientManager.CredentialsManager.UserName.Equals(
              string.Empty))
      {
        ManagerProvider.VpnClientGui.ShowMessageBox("Username should not be left blank",
          "VPN authentication", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        ManagerProvider.VpnClientGui.EnableConnectButton(true);
        ManagerProvider.VpnClientGui.FocusUsername();

        ok = false;
      }

      return ok;
    }

    private bool PasswordCheck()
    {
      bool ok = true;

      CredentialsManager credentials = ManagerProvider.VpnClientManager.CredentialsManager;

      // Checks the stored encrypted password; only an exactly empty value fails, with the same
      // re-enable and focus handling as UserNameCheck.
      if (credentials.EncryptedPassword.Equals(string.Empty))
      {
        ManagerProvider.VpnClientGui.ShowMessageBox("Password should not be left blank",
          "VPN authentication", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        ManagerProvider.VpnClientGui.EnableConnectButton(true);
        ManagerProvider.VpnClientGui.FocusPassword();

        ok = false;
      }

      return ok;
    }

    private bool ProxySettingsCheck()
    {
      ProxyServerManager prMgr = ManagerProvider.ProxyServerManager;
      // Validation is left to ProxyServerManager; this method only shows the message on failure
      // and, unlike the credential checks, does not re-enable the Connect button.
      bool ok = prMgr.ProxyServerSettingsValidate();
      if (!ok)
      {
        ManagerProvider.VpnClientGui.ShowMessageBox("Please enter valid proxy settings.",
          "Proxy settings incomplete", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      } 

      return ok;
    }

    private bool LoadInfoCheck()
    {
      // Timestamps are Unix seconds converted to DateTime. Example: with an acceptable age of 30
      // minutes, data fetched at 10:00 is fresh at 10:20 and the method returns true, but at 10:45
      // it is stale, returns false, and a user connect goes to Loading.
      long nowUnixTime = DateTimeHelper.GetCurrentUnixTimestampSeconds();

      Logger.WriteLine(DebugSink.All, "Load Balancing data fetched at " + DateTimeHelper.DateTimeFromUnixTimestampSeconds(ManagerProvider.VpnClientManager.StaticData.timestampClient) + " which happened less than or exactly " + ManagerProvider.VpnClientManager.AcceptableLoadBalancingAge + " minutes from now - " + DateTimeHelper.DateTimeFromUnixTimestampSeconds(nowUnixTime));

      return !DateTimeHelper.IsOlderThanMinutes(DateTimeHelper.DateTimeFromUnixTimestampSeconds(ManagerProvider.VpnClientManager.StaticData.timestampClient), DateTimeHelper.DateTimeFromUnixTimestampSeconds(nowUnixTime), ManagerProvider.VpnClientManager.AcceptableLoadBalancingAge);

    }

    private bool UserWarningCheck(EventSource eventSource)
    {
      bool answerYes = true;
      ServerManager serverManager = ManagerProvider.VpnClientManager.ServerManager;

      // The prompt applies only to user-initiated connects in a random mode other than
      // RandomCustom, and only while ShowWarningRandom is on; every other case returns true.
      if (serverManager.IsRandomMode 
        && serverManager.ServerSelectionMode != ServerSelectionMode.RandomCustom 
        && eventSource == EventSource.User 
        && Settings.Default.ShowWarningRandom)
      {
        bool confirmed = RandomConfirm();
        if (!confirmed)
        {
          // A declined prompt re-enables the Connect button and logs the cancellation; HandleEvent
          // then stays in this state.
          ManagerProvider.VpnClientGui.EnableConnectButton(true);

          ServiceLocator.ClientLogger.WriteLine("User cancelled connection");

          answerYes = false;
        }
      }

      return answerYes;
    }

    private bool RandomConfirm()
    {
      return true;
    }
    #endregion
  }
}
