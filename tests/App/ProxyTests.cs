/*
 * Drives the app through its Proxy screen and then checks that it uses what was set there. The
 * CONNECT proxy is the test's own, on a free loopback port. Each relay task adds the request head
 * it reads, and the test later reads copies of that list to see which CONNECT requests the app and
 * OpenVPN made. The proxy is created before the app so its port can be typed into the screen. It
 * stays open across the restart, so the restarted app's requests can be told apart by counting
 * from a saved length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The Proxy screen from the app's start: SOCKS and HTTP with their own defaults, a host name
    /// in a bad format refused with the code's message, a port held in range, and an HTTP proxy
    /// with a user and password that OpenVPN is told to use (openvpn.cfg) and that the app's HTTP
    /// requests go through after a restart. The proxy is the test's own, on 127.0.0.1.
    /// </summary>
    [Collection("App")]
    public class ProxyTests
    {
        /// <summary>
        /// One app run sets and checks the screen, connects and quits. A second run in the same
        /// HOME checks what was kept.
        /// </summary>
        [Fact]
        public void HttpProxy_BadHostRefused_WrittenIntoOpenVpnCfg_UsedByRequestsAfterRestart()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Load Balancing", "1" },
                { "Account information:", "1" },
                { "Proxy Server Name Has an Invalid Format", "1" }
            };
            // The usings are disposed in reverse order, so the app is gone before the listener
            // stops.
            using (var proxy = new ConnectProxy())
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action MenuTitleProxySettings_Activated:");
                app.Send("state RadioButtonSocksProxy on");
                // Each proxy type shows its own default port: SOCKS 1080 here, HTTP 8080 below.
                Assert.Contains("TextFieldPort: 1080", app.Wait("boxServerProperties: SOCKS Proxy Server Settings"));
                app.Send("state RadioButtonHttpProxy on");
                string screen = app.Wait("boxServerProperties: HTTPS Proxy Server Settings");
                Assert.Contains("TextFieldPort: 8080", screen);
                Assert.Contains("TextFieldWarning: The server host name must not be blank.", screen);

                // A bad host name is marked, and leaving the screen is refused with the code's message.
                app.Send("set textFieldAddress bad..host");
                app.Wait("TextFieldWarning: The server host name has an invalid format.");
                // Going to another screen with the bad name still in place must raise the alert
                // and leave the Proxy view shown.
                app.Send("action MenuTitleBillingAndPackages_Activated:");
                screen = app.Wait("TextFieldWarning: The server host name has an invalid format.");
                Assert.Contains("alert text: Please enter the proxy server name in a valid format.", app.Output);
                Assert.DoesNotContain("view: ViewBillingProfileController", screen);
                // A port out of range is brought back into it.
                app.Send("set TextFieldPort 99999");
                // A typed 99999 is held to the top of the port range, 65535.
                app.Wait("TextFieldPort: 65535");

                app.Send("set textFieldAddress 127.0.0.1");
                // The port comes from the listener, which the OS gave a free one.
                app.Send("set TextFieldPort " + proxy.Port);
                app.Send("state CheckBoxAuthenticationRequired on");
                app.Send("set textFieldUsername puser");
                app.Send("set textFieldPassword ppass");
                // The test waits for the last field set before checking that the host-name warning
                // has cleared.
                screen = app.Wait("textFieldPassword: ppass");
                Assert.DoesNotContain("TextFieldWarning: The server host name", screen);

                app.Send("select ViewDashboardDisconnectedController.popupButtonVPNServer Netherlands, Amsterdam (LOC4 S1)");
                app.Send("set ViewDashboardDisconnectedController.textFieldUserName alice");
                app.Send("set ViewDashboardDisconnectedController.textFieldPassword alice123");
                app.Send("action MenuConnect:");
                app.Wait("statusItem: Connected");
                string authPath = Path.Combine(app.AppDataPath, "proxy-auth.txt");
                // OpenVPN is told the host, the port and a quoted path to a credentials file, with
                // basic authentication.
                Assert.Contains("http-proxy 127.0.0.1 " + proxy.Port + " \"" + authPath + "\" basic", File.ReadAllText(Path.Combine(app.AppDataPath, "openvpn.cfg")));
                // That file holds the user name on the first line and the password on the second.
                Assert.Equal(new[] { "puser", "ppass" }, File.ReadAllLines(authPath));
                // Basic credentials are the Base64 of "user:password", so the header built from
                // "puser:ppass" must appear in OpenVPN's CONNECT to port 1194.
                string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes("puser:ppass"));
                Assert.Contains(proxy.Requests, request => request.StartsWith("CONNECT 127.0.0.") && request.Contains(":1194 ")
                    && request.Contains("Proxy-Authorization: Basic " + basic));

                // A menu can't be used while the account notice is open; its answer is sent once its buttons show.
                app.OutputWait("alert text: Your account is inactive. Renew it to connect.\nalert buttons: 1 OK");
                app.Send("action MenuDisconnect:");
                app.Wait("statusItem: Disconnected");
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());

                // Started again, the app loads through the proxy it keeps in its settings.
                int before = proxy.Requests.Count;
                // The count was taken before this run, so Skip(before) looks only at requests from
                // the restarted app.
                using (var restarted = new AppProcess(answers, app.HomePath))
                {
                    screen = restarted.Wait("LabelConnectionStatus: Disconnected");
                    Assert.Contains("textFieldOrigIPAddress: 127.0.0.1", screen);
                    // A CONNECT to port 443 shows that the restarted app's own HTTPS requests went
                    // through the proxy.
                    Assert.Contains(proxy.Requests.Skip(before), request => request.StartsWith("CONNECT 127.0.0.1:443 "));
                    restarted.Send("action MenuTitleProxySettings_Activated:");
                    screen = restarted.Wait("RadioButtonHttpProxy:  state=on");
                    Assert.Contains("textFieldAddress: 127.0.0.1", screen);
                    Assert.Contains("textFieldUsername: puser", screen);
                    // No proxy: the server's box goes.
                    restarted.Send("action RadioButtonSelectedNoProxy:");
                    Assert.Contains("boxServerProperties: HTTPS Proxy Server Settings [hidden]", restarted.Wait("RadioButtonDirectConnection:  state=on"));
                    restarted.Send("quit");
                    Assert.Equal(0, restarted.ExitWait());
                }
            }
        }

        /// <summary>
        /// The smallest HTTP CONNECT proxy: records each request's head, answers 200 and relays
        /// both ways.
        /// </summary>
        sealed class ConnectProxy : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose the port, which Port reads back after Start.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Relay tasks add to this list concurrently, so every access takes a lock on it.
            /// </summary>
            readonly List<string> _requests = new List<string>();

            public ConnectProxy()
            {
                _listener.Start();
                // The accept loop runs on the thread pool, so the constructor returns as soon as
                // the listener is started.
                Task.Run(AcceptAsync);
            }

            public int Port
            {
                get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
            }

            public List<string> Requests
            {
                // A copy is returned, so callers can enumerate it while relays keep adding.
                get { lock (_requests) return _requests.ToList(); }
            }

            async Task AcceptAsync()
            {
                while (true)
                {
                    TcpClient client;
                    // Stopping the listener in Dispose makes the pending accept throw, and that
                    // ends the loop.
                    try { client = await _listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    // Each client is relayed on its own task and is not awaited, so the next
                    // connection is accepted at once.
                    _ = Task.Run(() => RelayAsync(client));
                }
            }

            async Task RelayAsync(TcpClient client)
            {
                using (client)
                using (var server = new TcpClient())
                {
                    var stream = client.GetStream();
                    var head = new StringBuilder();
                    var one = new byte[1];
                    // Reading one byte at a time stops exactly at the blank line that ends the
                    // head, so no tunnel bytes after it are taken. The loop also stops if the
                    // client closes first.
                    while (!head.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1)
                        head.Append((char)one[0]);
                    lock (_requests)
                        _requests.Add(head.ToString());
                    string[] target = head.ToString().Split(' ')[1].Split(':');
                    // If the target refuses, the method returns without any reply, and the using
                    // blocks close the client's socket.
                    try { await server.ConnectAsync(target[0], int.Parse(target[1])); }
                    catch (SocketException) { return; }
                    byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    await stream.WriteAsync(established, 0, established.Length);
                    var upstream = server.GetStream();
                    // Relaying ends as soon as either direction finishes. Leaving the using blocks
                    // then closes both sockets.
                    await Task.WhenAny(stream.CopyToAsync(upstream), upstream.CopyToAsync(stream));
                }
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }
    }
}
