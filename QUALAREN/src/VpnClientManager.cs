using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ELDERIA;
using GARVELIN;
using QUALAREN.DataAccess;
using QUALAREN.DataTypes;
using QUALAREN.Diagnostics;
using QUALAREN.Managers;
using QUALAREN.Services;
using QUALAREN.StateMachine;

namespace QUALAREN
{
    /// <summary>
    /// The engine's centre: it builds and holds the managers, the services, the data loader, the
    /// state machine and the VPN clients, turns the public calls and the VPN clients' messages into
    /// state-machine events, and keeps the IP addresses and locations seen before and after
    /// connecting. The state machine runs from construction until Terminate.
    /// </summary>
    public class VpnClientManager : ManagerProvider, IVpnClientManager, IVpnClientEngine, IManagerProvider, Services.IServiceProvider, IDisposable
    {
        #region Fields

        /// <summary>
        /// Pause before IP info is asked again while the address seen after connecting is still
        /// the original one.
        /// </summary>
        private const int IpInfoRetryInterval = 5000;

        private readonly ISettingsProvider _settingsProvider;
        private readonly CmdLineArgs _cmdLineArgs;
        private readonly int _acceptableLoadBalancingAge;

        private readonly ServerManager _serverManager;
        private readonly CredentialsManager _credentialsManager;
        private readonly ProxyServerManager _proxyServerManager;
        private readonly ProfileManager _profileManager;
        private readonly SIBManager _sibManager;
        private readonly DiagnosticsManager _diagnosticsManager;
        private readonly EnvironmentDiagnosticsManager _environmentDiagnosticsManager;
        private readonly IDataLoader _dataLoader;
        private readonly IXRIRAClientStateMachine _stateMachine;
        private readonly ReadOnlyCollection<VpnClientInfo> _vpnClientInfos;

        private DiagnosticsService _diagnosticsService;
        private EnvironmentDiagnosticsService _environmentDiagnosticsService;
        private ServerService _serverService;
        private VpnClientService _vpnClientService;
        private SIBService _sibService;

        /// <summary>
        /// The selected client's instance; made on first use and dropped when the selection
        /// changes, the client asks to be disposed or its connection has been stopped.
        /// </summary>
        private VpnClient _vpnClient;

        /// <summary>
        /// The PPTP client that checks the login while OpenVPN is selected; see AuthenticationClientGet.
        /// </summary>
        private VpnClient _authenticationClient;

        private IpAddressInfo _ipAddressOriginal;
        private IpAddressInfo _ipAddressNew;
        private GeoLocationInfo _geoLocationOriginal;
        private GeoLocationInfo _geoLocationNew;

        /// <summary>
        /// Address seen before connecting; an unchanged address after connecting means the tunnel
        /// does not carry the traffic.
        /// </summary>
        internal string originalIP;

        /// <summary>
        /// IP info retries made in the current connection; StateConnected resets and counts it.
        /// </summary>
        internal int ipInfoRetries;

        #endregion

        #region Constructors

        public VpnClientManager(
            IVPNClientGUI vpnClientGui,
            ISettingsProvider settingsProvider,
            int staticDataRefreshPeriod,
            int acceptableLoadBalancingAge,
            CmdLineArgs cmdLineArgs,
            IVpnClientDiscoverer vpnClientDiscoverer,
            IApplicationHelper applicationHelper,
            IPing ping,
            ISibManagerCore sibManagerCore,
            ISibPersistenceHelper sibPersistenceHelper)
            : base(vpnClientGui)
        {
            if (settingsProvider == null) throw new ArgumentNullException("settingsProvider");
            if (cmdLineArgs == null) throw new ArgumentNullException("cmdLineArgs");
            if (vpnClientDiscoverer == null) throw new ArgumentNullException("vpnClientDiscoverer");

            _settingsProvider = settingsProvider;
            _cmdLineArgs = cmdLineArgs;
            _acceptableLoadBalancingAge = acceptableLoadBalancingAge;

            _serverManager = new ServerManager(settingsProvider, ServiceLocator.MessageService);
            _credentialsManager = new CredentialsManager(settingsProvider);
            _proxyServerManager = new ProxyServerManager(settingsProvider);
            _dataLoader = new HttpDataLoader(this, _proxyServerManager);
            _profileManager = new ProfileManager(_dataLoader, ServiceLocator.MessageService, _credentialsManager, settingsProvider);
            _sibManager = new SIBManager(applicationHelper, settingsProvider, sibManagerCore, sibPersistenceHelper);
            _diagnosticsManager = new DiagnosticsManager(ping);
            _environmentDiagnosticsManager = EnvironmentDiagnosticsManager.Instance;
            _environmentDiagnosticsManager.ProxyServerService = _proxyServerManager;
            _environmentDiagnosticsManager.DiagnosticsCompleted += EnvironmentDiagnosticsManager_DiagnosticsCompleted;

            _stateMachine = new IXRIRAClientStateMachine(this);

            IpInfoRetryTimer = new DispatcherTimer { Interval = IpInfoRetryInterval, AutoReset = false };
            IpInfoRetryTimer.Elapsed += IpInfoRetryTimer_Elapsed;
            StaticDataRefreshTimer = new DispatcherTimer { Interval = staticDataRefreshPeriod, AutoReset = true };
            StaticDataRefreshTimer.Elapsed += StaticDataRefreshTimer_Elapsed;

            _vpnClientInfos = vpnClientDiscoverer.Discover(this, _dataLoader);

            Initialize();
        }

        #endregion

        #region IVpnClientManager

        public ServerManager ServerManager
        {
            get { return _serverManager; }
        }

        public IStateTransitionNotifier StateTransitionNotifier
        {
            get { return _stateMachine; }
        }

        public CredentialsManager CredentialsManager
        {
            get { return _credentialsManager; }
        }

        public IpAddressInfo IpAddressOriginal
        {
            get { return _ipAddressOriginal; }
            set
            {
                _ipAddressOriginal = value;
                EventRaise(IpAddressOriginalChanged);
            }
        }

        public event EventHandler IpAddressOriginalChanged;

        public IpAddressInfo IpAddressNew
        {
            get { return _ipAddressNew; }
            set
            {
                _ipAddressNew = value;
                EventRaise(IpAddressNewChanged);
            }
        }

        public event EventHandler IpAddressNewChanged;

        public GeoLocationInfo GeoLocationOriginal
        {
            get { return _geoLocationOriginal; }
            set
            {
                _geoLocationOriginal = value;
                EventRaise(GeoLocationOriginalChanged);
            }
        }

        public event EventHandler GeoLocationOriginalChanged;

        public GeoLocationInfo GeoLocationNew
        {
            get { return _geoLocationNew; }
            set
            {
                _geoLocationNew = value;
                EventRaise(GeoLocationNewChanged);
            }
        }

        public event EventHandler GeoLocationNewChanged;

        public ReadOnlyCollection<string> VpnClientNames
        {
            get { return _vpnClientInfos.Select(info => info.DisplayName).ToReadOnly(); }
        }

        /// <summary>
        /// Kept in the settings; a stored name that no discovered client has reads as the first
        /// client.
        /// </summary>
        public string VpnClientSelected
        {
            get
            {
                string name = _settingsProvider.VpnClientSelected;
                return VpnClientNames.Contains(name) ? name : VpnClientNames.FirstOrDefault();
            }
            set
            {
                if (!VpnClientNames.Contains(value))
                {
                    throw new ArgumentException(string.Format("\"{0}\" is not one of the VPN clients.", value));
                }

                if (value != VpnClientSelected)
                {
                    _settingsProvider.VpnClientSelected = value;
                    VpnClientRelease();
                    var handler = VpnClientSelectedChanged;
                    if (handler != null)
                    {
                        handler(this, new VPNClientSelectedEventArgs(value));
                    }
                }
            }
        }

        public string OpenVpnClientConfigData { get; set; }

        public IStateMachine StateMachine
        {
            get { return _stateMachine; }
        }

        public event EventHandler Terminated;

        public event EventHandler<VPNConnectionDurationUpdatedEventArgs> VPNConnectionDurationUpdated;

        public event EventHandler<VPNClientSelectedEventArgs> VpnClientSelectedChanged;

        public event EventHandler<WaitingForReconnectNotificationEventArgs> WaitingForReconnectNotification;

        public void Connect()
        {
            _stateMachine.EnqueueEvent(new ConnectRequestedEvent(EventSource.User));
        }

        /// <summary>
        /// Changes the IP address: the connection is dropped and, once disconnected, made again.
        /// </summary>
        public void Reconnect()
        {
            _stateMachine.EnqueueEvent(new DisconnectRequestedEvent(DisconnectRequestReason.Reconnection, true));
        }

        public void Disconnect()
        {
            _stateMachine.EnqueueEvent(new DisconnectRequestedEvent(DisconnectRequestReason.UserRequested));
        }

        public void StartupLoad()
        {
            _stateMachine.EnqueueEvent(new ReloadRequestedEvent());
        }

        public void IPAddressChangeEnable()
        {
            _stateMachine.EnqueueEvent(new ScheduledIPAddressChangeEnabledEvent(true));
        }

        public void IPAddressChangeDisable()
        {
            _stateMachine.EnqueueEvent(new ScheduledIPAddressChangeEnabledEvent(false));
        }

        #endregion

        #region IVpnClientEngine

        public IDiagnosticsService DiagnosticsService
        {
            get { return _diagnosticsService; }
        }

        public IEnvironmentDiagnosticsService EnvironmentDiagnosticsService
        {
            get { return _environmentDiagnosticsService; }
        }

        public IServerService ServerService
        {
            get { return _serverService; }
        }

        public IProfileService ProfileService
        {
            get { return _profileManager; }
        }

        public IVpnClientService VpnClientService
        {
            get { return _vpnClientService; }
        }

        public ISibService SIBService
        {
            get { return _sibService; }
        }

        IVpnClientManager IVpnClientEngine.VpnClientManager
        {
            get { return this; }
        }

        public IProxyServerService ProxyServerService
        {
            get { return _proxyServerManager; }
        }

        /// <summary>
        /// Makes the services and starts the state machine in Uninitialized; the constructor calls
        /// it, and a second call throws because the machine is already running.
        /// </summary>
        public void Initialize()
        {
            _diagnosticsService = new DiagnosticsService(_diagnosticsManager, _stateMachine);
            _environmentDiagnosticsService = new EnvironmentDiagnosticsService(_environmentDiagnosticsManager, _stateMachine);
            _serverService = new ServerService(_serverManager, _stateMachine, () => this);
            _vpnClientService = new VpnClientService(this, _stateMachine, () => this);
            _sibService = new SIBService(_sibManager);

            _stateMachine.Run();
        }

        /// <summary>
        /// Stops the timers and asks the state machine to terminate; once it has stopped, every
        /// VPN connection is stopped, pending requests are aborted and Terminated is raised on the
        /// dispatcher.
        /// </summary>
        public void Terminate()
        {
            IpInfoRetryTimer.Enabled = false;
            StaticDataRefreshTimer.Enabled = false;

            _stateMachine.Stop().ContinueWith(task => TerminateComplete());
        }

        #endregion

        #region IManagerProvider

        ProfileManager IManagerProvider.ProfileManager
        {
            get { return _profileManager; }
        }

        VpnClientManager IManagerProvider.VpnClientManager
        {
            get { return this; }
        }

        DiagnosticsManager IManagerProvider.DiagnosticsManager
        {
            get { return _diagnosticsManager; }
        }

        EnvironmentDiagnosticsManager IManagerProvider.EnvironmentDiagnosticsManager
        {
            get { return _environmentDiagnosticsManager; }
        }

        ProxyServerManager IManagerProvider.ProxyServerManager
        {
            get { return _proxyServerManager; }
        }

        SIBManager IManagerProvider.SIBManager
        {
            get { return _sibManager; }
        }

        #endregion

        #region Services.IServiceProvider

        ServerService Services.IServiceProvider.ServerService
        {
            get { return _serverService; }
        }

        VpnClientService Services.IServiceProvider.VpnClientService
        {
            get { return _vpnClientService; }
        }

        #endregion

        #region Engine members used by the states, the data loader and the VPN clients

        public CmdLineArgs CmdLineArgs
        {
            get { return _cmdLineArgs; }
        }

        public IDataLoader DataLoader
        {
            get { return _dataLoader; }
        }

        public StaticData StaticData { get; private set; }

        /// <summary>
        /// The server chosen for the next connection.
        /// </summary>
        public ServerBase NextServer { get; set; }

        /// <summary>
        /// Minutes for which loaded load-balancing figures count as fresh.
        /// </summary>
        public int AcceptableLoadBalancingAge
        {
            get { return _acceptableLoadBalancingAge; }
        }

        /// <summary>
        /// Whether the connection being stopped is to be made again afterwards.
        /// </summary>
        public bool ReconnectOnDisconnect { get; set; }

        public StateMachineStateId CurrentConnectionState
        {
            get { return _stateMachine.CurrentState; }
        }

        internal DispatcherTimer IpInfoRetryTimer { get; private set; }

        internal DispatcherTimer StaticDataRefreshTimer { get; private set; }

        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

        public bool Connected()
        {
            return _stateMachine.CurrentState == StateMachineStateId.Connected;
        }

        public bool IPAddressChangeEnabled()
        {
            return _settingsProvider.IsIpCycleEnabled;
        }

        public bool IsRandomServerAndIPAddressChange()
        {
            return _serverManager.IsRandomMode && IPAddressChangeEnabled();
        }

        /// <summary>
        /// Turns the scheduled IP change off for the current connection.
        /// </summary>
        public void CancelScheduledIPAddressChange()
        {
            IPAddressChangeDisable();
        }

        /// <summary>
        /// The TAP-Win32 driver exists only on Windows; here the user is told that no TAP adapter
        /// could be used.
        /// </summary>
        public void InstallTapWin32()
        {
            const string message = "No TAP adapter is available for OpenVPN on this system. Please reinstall the application or try PPTP protocol instead.";
            ServiceLocator.ClientLogger.WriteLine(message);
            VpnClientGui.ShowMessageBox(message, "OpenVPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void OnDiagnosticsCompleted(DiagnosticsCompletionStatus status)
        {
            ServiceLocator.ClientLogger.WriteLine("Diagnostics completed: {0}", status);
            VpnClientGui.EnableDiagnosticsButton(true);
        }

        public void SetStaticData(StaticData staticData)
        {
            StaticData = staticData;
        }

        /// <summary>
        /// Stamps the static data with the current time, which LoadInfoCheck compares with
        /// AcceptableLoadBalancingAge.
        /// </summary>
        public void SetStaticDataTimestamp()
        {
            StaticData.timestampClient = DateTimeHelper.GetCurrentUnixTimestampSeconds().ToString();
        }

        public void SetLoadBalancingInfo(IList<ServerLoadBalancingInfo> load)
        {
            StaticData.load = load;
        }

        /// <summary>
        /// Offers the update when the loaded version is newer than this one, unless the user
        /// suppressed the notice fewer than UpdateNotificationSuppressionDays days ago.
        /// </summary>
        public void OnDataLoaded_Version(UpdateInfo updateInfo)
        {
            Version versionAvailable;
            Version versionCurrent;
            if (!Version.TryParse(updateInfo.Version, out versionAvailable)
                || !Version.TryParse(ServiceLocator.ApplicationInfo.ProductVersion, out versionCurrent)
                || versionAvailable <= versionCurrent)
            {
                return;
            }

            double today = DateTime.Today.ToOADate();
            if (_settingsProvider.UpdateNotificationSuppressed
                && today - _settingsProvider.UpdateNotificationLastDay < Constants.UpdateNotificationSuppressionDays)
            {
                return;
            }

            ServiceLocator.ClientLogger.WriteLine("New version available: {0}", updateInfo.Version);
            UpdateNotificationResult result = ServiceLocator.MessageService.UpdateNotificationShow(updateInfo.Version,
                updateInfo.ChangelogUrl, updateInfo.DownloadUrl, Constants.UpdateNotificationSuppressionDays, false);

            _settingsProvider.UpdateNotificationSuppressed = result.IsUpdateNotificationSuppressed;
            _settingsProvider.UpdateNotificationLastDay = today;
            _settingsProvider.UserSettingsSave();

            if (result.ApplyUpdate)
            {
                ServiceLocator.EnvironmentManager.OpenLink(updateInfo.DownloadUrl);
            }
        }

        /// <summary>
        /// The OpenVPN client is made with this configuration text.
        /// </summary>
        public void OnDataLoaded_ConfigFile(string config)
        {
            OpenVpnClientConfigData = config;
        }

        public void OnDataLoaded_Groups()
        {
            _serverManager.ParseGroups(StaticData.groups);
        }

        /// <summary>
        /// Distances are measured from the original location; a connected refresh keeps the
        /// connected server even when the new list lacks it.
        /// </summary>
        public void OnDataLoaded_Servers()
        {
            GeoCoordinates geoCoordinates = GeoLocationOriginal != null ? GeoLocationOriginal.GeoCoordinates : new GeoCoordinates();

            _serverManager.ServerInitialize(StaticData.servers.ToReadOnly(), StaticData.load.ToReadOnly(), geoCoordinates,
                Connected(), ServiceLocator.ClientLogger.WriteLine);
        }

        public void OnDataLoaded_LoadBalancing()
        {
            _serverManager.ServerLoadInfoUpdate(StaticData.load.ToReadOnly());
        }

        /// <summary>
        /// Sets the original location while disconnected and the new one while connected.
        /// </summary>
        public void GeoLocationSet(IpInfo ipInfo)
        {
            var geoLocation = new GeoLocationInfo(ipInfo.city ?? string.Empty, IpInfo.ExtractGeoCoordinates(ipInfo));

            if (Connected())
            {
                GeoLocationNew = geoLocation;
            }
            else
            {
                GeoLocationOriginal = geoLocation;
            }
        }

        /// <summary>
        /// Reports the connection time, or the time left before the scheduled IP change, as
        /// hours:minutes:seconds.
        /// </summary>
        public void OnVPNConnectionDurationTimerTick(TimeSpan duration, bool isScheduledIPAddressChangeCountdown)
        {
            string text = string.Format("{0:00}:{1:00}:{2:00}", (int)duration.TotalHours, duration.Minutes, duration.Seconds);

            var handler = VPNConnectionDurationUpdated;
            if (handler != null)
            {
                handler(this, new VPNConnectionDurationUpdatedEventArgs(text));
            }
        }

        public void UpdateWaitingForReconnectNotification(string message)
        {
            var handler = WaitingForReconnectNotification;
            if (handler != null)
            {
                handler(this, new WaitingForReconnectNotificationEventArgs(message));
            }
        }

        public void AuthenticateUser()
        {
            AuthenticationClientGet().AuthenticateUser();
        }

        /// <summary>
        /// Cancels the running login check; the client reports the outcome as an event.
        /// </summary>
        public void AuthenticationCancel()
        {
            AuthenticationClientGet().CancelAuthentication();
        }

        /// <summary>
        /// Cancels the running login check, whether only the current attempt or the whole
        /// authentication is given up; the state decides where to go next.
        /// </summary>
        public void CancelAuthentication(bool currentAttemptsOnly)
        {
            Logger.WriteLine(DebugSink.Client, "VpnClientManager.CancelAuthentication(currentAttemptsOnly = {0})", currentAttemptsOnly);
            AuthenticationCancel();
        }

        /// <summary>
        /// The client that checks the login before a connection. OpenVPN's login is checked by its
        /// server while it connects, so with OpenVPN selected a check asked for on its own (a speed
        /// test's) runs through the PPTP client, whose check the Authentication state expects.
        /// </summary>
        private VpnClient AuthenticationClientGet()
        {
            if (VpnClientSelected != Constants.VpnClientNames.OpenVpn)
            {
                return VpnClientGet();
            }

            if (_authenticationClient == null)
            {
                _authenticationClient = _vpnClientInfos.First(info => info.DisplayName == Constants.VpnClientNames.Pptp).VpnClientInstantiator();
            }

            return _authenticationClient;
        }

        public Task StartConnection(Server server)
        {
            return VpnClientGet().StartConnection(server);
        }

        /// <summary>
        /// The stopped client is let go, so the next connection gets a new instance.
        /// </summary>
        public async Task StopConnection()
        {
            VpnClient vpnClient = VpnClientGet();
            await vpnClient.StopConnection();
            if (ReferenceEquals(vpnClient, _vpnClient))
            {
                VpnClientRelease();
            }
        }

        /// <summary>
        /// Stops a connection left by any of the VPN clients, e.g. by an earlier run. A client
        /// that fails to stop is logged and the others are still stopped.
        /// </summary>
        public async Task DisconnectAllExisting()
        {
            foreach (VpnClientInfo vpnClientInfo in _vpnClientInfos)
            {
                try
                {
                    using (VpnClient vpnClient = vpnClientInfo.VpnClientInstantiator())
                    {
                        await vpnClient.StopConnectionIfExists();
                    }
                }
                catch (Exception ex)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to stop existing {0} connection: {1}", vpnClientInfo.DisplayName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Turns a VPN client's message into the state-machine event that the states handle.
        /// Messages with no event of their own reach the states as a server notification.
        /// </summary>
        public void HandleMessage(VPNClientMessage message, string text)
        {
            Logger.WriteLine(DebugSink.Vpn, "VpnClientManager.HandleMessage(message = {0}, text = {1})", message, text);

            if (!string.IsNullOrEmpty(text))
            {
                ServiceLocator.ClientLogger.WriteLine(text);
            }

            switch (message)
            {
                case VPNClientMessage.ConnectionEstablished:
                    _stateMachine.EnqueueEvent(new ConnectedEvent());
                    break;
                case VPNClientMessage.AuthenticationFailed:
                case VPNClientMessage.LoginVerificationFailed:
                    _stateMachine.EnqueueEvent(new AuthenticationFailedEvent());
                    break;
                case VPNClientMessage.ProxyAuthenticationFailed:
                    OnConnectionFailed(new ConnectionFailedEventArgs(ConnectionFailedReason.ProxyAuthenticationFailed));
                    break;
                case VPNClientMessage.ProxyConnectionTimeout:
                    OnConnectionFailed(new ConnectionFailedEventArgs(ConnectionFailedReason.ProxyConnectionTimeout));
                    break;
                case VPNClientMessage.ProxyNetworkUnreachable:
                    OnConnectionFailed(new ConnectionFailedEventArgs(ConnectionFailedReason.ProxyNetworkUnreachable));
                    break;
                case VPNClientMessage.ServiceFailedToStart:
                    _stateMachine.EnqueueEvent(new ServiceFailedToStartEvent());
                    break;
                case VPNClientMessage.ManagementInterfaceNotResponding:
                    _stateMachine.EnqueueEvent(new ManagementInterfaceNotRespondingEvent());
                    break;
                case VPNClientMessage.ConnectionFail:
                    _stateMachine.EnqueueEvent(new ConnectingFailedEvent(ConnectingFailedReason.OpenVpnError, text ?? string.Empty));
                    break;
                case VPNClientMessage.DialOperationFailed:
                    _stateMachine.EnqueueEvent(new PPTPDialUpNotificationEvent(PPTPDialUpNotification.DialingFailed, text ?? string.Empty));
                    break;
                case VPNClientMessage.UnableToLocateHMAVPNConnection:
                    _stateMachine.EnqueueEvent(new PPTPDialUpNotificationEvent(PPTPDialUpNotification.HMAVPNConnectionNotFound, text ?? string.Empty));
                    break;
                case VPNClientMessage.VPNExited:
                case VPNClientMessage.RemoteHostGracefullyClosedConnection:
                    _stateMachine.EnqueueEvent(new DisconnectedEvent());
                    break;
                default:
                    _stateMachine.EnqueueEvent(new ServerNotificationEvent(message));
                    break;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _environmentDiagnosticsManager.DiagnosticsCompleted -= EnvironmentDiagnosticsManager_DiagnosticsCompleted;
            IpInfoRetryTimer.Dispose();
            StaticDataRefreshTimer.Dispose();
            VpnClientRelease();
        }

        #endregion

        #region Private methods

        private void OnConnectionFailed(ConnectionFailedEventArgs args)
        {
            var handler = ConnectionFailed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void EventRaise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The selected client's instance, made and subscribed on first use.
        /// </summary>
        private VpnClient VpnClientGet()
        {
            if (_vpnClient == null)
            {
                VpnClientInfo vpnClientInfo = _vpnClientInfos.First(info => info.DisplayName == VpnClientSelected);
                VpnClient vpnClient = vpnClientInfo.VpnClientInstantiator();
                vpnClient.OutputReceived += VpnClient_OutputReceived;
                vpnClient.MessageReceived += VpnClient_MessageReceived;
                vpnClient.ConnectionClosedExternally += VpnClient_ConnectionClosedExternally;
                vpnClient.LoginFailed += VpnClient_LoginFailed;
                vpnClient.DisposalRequested += VpnClient_DisposalRequested;
                vpnClient.ConnectionCancelled += VpnClient_ConnectionCancelled;
                _vpnClient = vpnClient;
            }

            return _vpnClient;
        }

        private void VpnClientRelease()
        {
            VpnClient vpnClient = _vpnClient;
            _vpnClient = null;

            if (vpnClient != null)
            {
                vpnClient.OutputReceived -= VpnClient_OutputReceived;
                vpnClient.MessageReceived -= VpnClient_MessageReceived;
                vpnClient.ConnectionClosedExternally -= VpnClient_ConnectionClosedExternally;
                vpnClient.LoginFailed -= VpnClient_LoginFailed;
                vpnClient.DisposalRequested -= VpnClient_DisposalRequested;
                vpnClient.ConnectionCancelled -= VpnClient_ConnectionCancelled;
                vpnClient.Dispose();
            }
        }

        private void VpnClient_OutputReceived(object sender, OutputReceivedEventArgs e)
        {
            ServiceLocator.ClientLogger.WriteLine(e.Output);
        }

        private void VpnClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            HandleMessage(e.VpnMessage, string.Empty);
        }

        private void VpnClient_ConnectionClosedExternally(object sender, EventArgs e)
        {
            ServiceLocator.ClientLogger.WriteLine(Properties.Resources.VpnClientConnectionClose);
            _stateMachine.EnqueueEvent(new DisconnectedEvent());
        }

        private void VpnClient_LoginFailed(object sender, EventArgs e)
        {
            _stateMachine.EnqueueEvent(new AuthenticationFailedEvent());
        }

        /// <summary>
        /// The client is let go only if it is still the current one; the next use makes a new
        /// instance.
        /// </summary>
        private void VpnClient_DisposalRequested(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, _vpnClient))
            {
                VpnClientRelease();
            }
        }

        private void VpnClient_ConnectionCancelled(object sender, EventArgs e)
        {
            ServiceLocator.ClientLogger.WriteLine("Connection request cancelled.");
        }

        private void EnvironmentDiagnosticsManager_DiagnosticsCompleted(object sender, EventDiagnosticsCompletedArgs e)
        {
            _stateMachine.EnqueueEvent(new DiagnosticsCompletedEvent(e.CompletionStatus));
        }

        private void IpInfoRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _dataLoader.LoadIpInfo();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Reloads the static data; the states take the new data from StaticData when the
        /// completion event arrives, and a failed load leaves the old data in place.
        /// </summary>
        private async void StaticDataRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TaskResult<StaticData> result = await _dataLoader.StaticDataLoad();

                if (result.IsSuccess)
                {
                    SetStaticData(result.Result);
                    SetStaticDataTimestamp();
                }

                _stateMachine.EnqueueEvent(new LoadStaticDataCompletedEvent(result.IsSuccess));
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private async void TerminateComplete()
        {
            try
            {
                await DisconnectAllExisting();
                _dataLoader.AbortAllClients();
                VpnClientRelease();
                // What the user set on the screens since the last save is kept for the next start.
                _settingsProvider.UserSettingsSave();
            }
            catch (Exception ex)
            {
                ServiceLocator.ClientLogger.WriteLine("Terminate: {0}", ex.Message);
            }

            ServiceLocator.Dispatcher.Invoke(() => EventRaise(Terminated));
        }

        #endregion
    }
}
