using System.Collections.Generic;
using System.IO;
using Nornevik.Tests.Engine;
using Nornevik.Tests.Sib;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The Secure IP binding screen from the app's start: on with confirmation (the kext loaded,
    /// the default browsers found by mdfind under the app's ~/Applications), an application added
    /// through the open panel, enable/disable of ticked rows, remove, off (the kext unloaded).
    /// </summary>
    [Collection("App")]
    public class SibTests
    {
        [Fact]
        public void On_Browsers_AddApplication_EnableDisable_Remove_Off()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                // Each Secure IP Bind question (enable, add browsers, remove, disable): Yes.
                { "Secure IP Bind", "Yes" }
            };
            using (new StandinStateFiles())
            using (var app = new AppProcess(answers))
            {
                // Under the app's own HOME, removed with it.
                string applications = Path.Combine(app.HomePath, "Applications");
                string firefox = Sib.SibServiceTests.AppBundleCreate(applications, "Firefox", "org.mozilla.firefox");
                Sib.SibServiceTests.AppBundleCreate(applications, "Safari", "com.apple.Safari");
                string tool = Sib.SibServiceTests.AppBundleCreate(app.HomePath, "Tool", "com.example.tool");
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action buttonClickedSIB:");
                app.Send("state SIBEnabled on");
                string on = app.Wait("ApplicationListTable[1]: [off] | Safari | disabled");
                Assert.Contains("ApplicationListTable[0]: [off] | Firefox | disabled", on);
                Assert.Contains("com.Nornevik.AppFirewall", File.ReadAllText(Path.Combine(StandinStateFiles.Folder, "kexts")));

                app.Send("action NewApplicationButton_Activated:");
                app.Send(tool);
                app.Wait("ApplicationListTable[2]: [off] | Tool | disabled");
                // A double-click on a row ticks it.
                app.Send("select ApplicationListTable Tool");
                app.Send("select ApplicationListTable Firefox");
                app.Send("action EnableApplicationButton_Activated:");
                string enabled = app.Wait("ApplicationListTable[2]: [off] | Tool | enabled");
                Assert.Contains("ApplicationListTable[0]: [off] | Firefox | enabled", enabled);
                Assert.Contains("SelectAll:  state=off", enabled);
                Assert.Equal(new[] { Sib.SibServiceTests.Executable(firefox), Sib.SibServiceTests.Executable(tool) },
                    StandinStateFiles.Lines("sib-firewall"));

                app.Send("select ApplicationListTable Firefox");
                app.Send("action DisableApplicationButton_Activated:");
                app.Wait("ApplicationListTable[0]: [off] | Firefox | disabled");
                app.Send("select ApplicationListTable Tool");
                app.Send("action RemoveApplicationButton_Activated:");
                string removed = app.Wait("rows=2");
                Assert.DoesNotContain("| Tool |", removed);
                Assert.Empty(StandinStateFiles.Lines("sib-firewall"));

                app.Send("state SIBEnabled off");
                string off = app.Wait("NewApplicationButton:  state=off [disabled]");
                Assert.Contains("SIBEnabled:  state=off", off);
                // The toggle is locked until the kext is unloaded.
                EngineEnvironment.WaitFor(() => !File.ReadAllText(Path.Combine(StandinStateFiles.Folder, "kexts")).Contains("com.Nornevik.AppFirewall"),
                    "the kext unloaded", 10000);
            }
        }
    }
}
