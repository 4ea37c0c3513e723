/*
 * Sends a signal to processes by name by running killall through sudo, after switching this
 * process to root. It also supplies the argument quoting used here and in KextManager when
 * building command lines. Unlike the kext path, the child's output is not redirected, so it
 * appears on the inherited console.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Nornevik.OSX.IXRIRA.Helper {
    public static class ProcessManager {
        private const string SudoCommandPath = "/usr/bin/sudo";
        private static readonly string[] Signals = new string[] { "SIGHUP", "SIGINT", "SIGQUIT", "SIGKILL", "SIGTERM" };

        public static void KillAll(string processName, string signalName) {
            // A null signal is allowed and leaves the choice of signal to killall. Any other value
            // must be one of the five names, which are passed as -NAME.
            if (signalName != null) {
                if (!Signals.Contains(signalName)) {
                    throw new ArgumentException("signalName is not a valid signal name");
                }
            }

            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;

                if (signalName == null) {
                    processStartInfo.Arguments = string.Format("killall -v {0}", ArgumentQuote(processName));
                }
                else {
                    processStartInfo.Arguments = string.Format("killall -v -{0} {1}", signalName, ArgumentQuote(processName));
                }

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);
                process.Start();
                process.WaitForExit();
            }
        }

        internal static string ArgumentQuote(string value) {
            string text = value ?? string.Empty;
            // Backslashes before a quote are doubled and the quote is escaped. Trailing
            // backslashes are doubled so the closing quote stays a delimiter. For example, a"b
            // becomes "a\"b", and C:\x\ becomes "C:\x\\".
            text = Regex.Replace(text, @"(\\*)""", @"$1$1\""");
            text = Regex.Replace(text, @"(\\+)$", @"$1$1");
            return "\"" + text + "\"";
        }
    }
}
