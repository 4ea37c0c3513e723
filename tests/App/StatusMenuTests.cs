using System.Collections.Generic;
using System.Text.RegularExpressions;
using Nornevik.Tests.Engine;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The menu-bar status item's menu: items enabled by the engine's state, help
    /// links, the icon and tooltip, the "VPN connected" notification and Change IP.
    /// </summary>
    [Collection("App")]
    public class StatusMenuTests
    {
        [Fact]
        public void HelpLinks_ItemsEnabledByState_Connect_ChangeIp_Disconnect()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Load Balancing", "1" },
                { "Account information:", "1" }
            };
            using (var app = new AppProcess(answers))
            {
                string disconnected = app.Wait("statusItem: Disconnected image=disconnected.tiff");
                Assert.Contains("menuItemConnectStatus: \n", disconnected);
                Assert.Contains("menuItemDisconnectStatus:  [disabled]", disconnected);
                Assert.Contains("menuItemChangeIPStatus:  [disabled]", disconnected);
                app.Send("action MenuItemHelp_Activated:");
                app.Send("action MenuItemForums_Activated:");
                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                app.Send("action MenuConnect:");
                string connected = app.Wait("statusItem: Connected image=connected.tiff");
                Assert.Contains("open url: http://www.vpn-vendor.example/vpn/go/about", app.Output);
                Assert.Contains("open url: http://forum.vpn-vendor.example", app.Output);
                Assert.Contains("menuItemConnectStatus:  [disabled]", connected);
                Assert.Contains("menuItemDisconnectStatus: \n", connected);
                Assert.Contains("menuItemChangeIPStatus: \n", connected);

                // Change IP: the connection is made again, with a second notification. A menu can't
                // be used while the account notice is open, so it is answered first.
                app.OutputWait("alert: Account information:");
                app.Wait("statusItem: Connected image=connected.tiff");
                app.Send("action MenuChangeIP:");
                EngineEnvironment.WaitFor(() => Regex.Matches(app.Output, "notification: VPN Connected \\| IP address: 10\\.8\\.").Count >= 2,
                    "a second VPN Connected notification", 90000);

                app.Send("action MenuDisconnect:");
                app.Wait("statusItem: Disconnected image=disconnected.tiff");
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
