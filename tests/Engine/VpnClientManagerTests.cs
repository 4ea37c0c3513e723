using System.Collections.Concurrent;
using System.Linq;
using ELDERIA;
using QUALAREN;
using QUALAREN.StateMachine;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// The engine built as the UI builds it, with test doubles for the VPN clients and the macOS
    /// parts, so that the VPN clients' messages can be given one by one; data from the stand-in API.
    /// </summary>
    [Collection("Engine")]
    public class VpnClientManagerTests
    {
        [Fact]
        public void HandleMessage_MapsClientMessagesToStateEvents()
        {
            EngineEnvironment.Ensure();
            EngineEnvironment.SettingsReset();
            var gui = new GuiDouble();
            var manager = new VpnClientManager(null, ServiceLocator.SettingsProvider, 2 * 60 * 60 * 1000, 15, new CmdLineArgs(),
                new VpnClientDiscovererDouble(), new ApplicationHelperDouble(), new PingDouble(),
                new SibManagerCoreDouble(), new SibPersistenceHelperDouble());
            manager.VpnClientGuiSet(gui);
            var log = new StateLog(manager);
            var failures = new ConcurrentQueue<ConnectionFailedReason>();
            manager.ConnectionFailed += (s, e) => failures.Enqueue(e.ConnectionFailedReason);
            manager.StartupLoad();
            log.Wait("Disconnected");

            // An empty user name is refused and the state stays Disconnected.
            manager.CredentialsManager.UserName = string.Empty;
            manager.Connect();
            EngineEnvironment.WaitFor(() => gui.Messages.Contains("Username should not be left blank"), "user name message");
            Assert.Equal(StateMachineStateId.Disconnected, manager.CurrentConnectionState);

            manager.CredentialsManager.UserName = "user1";
            manager.CredentialsManager.PasswordSet("secret");
            manager.Connect();
            log.Wait("Connected");

            // A restart notice from OpenVPN sends Connected back to Connecting, where the proxy
            // failures are raised as ConnectionFailed and a management interface fault disconnects.
            manager.HandleMessage(VPNClientMessage.ConnectionReset_Restarting, string.Empty);
            log.Wait("Connecting", 2);
            manager.HandleMessage(VPNClientMessage.ProxyConnectionTimeout, string.Empty);
            manager.HandleMessage(VPNClientMessage.ManagementInterfaceNotResponding, string.Empty);
            log.Wait("Disconnected", 2);
            Assert.Contains(ConnectionFailedReason.ProxyConnectionTimeout, failures);
            Assert.Contains("Disconnecting", log.States.Skip(4));

            EngineEnvironment.Terminate(manager);
        }
    }
}
