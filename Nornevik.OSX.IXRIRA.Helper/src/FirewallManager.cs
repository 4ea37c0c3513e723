/*
 * Runs firewall shell scripts as root through sudo, passing their arguments as separately quoted
 * values. Each public method first checks that the script's full path lies inside the bundle's
 * SIBScripts folder and throws before starting any process if not. It then calls
 * PermissionsManager.PermissionsSet with root and wheel just before Start, and blocks until the
 * script exits.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Nornevik.OSX.IXRIRA.Helper {
    public static class FirewallManager {
        /// <summary>
        /// An absolute path, so sudo is not looked up through PATH.
        /// </summary>
        private const string SudoCommandPath = "/usr/bin/sudo";
        /// <summary>
        /// The bundle's SIBScripts folder: this helper runs from
        /// Contents/Resources/Applications/IXRIRAHelper.app/Contents/MacOS, four folders below Resources.
        /// </summary>
        private static readonly string ScriptsFolderPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../SIBScripts")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Passes the process names to the script as its single argument.
        /// </summary>
        public static void Enable(string path, string processNames) {
            ScriptPathCheck(path);
            FirewallEnable(path, processNames);
        }

        /// <summary>
        /// The script receives args first and processNames second, each quoted on its own.
        /// </summary>
        public static void Disable(string path, string args, string processNames) {
            ScriptPathCheck(path);
            FirewallDisableSelected(path, args, processNames);
        }

        /// <summary>
        /// Takes no process names, so the script receives only args after its path.
        /// </summary>
        public static void DisableAll(string scriptFullPath, string args) {
            ScriptPathCheck(scriptFullPath);
            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                processStartInfo.Arguments = string.Format("{0} {1}", ProcessManager.ArgumentQuote(scriptFullPath), ProcessManager.ArgumentQuote(args));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                // Set on every call, just before Start and after the arguments are built.
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
                // The exit code is never read, so a failing script returns like a successful one.
                process.WaitForExit();
            }
        }

        private static void FirewallEnable(string path, string processNames) {
            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                processStartInfo.Arguments = string.Format("{0} {1}", ProcessManager.ArgumentQuote(path), ProcessManager.ArgumentQuote(processNames));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
                process.WaitForExit();
            }
        }

        private static void FirewallDisableSelected(string path, string args, string processNames) {
            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                processStartInfo.Arguments = string.Format("{0} {1} {2}", ProcessManager.ArgumentQuote(path), ProcessManager.ArgumentQuote(args), ProcessManager.ArgumentQuote(processNames));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
                // Blocks the calling thread for as long as the script runs.
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The scripts run as root, so only those in the bundle's SIBScripts folder are run.
        /// </summary>
        private static void ScriptPathCheck(string path) {
            // GetFullPath resolves ".." first, so "SIBScripts/../x.sh" fails the check. The
            // trailing separator stops a sibling such as "SIBScriptsOld/x.sh" from matching.
            // Ordinal comparison is case-sensitive.
            if (!Path.GetFullPath(path).StartsWith(ScriptsFolderPath, StringComparison.Ordinal)) {
                throw new ArgumentException("The script is not in " + ScriptsFolderPath, "path");
            }
        }
    }
}
