using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Nornevik.Tests.Engine;
using Xunit;

namespace Nornevik.Tests.App
{
    /// <summary>
    /// The app's tests run one at a time and alone: the app stops the machine's openvpn and pppd by
    /// name and resets the SIB stand-ins' state when it loads, as the engine's tests do.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// The app as a user starts it: its apphost in Nornevik.IXRIRA.ProVpn.UI's output folder, with the stand-ins up
    /// (stubs/start.sh) and a HOME of its own in a temp folder (the app-data folder with the start
    /// step's DataAccess.config, an empty settings folder), so that nothing left by earlier runs
    /// counts. Gestures go to its standard input; its standard output is read as it comes, and
    /// each alert it opens is answered from AlertAnswers (message text -> answer line) as a user
    /// would. Dispose kills the app if it still runs and removes its HOME.
    /// </summary>
    public sealed class AppProcess : IDisposable
    {
        /// <summary>
        /// The app-data folder under HOME: ~/Library/Application Support/Nornevik/&lt;CFBundleDisplayName&gt;
        /// (EnvironmentManager.AppDataPathGet), where stubs/start.sh writes DataAccess.config.
        /// </summary>
        const string AppDataFolder = "Library/Application Support/Nornevik/IXRIRA! Pro VPN";

        static readonly object _stubsLock = new object();
        static bool _stubsStarted;

        readonly Process _process;
        readonly List<string> _lines = new List<string>();
        readonly StringBuilder _errors = new StringBuilder();
        readonly Dictionary<string, string> _alertAnswers;
        string _alertMessage;

        /// <param name="homePath">The HOME of an earlier run to start again in (a restart), or null for a new one.</param>
        /// <param name="environment">Variables to set in the app's environment besides HOME.</param>
        public AppProcess(Dictionary<string, string> alertAnswers, string homePath = null, Dictionary<string, string> environment = null)
        {
            _alertAnswers = alertAnswers;
            string root = EngineEnvironment.RootPath;
            StubsStart();

            HomePath = homePath ?? Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
            AppDataPath = Path.Combine(HomePath, AppDataFolder);
            if (homePath == null)
            {
                Directory.CreateDirectory(AppDataPath);
                // Settings' user.config lives under LocalApplicationData, which .NET gives only when it exists.
                Directory.CreateDirectory(Path.Combine(HomePath, ".local", "share"));
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                File.Copy(Path.Combine(home, AppDataFolder, "DataAccess.config"), Path.Combine(AppDataPath, "DataAccess.config"));
            }

            // The app's output folder beside this one: tests/bin/<Configuration>/<tfm>/ -> Nornevik.IXRIRA.ProVpn.UI/bin/<Configuration>/<tfm>/.
            string outputFolder = Path.GetRelativePath(Path.Combine(root, "tests"), AppContext.BaseDirectory);
            var startInfo = new ProcessStartInfo(Path.Combine(root, "Nornevik.IXRIRA.ProVpn.UI", outputFolder, "Nornevik.IXRIRA.ProVpn.UI"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = HomePath
            };
            startInfo.Environment["HOME"] = HomePath;
            startInfo.Environment.Remove("XDG_DATA_HOME");
            startInfo.Environment.Remove("XDG_CONFIG_HOME");
            foreach (var variable in environment ?? new Dictionary<string, string>())
                startInfo.Environment[variable.Key] = variable.Value;

            _process = Process.Start(startInfo);
            _process.ErrorDataReceived += (sender, e) => { lock (_errors) _errors.AppendLine(e.Data); };
            _process.BeginErrorReadLine();
            new Thread(OutputRead) { IsBackground = true, Name = "App output" }.Start();
        }

        public string HomePath { get; private set; }

        /// <summary>
        /// The app-data folder in HomePath (AppDataFolder).
        /// </summary>
        public string AppDataPath { get; private set; }

        /// <summary>
        /// The app's log (Logger lines on standard error) so far.
        /// </summary>
        public string Errors
        {
            get { lock (_errors) return _errors.ToString(); }
        }

        /// <summary>
        /// Standard output so far.
        /// </summary>
        public string Output
        {
            get { lock (_lines) return string.Join("\n", _lines); }
        }

        static void StubsStart()
        {
            lock (_stubsLock)
            {
                if (_stubsStarted)
                    return;
                EngineEnvironment.StubsRun("start.sh");
                _stubsStarted = true;
            }
        }

        void OutputRead()
        {
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null)
            {
                if (line.StartsWith("alert: "))
                    _alertMessage = line.Substring("alert: ".Length);
                else if (line.StartsWith("alert buttons: ") && _alertMessage != null && _alertAnswers.ContainsKey(_alertMessage))
                    Send(_alertAnswers[_alertMessage]);
                lock (_lines)
                {
                    _lines.Add(line);
                    Monitor.PulseAll(_lines);
                }
            }
            lock (_lines)
            {
                _lines.Add(null);
                Monitor.PulseAll(_lines);
            }
        }

        /// <summary>
        /// Types one gesture (or an answer) on the app's standard input.
        /// </summary>
        public void Send(string line)
        {
            lock (_process)
            {
                _process.StandardInput.WriteLine(line);
                _process.StandardInput.Flush();
            }
        }

        /// <summary>
        /// Sends `wait text` and returns what the app printed up to its end: `show`'s output once it
        /// holds the text. Fails when the app says it waited in vain, ends, or the timeout passes.
        /// </summary>
        public string Wait(string text, int timeoutMs = 150000)
        {
            int start;
            lock (_lines)
                start = _lines.Count;
            Send("wait " + text);
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lines)
            {
                for (int i = start; ; i++)
                {
                    while (i >= _lines.Count)
                    {
                        var left = end - DateTime.UtcNow;
                        Assert.True(left > TimeSpan.Zero && Monitor.Wait(_lines, left), "Timed out waiting for " + text + Tail());
                    }
                    string line = _lines[i];
                    Assert.True(line != null, "The app ended while waiting for " + text + Tail());
                    if (line == "wait: " + text)
                        return string.Join("\n", _lines.Skip(start).Take(i - start));
                    Assert.False(line.StartsWith("error: waited"), line + Tail());
                }
            }
        }

        /// <summary>
        /// Waits, with no gesture, until the app has printed the text (an alert or a notification),
        /// at most timeoutMs.
        /// </summary>
        public void OutputWait(string text, int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Output.Contains(text) && DateTime.UtcNow < end)
                Thread.Sleep(250);
        }

        /// <summary>
        /// Waits for the app to end and returns its exit code.
        /// </summary>
        public int ExitWait(int timeoutMs = 60000)
        {
            Assert.True(_process.WaitForExit(timeoutMs), "The app did not end" + Tail());
            _process.WaitForExit();
            return _process.ExitCode;
        }

        string Tail()
        {
            string output = Output, errors = Errors;
            return "\n--- output:\n" + output.Substring(Math.Max(0, output.Length - 6000))
                + "\n--- log:\n" + errors.Substring(Math.Max(0, errors.Length - 6000));
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            try
            {
                Directory.Delete(HomePath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
