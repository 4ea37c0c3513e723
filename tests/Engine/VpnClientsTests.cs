using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ELDERIA;
using Nornevik.IXRIRA.ProVpn.VpnClients;
using QUALAREN;
using QUALAREN.Properties;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// OpenVpnClient's config writing and log-line mapping as StartConnection and the management
    /// stream drive them, and PPTPClient's handling of the VerifyLogin replies through the engine.
    /// </summary>
    [Collection("Engine")]
    public class VpnClientsTests
    {
        const string ConfigData = "client\ndev tun\nproto tcp\nshow-net-up\nping-exit 90\nverb 3\n";

        [Fact]
        public void OpenVpnClient_ConfigPrepare_AutoPathBlocksAndProxyLines()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log);
            Server server = manager.ServerManager.ServersAll.First(item => item.IpAddress == "127.0.0.2");
            IProxyServerService proxy = manager.ProxyServerService;
            // As the proxy view sets them: the authentication flag first (it doesn't rebuild the proxy).
            proxy.ProxyHttpAuthenticationRequired = true;
            proxy.ProxyHttpServer = "127.0.0.1";
            proxy.ProxyHttpPort = 3128;
            proxy.ProxyHttpUser = "pu";
            proxy.ProxyHttpPassword = "pp";
            proxy.ProxyType = WebProxyType.Http;
            Settings.Default.IsAutoPathEnabled = true;
            var client = new OpenVpnClient(manager, ServiceLocator.Dispatcher, ConfigData);
            string authFile = Path.Combine(EngineEnvironment.AppDataPath, "proxy-auth.txt");
            try
            {
                // AutoPath: no "proto tcp", ping-restart; UDP on the server's port, TCP on its port with
                // the HTTP proxy (TCP only), then UDP and TCP on random ports.
                string config = client.ConfigPrepare(server);
                Assert.DoesNotContain("show-net-up", config);
                Assert.DoesNotContain("proto tcp", config);
                Assert.Contains("ping-restart 30", config);
                Assert.Matches("\nmanagement localhost [0-9]+\nmanagement-hold\nmanagement-query-passwords\n<connection>", config);
                string httpProxy = "\n\thttp-proxy 127.0.0.1 3128 \"" + authFile + "\" basic\n\thttp-proxy-timeout 60";
                Assert.Contains("\n<connection>\n\tremote 127.0.0.2 1194 udp\n</connection>"
                    + "\n<connection>\n\tremote 127.0.0.2 1194 tcp\n\tconnect-retry-max 4" + httpProxy + "\n</connection>"
                    + "\n<connection>\n\tremote 127.0.0.2 ", config);
                Assert.Matches("\n\tremote 127.0.0.2 [0-9]+ udp\n</connection>\n<connection>\n\tremote 127.0.0.2 [0-9]+ tcp\n\tconnect-retry-max 4"
                    + Regex.Escape(httpProxy) + "\n</connection>$", config);
                Assert.Equal("pu\npp", File.ReadAllText(authFile));

                // Without AutoPath: SOCKS lines at the top (no credentials file), then one TCP remote.
                Settings.Default.IsAutoPathEnabled = false;
                proxy.ProxySocksServer = "127.0.0.1";
                proxy.ProxySocksPort = 1080;
                proxy.ProxySocksAuthenticationRequired = false;
                proxy.ProxyType = WebProxyType.Socks;
                config = client.ConfigPrepare(server);
                Assert.Contains("proto tcp", config);
                Assert.EndsWith("management-query-passwords\nsocks-proxy 127.0.0.1 1080\nremote 127.0.0.2 1194", config);
            }
            finally
            {
                Settings.Default.IsAutoPathEnabled = false;
                proxy.ProxyType = WebProxyType.None;
            }
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void OpenVpnClient_ProcessString_MapsLogLines()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log);
            var client = new OpenVpnClient(manager, ServiceLocator.Dispatcher, ConfigData);
            var messages = new ConcurrentQueue<VPNClientMessage>();
            var output = new ConcurrentQueue<string>();
            client.MessageReceived += (s, e) => messages.Enqueue(e.VpnMessage);
            client.OutputReceived += (s, e) => output.Enqueue(e.Output);

            // Management log lines become "N: text"; every third refused connect is a connection failure.
            for (int i = 0; i < 3; i++)
                client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Connection refused");
            Assert.Equal(new[] { VPNClientMessage.ConnectionFail }, messages);
            Assert.Contains("N: TCP: connect to [AF_INET]127.0.0.2:1194 failed: Connection refused", output);

            // The peer's address names the connected server.
            client.ProcessString(">LOG:1700000000,I,[server] Peer Connection Initiated with [AF_INET]127.0.0.4:1194");
            Assert.Equal("127.0.0.4", manager.ServerManager.ConnectedServer.IpAddress);

            // "No buffer space" is passed on once only.
            client.ProcessString("UDPv4: No buffer space available (code=55)");
            client.ProcessString("UDPv4: No buffer space available (code=55)");
            Assert.Single(output, line => line.Contains("No buffer space"));

            // Two unreachable networks; a proxy refusal is reported when OpenVPN exits.
            client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Network is unreachable");
            client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Network is unreachable");
            client.ProcessString(">LOG:1700000000,N,HTTP proxy returned: 'HTTP/1.0 407 Unauthorized'");
            client.ProcessString(">LOG:1700000000,N,SIGTERM[soft,init_instance] received, process exiting");
            Assert.Equal(new[] { VPNClientMessage.ConnectionFail, VPNClientMessage.ProxyNetworkUnreachable, VPNClientMessage.ProxyAuthenticationFailed }, messages);

            // The counter is shared: two refused connects and an unreachable network pass the unreachable count.
            client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Connection refused");
            client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Connection refused");
            client.ProcessString(">LOG:1700000000,N,TCP: connect to [AF_INET]127.0.0.2:1194 failed: Network is unreachable");
            Assert.Equal(VPNClientMessage.ProxyNetworkUnreachable, messages.Last());

            // Any other exit text goes to the engine with its text.
            var other = new OpenVpnClient(manager, ServiceLocator.Dispatcher, ConfigData);
            other.ProcessString(">LOG:1700000000,N,SIGTERM[hard,tls-error-at-test] received, process exiting");
            EngineEnvironment.WaitFor(() => ServiceLocator.ClientLogger.Log.Contains("tls-error-at-test"), "the exit text in the log");
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void PptpClient_VerifyLoginReplies_ErrorFailsLogin_WrongCaseCorrectsUserName()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log);
            manager.VpnClientSelected = Constants.VpnClientNames.Pptp;
            int loginFailedBefore = EngineEnvironment.Messages.LoginFailedCount;

            // ERROR|Login incorrect: login failed, back to Disconnected.
            manager.CredentialsManager.UserName = "alice";
            manager.CredentialsManager.PasswordSet("wrong1");
            manager.Connect();
            log.Wait("Disconnected", 2, 30000);
            Assert.Equal(new[] { "Loading", "Disconnected", "Authentication", "Disconnected" }, log.States);
            Assert.Equal(loginFailedBefore + 1, EngineEnvironment.Messages.LoginFailedCount);

            // WRONGCASE|bob (bob has no PPTP login cached in this process): the user name takes the account's case and Connecting follows; the reply
            // holds no PPTP password, so the client is still not authenticated and the attempt ends
            // in Disconnected (the next Connect logs in with the corrected name).
            manager.CredentialsManager.UserName = "BOB";
            manager.CredentialsManager.PasswordSet("bob123");
            manager.Connect();
            log.Wait("Disconnected", 3, 30000);
            Assert.Equal(new[] { "Authentication", "Connecting", "Disconnected" }, log.States.Skip(4));
            Assert.Equal("bob", manager.CredentialsManager.UserName);
            Assert.Equal(0, EngineEnvironment.ProcessCount("pppd"));

            // A stop with no attempt begun (a cancelled login check goes to Disconnecting) completes.
            Assert.True(new PPTPClient(manager, manager.DataLoader, ServiceLocator.Dispatcher).StopConnection().Wait(30000));
            EngineEnvironment.Terminate(manager);
        }
    }
}
