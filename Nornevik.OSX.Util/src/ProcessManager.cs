using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MonoMac.Foundation;
using ELDERIA;
using DataReceivedEventHandler = System.Diagnostics.DataReceivedEventHandler;


namespace Nornevik.OSX.Util
{
    /// <summary>
    /// Signals is realted to the UNIX signals.
    /// Contains their definition and type.
    /// <see cref="http://man7.org/linux/man-pages/man7/signal.7.html"/>
    /// </summary>
    internal static class Signals
    {
        public const string SIGTERM = "SIGTERM";
        public const string SIGKILL = "SIGKILL";
    }

    public enum TerminationType
    {
        /// <summary>
        /// Soft terminate via SIGTERM.
        /// This signal can be blocked, handled, and ignored.
        /// It is the normal way to ask a program to terminate.
        /// </summary>
        Soft = 1,
        /// <summary>
        /// Hard terminate via SIGKILL.
        /// This signal cannot be caught or ignored,
        /// and the receiving process cannot perform any
        /// clean-up upon receiving this signal.
        /// </summary>
        Hard = 2
    }

    public static class ProcessManager
    {
        /// <summary>
        /// Maps a termination type to the signal name passed to IXRIRAHelper; any value other than
        /// Soft or Hard throws NotImplementedException.
        /// </summary>
        public static string ToSignal(this TerminationType terminationType)
        {
            switch (terminationType)
            {
                case TerminationType.Soft:
                    return Signals.SIGTERM;
                case TerminationType.Hard:
                    return Signals.SIGKILL;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Stops every process with this name without naming a signal, so IXRIRAHelper receives no
        /// signal argument.
        /// </summary>
        public static async Task ProcessStop(string processName)
        {
            await ProcessStop(processName, null);
        }

        public static async Task ProcessStop(string processName, TerminationType terminationType)
        {
            await ProcessStop(processName, (TerminationType?)terminationType);
        }

        /// <summary>
        /// A null termination type leaves the signal argument empty and the argument string ends in
        /// a trailing space. Throws if IXRIRAHelper cannot start or exits with a non-zero code.
        /// </summary>
        private static async Task ProcessStop(string processName, TerminationType? terminationType)
        {
            Logger.WriteLine(DebugSink.Console, "ProcessManager.ProcessStop()");

            Process processIXRIRAHelper = new Process();
            var psi = processIXRIRAHelper.StartInfo;
            // IXRIRAHelper ships inside the main bundle under Applications/IXRIRAHelper.app; if the
            // resource is missing, FileName is null and Start fails.
            psi.FileName = NSBundle.MainBundle.PathForResource("IXRIRAHelper", "", "Applications/IXRIRAHelper.app/Contents/MacOS", "");
            Logger.WriteLine(DebugSink.Console, "IXRIRAHelper name: " + psi.FileName);
            var signal = terminationType.HasValue ? terminationType.Value.ToSignal() : string.Empty;
            // The process name is quoted so a name with spaces reaches IXRIRAHelper as one argument;
            // an empty name produces no argument at all.
            psi.Arguments = string.Format("--killall {0} {1}", CommandArgument.Quote(processName), signal);
            Logger.WriteLine(DebugSink.Console, "Arguments to be passed to IXRIRAHelper: " + psi.Arguments);

            var working = false;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // Both streams share one handler, which only logs them; reading them asynchronously
            // keeps the helper from blocking on a full pipe.
            processIXRIRAHelper.EnableRaisingEvents = true;
            processIXRIRAHelper.OutputDataReceived += IXRIRAHelperOutputReceived;
            processIXRIRAHelper.ErrorDataReceived += IXRIRAHelperOutputReceived;
            Logger.WriteLine(DebugSink.Console, "Starting process {0}, working directory: {1}", psi.FileName, psi.WorkingDirectory);
            working = processIXRIRAHelper.Start();
            // Asynchronous reading can only begin after Start, which is why it comes before the
            // working check.
            processIXRIRAHelper.BeginOutputReadLine();
            processIXRIRAHelper.BeginErrorReadLine();

            if (!working)
                throw new ProcessManagerException("Failed to start IXRIRAHelper");

            // WaitForExit blocks, so it runs on a pool thread to keep the caller's context free.
            await Task.Factory.StartNew(() => processIXRIRAHelper.WaitForExit());
            // Refresh reloads the process state before ExitCode is read.
            processIXRIRAHelper.Refresh();
            int exitCode = processIXRIRAHelper.ExitCode;
            Logger.WriteLine(DebugSink.Console, "IXRIRAHelper process return code: " + exitCode.ToString());
            if (exitCode != 0)
                throw new ProcessExitCodeNonZeroException(string.Format("{0} {1}", psi.FileName, psi.Arguments), exitCode);
        }

        /// <summary>
        /// Empty lines and the null that marks end of stream are skipped, not logged.
        /// </summary>
        private static void IXRIRAHelperOutputReceived(object o, DataReceivedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    Logger.WriteLine(DebugSink.Console, e.Data);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads an environment variable of the current process through NSProcessInfo; a missing
        /// key throws rather than returning null.
        /// </summary>
        public static string CurrentProcessInfoGet(string key)
        {
            var keyString = (NSString)key;
            NSObject o = NSProcessInfo.ProcessInfo.Environment.ObjectForKey(keyString);
            if (o == null)
            {
                throw new Exception(string.Format("Environment variable \"{0}\" not found.", key));
            }
            return o.ToString();
        }
    }
}
