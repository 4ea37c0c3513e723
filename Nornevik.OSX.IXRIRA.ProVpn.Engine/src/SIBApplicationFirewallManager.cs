/*
 * Turns an application firewall on or off for a set of executables by launching a helper program
 * bundled in the app, passing it a bundled shell script and a colon-joined list of executable
 * paths. The constructor resolves the helper and both script paths once, and every later call
 * reuses them. Enabling for listed applications, disabling for listed applications, and disabling
 * for all applications each build their own argument string. All three then go through
 * SibScriptExecute, which runs the helper, logs its output and throws on a nonzero exit code. The
 * per-application entry point converts any failure into SIBAppFirewallException, and the Try
 * variant turns that into a false result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using QUALAREN;
using QUALAREN.Managers;
using MonoMac.Foundation;
using ELDERIA;
using Nornevik.OSX.Util;


namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
	public class SibApplicationFirewallManager
	{
		readonly string _ixriraHelperPath;

		readonly string _sibFirewallEnableScriptFullPath;
		readonly string _sibFirewallDisableScriptFullPath;

		const string _sibFirewallEnableScriptName = "SibFirewallEnable.sh";
		const string _sibFirewallDisableScriptName = "SibFirewallDisable.sh";
		
		public SibApplicationFirewallManager()
		{
            _ixriraHelperPath = NSBundle.MainBundle.PathForResource("IXRIRAHelper", string.Empty, "Applications/IXRIRAHelper.app/Contents/MacOS", string.Empty);
            Logger.WriteLine(DebugSink.Internal, "IXRIRAHelper executable path: " + _ixriraHelperPath);

            _sibFirewallEnableScriptFullPath = NSBundle.MainBundle.PathForResource(_sibFirewallEnableScriptName, string.Empty, "SIBScripts", string.Empty);
            Logger.WriteLine(DebugSink.Internal, string.Format("{0} path: {1}", _sibFirewallEnableScriptName, _sibFirewallEnableScriptFullPath));

            _sibFirewallDisableScriptFullPath = NSBundle.MainBundle.PathForResource(_sibFirewallDisableScriptName, string.Empty, "SIBScripts", string.Empty);
            Logger.WriteLine(DebugSink.Internal, string.Format("{0} path: {1}", _sibFirewallDisableScriptName, _sibFirewallDisableScriptFullPath));
		}

        public async Task EnableFirewallForApplicationsAsync (bool enable, IEnumerable<string> processFullPathCollection)
        {
            try
            {
                // For example, ["/Apps/A", "/Apps/B"] becomes "/Apps/A:/Apps/B". An empty
                // collection yields "" and is rejected on the next line. A null collection throws
                // ArgumentNullException, which the catch below converts.
                var concatenatedProcessFullPaths = ProcessFullPathsStringCreate(processFullPathCollection);
                if (concatenatedProcessFullPaths.Length == 0)
                    throw new ApplicationException("processFullPaths is empty string");

                string args = string.Empty;

                // Enabling passes the enable script and the path list. Disabling passes the
                // disable script, then -s, then the list, in contrast to the -a used by
                // DisableFirewallAsync.
                if (enable)
                {
                    args = string.Format("--sib-firewall-enable \"{0}\" \"{1}\"", _sibFirewallEnableScriptFullPath, concatenatedProcessFullPaths);
                }
                else
                {
                    args = string.Format("--sib-firewall-disable-selected \"{0}\" -s \"{1}\"", _sibFirewallDisableScriptFullPath, concatenatedProcessFullPaths);
                }

                await SibScriptExecute(args);
            }
            catch (Exception ex)
            {
                // Only the message survives. The original type and stack trace are dropped, so
                // argument errors, start failures and nonzero exit codes all reach the caller as
                // SIBAppFirewallException.
                throw new SIBAppFirewallException(ex.Message);
            }
        }

        /// <summary>
        /// Always enables. It returns false instead of throwing, and records the failure reason in
        /// the client log.
        /// </summary>
        public async Task<bool> EnableFirewallForApplicationsAsyncTry(string[] fullPathToProcess)
		{
			bool result = true;

			try
			{
				await EnableFirewallForApplicationsAsync(true, fullPathToProcess);
			}
			catch (Exception ex)
			{
                result = false;
                ServiceLocator.ClientLogger.WriteLine("Enabling Application Firewall failed. Reason: " + ex.Message);
			}

			return result;
		}

        public async Task DisableFirewallAsync ()
        {
            // No path list is sent, and nothing is wrapped, so ProcessExitCodeNonZeroException or
            // ProcessManagerException reaches the caller unchanged.
            var args = string.Format("--sib-firewall-disable-all \"{0}\" -a", _sibFirewallDisableScriptFullPath);

            await SibScriptExecute(args);
        }        

		/// <summary>
		/// Completes normally only when the helper starts and exits with code 0. Output from the
		/// helper is written to the internal log line by line as it arrives.
		/// </summary>
		async Task SibScriptExecute (string args)
        {
            Logger.WriteLine(DebugSink.Internal, "FirewallProcessManager.SibScriptExecute()");
            Logger.WriteLine(DebugSink.Internal, "args = " + args);

            var process = new Process();            
            var processStartInfo = process.StartInfo;
            processStartInfo.FileName = _ixriraHelperPath;
            processStartInfo.Arguments = args;

            Logger.WriteLine(DebugSink.Internal, "Arguments to be passed to IXRIRAHelper: " + processStartInfo.Arguments);

            // Explicitly indicate we don't want to use the OS shell to start the process.
            processStartInfo.UseShellExecute = false;

            // Startup the process without creating a window
            processStartInfo.CreateNoWindow = true;

            // The asynchronous line readers started after Start require the output and error
            // streams to be redirected. Redirection in turn requires UseShellExecute to be false.
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;

            process.EnableRaisingEvents = true;
            // Both streams share one handler, so standard output and standard error lines
            // interleave in the same log.
            process.OutputDataReceived += IXRIRAHelperOutputReceived;
            process.ErrorDataReceived += IXRIRAHelperOutputReceived;

            Logger.WriteLine(DebugSink.Internal, "Starting process {0}, working directory: {1}", new object[] { processStartInfo.FileName, processStartInfo.WorkingDirectory });

            var processStarted = process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            if (processStarted)
            {
                // WaitForExit blocks, so it runs on a separate task. This lets the calling context
                // continue while the helper is running.
                await Task.Factory.StartNew(() => process.WaitForExit());

                process.Refresh();

                var firewallProcessExitCode = process.ExitCode;
                Logger.WriteLine(DebugSink.Internal, "Firewall process return code: " + firewallProcessExitCode);

                if (firewallProcessExitCode != 0)
                {
                    var commandLine = string.Format("{0} {1}", processStartInfo.FileName, processStartInfo.Arguments);

                    // The message carries the full command line, including every path, so a failed
                    // run can be reproduced from the log.
                    throw new ProcessExitCodeNonZeroException(commandLine, firewallProcessExitCode);
                }
            }
            else
            {
                throw new ProcessManagerException("Failed to start FirewallProcess");
            }
        }

        static object GetSplitPath(string fullpath, char delimiter)
        {
            string[] splitFullPath = fullpath.Split(delimiter);

            string dir = string.Empty;
            string name = string.Empty;
            int countSplit = splitFullPath.Count();

            for (int i = 0; i < countSplit - 1; i++)
            {
                dir += splitFullPath[i] + delimiter;
            }
            name = splitFullPath[countSplit - 1];

            return new { Dir = dir, Name = name };
        }

        /// <summary>
        /// Data becomes null when a stream closes, and those events are skipped.
        /// </summary>
        static void IXRIRAHelperOutputReceived(object sender, DataReceivedEventArgs args)
        {
            try
            {
                if (args.Data != null)
                {
                    Logger.WriteLine(DebugSink.Internal, args.Data);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Paths are joined in enumeration order with ':' between them. Duplicates are kept, and
        /// the elements themselves are not checked.
        /// </summary>
        string ProcessFullPathsStringCreate(IEnumerable<string> processFullPathCollection)
        {
            var processFullPaths = string.Empty;

            if (processFullPathCollection == null)
                throw new ArgumentNullException("processFullPaths");
            
            foreach (var processFullPath in processFullPathCollection)
            {
                if (processFullPaths.Length > 0)
                    processFullPaths += ":";

                processFullPaths += processFullPath;
            }

            return processFullPaths;
        }
	}
}
