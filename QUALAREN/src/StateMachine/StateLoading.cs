/*
 * Runs the startup or load-balancing data load for the VPN client as a state-machine state and
 * turns its outcome into a transition. OnEntry starts one of two async void loaders, chosen by the
 * LoadDataType given to the constructor. Each loader finishes by enqueuing a completion event
 * rather than returning a result. The machine routes that event back to a HandleEvent overload
 * here. That overload applies the loaded data through the manager provider and picks the next
 * state: Disconnected on success, LoadingFailed when IP info or static data did not load, and
 * Disconnected after any load-balancing refresh.
 */
using System;
using System.Threading.Tasks;
using QUALAREN.StateMachine.Events;
using ELDERIA;

namespace QUALAREN.StateMachine
{
  class StateLoading : State
  {
    private readonly LoadDataType _loadDataType;

      /// <summary>
      /// Both texts are matched as substrings of a failed load's exception message, and either one
      /// shows the proxy authentication dialog.
      /// </summary>
      private readonly string Proxy407ErrorMessage = "The remote server returned a 407 status code";
      private readonly string ProxyCredentialsError = "Username/password combination rejected.";

        /// <summary>
        /// Entry is logged at construction, while the actual loading starts in OnEntry.
        /// </summary>
        public StateLoading(IManagerProvider managerProvider, LoadDataType loadDataType) : base(StateMachineStateId.Loading, managerProvider)
    {
      Logger.WriteLine(DebugSink.StateMachine, "\n*\n*\n* Entering LOADING state \n*\n*\n");
      _loadDataType = loadDataType;
    }

      /// <summary>
      /// As an async void method it hands no task to OnEntry. Completion is signalled only by the
      /// event enqueued at the end.
      /// </summary>
      async void Initialize()
      {
          // make sure the client is not currently connecting
          await ManagerProvider.VpnClientManager.DisconnectAllExisting();

          QUALAREN.DataAccess.IDataLoader dataLoader = ManagerProvider.VpnClientManager.DataLoader;
          VpnClientManager vpnClientManager = ManagerProvider.VpnClientManager;

          // Both loads are started before any await, so they run concurrently.
          Task<TaskResult<IpInfo>> ipInfoLoadTask = dataLoader.IpInfoLoadTaskGet(false);
          Task<TaskResult<StaticData>> ipStaticLoadTask = dataLoader.StaticDataLoad(false);

          // BillingInfoLoad reports completion through a callback, so a TaskCompletionSource turns
          // it into a task that Task.WhenAll can wait on. If the callback never fires, no
          // completion event is ever enqueued.
          var billingInfoLoadTaskSource = new TaskCompletionSource<object>();
          ManagerProvider.ProfileManager.BillingInfoLoad(() => billingInfoLoadTaskSource.SetResult(null));
          // This call is not awaited, so the join below does not wait for it.
          ManagerProvider.SIBManager.InitializeAsync();


          await Task.WhenAll(new Task[] { ipInfoLoadTask, ipStaticLoadTask, billingInfoLoadTaskSource.Task });

          TaskResult<IpInfo> ipInfoLoadResult = ipInfoLoadTask.Result;
          TaskResult<StaticData> staticDataLoadResult = ipStaticLoadTask.Result;

          // Overall success needs both loads, and billing info has no result to check.
          bool result = ipInfoLoadResult.IsSuccess && staticDataLoadResult.IsSuccess;

          // Only one failure is inspected: when IP info failed, the static data result is not
          // checked, so the proxy dialog appears at most once. Other failure messages show nothing
          // here.
          if (ipInfoLoadResult.IsSuccess == false)
          {
              if (ipInfoLoadResult.Exception.Message.Contains(Proxy407ErrorMessage))
              {
                  this.DisplayProxyAuthenticationMessage();
              }
              else if (ipInfoLoadResult.Exception.Message.Contains(ProxyCredentialsError))
              {
                  this.DisplayProxyAuthenticationMessage();
              }
          }
          else if (staticDataLoadResult.IsSuccess == false)
          {
              if (staticDataLoadResult.Exception.Message.Contains(Proxy407ErrorMessage))
              {
                  this.DisplayProxyAuthenticationMessage();
              }
              else if (staticDataLoadResult.Exception.Message.Contains(ProxyCredentialsError))
              {
                  this.DisplayProxyAuthenticationMessage();
              }
          }


          // Both raw results travel with the event so that HandleEvent can log which load failed.
          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new IpInfoStaticDataLoadCompletedEvent(result, ipInfoLoadTask.Result, ipStaticLoadTask.Result)));
      }

      void DisplayProxyAuthenticationMessage()
      {
          ServiceLocator.MessageService.MessageShow("The proxy server has rejected your authentication credentials. Please check the Username and Password you specified in the Proxy Settings view and try again.", "Proxy authentication failed", GARVELIN.MessageBoxButtons.OK, GARVELIN.MessageBoxIcon.Error);
      }

      /// <summary>
      /// Refreshes only load-balancing data. On failure nothing is applied, but the completion
      /// event is still enqueued with the failure flag.
      /// </summary>
      async void LoadBalancingLoad()
      {
          VpnClientManager vpnClientManager = ManagerProvider.VpnClientManager;
          ServerManager serverManager = ManagerProvider.ServerManager;
          TaskResult<LoadBalancingInfo> loadBalancingInfoResult = await vpnClientManager.DataLoader.LoadBalancingInfoLoad();

          if (loadBalancingInfoResult.IsSuccess)
          {
              vpnClientManager.SetLoadBalancingInfo(loadBalancingInfoResult.Result.load);
              vpnClientManager.SetStaticDataTimestamp();
              // Passes a read-only view of the load list, read back from the manager's StaticData
              // after SetLoadBalancingInfo.
              serverManager.ServerLoadInfoUpdate(vpnClientManager.StaticData.load.ToReadOnly());
          }

          OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new LoadLoadBalancingDataCompletedEvent(loadBalancingInfoResult.IsSuccess)));
      }

      public override void OnEntry()
    {
      // Any other LoadDataType starts no load, so no completion event follows.
      switch (_loadDataType)
      {
        case LoadDataType.Initialization:
          Initialize();
          break;
        case LoadDataType.LoadBalancing:
          LoadBalancingLoad();
          break;
      }
    }

    public override void OnExit()
    {
      Logger.WriteLine(DebugSink.StateMachine, "\n*\n*\n* Leaving LOADING state \n*\n*\n");
    }

        /// <summary>
        /// The event's success flag is not read: a load-balancing refresh returns to Disconnected
        /// whether it worked or not, always with the flag true.
        /// </summary>
        public override Transition HandleEvent(LoadLoadBalancingDataCompletedEvent e)
        {
            return new TransitionToStateDisconnected(DisconnectRequestReason.LoadLoadBalancingCompleted, true);
        }
        /// <summary>
        /// Rechecks each result so the client log names which load failed. A false e.IsSuccess
        /// skips the checks and goes straight to LoadingFailed. Data is applied only when both
        /// loads succeeded: IP info first, then static data, then OnDataLoaded_Servers.
        /// </summary>
        public override Transition HandleEvent(IpInfoStaticDataLoadCompletedEvent e)
        {
            VpnClientManager vpnClientManager = ManagerProvider.VpnClientManager;
            bool resultOverall = false;
            if (e.IsSuccess == true)                
            {
                resultOverall = true;

                if (e.IpInfoLoadResult.IsSuccess == false)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to load IP Info.");
                    resultOverall = false;
                }

                if (e.StaticDataLoadResult.IsSuccess == false)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to load static data.");
                    resultOverall = false;
                }

                if (resultOverall == true)
                {
                    IpInfoLoadCompleted(e.IpInfoLoadResult.Result);
                    StaticDataLoadCompleted(e.StaticDataLoadResult.Result);

                    vpnClientManager.OnDataLoaded_Servers();
                }
            }

            Transition transition;

            if (resultOverall == true)
            {
                transition = new TransitionToStateDisconnected(DisconnectRequestReason.LoadingCompleted, false);
            }
            else
            {
                transition = new TransitionToStateLoadingFailed();
            }
            return transition;
        }
    
    /// <summary>
    /// Records the pre-connection IP in originalIP, the GUI country display and IpAddressOriginal,
    /// then sets geolocation. The refresh timer is switched on only if it is off, so a repeated
    /// load leaves it running.
    /// </summary>
    private void IpInfoLoadCompleted(IpInfo ipInfo)
    {
      ServiceLocator.ClientLogger.WriteLine("IP Address: " + ipInfo.IP);

            this.ManagerProvider.VpnClientManager.originalIP = ipInfo.IP;
            ManagerProvider.VpnClientGui.SetOriginalIPCountry(ipInfo.IP, ipInfo.country_name, ipInfo.country_code);
            ManagerProvider.VpnClientManager.IpAddressOriginal = new IpAddressInfo(ipInfo.IP, ipInfo.country_name, ipInfo.country_code);
            ManagerProvider.VpnClientManager.GeoLocationSet(ipInfo);

            if (!ManagerProvider.VpnClientManager.StaticDataRefreshTimer.Enabled)
      {
        ManagerProvider.VpnClientManager.StaticDataRefreshTimer.Enabled = true;
      }
    }

    /// <summary>
    /// OnDataLoaded_ConfigFile below reads config back from the manager's StaticData, not from the
    /// parameter, so it must follow SetStaticData.
    /// </summary>
    private void StaticDataLoadCompleted(StaticData staticData)
    {
      ManagerProvider.VpnClientManager.SetStaticData(staticData);
      ManagerProvider.VpnClientManager.SetStaticDataTimestamp();

      // The server timestamp is logged as received, while timestampClient is read as Unix seconds
      // and shown as a DateTime.
      Logger.WriteLine(DebugSink.StateMachine, "Data load timestamp: Server: " + staticData.timestamp + "; Client: " + DateTimeHelper.DateTimeFromUnixTimestampSeconds(staticData.timestampClient).ToString());

      // A missing UpdateInfo only logs a warning and skips the version step; the rest of the data
      // is still applied.
      if (staticData.UpdateInfo == null)
      {
        Logger.WriteLine(DebugSink.StateMachine, "WARNING: staticData.version == null");
      }
      else
      {
          ManagerProvider.VpnClientManager.OnDataLoaded_Version(staticData.UpdateInfo);
      }

      ManagerProvider.VpnClientManager.OnDataLoaded_ConfigFile(ManagerProvider.VpnClientManager.StaticData.config);

      // plans must hold at least one entry, since index 0 is read directly; the second and third
      // entries go through ElementAtOrDefault.
      ManagerProvider.ProfileManager.BillingPlanInfo = new BillingPlanInfo(staticData.plans[0], staticData.plans.ElementAtOrDefault(1, string.Empty), staticData.plans.ElementAtOrDefault(2, string.Empty));

      ManagerProvider.VpnClientManager.OnDataLoaded_Groups();
      ManagerProvider.VpnClientManager.OnDataLoaded_LoadBalancing();
    }
  }
}
