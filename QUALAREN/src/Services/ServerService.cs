/*
 * Wraps a ServerManager so callers reach server lists, view and selection modes, load-balancing
 * settings and the fastest-server groups through one service. Every property, event and method
 * reads or writes the manager directly, so this class keeps no server state of its own. The state
 * machine is consulted only when a server is selected, and the call is refused unless the current
 * state is Disconnected or Connected. Event subscriptions are forwarded to the manager, which
 * stores and raises them.
 */
using System;
using System.Collections.ObjectModel;
using QUALAREN.StateMachine;

namespace QUALAREN.Services
{
    /// <summary>
    /// Facade over ServerManager; it adds a state check only to server selection, and all other
    /// members pass straight through.
    /// </summary>
    internal class ServerService : ServiceBase, IServerService
    {
        /// <summary>
        /// The single source of every value returned here; getters read it live on each access, so
        /// results change as soon as the manager changes.
        /// </summary>
        private readonly ServerManager _serverManager;
        /// <summary>
        /// Read only through CurrentState in ServerSelect; this class never enqueues events on it.
        /// </summary>
        private readonly IStateMachine _stateMachine;

        /// <summary>
        /// The base constructor runs before the null checks below, so it receives
        /// serviceProviderGetter even when a later argument is null and construction then throws.
        /// </summary>
        public ServerService(ServerManager serverManager, IStateMachine stateMachine, Func<IServiceProvider> serviceProviderGetter)
            : base(serviceProviderGetter)
        {
            if (serverManager == null) throw new ArgumentNullException("serverManager");
            if (stateMachine == null) throw new ArgumentNullException("stateMachine");

            _serverManager = serverManager;
            _stateMachine = stateMachine;
        }

        public ServerViewMode ServerViewMode
        {
            get { return _serverManager.ServerViewMode; }
        }

        public ServerSelectionMode ServerSelectionMode
        {
            get { return _serverManager.ServerSelectionMode; }
        }

        public ReadOnlyCollection<GroupBase> Groups
        {
            get { return _serverManager.Groups; }
        }

        public IServerProvider ServerProviderSelected
        {
            get { return _serverManager.ServerProviderSelected; }
        }

        /// <summary>
        /// Handlers attached here end up on the manager, so removing one through this service
        /// detaches it from the manager with the same delegate instance.
        /// </summary>
        public event EventHandler ServerViewModeChanged
        {
            add { _serverManager.ServerViewModeChanged += value; }
            remove { _serverManager.ServerViewModeChanged -= value; }
        }

        public event EventHandler ServerSelectionModeChanged
        {
            add { _serverManager.ServerSelectionModeChanged += value; }
            remove { _serverManager.ServerSelectionModeChanged -= value; }
        }

        public event EventHandler ServerListChanged
        {
            add { _serverManager.ServerListChanged += value; }
            remove { _serverManager.ServerListChanged -= value; }
        }

        public event EventHandler<ServerProviderSelectedChangedEventArgs> ServerProviderSelectedChanged
        {
            add { _serverManager.ServerProviderSelectedChanged += value; }
            remove { _serverManager.ServerProviderSelectedChanged -= value; }
        }

        public event EventHandler ServerTopListChanged
        {
            add { _serverManager.ServerTopListChanged += value; }
            remove { _serverManager.ServerTopListChanged -= value; }
        }

        /// <summary>
        /// Selection is refused in transitional states such as connecting or speed testing, where
        /// changing the target server mid-operation is not allowed.
        /// </summary>
        public void ServerSelect(string id)
        {
            // CurrentState is read once per comparison. Traced: in Connected the first test is
            // true and the second false, so the call goes on; in SpeedTest both are true, so it
            // throws.
            if (_stateMachine.CurrentState != StateMachineStateId.Disconnected
                && _stateMachine.CurrentState != StateMachineStateId.Connected)
            {
                throw new InvalidOperationException("Cannot change selected server while not in Disconnected or Connected state.");
            }

            // The id is not checked here; callers can test it first with ServerExists, and what an
            // unknown or null id does is left to the manager.
            _serverManager.ServerSelect(id);
        }

        public bool ServerExists(string id)
        {
            return _serverManager.ServerExists(id);
        }

        /// <summary>
        /// Unlike ServerSelect, the mode setters below are not gated by the state machine and apply
        /// in any state.
        /// </summary>
        public void ServerSelectionModeSet(ServerSelectionMode value)
        {
            _serverManager.ServerSelectionMode = value;
        }

        public void ServerViewModeSet(ServerViewMode value)
        {
            _serverManager.ServerViewMode = value;
        }

        #region Fastest servers

        /// <summary>
        /// Spelled with its full namespace because only System and System.Collections.ObjectModel
        /// are imported.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ServerBase> ServersCurrent
        {
            get { return _serverManager.ServersCurrent; }
        }

        /// <summary>
        /// Writes go directly to the manager; any change event is raised there through the
        /// forwarded IsLoadBalancingEnabledChanged.
        /// </summary>
        public bool IsLoadBalancingEnabled
        {
            get { return _serverManager.IsLoadBalancingEnabled; }
            set { _serverManager.IsLoadBalancingEnabled = value; }
        }

        /// <summary>
        /// Read-only here, so callers cannot force load balancing on; they learn of changes through
        /// IsLoadBalancingAllowedChanged.
        /// </summary>
        public bool IsLoadBalancingAllowed
        {
            get { return _serverManager.IsLoadBalancingAllowed; }
        }

        /// <summary>
        /// The value is passed through unvalidated, so range checks, if any, belong to the manager.
        /// </summary>
        public int LoadBalancingThreshold
        {
            get { return _serverManager.LoadBalancingThreshold; }
            set { _serverManager.LoadBalancingThreshold = value; }
        }

        public LoadBalancingType LoadBalancingType
        {
            get { return _serverManager.LoadBalancingType; }
            set { _serverManager.LoadBalancingType = value; }
        }

        public bool LoadBalancingWarningShow
        {
            get { return _serverManager.LoadBalancingWarningShow; }
            set { _serverManager.LoadBalancingWarningShow = value; }
        }

        public event EventHandler IsLoadBalancingAllowedChanged
        {
            add { _serverManager.IsLoadBalancingAllowedChanged += value; }
            remove { _serverManager.IsLoadBalancingAllowedChanged -= value; }
        }

        public event EventHandler IsLoadBalancingEnabledChanged
        {
            add { _serverManager.IsLoadBalancingEnabledChanged += value; }
            remove { _serverManager.IsLoadBalancingEnabledChanged -= value; }
        }

        public event EventHandler LoadBalancingWarningShowChanged
        {
            add { _serverManager.LoadBalancingWarningShowChanged += value; }
            remove { _serverManager.LoadBalancingWarningShowChanged -= value; }
        }

        /// <summary>
        /// Each group is returned as the manager holds it at the moment of the call, with no copy
        /// kept in this class.
        /// </summary>
        public Group GroupGeoClosest
        {
            get { return _serverManager.GroupGeoClosest; }
        }

        public Group GroupFastestPing
        {
            get { return _serverManager.GroupFastestPing; }
        }

        public Group GroupFastestSpeed
        {
            get { return _serverManager.GroupFastestSpeed; }
        }

        /// <summary>
        /// Forwards ping and speed results with their timestamp so the manager can rebuild the
        /// fastest-ping and fastest-speed groups.
        /// </summary>
        public void UpdateFastestServers(DateTime updateTime, ReadOnlyCollection<TestPingResult> testPingResults,
            ReadOnlyCollection<TestSpeedResult> testSpeedResults)
        {
            // The timestamp and both result collections pass through unchecked, so null or empty
            // collections are handled, if at all, by the manager.
            _serverManager.UpdateFastestServers(updateTime, testPingResults, testSpeedResults);
        }

        #endregion
    }
}
