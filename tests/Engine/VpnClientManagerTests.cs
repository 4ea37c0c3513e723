using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ELDERIA;
using QUALAREN;
using QUALAREN.DataTypes;
using QUALAREN.Properties;
using QUALAREN.StateMachine;
using QUALAREN.StateMachine.Events;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// The engine built as the UI builds it (AppDelegate.VpnClientManagerCreate), with test doubles
    /// for the VPN clients and the macOS parts, driven through its public calls.
    /// </summary>
    [Collection("Engine")]
    public class VpnClientManagerTests
    {
        readonly ConcurrentQueue<string> _states = new ConcurrentQueue<string>();
        readonly GuiDouble _gui = new GuiDouble();
        StaticData _loadedData;

        VpnClientManager ManagerCreate()
        {
            EngineEnvironment.Ensure();
            Settings settings = Settings.Default;
            settings.IsAutoConnect = false;
            settings.IsIpCycleEnabled = false;
            settings.ShowWarningNoConnection = false;
            settings.ProxyType = WebProxyType.None;
            settings.ServerSelectionMode = ServerSelectionMode.Random;
            settings.VpnClientSelected = Constants.VpnClientNames.OpenVpn;

            var manager = new VpnClientManager(null, ServiceLocator.SettingsProvider, 2 * 60 * 60 * 1000, 15, new CmdLineArgs(),
                new VpnClientDiscovererDouble(), new ApplicationHelperDouble(), new PingDouble(),
                new SibManagerCoreDouble(), new SibPersistenceHelperDouble());
            manager.VpnClientGuiSet(_gui);

            IStateTransitionNotifier n = manager.StateTransitionNotifier;
            n.LoadingStateEntered += (s, e) => StateEntered(manager, "Loading");
            n.LoadingFailedStateEntered += (s, e) => StateEntered(manager, "LoadingFailed");
            n.DisconnectedStateEntered += (s, e) => StateEntered(manager, "Disconnected");
            n.DisconnectedWaitingStateEntered += (s, e) => StateEntered(manager, "DisconnectedWaiting");
            n.AuthenticationStateEntered += (s, e) => StateEntered(manager, "Authentication");
            n.ConnectingStateEntered += (s, e) => StateEntered(manager, "Connecting");
            n.ConnectedStateEntered += (s, e) => StateEntered(manager, "Connected");
            n.DisconnectingStateEntered += (s, e) => StateEntered(manager, "Disconnecting");
            n.TerminalStateEntered += (s, e) => StateEntered(manager, "Terminal");
            return manager;
        }

        /// <summary>
        /// Entry events come before the state's OnEntry; when a load result is given, it is queued
        /// here ahead of the loader's own (failed) result, as the API would have answered.
        /// </summary>
        void StateEntered(VpnClientManager manager, string state)
        {
            _states.Enqueue(state);
            if (state == "Loading" && _loadedData != null)
            {
                var ipInfo = new IpInfo { IP = "127.0.0.1", country_name = "Testland", country_code = "TL", city = "Home", latitude = 50, longitude = 10 };
                manager.StateMachine.EnqueueEvent(new IpInfoStaticDataLoadCompletedEvent(true,
                    new TaskResult<IpInfo>(ipInfo, true, null), new TaskResult<StaticData>(_loadedData, true, null)));
            }
        }

        void WaitState(string state, int count = 1)
        {
            EngineEnvironment.WaitFor(() => _states.Count(s => s == state) >= count, state + " #" + count + " (states: " + string.Join(",", _states) + ")");
        }

        void Terminate(VpnClientManager manager)
        {
            bool terminated = false;
            manager.Terminated += (s, e) => terminated = true;
            ((IVpnClientEngine)manager).Terminate();
            EngineEnvironment.WaitFor(() => terminated, "Terminated");
            manager.Dispose();
        }

        static StaticData StaticDataCreate()
        {
            return new StaticData
            {
                timestamp = "1", timestampClient = string.Empty, config = "client\n", OpenVpnProtocol = "udp",
                UpdateInfo = new UpdateInfo { Version = "0.9", DownloadUrl = "https://127.0.0.1/d", ChangelogUrl = "https://127.0.0.1/c" },
                plans = new List<string> { "5", "25", "50" },
                groups = new List<GroupInfo> { new GroupInfo { cc = "US", group_name = "USA" }, new GroupInfo { cc = "DE", group_name = "Germany" } },
                servers = new List<ServerInfo>
                {
                    new ServerInfo { name = "USA, New York (LOC1 S1)", cc = "US", ip = "127.0.0.2", lat = 40.7, lon = -74, pptp = true, tcp_port = 443, udp_port = 1194 },
                    new ServerInfo { name = "Germany, Berlin (LOC2 S1)", cc = "DE", ip = "127.0.0.3", lat = 52.5, lon = 13.4, pptp = true, tcp_port = 443, udp_port = 1194 }
                },
                load = new List<ServerLoadBalancingInfo>()
            };
        }

        [Fact]
        public void StartupLoad_NoServerAnswers_LoadingFailed_ReloadFailsAgain_TerminateRaisesTerminated()
        {
            var manager = ManagerCreate();
            int stopsBefore = VpnClientDouble.StopsIfExists;

            manager.StartupLoad();
            WaitState("LoadingFailed");
            Assert.Equal(new[] { "Loading", "LoadingFailed" }, _states.ToArray());
            Assert.Equal(StateMachineStateId.LoadingFailed, manager.CurrentConnectionState);
            // Loading first stops what any VPN client left running.
            Assert.True(VpnClientDouble.StopsIfExists >= stopsBefore + 2);
            Assert.Null(manager.IpAddressOriginal);

            manager.StartupLoad();
            WaitState("LoadingFailed", 2);

            Terminate(manager);
            Assert.Equal("Terminal", _states.Last());
        }

        [Fact]
        public void Loaded_ConnectDisconnect_OpenVpnAndPptp_ThenReconnect()
        {
            _loadedData = StaticDataCreate();
            var manager = ManagerCreate();
            var ipChanges = 0;
            manager.IpAddressOriginalChanged += (s, e) => ipChanges++;

            manager.StartupLoad();
            WaitState("Disconnected");
            Assert.Equal("127.0.0.1", manager.IpAddressOriginal.IpAddress);
            Assert.Equal(1, ipChanges);
            Assert.Equal("Home", manager.GeoLocationOriginal.City);
            Assert.Equal("client\n", manager.OpenVpnClientConfigData);
            Assert.Equal(2, manager.ServerManager.ServersAll.Count());
            Assert.True(manager.StaticDataRefreshTimer.Enabled);

            // An empty user name is refused and the state stays Disconnected.
            manager.CredentialsManager.UserName = string.Empty;
            manager.Connect();
            EngineEnvironment.WaitFor(() => _gui.Messages.Contains("Username should not be left blank"), "user name message");
            Assert.Equal(StateMachineStateId.Disconnected, manager.CurrentConnectionState);

            // OpenVPN goes straight to Connecting; the client's "connected" message ends in Connected.
            manager.CredentialsManager.UserName = "user1";
            manager.CredentialsManager.PasswordSet("secret");
            manager.Connect();
            WaitState("Connected");
            Assert.Contains(VpnClientDouble.LastServer.IpAddress, new[] { "127.0.0.2", "127.0.0.3" });
            Assert.True(manager.Connected());

            manager.Disconnect();
            WaitState("Disconnected", 2);
            Assert.Equal(new[] { "Loading", "Disconnected", "Connecting", "Connected", "Disconnecting", "Disconnected" }, _states.ToArray());

            // PPTP logs in first: Authentication, then Connecting.
            string selected = null;
            manager.VpnClientSelectedChanged += (s, e) => selected = e.VpnClient;
            manager.VpnClientSelected = Constants.VpnClientNames.Pptp;
            Assert.Equal(Constants.VpnClientNames.Pptp, selected);
            Assert.Equal(Constants.VpnClientNames.Pptp, Settings.Default.VpnClientSelected);
            manager.Connect();
            WaitState("Connected", 2);
            Assert.Equal(new[] { "Disconnected", "Authentication", "Connecting", "Connected" }, _states.Skip(5).ToArray());

            // Changing the IP drops the connection and makes it again.
            manager.Reconnect();
            WaitState("Connected", 3);
            Assert.Equal(new[] { "Disconnecting", "Disconnected", "Authentication", "Connecting", "Connected" }, _states.Skip(9).ToArray());

            Terminate(manager);
            Settings.Default.VpnClientSelected = Constants.VpnClientNames.OpenVpn;
        }

        [Fact]
        public void HandleMessage_MapsClientMessagesToStateEvents()
        {
            _loadedData = StaticDataCreate();
            var manager = ManagerCreate();
            var failures = new ConcurrentQueue<ConnectionFailedReason>();
            manager.ConnectionFailed += (s, e) => failures.Enqueue(e.ConnectionFailedReason);
            manager.StartupLoad();
            WaitState("Disconnected");
            manager.CredentialsManager.UserName = "user1";
            manager.CredentialsManager.PasswordSet("secret");
            manager.Connect();
            WaitState("Connected");

            // A restart notice from OpenVPN sends Connected back to Connecting, where the proxy
            // failures are raised as ConnectionFailed and a management interface fault disconnects.
            manager.HandleMessage(VPNClientMessage.ConnectionReset_Restarting, string.Empty);
            WaitState("Connecting", 2);
            manager.HandleMessage(VPNClientMessage.ProxyConnectionTimeout, string.Empty);
            manager.HandleMessage(VPNClientMessage.ManagementInterfaceNotResponding, string.Empty);
            WaitState("Disconnected", 2);
            Assert.Contains(ConnectionFailedReason.ProxyConnectionTimeout, failures);
            Assert.Contains("Disconnecting", _states.Skip(4));

            Terminate(manager);
        }
    }
}
