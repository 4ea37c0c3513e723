/*
 * Keeps the client's catalogue of VPN servers and the groups that hold them, the user's current
 * server choice, and the load-balancing settings, most of which are read from and written through
 * to the settings provider. ParseGroups must run before ServerInitialize. ParseGroups builds the
 * group list: three ranking groups first, then the parsed country groups, then a catch-all group.
 * ServerInitialize then files servers into those groups by country code, applies load data and
 * view mode, fills the ranking groups and restores the saved selection. ServerNextGetTry turns the
 * selection into one server to connect to, drawing at random from a pool in random modes and
 * optionally swapping to a less loaded server nearby. Changes are announced through the events,
 * and the manager listens to its own view-mode event to recompute whether load balancing is
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QUALAREN.Properties;
using ELDERIA;

namespace QUALAREN
{
    public class ServerManager
    {
        #region Fields
        private readonly ISettingsProvider _settingsProvider;
        private readonly IMessageService _messageService;
        /// <summary>
        /// True only while the load-balancing question dialog is open, so a nested
        /// CheckForLeastLoadedServer call during that dialog does not open a second one and
        /// switches servers without asking.
        /// </summary>
        private bool _loadBalancingWarningDialogDisplayed;
        /// <summary>
        /// Set for the whole of ServerInitialize; while it is set, assigning ServerProviderSelected
        /// leaves ServerSelectionMode alone, so restoring a saved random mode is not overwritten
        /// with Manual.
        /// </summary>
        private bool _isInializing;
        /// <summary>
        /// Backing fields for the lazily built ranking groups and the catch-all group; each is
        /// created once on first read and then reused, so every Groups list built by ParseGroups
        /// holds the same instances.
        /// </summary>
        private Group _groupFastestPing;
        private Group _groupFastestSpeed;
        private Group _groupGeoClosest;
        private GroupSwitchable _groupOther;
        private Server _connectedServer;
        /// <summary>
        /// The current selection, either a single server or a whole group; only the property setter
        /// writes it, and that setter rejects null.
        /// </summary>
        private IServerProvider _serverProviderSelected;
        /// <summary>
        /// Cached result of IsLoadBalancingAllowedUpdate, kept so the changed event fires only on a
        /// real transition.
        /// </summary>
        private bool _isLoadBalancingAllowed;
        /// <summary>
        /// Seeded with the low 16 bits of the current tick count, so the seed lies between 0 and
        /// 65535; used only to draw a server from the random pool.
        /// </summary>
        private readonly Random _random = new Random((int)DateTime.Now.Ticks & 0xFFFF);

        #endregion

        #region Events
        public event EventHandler ServerViewModeChanged;

        public event EventHandler ServerSelectionModeChanged;

        public event EventHandler ServerListChanged;

        /// <summary>
        /// The event args carry whether the old and new providers share an Id, so handlers can tell
        /// a switch between sub-servers of one aggregate from a real new choice.
        /// </summary>
        public event EventHandler<ServerProviderSelectedChangedEventArgs> ServerProviderSelectedChanged;

        public event EventHandler ServerTopListChanged;

        public event EventHandler IsLoadBalancingEnabledChanged;

        public event EventHandler IsLoadBalancingAllowedChanged;

        public event EventHandler LoadBalancingWarningShowChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Both dependencies are required. The constructor subscribes to its own
        /// ServerViewModeChanged so later view switches recompute IsLoadBalancingAllowed. It makes
        /// sure a threshold string exists before LoadBalancingThreshold is ever parsed, and
        /// computes the allowed flag once for the stored view mode.
        /// </summary>
        public ServerManager(ISettingsProvider settingsProvider, IMessageService messageService)
        {
            if (settingsProvider == null)
            {
                throw new ArgumentNullException("settingsProvider");
            }

            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            _settingsProvider = settingsProvider;
            _messageService = messageService;
            ServerViewModeChanged += ServerManager_ServerViewModeChanged;
            LoadBalancingThresholdSetDefaultIfEmpty();
            IsLoadBalancingAllowedUpdate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until ParseGroups runs; SpecialGroups, NormalGroups and most lookups enumerate it
        /// directly and so throw before then, while ServersCurrent checks for null.
        /// </summary>
        public ReadOnlyCollection<GroupBase> Groups { get; set; }

        /// <summary>
        /// Filters Groups by runtime type; NormalGroups below does the same for GroupSwitchable,
        /// the type of the parsed country groups and of GroupOther.
        /// </summary>
        public IEnumerable<Group> SpecialGroups
        {
            get { return Groups.OfType<Group>(); }
        }

        public IEnumerable<GroupSwitchable> NormalGroups
        {
            get { return Groups.OfType<GroupSwitchable>(); }
        }

        public ServerViewMode ServerViewMode
        {
            get
            {
                return _settingsProvider.ServerViewMode;
            }

            set
            {
                // Only a real change does the work below. Include-to-random marks are captured
                // before the groups switch view and reapplied afterwards by id, because the groups
                // may then hold other ServerBase objects (single servers or aggregates). The event
                // then refreshes IsLoadBalancingAllowed, and the selection is re-resolved by its
                // id in the new view.
                if (_settingsProvider.ServerViewMode != value)
                {
                    _settingsProvider.ServerViewMode = value;
                    var state = ServerIncludeToRandomGet();
                    ServerViewModelChange(value);
                    ServerIncludeToRandomUpdate(state);
                    OnServerViewModeChanged(EventArgs.Empty);
                    ServerProviderSelectionUpdate();
                }
            }
        }

        /// <summary>
        /// Created on first read and cached; the title of the fastest-ping group is computed by a
        /// callback, so it reflects the latest test time without rebuilding the group.
        /// </summary>
        public Group GroupFastestPing
        {
            get
            {
                if (_groupFastestPing == null)
                {
                    _groupFastestPing = GroupFastestPingCreate();
                }

                return _groupFastestPing;
            }
        }

        public Group GroupFastestSpeed
        {
            get
            {
                if (_groupFastestSpeed == null)
                {
                    _groupFastestSpeed = GroupFastestSpeedCreate();
                }

                return _groupFastestSpeed;
            }
        }

        public Group GroupGeoClosest
        {
            get
            {
                if (_groupGeoClosest == null)
                {
                    _groupGeoClosest = GroupGeoClosestCreate();
                }

                return _groupGeoClosest;
            }
        }

        public GroupSwitchable GroupOther
        {
            get
            {
                if (_groupOther == null)
                {
                    _groupOther = GroupOtherCreate();
                }

                return _groupOther;
            }
        }

        /// <summary>
        /// Set while the tunnel runs through a proxy route of the user's own, so the peer address
        /// that OpenVPN reports is not the server's and must not be used to find the connected
        /// server.
        /// </summary>
        public bool IsInternalProxyServerConnectionCustomized { get; set; }

        /// <summary>
        /// Kept separately from the selection; RestoreConnectedServerIfNotOnList puts it back into
        /// a group when a server refresh drops it.
        /// </summary>
        public Server ConnectedServer
        {
            get
            {
                return _connectedServer;
            }

            set
            {
                _connectedServer = value;

                // Only clearing the connected server is logged, so the log shows when a connection
                // was forgotten.
                if (_connectedServer == null)
                {
                    Logger.WriteLine(DebugSink.Client, "connectedServer is set to NULL");
                }
            }
        }

        /// <summary>
        /// Same object as ConnectedServer, exposed through the provider interface.
        /// </summary>
        public IServerProvider ServerProviderConnected
        {
            get
            {
                return _connectedServer;
            }
        }

        /// <summary>
        /// Maps a country code to its parsed group; rebuilt by ContinentHashPopulate on each
        /// ParseGroups and read by GetGroup when servers are filed.
        /// </summary>
        private readonly Dictionary<string, GroupSwitchable> _continentHash = new Dictionary<string, GroupSwitchable>();
        /// <summary>
        /// Servers as the current view shows them across every switchable group, skipping groups
        /// whose list is null; yields an empty array instead of throwing before ParseGroups.
        /// </summary>
        public IEnumerable<ServerBase> ServersCurrent
        {
            get
            {
                return Groups != null
                         ? Groups.OfType<GroupSwitchable>().Where(group => group.Servers != null).SelectMany(group => group.Servers)
                         : new ServerBase[] { };
            }
        }

        /// <summary>
        /// Underlying Server objects of the normal groups, read through ServerServers;
        /// ParseServers, load updates and the ranking lists search this set, and it throws while
        /// Groups is null.
        /// </summary>
        public IEnumerable<Server> ServersAll
        {
            get
            {
                return NormalGroups.SelectMany(group => group.ServerServers);
            }
        }

        public IServerProvider ServerProviderSelected
        {
            get { return _serverProviderSelected; }

            // Private, so only internal lookups change the selection; they always pass a provider
            // found in the current groups, or the geo-closest default.
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Server provider selected cannot be null.");
                }

                // Reassigning the same object does nothing, so no event, mode change or settings
                // write happens.
                if (_serverProviderSelected != value)
                {
                    // If the user selects between sub-servers of a server aggregate, we don't
                    // want to reset everything.
                    var isServerAggregateSelectionChange = _serverProviderSelected != null && _serverProviderSelected.Id == value.Id;
                    _serverProviderSelected = value;
                    // The Id is saved so SelectionLoad can find the same item again after the next
                    // server refresh.
                    _settingsProvider.SelectedItemId = _serverProviderSelected.Id;

                    // Any user-driven change of selection turns random modes off; during
                    // initialization this is skipped so a restored mode survives.
                    if (!_isInializing)
                    {
                        ServerSelectionMode = QUALAREN.ServerSelectionMode.Manual;
                    }

                    OnServerProviderSelectedChanged(new ServerProviderSelectedChangedEventArgs(isServerAggregateSelectionChange));
                }
            }
        }

        public ServerSelectionMode ServerSelectionMode
        {
            get
            {
                return _settingsProvider.ServerSelectionMode;
            }

            set
            {
                // Compares against the stored value, so listeners hear only real changes.
                if (ServerSelectionMode != value)
                {
                    _settingsProvider.ServerSelectionMode = value;
                    OnServerSelectionModeChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True for either random mode, and also in Manual mode when the selection is a whole
        /// group, because a member must then be drawn from that group.
        /// </summary>
        public bool IsRandomMode
        {
            get
            {
                return ServerSelectionMode != QUALAREN.ServerSelectionMode.Manual || ServerProviderSelected is GroupBase;
            }
        }

        public bool IsLoadBalancingEnabled
        {
            get
            {
                return _settingsProvider.IsLoadBalancingEnabled;
            }

            set
            {
                // Only a real change is persisted and announced.
                if (_settingsProvider.IsLoadBalancingEnabled != value)
                {
                    _settingsProvider.IsLoadBalancingEnabled = value;
                    OnIsLoadBalancingEnabledChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Derived from the view mode by IsLoadBalancingAllowedUpdate; it cannot be set from
        /// outside.
        /// </summary>
        public bool IsLoadBalancingAllowed
        {
            get
            {
                return _isLoadBalancingAllowed;
            }

            private set
            {
                if (_isLoadBalancingAllowed != value)
                {
                    _isLoadBalancingAllowed = value;
                    OnIsLoadBalancingAllowedChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Percentile used by CheckForLeastLoadedServer. It is stored as a string, so the getter
        /// parses it, and the constructor guarantees a non-empty value. The setter accepts only
        /// members of LoadBalancingThreshold.Values and throws for anything else.
        /// </summary>
        public int LoadBalancingThreshold
        {
            get
            {
                return int.Parse(_settingsProvider.LoadBalancingThreshold);
            }

            set
            {
                if (!QUALAREN.LoadBalancingThreshold.Values.Contains(value))
                {
                    throw new ArgumentOutOfRangeException();
                }

                _settingsProvider.LoadBalancingThreshold = value.ToString();
            }
        }

        /// <summary>
        /// Decides how wide the pool of alternative servers is (country, state, city, location, or
        /// none for SelectedServers); setting it raises no event.
        /// </summary>
        public LoadBalancingType LoadBalancingType
        {
            get
            {
                return _settingsProvider.LoadBalanceType;
            }

            set
            {
                _settingsProvider.LoadBalanceType = value;
            }
        }

        /// <summary>
        /// When false, CheckForLeastLoadedServer switches servers without asking;
        /// ConnectToTheLeastLoadedServerAsk writes it from the user's answer.
        /// </summary>
        public bool LoadBalancingWarningShow
        {
            get
            {
                return _settingsProvider.LoadBalancingWarningShow;
            }

            set
            {
                if (_settingsProvider.LoadBalancingWarningShow != value)
                {
                    _settingsProvider.LoadBalancingWarningShow = value;
                    OnLoadBalancingWarningShowChanged(EventArgs.Empty);
                }
            }
        }

        #endregion;

        #region Methods
        /// <summary>
        /// Each On... raiser below checks for subscribers first, since invoking a null event
        /// delegate would throw.
        /// </summary>
        protected void OnServerViewModeChanged(EventArgs args)
        {
            if (ServerViewModeChanged != null)
            {
                ServerViewModeChanged(this, args);
            }
        }

        protected void OnServerSelectionModeChanged(EventArgs args)
        {
            if (ServerSelectionModeChanged != null)
            {
                ServerSelectionModeChanged(this, args);
            }
        }

        private void OnServerListChanged(EventArgs args)
        {
            if (ServerListChanged != null)
            {
                ServerListChanged(this, args);
            }
        }

        protected void OnServerProviderSelectedChanged(ServerProviderSelectedChangedEventArgs args)
        {
            if (ServerProviderSelectedChanged != null)
            {
                ServerProviderSelectedChanged(this, args);
            }
        }

        private void OnServerTopListChanged(EventArgs args)
        {
            if (ServerTopListChanged != null)
            {
                ServerTopListChanged(this, args);
            }
        }

        protected void OnIsLoadBalancingEnabledChanged(EventArgs args)
        {
            if (IsLoadBalancingEnabledChanged != null)
            {
                IsLoadBalancingEnabledChanged(this, args);
            }
        }

        protected void OnIsLoadBalancingAllowedChanged(EventArgs args)
        {
            if (IsLoadBalancingAllowedChanged != null)
            {
                IsLoadBalancingAllowedChanged(this, args);
            }
        }

        private void OnLoadBalancingWarningShowChanged(EventArgs args)
        {
            if (LoadBalancingWarningShowChanged != null)
            {
                LoadBalancingWarningShowChanged(this, args);
            }
        }

        /// <summary>
        /// Gets a list of servers sorted by the geographic distance from current user's location.
        /// </summary>
        /// <param name="protocolTypes">Supported protocols. Only servers with at least one of the specified protocols in its
        /// <see cref="ServerBase.Protocols"/> property will be returned.</param>
        /// <returns>A list of servers sorted by the geographic distance from current user's location.</returns>
        public ReadOnlyCollection<Server> GetListSortedByDistanceFromLocation(ServerProtocolType protocolTypes)
        {
            // Returns null, not an empty list, when nothing is loaded, and logs a warning.
            if (Groups == null || !ServersCurrent.Any())
            {
                Logger.WriteLine(DebugSink.Client, "WARNING: Loaded servers list is either null or empty");
                return null;
            }

            // A server qualifies when it supports any one of the requested protocols (non-zero AND
            // of the flags); the nearest ServerGroupSpecialCountMax of them are kept, in ascending
            // distance.
            return
                ServersAll.Where(server => (server.Protocols & protocolTypes) > 0)
                .OrderBy(server => server.DistanceKm)
                .Take(_settingsProvider.ServerGroupSpecialCountMax)
                .ToReadOnly();
        }

        /// <summary>
        /// Persists the new test results, reloads them into the servers and rebuilds both fastest
        /// groups. Only then does it re-resolve a manual selection, because a selected ranking
        /// group may have changed size. The event comes last so listeners see the final state.
        /// </summary>
        public void UpdateFastestServers(DateTime updateTime, ReadOnlyCollection<TestPingResult> testPingResults, ReadOnlyCollection<TestSpeedResult> testSpeedResults)
        {
            ServerTopSettingUpdate(updateTime, testPingResults, testSpeedResults);
            ServersTopFastestUpdate();
            ServerProviderSelectionCalibrate();
            OnServerTopListChanged(EventArgs.Empty);
        }

        public void ServerLoadInfoUpdate(ReadOnlyCollection<ServerLoadBalancingInfo> serverLoadInfos)
        {
            // Deferred query, so each lookup below walks the current groups' servers again.
            var servers = ServersAll;

            foreach (var serverLoadInfo in serverLoadInfos)
            {
                // Matched by IP address; entries for unknown IPs are ignored, and only the first
                // server with that IP is updated.
                var server = servers.FirstOrDefault(item => item.IpAddress == serverLoadInfo.ip);
                if (server != null)
                {
                    server.LoadSet(serverLoadInfo.cap, serverLoadInfo.load);
                }
            }

            // Every server in every group is told to raise its load event, including ones whose
            // load was not in this batch.
            ServerLoadPercentageChangedRaise();
        }

        /// <summary>
        /// The order matters. Servers must be in their groups before load data and view mode apply.
        /// The connected server must be restored before the ranking groups are filled.
        /// SelectionLoad needs the geo-closest group for its default. The include-to-random marks
        /// are loaded last, onto the final server objects.
        /// </summary>
        internal void ServerInitialize(ReadOnlyCollection<ServerInfo> servers, ReadOnlyCollection<ServerLoadBalancingInfo> serverLoadInfos, GeoCoordinates geoCoordinates, bool checkRemovedServer, Action<string> logWriter)
        {
            // Suppresses the switch to Manual mode that SelectionLoad would otherwise trigger when
            // it assigns ServerProviderSelected.
            _isInializing = true;
            ParseServers(servers, geoCoordinates);
            ServerLoadInfoUpdate(serverLoadInfos);
            ServerViewModelChange(ServerViewMode);

            // When asked, a connected server that vanished from the new list is added back so it
            // can still be shown and found; logWriter is called only if that happened.
            if (checkRemovedServer)
            {
                var isUpdated = RestoreConnectedServerIfNotOnList();
                if (isUpdated)
                {
                    logWriter("Currently connected server not on the list after refresh: adding");
                }
            }

            PopulateClosestServersGroup();
            ServersTopFastestUpdate();
            OnServerListChanged(EventArgs.Empty);
            SelectionLoad();
            IsIncludedToRandomLoad();
            _isInializing = false;
        }

        /// <summary>
        /// Builds the full Groups list in a fixed order: geo-closest, fastest ping and fastest
        /// speed first, then the parsed groups in input order, then Other last. Throws
        /// DataParsingException for an empty input, and ArgumentException from the dictionary if
        /// two groups share a country code.
        /// </summary>
        public void ParseGroups(IList<GroupInfo> groupInfos)
        {
            var groups = GroupParse(groupInfos);
            ContinentHashPopulate(groups);
            Groups =
                (new GroupBase[]
                 {
                     GroupGeoClosest, GroupFastestPing, GroupFastestSpeed
                 })
                .Concat(groups)
                .Concat(new GroupSwitchable[] { GroupOther })
                .ToReadOnly();

            Logger.WriteLine(DebugSink.Client, "Groups loaded. Total number of groups: {0}", Groups.Count);
        }

        /// <summary>
        /// Throwing counterpart of ServerSelectTry; a found id becomes the selection, and thus also
        /// sets Manual mode.
        /// </summary>
        public void ServerSelect(string id)
        {
            var result = ServerSelectTry(id);

            if (result == false)
            {
                throw new InvalidOperationException(string.Format("Cannot find server with id=\"{0}\".", id));
            }
        }

        /// <summary>
        /// Rejects null and empty ids, then searches the servers of every group, ranking groups
        /// included, and throws if none matches.
        /// </summary>
        public ServerBase GetServerById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (id == string.Empty)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            var server = Groups.SelectMany(group => group.Servers).FirstOrDefault(item => item.Id == id);

            if (server == null)
            {
                throw new InvalidOperationException(string.Format("Server with id=\"{0}\" not found.", id));
            }

            return server;
        }

        /// <summary>
        /// First throws InvalidOperationException when no server has that IP.
        /// </summary>
        public Server GetServerByIp(string strIP)
        {
            return ServersAll.First(server => server.IpAddress == strIP);
        }

        /// <summary>
        /// Requires a non-empty list and a prior ParseGroups. Servers are collected per group first
        /// and written into the groups only after every entry is parsed, so an exception leaves all
        /// groups as they were.
        /// </summary>
        public void ParseServers(IList<ServerInfo> serversInfo, GeoCoordinates geoCoordinates)
        {
            if (serversInfo.Count <= 0)
            {
                throw new DataParsingException("servers");
            }

            // If we try to parse server list and there are no groups - error
            if (Groups.Count == 0)
            {
                throw new DataParsingException("Servers. Reason: Groups not loaded");
            }

            var hashListToGroups = new Dictionary<GroupSwitchable, List<Server>>();

            foreach (var item in serversInfo)
            {
                try
                {
                    // Unknown or null country codes go to the catch-all Other group.
                    var group = GetGroup(item.cc);

                    List<Server> list;
                    if (hashListToGroups.ContainsKey(group))
                    {
                        list = hashListToGroups[group];
                    }
                    else
                    {
                        list = new List<Server>();
                        hashListToGroups.Add(group, list);
                    }

                    // We need to merge servers because there could be same server in different server groups.
                    // This is because some servers are marked as belonging to e.g. to "United States"
                    // and "United States Free VPN" server group.
                    // Proxies also have their own groups ("Proxies *" and "Proxies *-F").
                    var ip = item.ip;
                    // Every server supports OpenVPN; PPTP is added only when the entry says so.
                    var protocol = ServerProtocolType.OpenVPN;
                    if (item.pptp)
                    {
                        protocol |= ServerProtocolType.PPTP;
                    }

                    // The lookup covers servers already held by the normal groups. A match is
                    // reused and gains the new protocol flags, so one object can sit in several
                    // groups.
                    var server = ServersAll.FirstOrDefault(svr => svr.IpAddress == ip);
                    if (server == null)
                    {
                        // The random-inclusion flag is the inverse of the feed's exclusion flag.
                        server = new Server(
                            item.name,
                            item.lat,
                            item.lon,
                            item.cc,
                            ip,
                            protocol,
                            !item.excluded_from_random,
                            item.tcp_port,
                            item.udp_port,
                            geoCoordinates);
                    }
                    else
                    {
                        server.Protocols |= protocol;
                    }

                    list.Add(server);
                }
                catch (Exception e)
                {
                    // Logged here with the method name, then rethrown unchanged so the caller sees
                    // the original exception.
                    Logger.WriteLine(DebugSink.Client, "ServerManager.ParseServers(). Exception caught: " + e.Message);
                    throw;
                }
            }

            foreach (var hash in hashListToGroups)
            {
                // Replaces the group's whole server list, so servers absent from this parse drop
                // out of that group.
                hash.Key.ServerListChange(hash.Value);
                var serverCollection = hash.Key.ServerAllGet();
                foreach (var server in serverCollection)
                {
                    // Each server now reports toggles of its random-inclusion flag, which
                    // Server_IsIncludedToRandomChanged saves to settings.
                    server.IsIncludedToRandomChanged += Server_IsIncludedToRandomChanged;
                }
            }
        }

        /// <summary>
        /// Returns RandomSelectionEmpty with a null server when the random pool is empty, and
        /// Success otherwise. In manual mode the result is always Success, even if load balancing
        /// later swaps the server. autoConnect only decides whether the load-balancing question may
        /// be skipped.
        /// </summary>
        public ServerNextGetResult ServerNextGetTry(bool autoConnect, out ServerBase server)
        {
            var result = ServerNextGetResult.Success;
            ReadOnlyCollection<ServerBase> selectedServer;
            server = null;
            // Snapshot taken before the branches, so the SelectedServers case below can turn
            // balancing off for this call only.
            var loadBalancingAllowed = IsLoadBalancingAllowed;

            if (IsRandomMode)
            {
                selectedServer = GetServersInRandom();

                if (selectedServer.Count == 0)
                {
                    result = ServerNextGetResult.RandomSelectionEmpty;
                }
                else
                {
                    // Random.Next with an exclusive upper bound gives an index from 0 to Count -
                    // 1, so every pool member can be picked.
                    server = selectedServer[_random.Next(0, selectedServer.Count)];
                    Logger.WriteLine(DebugSink.Client, "Randomly picked server: ");
                    Server.PrintFields(server.ConnectionInfoGet());
                }
            }
            else
            {
                // With SelectedServers there is no pool to balance across, so balancing is
                // switched off and the pool is left null; CheckForLeastLoadedServer is then never
                // reached with it.
                if (LoadBalancingType == LoadBalancingType.SelectedServers)
                {
                    loadBalancingAllowed = false;
                    selectedServer = null;
                }
                else
                {
                    // Otherwise the pool is every server in every group, and
                    // ServerLoadBalanceListGet narrows it by protocol and location.
                    selectedServer = Groups.SelectMany(group => group.Servers).ToReadOnly();
                }

                // IsRandomMode is false here, so the selection is not a group and the cast to
                // ServerBase holds.
                server = (ServerBase)ServerProviderSelected;
            }

            if (server != null)
            {
                if (loadBalancingAllowed)
                {
                    // IsLoadBalancingAllowed is re-read here, and balancing still needs the user's
                    // enabled switch.
                    if (IsLoadBalancingAllowed && IsLoadBalancingEnabled)
                    {
                        server = CheckForLeastLoadedServer(autoConnect, server, selectedServer);
                    }

                    // In manual mode the possibly swapped server becomes the new selection, so the
                    // UI shows the server actually used.
                    if (IsRandomMode == false)
                    {
                        ServerProviderSelected = server;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only the underlying servers of the normal groups, not ranking groups or
        /// aggregates; null throws.
        /// </summary>
        public bool ServerExists(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return ServersAll.Any(item => item.Id == id);
        }
        #endregion

        #region Event_Handlers

        /// <summary>
        /// Load balancing is allowed only in the Server view mode; other view modes turn it off.
        /// </summary>
        private void IsLoadBalancingAllowedUpdate()
        {
            IsLoadBalancingAllowed = ServerViewMode == ServerViewMode.Server;
        }

        void ServerManager_ServerViewModeChanged(object sender, EventArgs e)
        {
            try
            {
                IsLoadBalancingAllowedUpdate();
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared exception manager instead of escaping into the event
                // raiser in the ServerViewMode setter.
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void LoadBalancingThresholdSetDefaultIfEmpty()
        {
            Logger.WriteLine(DebugSink.Client, "LoadBalancingThreshold: {0}", _settingsProvider.LoadBalancingThreshold);
            if (string.IsNullOrEmpty(_settingsProvider.LoadBalancingThreshold))
            {
                // Ensures the LoadBalancingThreshold getter always has a number to parse; an
                // existing value is kept.
                _settingsProvider.LoadBalancingThreshold = "30"; //Default
            }
        }
        #endregion

        /// <summary>
        /// Only a manual selection is re-resolved: a group that shrank to one server yields that
        /// server, and one that grew yields the group. Random modes are left alone.
        /// </summary>
        private void ServerProviderSelectionCalibrate()
        {
            if (ServerSelectionMode == QUALAREN.ServerSelectionMode.Manual)
            {
                var oldSelectedProvider = ServerProviderSelected;
                IServerProvider newSelectedProvider;
                // The result flag is ignored; a different provider object replaces the old one.
                ServerProviderGetTry(oldSelectedProvider.Id, false, out newSelectedProvider);

                if (oldSelectedProvider != newSelectedProvider)
                {
                    ServerProviderSelected = newSelectedProvider;
                }
            }
        }

        /// <summary>
        /// Null throws; an unknown id returns false and leaves the selection unchanged.
        /// </summary>
        private bool ServerSelectTry(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            IServerProvider serverProvider;
            var success = ServerProviderGetTry(id, out serverProvider);

            if (success)
            {
                ServerProviderSelected = serverProvider;
            }

            return success;
        }

        void Server_IsIncludedToRandomChanged(object sender, EventArgs e)
        {
            try
            {
                // The sender is saved as an ISelectable; exceptions are handed to the exception
                // manager so the server raising the event is not interrupted.
                _settingsProvider.IncludeToRandomSave((ISelectable)sender);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void ServerLoadPercentageChangedRaise()
        {
            var servers = Groups.SelectMany(group => group.Servers);

            foreach (var server in servers)
            {
                server.RaiseLoadPercentageChanged();
            }
        }

        /// <summary>
        /// Builds the pool for IsRandomMode: all includable servers for Random, the user-chosen
        /// ones for RandomCustom, or the selected group's members for Manual. Manual with a
        /// non-group selection throws, as does any unknown mode.
        /// </summary>
        private ReadOnlyCollection<ServerBase> GetServersInRandom()
        {
            ReadOnlyCollection<ServerBase> servers;

            switch (ServerSelectionMode)
            {
                case QUALAREN.ServerSelectionMode.Random:
                    servers =
                        Groups.SelectMany(group => group.Servers)
                            .Where(server => server.RandomIncludable)
                            .ToReadOnly();

                    // The pool is logged sorted by load before and after
                    // ServerHelper.ServerListOpimization, so the effect of that step on load can
                    // be compared.
                    ServerHelper.ServerOptimizationLog(servers.OrderBy(item => item.LoadPercentage).ToList(), "Before optimization");
                    var serverOptimizationPercentage = Settings.Default.ServerOptimizationPercentage;
                    servers = ServerHelper.ServerListOpimization(servers, serverOptimizationPercentage);
                    // The setting is a fraction, so multiplying by 100 gives the logged percent:
                    // 0.25 logs as 25%.
                    ServerHelper.ServerOptimizationLog(servers, string.Format("After {0}% optimization", (int)(serverOptimizationPercentage * 100)));
                    break;
                case QUALAREN.ServerSelectionMode.RandomCustom:
                    servers =
                        Groups.SelectMany(group => group.Servers)
                            .Where(server => server.IsIncludedToRandom)
                            .ToReadOnly();
                    break;
                case QUALAREN.ServerSelectionMode.Manual:
                    if (ServerProviderSelected is GroupBase)
                    {
                        var group = (GroupBase)ServerProviderSelected;
                        servers = group.Servers;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }

                    break;
                default:
                    throw new NotImplementedException();
            }

            Logger.WriteLine(DebugSink.Client, "Number of servers in the servers pool = {0}. Servers: ", servers.Count);
            return servers;
        }

        /// <summary>
        /// Returns the given server unless at least two candidates exist and its load is above the
        /// threshold-percentile load. In that case it returns the least loaded candidate, after
        /// asking the user when the warning is on and the dialog may be shown.
        /// </summary>
        private ServerBase CheckForLeastLoadedServer(bool autoConnect, ServerBase server, ReadOnlyCollection<ServerBase> availableServers)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            if (availableServers == null)
            {
                throw new ArgumentNullException("availableServers");
            }

            Logger.WriteLine(DebugSink.Client, "VPNClientManager.CheckForLeastLoadedServer()");

            var lbServerList = ServerLoadBalanceListGet(server, availableServers);

            if (lbServerList.Skip(1).Any())
            {
                // Ascending load, so index 0 is the least loaded candidate.
                var orderedByLoad = lbServerList.OrderBy(item => item.LoadPercentage).ToArray();
                Logger.WriteLine(DebugSink.Client, "Load Balancing server list sorted by load: ");
                Server.PrintServers(orderedByLoad);
                var ldbThreshold = LoadBalancingThreshold;

                // With two candidates and a threshold of 50 or more, the percentile index would be
                // 1, the busier server. Capping at 49 gives 2 * 49 / 100 = 0, so the comparison is
                // against the lighter server.
                if (orderedByLoad.Length == 2)
                {
                    if (ldbThreshold >= 50)
                    {
                        ldbThreshold = 49;
                    }
                }

                // Integer division picks the percentile position: 10 candidates at threshold 30
                // give 10 * 30 / 100 = 3, the fourth least loaded load.
                var thresholdIdx = orderedByLoad.Length * ldbThreshold / 100;
                var thresholdLoad = orderedByLoad[thresholdIdx].LoadPercentage;
                // A zero percentile load means nothing to compare against, so the server is kept;
                // otherwise only a server busier than that load is swapped.
                if (thresholdLoad > 0 && server.LoadPercentage > thresholdLoad)
                {
                    var leastLoadedServer = orderedByLoad.First();
                    bool result = true;
                    // The question is skipped only for automatic connects with IP cycling enabled;
                    // there the swap happens silently.
                    if (!_settingsProvider.IsIpCycleEnabled || !autoConnect)
                    {
                        if (LoadBalancingWarningShow && !_loadBalancingWarningDialogDisplayed)
                        {
                            _loadBalancingWarningDialogDisplayed = true;
                            // The flag is set around the dialog call so a reentrant call cannot
                            // open a second question; if the dialog is already up, result stays
                            // true and the swap proceeds.
                            result = ConnectToTheLeastLoadedServerAsk(leastLoadedServer.Title);
                            _loadBalancingWarningDialogDisplayed = false;
                        }
                    }

                    if (result)
                    {
                        server = leastLoadedServer;
                    }
                }
            }

            return server;
        }

        /// <summary>
        /// Shows the question through ServiceLocator.MessageService with the threshold and target
        /// name. If the user opts for automatic balancing next time, later warnings are turned off.
        /// The return value says whether to switch now.
        /// </summary>
        public bool ConnectToTheLeastLoadedServerAsk(string leastLoadedServerName)
        {
            var args = new LoadBalanceAskArgs(LoadBalancingThreshold, leastLoadedServerName);
            var result = ServiceLocator.MessageService.LoadBalanceAsk(args);
            LoadBalancingWarningShow = !result.AutoLoadBalanceNextTime;
            return result.ApplyLoadBalance;
        }

        private IEnumerable<ServerBase> ServerLoadBalanceListGet(ServerBase server, ReadOnlyCollection<ServerBase> availableServers)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            if (availableServers == null)
            {
                throw new ArgumentNullException("availableServers");
            }

            Logger.WriteLine(DebugSink.Client, "VPNClientManager.BuildLBServerList(): LB type: {0}", LoadBalancingType.ToString());

            // Candidates must share at least one protocol flag with the user's protocol setting;
            // the chosen server itself can be among them.
            var result = availableServers.Where(item => (item.Protocols & _settingsProvider.ProtocolType) != 0);

            // Each case narrows the previous one: Location requires country, state, city and
            // location id all to match.
            switch (LoadBalancingType)
            {
                case LoadBalancingType.Country:
                    result = result.Where(item => string.Equals(item.Country, server.Country));
                    break;

                case LoadBalancingType.State:
                    result = result.Where(item => string.Equals(item.Country, server.Country) && string.Equals(item.State, server.State));
                    break;

                case LoadBalancingType.City:
                    result = result.Where(
                        item => string.Equals(item.Country, server.Country)
                             && string.Equals(item.State, server.State)
                             && string.Equals(item.City, server.City));
                    break;

                case LoadBalancingType.Location:
                    result = result.Where(
                        item => string.Equals(item.Country, server.Country)
                             && string.Equals(item.State, server.State)
                             && string.Equals(item.City, server.City)
                             && string.Equals(item.LocationId, server.LocationId));
                    break;

                // Selected server only = no load balancing
                case LoadBalancingType.SelectedServers:
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Re-resolves the current selection by its id after the view mode changed; with no
        /// selection yet nothing happens.
        /// </summary>
        private void ServerProviderSelectionUpdate()
        {
            var oldSelectedProvider = ServerProviderSelected;
            if (oldSelectedProvider != null)
            {
                var oldSelectedProviderId = oldSelectedProvider.Id;
                ServerProviderSelectionUpdate(oldSelectedProviderId);
            }
        }

        private void ServerProviderSelectionUpdate(string serverProviderId)
        {
            IServerProvider newSelectedProvider;
            // Searches groups and the current view's servers without looking inside aggregates.
            var found = ServerProviderGetTry(serverProviderId, out newSelectedProvider);

            if (found == false)
            {
                // The Server behind that id is looked up and used directly in Server view. In
                // other views the aggregate containing a sub-server with that id is taken instead.
                // First throws if neither exists.
                var oldSelectedProvider = ServerProviderActualGet(serverProviderId);
                if (ServerViewMode == ServerViewMode.Server)
                {
                    newSelectedProvider = oldSelectedProvider;
                }
                else
                {
                    // Searching through all Server Aggregates
                    Func<ServerAggregate, bool> predicate = server => server.Servers.Any(subServer => subServer.Id == oldSelectedProvider.Id);
                    newSelectedProvider = NormalGroups
                        .SelectMany(group => group.Servers)
                        .Cast<ServerAggregate>()
                        .First(predicate);
                }
            }

            ServerProviderSelected = newSelectedProvider;
        }

        /// <summary>
        /// Searches the full server lists of non-empty normal groups for the id and returns the
        /// Server behind it, unwrapping an aggregate to its Server; First throws when the id is
        /// unknown.
        /// </summary>
        private Server ServerProviderActualGet(string serverProviderId)
        {
            var resultServerBase = NormalGroups
                .Where(group => !group.ServerServers.IsNullOrEmpty())
                .SelectMany(group => group.ServerAllGet())
                .First(server => server.Id == serverProviderId);

            Server result;
            if (resultServerBase is Server)
            {
                result = (Server)resultServerBase;
            }
            else if (resultServerBase is ServerAggregate)
            {
                result = ((ServerAggregate)resultServerBase).Server;
            }
            else
            {
                throw new NotImplementedException();
            }

            return result;
        }

        #region ServerTop
        /// <summary>
        /// Stores the test time and replaces the saved ping and speed lists only when results are
        /// given, so a null argument keeps the previous list; settings are then saved.
        /// </summary>
        private void ServerTopSettingUpdate(DateTime updateTime, ReadOnlyCollection<TestPingResult> testPingResults, ReadOnlyCollection<TestSpeedResult> testSpeedResults)
        {
            _settingsProvider.ServerTopCreationTime = updateTime;

            if (testPingResults != null)
            {
                _settingsProvider.ServerPingTop =
                    testPingResults.Select(item => new ServerPingInfo { ServerId = item.Id, Ping = item.Ping }).ToArray();
            }

            if (testSpeedResults != null)
            {
                _settingsProvider.ServerSpeedTop =
                    testSpeedResults.Select(item => new ServerSpeedInfo { ServerId = item.Id, Speed = item.Speed }).ToArray();
            }

            _settingsProvider.UserSettingsSave();
        }
        #endregion

        /// <summary>
        /// The default choice is the nearest server; First throws if the geo-closest group is
        /// empty.
        /// </summary>
        private ServerBase ServerDefaultGet()
        {
            return GroupGeoClosest.Servers.First();
        }

        #region Load Selection
        /// <summary>
        /// Restores the saved selection by id, falling back to the default server when none is
        /// saved or it is no longer found.
        /// </summary>
        private void SelectionLoad()
        {
            string selectedServerId = _settingsProvider.SelectedItemId;
            var isServerSelected = false;
            IServerProvider serverProvider = null;
            if (string.IsNullOrEmpty(selectedServerId) == false)
            {
                isServerSelected = SelectionLoadTry(selectedServerId, out serverProvider);
            }

            if (isServerSelected == false)
            {
                serverProvider = ServerDefaultGet();
            }

            ServerProviderSelected = serverProvider;
        }

        /// <summary>
        /// The two special ids switch to a random mode and still return true with the default
        /// server as the selection. Any other id is searched including aggregate sub-servers.
        /// </summary>
        private bool SelectionLoadTry(string id, out IServerProvider serverProvider)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var isDefaultFunction = false;
            var isServerSelected = true;

            if (id == " Connect to a random server (not recommended)")
            {
                ServerSelectionMode = QUALAREN.ServerSelectionMode.Random;
                isDefaultFunction = true;
                serverProvider = null;
            }
            else if (id == " Connect to a random server (Custom)")
            {
                ServerSelectionMode = QUALAREN.ServerSelectionMode.RandomCustom;
                isDefaultFunction = true;
                serverProvider = null;
            }
            else
            {
                isServerSelected = ServerProviderGetTry(id, true, out serverProvider);
            }

            if (isDefaultFunction)
            {
                serverProvider = ServerDefaultGet();
            }

            return isServerSelected;
        }
        #endregion

        #region Server and Group Manage Methods
        /// <summary>
        /// Plain lookup that does not look inside aggregates.
        /// </summary>
        private bool ServerProviderGetTry(string id, out IServerProvider provider)
        {
            return ServerProviderGetTry(id, false, out provider);
        }

        /// <summary>
        /// A group id resolves to its only server when it has one member, or to the group itself
        /// with more. An empty group gives null, and the server search is then skipped. Other ids
        /// are matched against every group's servers, then optionally against aggregate sub-servers
        /// outside Server view.
        /// </summary>
        private bool ServerProviderGetTry(string id, bool checkServerAggegates, out IServerProvider provider)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            provider = null;

            var groupSearch = Groups.FirstOrDefault(item => item.Id == id);
            if (groupSearch != null)
            {
                if (groupSearch.Servers.Count == 1)
                {
                    provider = groupSearch.Servers.First();
                }
                else if (groupSearch.Servers.Count > 1)
                {
                    provider = groupSearch;
                }
            }
            else
            {
                provider = Groups.SelectMany(item => item.Servers).Cast<IServerProvider>().FirstOrDefault(item => item.Id == id);

                if (provider == null)
                {
                    if (checkServerAggegates && ServerViewMode != ServerViewMode.Server)
                    {
                        // Outside Server view the normal groups' servers are treated as
                        // aggregates, so the Cast expects every one of them to be a
                        // ServerAggregate.
                        var servers = NormalGroups.SelectMany(item => item.Servers.Cast<ServerAggregate>());
                        provider = servers
                            .FirstOrDefault(serverAggregate => serverAggregate.Servers.Any(innerServer => innerServer.Id == id));
                    }
                }
            }

            return provider != null;
        }
        #endregion

        /// <summary>
        /// Null throws; the map is cleared first so groups from an earlier ParseGroups call do not
        /// linger.
        /// </summary>
        private void ContinentHashPopulate(IEnumerable<GroupSwitchable> groups)
        {
            if (groups == null)
            {
                throw new ArgumentNullException("groups");
            }

            _continentHash.Clear();

            foreach (var item in groups)
            {
                _continentHash.Add(item.CountryCode, item);
            }
        }

        #region Group Parse
        /// <summary>
        /// Throws DataParsingException for an empty list; entries missing a country code or a name
        /// are logged and skipped, so the result can still be empty.
        /// </summary>
        private GroupSwitchable[] GroupParse(IList<GroupInfo> groupInfos)
        {
            if (groupInfos.Count <= 0)
            {
                throw new DataParsingException("groups");
            }

            var groupList = new List<GroupSwitchable>();

            foreach (var item in groupInfos)
            {
                if (string.IsNullOrEmpty(item.cc))
                {
                    Logger.WriteLine(DebugSink.Client, "ERROR: country code is empty string");
                    continue;
                }

                if (string.IsNullOrEmpty(item.group_name))
                {
                    Logger.WriteLine(DebugSink.Client, "ERROR: group name is empty string");
                    continue;
                }

                var group = new GroupSwitchable(item.group_name, item.cc);
                groupList.Add(group);
            }

            return groupList.ToArray();
        }
        #endregion

        #region Server View Model Methods
        /// <summary>
        /// Propagates the view mode to every normal group; ranking groups are not switched.
        /// </summary>
        private void ServerViewModelChange(ServerViewMode value)
        {
            foreach (var group in NormalGroups)
            {
                group.ServerViewChange(value);
            }
        }

        #endregion

        #region GroupCreate
        private Group GroupGeoClosestCreate()
        {
            return new Group("10 closest servers based on geographic distance");
        }

        /// <summary>
        /// The title callback shows the static title until a ranking time is stored, then the
        /// dynamic one with that date.
        /// </summary>
        private Group GroupFastestPingCreate()
        {
            return new Group(Resources.GroupTitleFastestPing, () =>
            {
                return _settingsProvider.ServerTopCreationTime == null
                         ? Resources.GroupTitleFastestPing
                         : string.Format(Resources.GroupTitleFastestPingDynamic, _settingsProvider.ServerTopCreationTime.Value.ToShortDateString());
            });
        }

        private Group GroupFastestSpeedCreate()
        {
            return new Group("Servers with the highest Speed Test score");
        }

        private GroupSwitchable GroupOtherCreate()
        {
            // A null country code keeps this group out of the country map; GetGroup reaches it
            // only as the fallback.
            return new GroupSwitchable("Other", null);
        }

        /// <summary>
        /// Keeps servers with a known ping that support a protocol in the Both flags, lowest ping
        /// first, capped at ServerGroupSpecialCountMax.
        /// </summary>
        private void GroupFastestPingUpdate()
        {
            GroupFastestPing.ServerListChange(
                ServersAll.Where(server => ((int)server.Protocols & (int)ServerProtocolType.Both) > 0 && server.Ping != null)
                .OrderBy(server => server.Ping.Value)
                .Take(_settingsProvider.ServerGroupSpecialCountMax));
        }

        /// <summary>
        /// Same filter for speed, but highest speed first.
        /// </summary>
        private void GroupFastestSpeedUpdate()
        {
            GroupFastestSpeed.ServerListChange(
                ServersAll.Where(server => ((int)server.Protocols & (int)ServerProtocolType.Both) > 0 && server.Speed != null)
                .OrderByDescending(server => server.Speed.Value)
                .Take(_settingsProvider.ServerGroupSpecialCountMax));
        }
        #endregion

        #region Group Servers
        /// <summary>
        /// Falls back to the catch-all Other group when the code is null or unmapped, so it never
        /// returns null.
        /// </summary>
        private GroupSwitchable GetGroup(string countryCode)
        {
            GroupSwitchable result = null;
            if (countryCode != null && _continentHash.ContainsKey(countryCode))
            {
                result = _continentHash[countryCode];
            }

            if (result == null)
            {
                result = GroupOther;
            }

            return result;
        }

        /// <summary>
        /// Fills the geo-closest group with the nearest servers supporting either protocol.
        /// </summary>
        private void PopulateClosestServersGroup()
        {
            var groupItems = GetListSortedByDistanceFromLocation(ServerProtocolType.Both);
            GroupGeoClosest.ServerListChange(groupItems);
        }

        #endregion

        #region ServersTop
        /// <summary>
        /// Only runs when a saved list exists. Each normal-group server then takes its saved ping,
        /// or null when absent, which keeps it out of the fastest group.
        /// </summary>
        private void ServerTopPingLoad()
        {
            if (_settingsProvider.ServerPingTop != null)
            {
                var serverPingAll = _settingsProvider.ServerPingTop;
                foreach (var server in ServersAll)
                {
                    var item = serverPingAll.FirstOrDefault(pingItem => pingItem.ServerId == server.Id);
                    server.Ping = item == null ? (long?)null : item.Ping;
                }
            }
        }

        private void ServerTopSpeedLoad()
        {
            if (_settingsProvider.ServerSpeedTop != null)
            {
                var serverSpeedAll = _settingsProvider.ServerSpeedTop;
                foreach (var server in ServersAll)
                {
                    var item = serverSpeedAll.FirstOrDefault(speedItem => speedItem.ServerId == server.Id);
                    server.Speed = item == null ? (long?)null : item.Speed;
                }
            }
        }
        #endregion

        #region IncludeToRandom
        /// <summary>
        /// Every server shown in any group gets its flag from the saved id set; ids not in the set
        /// are set to false.
        /// </summary>
        private void IsIncludedToRandomLoad()
        {
            var includedServerItems = _settingsProvider.SettingServerIncludeToRandomGet();
            var servers = Groups.SelectMany(group => group.Servers);
            foreach (var server in servers)
            {
                server.IsIncludedToRandom = includedServerItems.Contains(server.Id);
            }
        }
        #endregion

        #region Connected Server
        /// <summary>
        /// Re-adds the connected server to its flag's group (or Other) when its id is no longer
        /// found, and marks it for deletion. Returns whether that happened.
        /// </summary>
        private bool RestoreConnectedServerIfNotOnList()
        {
            IServerProvider provider;
            var isUpdated = _connectedServer != null && !ServerProviderGetTry(ConnectedServer.Id, out provider);
            if (isUpdated)
            {
                var group = GetGroup(_connectedServer.FlagIconCode);
                var newList = group.ServerServers.Concat(new[] { _connectedServer });
                group.ServerListChange(newList);
                _connectedServer.ToBeDeleted = true;
            }

            return isUpdated;
        }
        #endregion

        /// <summary>
        /// Each ranking group is rebuilt only after its values are reloaded into the servers.
        /// </summary>
        private void ServersTopFastestUpdate()
        {
            ServerTopPingLoad();
            GroupFastestPingUpdate();
            ServerTopSpeedLoad();
            GroupFastestSpeedUpdate();
        }

        #region IncludeServerToRandom
        /// <summary>
        /// Captures the random-inclusion marks separately for ranking and normal groups, unwrapping
        /// aggregates to their Server so the ids survive a view switch.
        /// </summary>
        private ServerManager.SelectionState ServerIncludeToRandomGet()
        {
            Func<IEnumerable<GroupBase>, ReadOnlyCollection<ISelectable>> selectionLoad = groups
                => groups
                    .SelectMany(group => group.Servers)
                    .Where(server => server.IsIncludedToRandom)
                    .Select(server => server is Server ? (Server)server : ((ServerAggregate)server).Server)
                    .Cast<ISelectable>()
                    .ToReadOnly();

            var specialGroupItems = selectionLoad(SpecialGroups.Cast<GroupBase>());
            var normalGroupItems = selectionLoad(NormalGroups.Cast<GroupBase>());
            return new SelectionState(specialGroupItems, normalGroupItems);
        }

        /// <summary>
        /// Null throws. Clears IsSelected everywhere, then sets IsIncludedToRandom on servers in
        /// the new view whose id matches a captured item, directly or through their contents.
        /// Finally it saves the normal groups' full server lists.
        /// </summary>
        private void ServerIncludeToRandomUpdate(SelectionState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            DeselectAll();
            var specialGroupServers = SpecialGroups.SelectMany(group => group.Servers).ToReadOnly();
            var normalGroupServers = NormalGroups.SelectMany(group => group.Servers).ToReadOnly();
            SelectServers(specialGroupServers, state.SpecialGroupItems);
            SelectServers(normalGroupServers, state.NormalGroupItems);
            _settingsProvider.IncludeToRandomSave(NormalGroups.SelectMany(group => group.ServerAllGet()).Cast<ISelectable>().ToReadOnly());
        }

        private void DeselectAll()
        {
            var allServers = Groups.SelectMany(group => group.ServerAllGet()).Cast<ISelectable>().ToReadOnly();
            foreach (var server in allServers)
            {
                server.IsSelected = false;
            }
        }

        private void SelectServers(ReadOnlyCollection<ServerBase> servers, ReadOnlyCollection<ISelectable> selectedItems)
        {
            if (servers == null)
            {
                throw new ArgumentNullException("servers");
            }

            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            foreach (var selectedItem in selectedItems)
            {
                // EqualsOrContents lets an aggregate match a captured sub-server id, and a server
                // match its own id.
                var matchesSelectedItem = servers.Where(server => server.EqualsOrContents(selectedItem.Id));
                foreach (var server in matchesSelectedItem)
                {
                    server.IsIncludedToRandom = true;
                }
            }
        }

        /// <summary>
        /// Immutable snapshot of the random-inclusion items taken before a view switch; both lists
        /// are required.
        /// </summary>
        private class SelectionState
        {
            private readonly ReadOnlyCollection<ISelectable> _specialGroupItems;
            private readonly ReadOnlyCollection<ISelectable> _normalGroupItems;

            public SelectionState(ReadOnlyCollection<ISelectable> specialGroupItems, ReadOnlyCollection<ISelectable> normalGroupItems)
            {
                if (specialGroupItems == null)
                {
                    throw new ArgumentNullException("specialGroupItems");
                }

                if (normalGroupItems == null)
                {
                    throw new ArgumentNullException("normalGroupItems");
                }

                _specialGroupItems = specialGroupItems;
                _normalGroupItems = normalGroupItems;
            }

            public ReadOnlyCollection<ISelectable> SpecialGroupItems
            {
                get
                {
                    return _specialGroupItems;
                }
            }

            public ReadOnlyCollection<ISelectable> NormalGroupItems
            {
                get
                {
                    return _normalGroupItems;
                }
            }
        }
        #endregion
    }
}
