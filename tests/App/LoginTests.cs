using System.Collections.Generic;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The login sheet (asked for when a speed test finds no credentials) and the login failed
    /// alert for a wrong password, through PPTP's login check against the stand-in API.
    /// </summary>
    [Collection("App")]
    public class LoginTests
    {
        [Fact]
        public void SpeedTestWithoutCredentials_LoginSheet_WrongPassword_LoginFailed()
        {
            var answers = new Dictionary<string, string> { { "Update Available", "1" }, { "Login Failed", "1" } };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("select popupButtonProtocol PPTP");
                app.Send("action TestExpress_Activated:");
                string sheet = app.Wait("window: LoginWindowController");
                Assert.Contains("LoginButton:  state=off [disabled]", sheet);

                app.Send("set UsernameField alice");
                app.Send("set PasswordField wrong");
                app.Send("action Login_Activated:");
                app.Wait("LabelConnectionStatus: Disconnected");
                Assert.Contains("alert text: The user name or password is incorrect.", app.Output);
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());
            }
        }
    }
}
