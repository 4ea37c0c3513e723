using System.Collections.Generic;
using System.IO;
using Nornevik.Tests.Engine;
using Nornevik.Tests.Sib;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The dashboard's Settings from the app's start: what the user sets there (auto-connect with
    /// remembered credentials, show on launch, menu-bar icon, launch at login through the osascript
    /// stand-in, load-balancing type and threshold) holds after a restart in the same HOME, where
    /// the app connects by itself. Auto-connect needs a paid account: the stand-in's data is made
    /// paid for the test and put back.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        static readonly string LoginItemsPath = Path.Combine(StandinStateFiles.Folder, "login-items");

        [Fact]
        public void Settings_KeptAcrossRestart_AutoConnect_LaunchAtLoginReadBack()
        {
            var answers = new Dictionary<string, string>
            {
                // No Thanks, and not again for some days: the restart then starts without it.
                { "Update Available", "1 suppress" },
                { "Load Balancing", "1" }
            };
            string data = File.ReadAllText(EngineEnvironment.StubsDataPath);
            string loginItems = File.Exists(LoginItemsPath) ? File.ReadAllText(LoginItemsPath) : null;
            try
            {
                File.WriteAllText(EngineEnvironment.StubsDataPath, data.Replace("\"BILL_popup\": \"2\"", "\"BILL_popup\": \"0\""));
                File.WriteAllText(LoginItemsPath, string.Empty);
                using (var app = new AppProcess(answers))
                {
                    app.Wait("LabelConnectionStatus: Disconnected");
                    app.Send("set textFieldUserName alice");
                    app.Send("set textFieldPassword alice123");
                    app.Send("state checkBoxRemember on");
                    app.Send("state checkBoxAutoConnect on");
                    app.Send("state ShowOnLaunch off");
                    app.Send("state MenuBarExtraShow off");
                    // The box is mixed and locked until the check script has answered.
                    app.Wait("checkBoxLaunchOnStartup:  state=off");
                    app.Send("state checkBoxLaunchOnStartup on");
                    app.Send("select popupButtonLoadBalanceType City");
                    app.Send("select popupButtonThreshold 50%");
                    string set = app.Wait("popupButtonThreshold: 50%");
                    Assert.Contains("textFieldInfo: When the selected server is overloaded, connect to the least loaded server in the same city.", set);
                    Assert.DoesNotContain("statusItem:", set);
                    app.Send("quit");
                    Assert.Equal(0, app.ExitWait());
                    Assert.Equal(new[] { "IXRIRA! Pro VPN" }, File.ReadAllLines(LoginItemsPath));

                    using (var restarted = new AppProcess(answers, app.HomePath))
                    {
                        string connected = restarted.Wait("textFieldNewIPAddress: 10.8.");
                        Assert.Contains("window: MainWindowController [hidden]", connected);
                        Assert.Contains("checkBoxAutoConnect:  state=on", connected);
                        Assert.Contains("ShowOnLaunch:  state=off", connected);
                        Assert.Contains("MenuBarExtraShow:  state=off", connected);
                        Assert.DoesNotContain("statusItem:", connected);
                        // Read back from the check script's output.
                        Assert.Contains("checkBoxLaunchOnStartup:  state=on", connected);
                        Assert.Contains("popupButtonLoadBalanceType: City {", connected);
                        Assert.Contains("popupButtonThreshold: 50% {", connected);
                        restarted.Send("action MenuDisconnect:");
                        restarted.Wait("LabelConnectionStatus: Disconnected");
                    }
                }
            }
            finally
            {
                File.WriteAllText(EngineEnvironment.StubsDataPath, data);
                if (loginItems == null)
                    File.Delete(LoginItemsPath);
                else
                    File.WriteAllText(LoginItemsPath, loginItems);
            }
        }
    }
}
