/*
 * Drives the app process through one speed-guide session by sending gestures and waiting for its
 * dumped window states. The session runs a ping test on two ticked servers, reads the
 * fastest-server list in the country selection, runs an Express test, saves and then clears the
 * history, and stops a Full test. Each step waits on a line of the app's output before asserting,
 * so the order of Send and Wait calls follows the order in which the windows open and close.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The speed guide, from the app's start through the gestures: tests on the ticked
    /// servers against the stand-in's ping, /payload and /upload on each server's 127.0.0.x
    /// address, the fastest servers in the country list, and the saved history.
    /// </summary>
    [Collection("App")]
    public class SpeedGuideTests
    {
        /// <summary>
        /// A stop button dumped as off, disabled and hidden marks a finished test, and waiting for
        /// it is how each run's results are collected.
        /// </summary>
        const string TestDone = "StopTestButton:  state=off [disabled] [hidden]";

        [Fact]
        public void SpeedGuide_PingExpressFullStop_FastestServers_HistorySaveClear()
        {
            // Holds one reply for each alert the session raises: the update notice, the account
            // notice after the login check, and the clear-history question.
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" }, { "Account information:", "1" }, { "Clear Speed Test History", "2" }
            };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                // Express and Full first check the account (PPTP's login check, also with OpenVPN selected).
                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                app.Send("action buttonClickedSpeedGuide:");
                // Only Germany and Japan stay ticked, so the results name just their servers.
                app.Send("state SelectAll off");
                app.Send("state ServerListTable Germany on");
                app.Send("state ServerListTable Japan on");

                app.Send("action TestPing_Activated:");
                string ping = app.Wait(TestDone);
                Assert.Contains("TestTypeText: Ping", ping);
                // The ping row is latency, a count, then the server name, and the regex leaves the
                // numbers free because they vary from run to run.
                Assert.Matches(@"\d+ ms \| \d+ \| Germany, Frankfurt \(LOC3 S1\)", ping);
                app.Send("action WindowCloseButton_Activated:");
                app.Send("action buttonClickedCountrySelection:");
                // The country selection is ready once its map blocker is hidden. The dump then has
                // a Fastest Ping entry whose next line names the Frankfurt server with its ping.
                string fastest = app.Wait("MapInteractionBlocker:  [hidden]");
                Assert.Matches(@"Fastest Ping \(Dynamic\)[^\n]*\n[^\n]*\| Germany, Frankfurt \(LOC3 S1\) \(\d+ ms\)", fastest);

                app.Send("action buttonClickedSpeedGuide:");
                app.Send("action TestExpress_Activated:");
                // Waiting for the Express label first makes sure the TestDone line found next
                // belongs to this run and not to the ping test before it.
                app.Wait("TestTypeText: Express");
                string express = app.Wait(TestDone);
                // The Express row holds a speed, ping, count, server and a second speed, and Tokyo
                // is the server it reports.
                Assert.Matches(@"[\d.]+ \w+/s \| \d+ ms \| \d+ \| Japan, Tokyo \(LOC6 S1\) \| [\d.]+ \w+/s", express);
                app.Send("action WindowCloseButton_Activated:");

                // After the window closes, the history table has a second row. At least one row is
                // a Frankfurt result with a speed.
                string history = app.Wait("SpeedTestDetailsTable[1]:");
                Assert.Matches(@"SpeedTestDetailsTable\[\d\]: [\d.]+ \w+/s \| \d+ ms \| \d+ \| Germany, Frankfurt \(LOC3 S1\)", history);
                string report = Path.Combine(app.HomePath, "report.log");
                // The save action opens a file panel, and the next line sent is the path typed
                // into it.
                app.Send("action SpeedTestSaveButton_Activated:");
                app.Send(report);
                // Opening the country selection and waiting for it gives the save time to finish
                // before the file is read.
                app.Send("action buttonClickedCountrySelection:");
                app.Wait("MapInteractionBlocker:  [hidden]");
                Assert.Contains("Germany, Frankfurt (LOC3 S1)", File.ReadAllText(report));

                // Stopped, the Full test closes its window and saves nothing.
                app.Send("action buttonClickedSpeedGuide:");
                app.Send("action TestFull_Activated:");
                app.Wait("TestTypeText: Full");
                app.Send("action TestStop_Activated:");
                app.Wait("window: MainWindowController");
                app.Send("action SpeedTestHistoryClearButton_Activated:");
                // After the clear, the log popup is empty and disabled, along with the save
                // button.
                Assert.Contains("SpeedTestLogPopup:  {} [disabled]", app.Wait("SpeedTestSaveButton:  state=off [disabled]"));
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
