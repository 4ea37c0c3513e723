/*
 * Runs the engine's environment diagnostics end to end and checks the events it raises. The
 * constructor writes shell wrappers for three network commands into a temporary folder and puts
 * that folder first on PATH, so the engine's calls to them run under unshare -n. Dispose restores
 * PATH and deletes the folder. Each test instance registers handlers that gather log lines,
 * progress indices and the completion status, and both facts inspect these after waiting for the
 * status to be set.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Nornevik.Tests.Engine;
using Nornevik.Tests.Sib;
using QUALAREN;
using QUALAREN.Diagnostics;
using QUALAREN.Services;
using Xunit;

namespace Nornevik.Tests.Diagnostics
{
    /// <summary>
    /// Environment diagnostics through the engine's IEnvironmentDiagnosticsService, from Disconnected
    /// after the engine's start load. The commands that would reach out (nslookup, ping,
    /// traceroute name outside hosts and 8.8.8.8) run as Debian's own programs in a network namespace
    /// of their own with no interface up, so nothing leaves this machine.
    /// </summary>
    [Collection("Engine")]
    public class EnvironmentDiagnosticsTests : IDisposable
    {
        /// <summary>
        /// Holds the wrappers, and Dispose deletes it with its contents.
        /// </summary>
        readonly string _folder = Directory.CreateTempSubdirectory("diagnostics").FullName;
        /// <summary>
        /// The PATH at construction. It is written into each wrapper so the real program is found,
        /// and it is restored in Dispose.
        /// </summary>
        readonly string _path = Environment.GetEnvironmentVariable("PATH");
        readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();
        readonly ConcurrentQueue<int> _progress = new ConcurrentQueue<int>();
        /// <summary>
        /// Created with the instance and disposed only after the manager is terminated.
        /// </summary>
        readonly StandinStateFiles _state = new StandinStateFiles();
        readonly VpnClientManager _manager;
        /// <summary>
        /// Stays null until DiagnosticsCompleted fires, and the facts poll it to know the run has
        /// ended.
        /// </summary>
        DiagnosticsCompletionStatus? _status;
        /// <summary>
        /// An extra hook run on each log message. It does nothing unless a fact replaces it, as the
        /// cancel test does.
        /// </summary>
        Action<string> _onLogMessage = message => { };

        public EnvironmentDiagnosticsTests()
        {
            EngineEnvironment.Ensure();
            foreach (string name in new[] { "nslookup", "ping", "traceroute" })
            {
                string wrapper = Path.Combine(_folder, name);
                // Each wrapper restores the saved PATH before exec. The name then resolves to the
                // real program; otherwise the wrapper would find itself again and loop. unshare -n
                // runs the program in a new network namespace.
                File.WriteAllText(wrapper, "#!/bin/sh\nexport PATH='" + _path + "'\nexec unshare -n " + name + " \"$@\"\n");
                // Read and execute for the owner are enough for the shell to run the wrapper.
                File.SetUnixFileMode(wrapper, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            }

            _manager = EngineEnvironment.ManagerCreate();
            IEnvironmentDiagnosticsService service = _manager.EnvironmentDiagnosticsService;
            service.LogMessage += Service_LogMessage;
            service.UpdateProgress += Service_UpdateProgress;
            service.DiagnosticsCompleted += Service_DiagnosticsCompleted;
            // The environment variable is process-wide, so every command the engine starts after
            // this point looks in the wrapper folder first.
            Environment.SetEnvironmentVariable("PATH", _folder + ":" + _path);
        }

        void DisconnectedReach()
        {
            var states = new StateLog(_manager);
            // The StateLog is created before StartupLoad, so it is already in place when the state
            // changes to Disconnected.
            _manager.StartupLoad();
            states.Wait("Disconnected", 1, 30000);
        }

        // The diagnostics manager is one per process, so these are taken off again in Dispose.
        void Service_LogMessage(object sender, LogMessageEventArgs e) { _log.Enqueue(e.Message); _onLogMessage(e.Message); }
        void Service_UpdateProgress(object sender, UpdateProgressEventArgs e) { _progress.Enqueue(e.DiagnosticIndex); }
        void Service_DiagnosticsCompleted(object sender, EventDiagnosticsCompletedArgs e) { _status = e.CompletionStatus; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            IEnvironmentDiagnosticsService service = _manager.EnvironmentDiagnosticsService;
            service.LogMessage -= Service_LogMessage;
            service.UpdateProgress -= Service_UpdateProgress;
            service.DiagnosticsCompleted -= Service_DiagnosticsCompleted;
            EngineEnvironment.Terminate(_manager);
            _state.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Run_RunsEveryCommandToTheEndAndReportsItsOutput()
        {
            DisconnectedReach();
            _manager.EnvironmentDiagnosticsService.DiagnosticsRun();
            EngineEnvironment.WaitFor(() => _status != null, "diagnostics completed", 60000);

            Assert.Equal(DiagnosticsCompletionStatus.Success, _status);
            // Progress reports indices 1 through 9 in order, one for each of the nine commands
            // listed below.
            Assert.Equal(Enumerable.Range(1, 9), _progress);
            string[] commands = { "netstat -nr", "nslookup www.redhat.com", "ping -c 5 edge-node.example", "ping -c 5 relay.tunnel-provider.example",
                "ping -c 5 google.com", "traceroute -I \"edge-node.example\"", "traceroute -I \"relay.tunnel-provider.example\"", "traceroute -I \"8.8.8.8\"", "ifconfig " };
            string log = string.Join("\n", _log);
            foreach (string command in commands)
                Assert.Contains("Diagnostics: " + command + " exited", log);
            // The lines beginning with "> " are command output: the routing table, a ping failing
            // for lack of a route inside the empty namespace, and the loopback interface entry.
            Assert.Contains("> Kernel IP routing table", log);
            Assert.Contains("> connect: Network is unreachable", log);
            Assert.Contains("> lo: flags=", log);
        }

        [Fact]
        public void Cancel_StopsAfterTheRunningCommand()
        {
            DisconnectedReach();
            IEnvironmentDiagnosticsService service = _manager.EnvironmentDiagnosticsService;
            var stopping = new ManualResetEventSlim();
            EventHandler stoppingStarted = (s, e) => stopping.Set();
            service.DiagnosticsStoppingStarted += stoppingStarted;
            // The second command is started from the first one's exit; cancel while it runs.
            _onLogMessage = message =>
            {
                // The cancel is issued from inside the log handler while nslookup, the second
                // command, is running.
                if (message.StartsWith("Running nslookup"))
                {
                    service.DiagnosticsCancel();
                    // Blocking here holds the thread that raised the log message, for up to 10
                    // seconds, until stopping has begun. This way the cancel takes hold before
                    // nslookup's exit can start the next command.
                    stopping.Wait(10000);
                }
            };

            service.DiagnosticsRun();
            EngineEnvironment.WaitFor(() => _status != null, "diagnostics completed", 60000);

            service.DiagnosticsStoppingStarted -= stoppingStarted;
            Assert.Equal(DiagnosticsCompletionStatus.Canceled, _status);
            // Only the first progress index is seen, and nslookup still runs to its exit, but no
            // ping follows it.
            Assert.Equal(new[] { 1 }, _progress);
            Assert.Contains("Diagnostics: nslookup www.redhat.com exited", _log);
            Assert.DoesNotContain(_log, m => m.StartsWith("Running ping"));
        }
    }
}
