using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nornevik.Tests.Engine;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The IP Address screen from the app's start: the scheduled IP change (on, minutes and seconds
    /// held at 30 s or more), Change IP now, and the IP history that each new IP adds to while
    /// logging is on, saved through the save panel and cleared after the user confirms.
    /// </summary>
    [Collection("App")]
    public class IpAddressTests
    {
        [Fact]
        public void ScheduledChange_ChangeIpNow_HistoryAdded_SavedAs_Cleared()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Load Balancing", "1" },
                // Alice's billing says inactive (BILL_popup 2): OK.
                { "Account information:", "1" },
                { "Clear IP Address History", "Yes" }
            };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action MenuTitleIpAddressSettings_Activated:");
                app.Send("state checkBoxSchedule on");
                // A zero interval becomes 10:00 when scheduling is turned on.
                string screen = app.Wait("_textFieldMinutes: 10");
                Assert.Contains("_textFieldSeconds: 0", screen);
                Assert.Contains("buttonChangeIP:  state=off [disabled]", screen);
                Assert.Contains("textFieldAssignedIPAddress: Not connected", screen);
                // 0 minutes lifts the seconds to the 30 s minimum; fewer seconds are refused the same way.
                app.Send("set _textFieldMinutes 0");
                app.Send("set _textFieldSeconds 5");
                screen = app.Wait("_textFieldSeconds: 30");
                Assert.Contains("_textFieldMinutes: 0", screen);

                // Scheduling is on before the connection, so this connection changes its IP after 30 s.
                app.Send("select ViewDashboardDisconnectedController.popupButtonVPNServer Netherlands, Amsterdam (LOC4 S1)");
                app.Send("set ViewDashboardDisconnectedController.textFieldUserName alice");
                app.Send("set ViewDashboardDisconnectedController.textFieldPassword alice123");
                app.Send("action MenuConnect:");
                screen = app.Wait("TableViewIPHistory[0]:");
                Assert.Matches(@"TableViewIPHistory\[0\]: .* \| 10\.8\.\d+\.\d+ \| Netherlands", screen);
                Assert.Contains("textFieldAssignedIPAddress: 10.8.", screen);

                app.Send("click buttonChangeIP");
                app.Wait("TableViewIPHistory[1]:");
                EngineEnvironment.WaitFor(() => app.Errors.Contains("StateConnected.HandleEvent(CycleIPTimerTickedEvent)"), "the IP change timer", 120000);
                app.Wait("TableViewIPHistory[2]:");

                // With logging off a new IP adds nothing.
                app.Send("state checkBoxSchedule off");
                app.Send("state CheckboxIPHistoryLoggingEnabled off");
                int rows = RowCount(app.Wait("CheckboxIPHistoryLoggingEnabled:  state=off"));
                int connections = Count(app.Errors, "Entering CONNECTED state");
                app.Send("click buttonChangeIP");
                EngineEnvironment.WaitFor(() => Count(app.Errors, "Entering CONNECTED state") > connections, "another connection", 120000);
                Assert.Equal(rows, RowCount(app.Wait("textFieldAssignedIPAddress: 10.8.")));

                // Save As: the save panel takes the path from the next line; the file is the history's copy.
                string savedPath = Path.Combine(app.HomePath, "history-saved.log");
                app.Send("click ButtonSaveAs");
                app.Send(savedPath);
                EngineEnvironment.WaitFor(() => File.Exists(savedPath), "the saved history", 30000);
                Assert.Contains("panel: save", app.Output);
                string[] saved = File.ReadAllLines(savedPath);
                Assert.Equal(rows, saved.Length);
                Assert.All(saved, line => Assert.Matches(@"\tnl\tNetherlands, .*\t10\.8\.\d+\.\d+$", line));

                // Clear asks first; Yes empties the table and removes the history file.
                app.Send("click ButtonClearHistory");
                screen = app.Wait("TableViewIPHistory: rows=0");
                Assert.Contains("alert text: Do you want to clear the IP address history?", app.Output);
                Assert.Contains("ButtonSaveAs:  state=off [disabled]", screen);
                Assert.False(File.Exists(Path.Combine(app.AppDataPath, "IxriraIpHistory.log")));

                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }

        static int Count(string text, string part)
        {
            return (text.Length - text.Replace(part, string.Empty).Length) / part.Length;
        }

        static int RowCount(string screen)
        {
            return screen.Split('\n').Count(line => line.TrimStart().StartsWith("TableViewIPHistory["));
        }
    }
}
