using System;
using System.Collections.Generic;
using System.IO;
using Nornevik.Tests.Engine;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The dashboard's Diagnostics from the app's start: run with its progress, cancel, run to the
    /// end, save the log. nslookup, ping and traceroute are Debian's own, run through wrappers
    /// first on the app's PATH in a network namespace of their own with only loopback up, so the
    /// names mapped to 127.0.0.1 answer and nothing leaves this machine.
    /// </summary>
    [Collection("App")]
    public class DiagnosticsTests : IDisposable
    {
        readonly string _folder = Directory.CreateTempSubdirectory("app-diagnostics").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Run_Progress_Cancel_RunToEnd_SaveLog()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            foreach (string name in new[] { "nslookup", "ping", "traceroute" })
            {
                string wrapper = Path.Combine(_folder, name);
                File.WriteAllText(wrapper, "#!/bin/sh\nexport PATH='" + path + "'\nexec unshare -n sh -c 'ip link set lo up && exec \"$0\" \"$@\"' " + name + " \"$@\"\n");
                File.SetUnixFileMode(wrapper, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            }
            var answers = new Dictionary<string, string> { { "Update Available", "1" } };
            var environment = new Dictionary<string, string> { { "PATH", _folder + ":" + path } };
            using (var app = new AppProcess(answers, null, environment))
            {
                app.Wait("LabelConnectionStatus: Disconnected");
                app.Send("action ButtonClickedDiagnostics:");
                // The second step pings a name mapped to 127.0.0.1 five times.
                string running = app.Wait("labelDiagnosticsProgressNotification: Running Diagnostics 2 of 8...");
                Assert.Contains("buttonDiagnostics: Cancel", running);
                Assert.Contains("ProgressIndicator: busy", running);
                Assert.Contains("Running ping -c 5 edge-node.example ...", running);
                app.Send("action ButtonClickedDiagnostics:");
                string cancelled = app.Wait("Diagnostics completed: Canceled");
                Assert.Contains("buttonDiagnostics: Diagnostics state=off", cancelled);
                Assert.DoesNotContain("Running ping -c 5 relay.tunnel-provider.example", cancelled);

                app.Send("action ButtonClickedDiagnostics:");
                app.Wait("Diagnostics completed: Success");
                string report = Path.Combine(_folder, "report.txt");
                app.Send("action ButtonClickedSaveAs:");
                app.Send(report);
                EngineEnvironment.WaitFor(() => File.Exists(report), "the saved report", 10000);
                string saved = File.ReadAllText(report);
                Assert.Contains("> PING edge-node.example (127.0.0.1)", saved);
                Assert.Contains("> 64 bytes from localhost (127.0.0.1)", saved);
                Assert.Contains("Running traceroute -I \"127.0.0.1\" ...", saved);
                Assert.Contains("> traceroute to 127.0.0.1", saved);
                Assert.Contains("Diagnostics: ifconfig  exited", saved);
                Assert.Contains("Diagnostics completed: Success", saved);
            }
        }
    }
}
