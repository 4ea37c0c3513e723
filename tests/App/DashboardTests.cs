/*
 * Two tests drive the app through its dashboard by sending gesture lines to AppProcess and waiting
 * for text to show in its screen dump. Each alert that comes up is answered from the answers
 * dictionary, keyed by the alert's title. The first test checks the disconnected view's refusals
 * and alerts, then starts a second process in the same home to show what was remembered. The
 * second test connects, watches the duration count up, turns on the scheduled IP change while
 * connected and then disconnects.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The dashboard's two views through the app's start and the gestures.
    /// </summary>
    [Collection("App")]
    public class DashboardTests
    {
        [Fact]
        public void Disconnected_BlankUserRefused_RememberedAcrossRestart_PptpProxyWarning_Server()
        {
            // A value of "1" picks the alert's first button; "Username Is Blank" answers the
            // refusal met when Remember is ticked with no username.
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Username Is Blank", "1" },
                // PPTP while a proxy is set: No, stay on OpenVPN.
                { "PPTP and Proxy", "1" },
                { "Account information:", "1" }
            };
            using (var app = new AppProcess(answers))
            {
                string dashboard = app.Wait("LabelConnectionStatus: Disconnected");
                Assert.Matches(@"textViewLog: .*Loading\.\.\.", dashboard);

                // With the username still blank, ticking Remember is refused: the box goes back to
                // off and the alert shows.
                app.Send("state checkBoxRemember on");
                app.Wait("checkBoxRemember:  state=off");
                Assert.Contains("alert text: Please enter a valid username.", app.Output);

                // With the HTTP proxy chosen, picking PPTP raises the PPTP and Proxy alert, and
                // its answer keeps OpenVPN, which the next wait checks.
                app.Send("action RadioButtonSelectedHttpProxy:");
                app.Send("select popupButtonProtocol PPTP");
                app.Wait("popupButtonProtocol: OpenVPN");
                Assert.Contains("alert text: PPTP connections do not use the proxy server. Do you want to use PPTP?", app.Output);
                // With no proxy set, the PPTP choice stands without an alert.
                app.Send("action RadioButtonSelectedNoProxy:");
                app.Send("select popupButtonProtocol PPTP");
                app.Send("select ViewDashboardDisconnectedController.popupButtonVPNServer Japan, Tokyo (LOC6 S1)");
                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                app.Send("state checkBoxRemember on");
                // Waiting for state=on makes sure Remember took hold, now that a username is set,
                // before the app quits.
                app.Wait("checkBoxRemember:  state=on");
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());

                // Reusing the first run's HomePath makes the second process read what the first
                // one kept.
                using (var restarted = new AppProcess(answers, app.HomePath))
                {
                    string again = restarted.Wait("LabelConnectionStatus: Disconnected");
                    // The trailing newline ends the match, so a longer value in the field would
                    // fail it.
                    Assert.Contains("textFieldUserName: alice\n", again);
                    Assert.Contains("textFieldPassword: alice123\n", again);
                    Assert.Contains("checkBoxRemember:  state=on", again);
                    Assert.Contains("popupButtonProtocol: PPTP {", again);
                    Assert.Contains("popupButtonVPNServer: Japan, Tokyo (LOC6 S1) {", again);
                }
            }
        }

        [Fact]
        public void Connected_IpsAndCountries_DurationCounts_ScheduledIpNotice_Disconnect()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Load Balancing", "1" },
                { "Account information:", "1" },
                // Scheduled IP change switched on while connected: the notice, OK.
                { "IXRIRA! Pro VPN", "1" }
            };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("select ViewDashboardDisconnectedController.popupButtonVPNServer Netherlands, Amsterdam (LOC4 S1)");
                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                // Connects through the dashboard's button rather than the Connect menu the other
                // tests use.
                app.Send("action buttonClickedConnect:");
                string connected = app.Wait("textFieldNewIPAddress: 10.8.");
                Assert.Contains("StatusText: Connected", connected);
                Assert.Contains("textFieldOrigIPAddress: 127.0.0.1", connected);
                Assert.Contains("textFieldOrigISPLocation: United States", connected);
                Assert.Contains("textFieldNewISPLocation: Netherlands", connected);
                // "00:00:1" matches from 00:00:10 to 00:00:19, so the duration has counted at
                // least ten seconds.
                app.Wait("labelConnectionDuration: 00:00:1");

                // Ticking Schedule while connected raises the notice, answered by the "IXRIRA! Pro
                // VPN" entry, and the connection stays up.
                app.Send("state checkBoxSchedule on");
                app.OutputWait("alert text: Scheduled IP Address change will be applied upon the next connection");
                app.Wait("StatusText: Connected");
                app.Send("action buttonClickedDisconnect:");
                string disconnected = app.Wait("LabelConnectionStatus: Disconnected");
                Assert.Contains("alert text: Scheduled IP Address change will be applied upon the next connection", app.Output);
                Assert.Contains("alert text: Your account is inactive. Renew it to connect.", app.Output);
                // Once disconnected, the dashboard notes that the scheduled change is still on.
                Assert.Contains("labelAdditionalNotification: Scheduled IP address change is on.\n", disconnected);
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
