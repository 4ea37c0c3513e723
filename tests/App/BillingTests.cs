using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The Billing screen from the app's start: once the user has connected, the account's profile
    /// from the stand-in (user, cycle, expiry with its days) and the plans' prices from its static
    /// data; Manage billing and Order open their links. The account stays unpaid.
    /// </summary>
    [Collection("App")]
    public class BillingTests
    {
        [Fact]
        public void Profile_Cycle_Expiry_Plans_LinksOpened()
        {
            var answers = new Dictionary<string, string>
            {
                { "Update Available", "1" },
                { "Load Balancing", "1" },
                { "Account information:", "1" }
            };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action MenuTitleBillingAndPackages_Activated:");
                string screen = app.Wait("textFieldPricing1Month: $9.99");
                Assert.Contains("textFieldBillingUserName: N/A", screen);
                Assert.Contains("buttonManageBilling:  state=off [disabled]", screen);

                app.Send("set ViewDashboardDisconnectedController.textFieldUserName alice");
                app.Send("set ViewDashboardDisconnectedController.textFieldPassword alice123");
                app.Send("action MenuConnect:");
                screen = app.Wait("textFieldBillingUserName: alice");
                Assert.Contains("textFieldBillingCycle: 1 month\nEnds " + new DateTime(2031, 1, 15).ToShortDateString() + " ( 30 days )", screen);
                Assert.Contains("textFieldPricing6Months: $49.99", screen);
                Assert.Contains("textFieldPricing12Months: $79.99", screen);
                // The stand-in's account is unpaid: its notice was shown.
                Assert.Contains("alert text: Your account is inactive. Renew it to connect.", app.Output);

                app.Send("action buttonClickedManageBilling:");
                app.Send("action buttonClickedOrderPlans:");
                app.Wait("buttonManageBilling:  state=off");
                Assert.Contains("open url: https://account-portal.example/vpncontrol/myaccounts\n", app.Output + "\n");
                Assert.Contains("open url: https://account-portal.example/vpncontrol/myaccounts/order", app.Output);

                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
