/*
 * Drives the VPN client manager through a connect, a reconnect, a scheduled IP change, a refused
 * login and a PPTP session. Each session is checked by the order of state names in the StateLog
 * and by counting the client processes that are running. Every test builds a loaded manager from
 * EngineEnvironment and waits on the log for the nth occurrence of a state. Each test ends through
 * DisconnectAndCheck, or an explicit wait and Terminate, which first waits for the client process
 * count to reach zero. The Engine collection keeps these tests from running in parallel with the
 * other engine tests.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QUALAREN;
using QUALAREN.Properties;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// The VPN jobs through VpnClientManager as the UI builds it, with the real
    /// OpenVpnClient (the bundle's VpnClients/openvpn runs Debian's openvpn) and PPTPClient (the
    /// bundle's PPPDProxy runs the pppd stand-in) against the stand-in API and VPN server.
    /// </summary>
    [Collection("Engine")]
    public class VpnConnectionTests
    {
        /// <summary>
        /// Milliseconds allowed for a session to reach Connected; the scheduled-change test adds
        /// 30000 to it for the cycle.
        /// </summary>
        const int ConnectTimeout = 40000;

        /// <summary>
        /// disconnectedCount is the total number of Disconnected entries, including the one logged
        /// while loading: one session passes 2, and one extra reconnect makes it 3.
        /// </summary>
        static void DisconnectAndCheck(VpnClientManager manager, StateLog log, int disconnectedCount, string processName)
        {
            manager.Disconnect();
            log.Wait("Disconnected", disconnectedCount, 30000);
            // Reaching Disconnected in the log does not prove the process has exited, so the
            // process count is checked separately before the manager is terminated.
            EngineEnvironment.WaitFor(() => EngineEnvironment.ProcessCount(processName) == 0, processName + " gone");
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void OpenVpn_Connect_NewIpAndServer_Disconnect_OpenVpnGone()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123");

            manager.Connect();
            log.Wait("Connected", 1, ConnectTimeout);
            // IpAddressNew may still be null when Connected is logged, so it is polled for up to
            // 20 seconds rather than read at once.
            EngineEnvironment.WaitFor(() => manager.IpAddressNew != null, "new IP", 20000);
            Assert.StartsWith("10.8.", manager.IpAddressNew.IpAddress);
            Assert.Equal("nl", manager.IpAddressNew.CountryCode);
            Assert.Equal("Amsterdam", manager.GeoLocationNew.City);
            Assert.Equal("127.0.0.1", manager.IpAddressOriginal.IpAddress);
            // "[server] Peer Connection Initiated with [AF_INET]<ip>" names the server connected to.
            Assert.Equal(manager.NextServer.ConnectionInfoGet().IpAddress, manager.ServerManager.ConnectedServer.IpAddress);
            Assert.Equal(1, EngineEnvironment.ProcessCount("openvpn"));

            DisconnectAndCheck(manager, log, 2, "openvpn");
            // The full log begins with Loading and a Disconnected from before Connect, and ends
            // with Terminal from Terminate.
            Assert.Equal(new[] { "Loading", "Disconnected", "Connecting", "Connected", "Disconnecting", "Disconnected", "Terminal" }, log.States);
        }

        [Fact]
        public void OpenVpn_Reconnect_ConnectsAgain()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123");
            int newIps = 0;
            // The handler may run on another thread, so the count is raised with Interlocked and
            // read back through Volatile.Read in the waits.
            manager.IpAddressNewChanged += (s, e) => Interlocked.Increment(ref newIps);
            manager.Connect();
            log.Wait("Connected", 1, ConnectTimeout);
            EngineEnvironment.WaitFor(() => Volatile.Read(ref newIps) == 1, "new IP", 20000);

            manager.Reconnect();
            log.Wait("Connected", 2, ConnectTimeout);
            EngineEnvironment.WaitFor(() => Volatile.Read(ref newIps) == 2, "second new IP", 20000);
            // Skip(3) drops Loading, the first Disconnected and Connecting, so the check starts at
            // the first Connected and shows the reconnect passing through a full disconnect.
            Assert.Equal(new[] { "Connected", "Disconnecting", "Disconnected", "Connecting", "Connected" }, log.States.Skip(3).ToArray());
            // Exactly one openvpn process after the reconnect shows that the first process was not
            // left running beside the second.
            Assert.Equal(1, EngineEnvironment.ProcessCount("openvpn"));

            DisconnectAndCheck(manager, log, 3, "openvpn");
        }

        [Fact]
        public void OpenVpn_ScheduledIpChange_ReconnectsByItself()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123");
            // The second wait below allows 30000 ms beyond ConnectTimeout to cover the cycle of 30
            // set here.
            Settings.Default.IpCycle = 30;
            Settings.Default.IsIpCycleEnabled = true;
            try
            {
                manager.Connect();
                log.Wait("Connected", 1, ConnectTimeout);
                log.Wait("Connected", 2, 30000 + ConnectTimeout);
                Assert.Equal(new[] { "Connected", "Disconnecting", "Disconnected", "Connecting", "Connected" }, log.States.Skip(3).ToArray());
            }
            finally
            {
                // Settings.Default is shared by all tests, so the cycle is switched off even when
                // a wait throws; otherwise later tests would reconnect by themselves.
                Settings.Default.IsIpCycleEnabled = false;
            }

            DisconnectAndCheck(manager, log, 3, "openvpn");
        }

        [Fact]
        public void OpenVpn_WrongPassword_AuthenticationFailurePath()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "wrong1");
            // LoginFailedCount is shared, so the test compares it against the count taken before
            // connecting rather than against a fixed value.
            int loginFailedBefore = EngineEnvironment.Messages.LoginFailedCount;

            // The VPN server refuses the login (auth-failure); the engine reloads billing, which
            // says the login is invalid, and disconnects without reconnecting.
            manager.Connect();
            log.Wait("Disconnected", 2, ConnectTimeout);
            // Connected never appears: Connecting leads straight to Disconnecting, and the second
            // Disconnected is what ends the wait.
            Assert.Equal(new[] { "Loading", "Disconnected", "Connecting", "Disconnecting", "Disconnected" }, log.States);
            Assert.Equal(loginFailedBefore + 1, EngineEnvironment.Messages.LoginFailedCount);
            Assert.Null(manager.ProfileService.ProfileInfo);
            EngineEnvironment.WaitFor(() => EngineEnvironment.ProcessCount("openvpn") == 0, "openvpn gone");
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void Pptp_ConnectThroughPppdProxy_Disconnect()
        {
            StateLog log;
            // Passing the Pptp name makes the manager use PPTPClient, whose log has an
            // Authentication state between Disconnected and Connecting.
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123", Constants.VpnClientNames.Pptp);

            manager.Connect();
            log.Wait("Connected", 1, ConnectTimeout);
            Assert.Equal(new[] { "Loading", "Disconnected", "Authentication", "Connecting", "Connected" }, log.States);
            EngineEnvironment.WaitFor(() => manager.IpAddressNew != null, "new IP", 20000);
            Assert.Equal("nl", manager.IpAddressNew.CountryCode);
            Assert.Equal(manager.NextServer.ConnectionInfoGet().IpAddress, manager.ServerManager.ConnectedServer.IpAddress);
            Assert.Equal(1, EngineEnvironment.ProcessCount("pppd"));
            // The PPTP password reaches PPPDProxy and pppd on standard input, so no process listing shows it.
            foreach (Process process in Process.GetProcessesByName("pppd").Concat(Process.GetProcessesByName("PPPDProxy")))
                Assert.DoesNotContain("pptpAlice7", File.ReadAllText("/proc/" + process.Id + "/cmdline"));

            DisconnectAndCheck(manager, log, 2, "pppd");
            // PPPDProxy is expected to have exited once pppd is gone.
            Assert.Equal(0, EngineEnvironment.ProcessCount("PPPDProxy"));
        }
    }
}
