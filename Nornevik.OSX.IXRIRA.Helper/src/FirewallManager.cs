using System.Diagnostics;

namespace Nornevik.OSX.IXRIRA.Helper {
    /// <summary>
    /// Runs firewall scripts through sudo as root. The three entry points differ only in how many
    /// quoted arguments follow the script path.
    /// </summary>
    public static class FirewallManager {
        private const string SudoCommandPath = "/usr/bin/sudo";

        public static void Enable(string path, string processNames) {
            FirewallEnable(path, processNames);
        }

        public static void Disable(string path, string args, string processNames) {
            FirewallDisableSelected(path, args, processNames);
        }

        public static void DisableAll(string scriptFullPath, string args) {
            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                processStartInfo.Arguments = string.Format("{0} {1}", ProcessManager.ArgumentQuote(scriptFullPath), ProcessManager.ArgumentQuote(args));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                // Switches the whole helper process to uid and gid 0 before Start, so the child
                // inherits them. If this throws, nothing is launched.
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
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
                // Blocks until the script ends. Output is not redirected, so it goes to the
                // helper's own console.
                process.WaitForExit();
            }
        }

        private static void FirewallDisableSelected(string path, string args, string processNames) {
            using (Process process = new Process()) {
                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                // Each value is quoted separately, so the script always gets three arguments after
                // its path, even when one is empty or null.
                processStartInfo.Arguments = string.Format("{0} {1} {2}", ProcessManager.ArgumentQuote(path), ProcessManager.ArgumentQuote(args), ProcessManager.ArgumentQuote(processNames));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
                process.WaitForExit();
            }
        }
    }
}
