/*
 * Loads or unloads a kernel extension by running kextload or kextunload through sudo as a child
 * process, after switching this whole process to root via PermissionsManager. Both public entry
 * points funnel into one private method that differs only in the command word. The child's stdout
 * and stderr lines are echoed to this process's console as they arrive.
 */
using System;
using System.Diagnostics;

namespace Nornevik.OSX.IXRIRA.Helper {
    public static class KextManager {
        private const string SudoCommandPath = "/usr/bin/sudo";

        public static void KextLoad(string kextPath) {
            KextLoad(kextPath, true);
        }

        public static void KextUnload(string kextPath) {
            KextLoad(kextPath, false);
        }

        private static void KextLoad(string kextPath, bool load) {
            using (Process process = new Process()) {
                process.OutputDataReceived += ProcessOutputReceived;
                process.ErrorDataReceived += ProcessOutputReceived;

                ProcessStartInfo processStartInfo = process.StartInfo;
                processStartInfo.FileName = SudoCommandPath;
                string command = load ? "kextload" : "kextunload";
                // The path is quoted so that spaces or quotes in it stay one argument; for
                // example, /Library/My Ext.kext is passed as "/Library/My Ext.kext".
                processStartInfo.Arguments = string.Format("{0} {1}", command, ProcessManager.ArgumentQuote(kextPath));

                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardInput = true;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardError = true;
                // This runs before Start so that the child is spawned with the uid and gid just
                // set. It changes the identity of this process, and nothing in this method
                // restores it.
                PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // With asynchronous reading started, the parameterless WaitForExit also waits for
                // both redirected streams to finish delivering lines.
                process.WaitForExit();
            }
        }

        private static void ProcessOutputReceived(object sender, DataReceivedEventArgs e) {
            // A null Data marks the end of a stream, and both null and empty lines are skipped.
            if (!String.IsNullOrEmpty(e.Data)) {
                Console.WriteLine(e.Data);
            }
        }
    }
}
