using System.Collections.Generic;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The app's start-to-quit path, from MainClass.Main through the gestures on its
    /// standard input, against the stand-in API and VPN server.
    /// </summary>
    [Collection("App")]
    public class AppStartTests
    {
        [Fact]
        public void Start_Dashboard_ConnectOpenVpn_NewIp_Disconnect_QuitAfterEngineTerminated()
        {
            var answers = new Dictionary<string, string>
            {
                // The stand-in's version 9.9.0 is newer than 1.0.0: No Thanks.
                { "Update Available", "1" },
                // Loads change between calls; when the selected server is over the threshold: No, stay on it.
                { "Load Balancing", "1" },
                // Alice's billing says inactive (BILL_popup 2): OK.
                { "Account information:", "1" }
            };
            using (var app = new AppProcess(answers))
            {
                string dashboard = app.Wait("LabelConnectionStatus: Disconnected");
                Assert.Contains("window: MainWindowController", dashboard);
                Assert.Contains("textFieldOrigIPAddress: 127.0.0.1", dashboard);
                Assert.Contains("textFieldOrigISPLocation: United States", dashboard);
                Assert.Contains("statusItem: Disconnected", dashboard);
                foreach (string server in new[] { "United States, New York, New York (LOC1 S1)", "United States, California, Los Angeles (LOC2 S1)",
                    "Germany, Frankfurt (LOC3 S1)", "Netherlands, Amsterdam (LOC4 S1)", "Netherlands, Rotterdam (LOC5 S1)", "Japan, Tokyo (LOC6 S1)" })
                    Assert.Contains(server, dashboard);

                // A server in the Netherlands, where the stand-in places the tunnel's addresses.
                app.Send("select ViewDashboardDisconnectedController.popupButtonVPNServer Netherlands, Amsterdam (LOC4 S1)");
                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                app.Send("action MenuConnect:");
                string connected = app.Wait("textFieldNewIPAddress: 10.8.");
                Assert.Contains("statusItem: Connected", connected);
                Assert.Contains("textFieldNewISPLocation: Netherlands", connected);
                Assert.Contains("imageViewNewISPLocationFlag: image=flag_nl", connected);
                Assert.Contains("textFieldOrigIPAddress: 127.0.0.1", connected);
                Assert.Contains("notification: VPN Connected | IP address: 10.8.", app.Output);

                // A menu can't be used while the account notice is open; its answer is sent once its buttons show.
                app.OutputWait("alert text: Your account is inactive. Renew it to connect.\nalert buttons: 1 OK");
                app.Send("action MenuDisconnect:");
                string disconnected = app.Wait("statusItem: Disconnected");
                Assert.Contains("LabelConnectionStatus: Disconnected", disconnected);

                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
                Assert.Contains("Entering TERMINAL state", app.Errors);
            }
        }
    }
}
