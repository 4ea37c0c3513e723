using System.Collections.Generic;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The update notice for the stand-in's newer version 9.9.0: Download Now with
    /// "do not remind me" opens the download and keeps the notice away after a restart.
    /// </summary>
    [Collection("App")]
    public class UpdateNotificationTests
    {
        [Fact]
        public void DownloadSuppressed_OpensDownload_NoNoticeAfterRestart()
        {
            var answers = new Dictionary<string, string> { { "Update Available", "2 suppress" } };
            using (var app = new AppProcess(answers))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                Assert.Contains("alert buttons: 1 No Thanks | 2 Download Now (suppress: Do not remind me for 5 days)", app.Output);
                Assert.Contains("open url: https://download.example/ixrira-9.9.0.dmg", app.Output);
                app.Send("quit");
                Assert.Equal(0, app.ExitWait());

                using (var restarted = new AppProcess(answers, app.HomePath))
                {
                    restarted.Wait("LabelConnectionStatus: Disconnected");
                    Assert.DoesNotContain("alert: Update Available", restarted.Output);
                }
            }
        }
    }
}
