using System.Collections.Generic;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The country list and map, from the app's start through the gestures, against the
    /// stand-in API (groups and servers) and the WebView stand-in (the map's script calls).
    /// </summary>
    [Collection("App")]
    public class CountrySelectionTests
    {
        [Fact]
        public void CountryList_ViewModesSearchDisclosureSelectRandomMap_ReadOnlyModeWhileConnected()
        {
            var answers = new Dictionary<string, string> { { "Update Available", "1" }, { "Load Balancing", "1" }, { "Account information:", "1" } };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action buttonClickedCountrySelection:");
                string list = app.Wait("view: ViewCountryListController");
                foreach (string row in new[] { "| Random |", "[on] | Manual", "10 closest servers based on geographic distance", "[off] | United States |",
                    "| Germany |", "[off] | Netherlands |", "| Japan |", "[on] | United States, New York, New York (LOC1 S1) (<1 km)", "| Japan, Tokyo (LOC6 S1) (10849 km)" })
                    Assert.Contains(row, list);
                Assert.Contains("webview: addMarker(50.11, 8.68, Germany, Frankfurt (LOC3 S1), de, 0)", app.Output);

                app.Send("select ServerViewModeMenu Location");
                Assert.Contains("[off] | Germany, Frankfurt (LOC 3)", app.Wait("ServerViewModeMenu: Location"));
                app.Send("select ServerViewModeMenu Server");
                app.Send("set SearchBox germ");
                string found = app.Wait("SearchBox: germ");
                Assert.Contains("ServerList: rows=8", found);
                Assert.DoesNotContain("| Japan, Tokyo", found);
                app.Send("set SearchBox ");
                app.Send("action DisclosureButton_Activated:");
                Assert.Contains("ServerList: rows=6", app.Wait("DisclosureButton: Expand All"));
                app.Send("action DisclosureButton_Activated:");
                app.Wait("DisclosureButton: Collapse All");

                // A ticked server is selected and shown on the map; a marker picked on the map selects its server.
                app.Send("state ServerList Germany, Frankfurt (LOC3 S1) on");
                app.Wait("[on] | Germany, Frankfurt (LOC3 S1) (6203 km)");
                Assert.Contains("webview: selectServerMarker(Germany, Frankfurt (LOC3 S1))", app.Output);
                app.Send("set MapWebView getSelectedMarkerTitle Netherlands, Rotterdam (LOC5 S1)");
                app.Wait("[on] | Netherlands, Rotterdam (LOC5 S1) (5854 km)");

                // Random (Custom) shows the inclusion boxes: a country's only server included includes the country.
                app.Send("state ServerList Random (Custom) on");
                app.Send("state ServerList Japan, Tokyo (LOC6 S1) on");
                app.Wait("[on] | Japan |");
                app.Send("state ServerList Manual on");

                app.Send("set textFieldUserName alice");
                app.Send("set textFieldPassword alice123");
                app.Send("action MenuConnect:");
                string connected = app.Wait("statusItem: Connected");
                Assert.Contains("ServerViewModeMenu: Server {Server | Location | City} [disabled]", connected);
                Assert.Contains("MapInteractionBlocker:  [hidden]", connected);
                // A menu can't be used while the account notice is open; its answer is sent once its buttons show.
                app.OutputWait("alert text: Your account is inactive. Renew it to connect.\nalert buttons: 1 OK");
                app.Send("action MenuDisconnect:");
                app.Wait("statusItem: Disconnected");
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
