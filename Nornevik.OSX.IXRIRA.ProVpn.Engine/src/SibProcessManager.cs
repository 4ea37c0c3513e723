/*
 * Loads or unloads a kernel extension shipped inside the app bundle, and switches firewall
 * handling for a named process on or off, by running helper executables found in that bundle.
 * KextLoadAsync runs the IXRIRAHelper with a load or unload verb and the kext path, waits for it
 * on a worker task, and then runs kextstat to see whether SibKextId appears in the kernel's list.
 * The result is kept in IsKextLoaded, which EnableProcess requires to be true, so a successful
 * Load must come first. Helper output lines are parsed into _errorCode, and that code picks the
 * exception type when the kext state does not match the requested action. _errorCode and
 * _stringBuilder are per-instance and are filled by output event handlers, so overlapping calls on
 * one instance would mix their output.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using MonoMac.Foundation;
using Nornevik.OSX.Util;
using ELDERIA;
using QUALAREN.Managers;

namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
    public class SibProcessManager
    {
        /// <summary>
        /// KextLoaded searches the kextstat output for this substring to decide whether the
        /// extension is loaded.
        /// </summary>
        public static readonly string SibKextId = "com.Nornevik.AppFirewall";

        /// <summary>
        /// Written only by KextLoadAsyncImpl from the kextstat result and read by EnableProcess as
        /// its precondition.
        /// </summary>
        private bool _isKextLoaded;
        private readonly string _sibKextName = "AppFirewall.kext";

        private readonly NSBundle _bundle;

        /// <summary>
        /// Every helper and kext path is resolved through the bundle, so a null bundle is rejected
        /// here.
        /// </summary>
        public SibProcessManager(NSBundle bundle)
        {
            if (bundle == null)
            {
                throw new ArgumentNullException("bundle");
            }

            _bundle = bundle;

            _stringBuilder = new StringBuilder();

            IsKextLoaded = false;
        }

        public bool IsKextLoaded
        {
			get
			{
				return _isKextLoaded;
			}
            private set
            {
                _isKextLoaded = value;
            }
        }

        private StringBuilder _stringBuilder;
        /// <summary>
        /// Holds the first nonzero code parsed from helper output. KextLoadAsyncImpl resets it to
        /// 0, and EnableProcess does not.
        /// </summary>
        private int _errorCode;

        public async Task KextLoadAsync(KextActionType kextActionType)
        {
            Logger.WriteLine(DebugSink.UI, "SIBProcessManager.KextLoadAsync()");

            await KextLoadAsyncImpl(kextActionType);
        }

        /// <summary>
        /// Runs ApplicationFirewallController with the quoted process name and 1 or 0. For example,
        /// the name My "App" with enabled true gives the arguments "My \"App\"" 1.
        /// </summary>
        public async Task EnableProcess(String processName, bool enabled)
        {
            Logger.WriteLine(DebugSink.UI, "SIBProcessManager.EnableProcess()");

            if (_isKextLoaded == false)
            {
                throw new Exception("Kext not loaded");
            }

            var processIXRIRAHelper = new Process();
            ProcessStartInfo startInfo = processIXRIRAHelper.StartInfo;

            startInfo.FileName = _bundle.PathForResource("ApplicationFirewallController", string.Empty, "Applications/", string.Empty);
            Logger.WriteLine(DebugSink.UI, "ApplicationFirewallController path: " + startInfo.FileName);

            // Escaping inner quotes keeps a name that contains quotes as a single quoted argument.
            string escapedProcessName = processName == null ? null : processName.Replace("\"", "\\\"");
            startInfo.Arguments = string.Format("\"{0}\" {1}", escapedProcessName, Convert.ToInt32(enabled).ToString());
            Logger.WriteLine(DebugSink.UI, "Arguments to be passed to ApplicationFirewallController: " + startInfo.Arguments);

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            // Output must be redirected for BeginOutputReadLine. Each line goes to
            // IXRIRAHelperOutputReceived, which may set _errorCode.
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;

			processIXRIRAHelper.EnableRaisingEvents = true;
			processIXRIRAHelper.OutputDataReceived += IXRIRAHelperOutputReceived;
			processIXRIRAHelper.ErrorDataReceived += IXRIRAHelperOutputReceived;

			Logger.WriteLine(DebugSink.UI, "Starting process {0}, working directory: {1}", startInfo.FileName, startInfo.WorkingDirectory);

			bool isStarted = processIXRIRAHelper.Start();

			processIXRIRAHelper.BeginOutputReadLine();
			processIXRIRAHelper.BeginErrorReadLine();

            if (isStarted)
            {
                // The blocking WaitForExit runs on a pool task so the awaiting caller is not
                // blocked. In .NET the parameterless WaitForExit also waits for redirected async
                // output to drain, so the handlers have seen every line before the exit code is
                // read.
                await Task.Factory.StartNew(() => processIXRIRAHelper.WaitForExit());

                processIXRIRAHelper.Refresh();
                int exitCode = processIXRIRAHelper.ExitCode;
                Logger.WriteLine(DebugSink.UI, "IXRIRAHelper process return code: " + exitCode.ToString());
                if (exitCode != 0)
                {
                    throw new SIBKextControllerException(string.Format("\"{0} {1}\" command exited with code {2}.", startInfo.FileName, startInfo.Arguments, exitCode));
                }
            }
            else
            {
                throw new ProcessManagerException("Failed to start IXRIRAHelper");
            }
        }

        /// <summary>
        /// Runs the helper, fails on a nonzero exit, then checks the real kext state with kextstat.
        /// When that state differs from the one requested, _errorCode chooses the exception.
        /// </summary>
        private async Task KextLoadAsyncImpl(KextActionType type)
        {
            var processIXRIRAHelper = new Process();
			ProcessStartInfo startInfo = processIXRIRAHelper.StartInfo;

            // Resetting here stops a code left over from an earlier run from classifying this one.
            _errorCode = 0;

            string name = _bundle.PathForResource("IXRIRAHelper", string.Empty, "Applications/IXRIRAHelper.app/Contents/MacOS", string.Empty);
            startInfo.FileName = name;
            Logger.WriteLine(DebugSink.UI, "IXRIRAHelper name: " + startInfo.FileName);

            var kextWithPath = _bundle.PathForResource(_sibKextName, string.Empty, "kext", string.Empty);
            Logger.WriteLine(DebugSink.UI, "AppFirewall.kext path: " + kextWithPath);

            // Any action other than Load becomes kextunload.
            var verb = (type == KextActionType.Load) ? "kextload" : "kextunload";

            // For example: --kextload "<bundle>/kext/AppFirewall.kext".
            startInfo.Arguments = string.Format("--{0} \"{1}\"", verb, kextWithPath);
            Logger.WriteLine(DebugSink.UI, "Arguments to be passed to IXRIRAHelper: " + startInfo.Arguments);

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

			processIXRIRAHelper.EnableRaisingEvents = true;
			processIXRIRAHelper.OutputDataReceived += IXRIRAHelperOutputReceived;
			processIXRIRAHelper.ErrorDataReceived += IXRIRAHelperOutputReceived;

			Logger.WriteLine(DebugSink.UI, "Starting process {0}, working directory: {1}", startInfo.FileName, startInfo.WorkingDirectory);

			bool isStarted = processIXRIRAHelper.Start();

			processIXRIRAHelper.BeginOutputReadLine();
			processIXRIRAHelper.BeginErrorReadLine();

            if (isStarted)
            {
                await Task.Factory.StartNew(() => processIXRIRAHelper.WaitForExit());

                processIXRIRAHelper.Refresh();
                int exitCode = processIXRIRAHelper.ExitCode;
                Logger.WriteLine(DebugSink.UI, "IXRIRAHelper process return code: " + exitCode.ToString());
                if (exitCode != 0)
                {
                    // This throw happens before the kextstat check, so IsKextLoaded keeps its
                    // previous value.
                    throw new ProcessExitCodeNonZeroException(string.Format("{0} {1}", startInfo.FileName, startInfo.Arguments), exitCode);
                }
            }
            else
            {
                throw new ProcessManagerException("Failed to start IXRIRAHelper");
            }

            bool loaded = await KextLoaded();

            // The state is stored before the mismatch checks throw, so IsKextLoaded is correct
            // even when the caller gets an exception.
            _isKextLoaded = loaded;

            if (type == KextActionType.Load)
            {
                /* load kext*/
                if (!loaded)
                {
                    // The authentication code (-1) comes from ExtractErrorCode's ownership-text
                    // fallback or from a parsed hex value equal to -1.
                    if (_errorCode == (int)SibKextErrorCode.Authentication)
                    {
                        throw new SIBKextAuthenticationException("Failed to load Secure IP Bind kernel extension due to failed authentication. Check kext owner.");
                    }
                    else
                    {
                        throw new SIBKextException(_errorCode, "Failed to load Secure IP Bind kernel extension");
                    }
                }
            }
            else
            {
                /* unload kext*/
                if (loaded)
                {
                    // The kext is still loaded after an unload. A parsed 0x10 (16) maps to
                    // SIBKextBusyException, and any other code, including 0, gives the generic
                    // exception.
                    if (_errorCode == (int)SibKextErrorCode.Authentication)
                    {
                        throw new SIBKextAuthenticationException("Failed to unload Secure IP Bind kernel extension due to failed authentication. Check kext owner.");
                    }
					else if (_errorCode == (int)SibKextErrorCode.KextBusy)
					{
						throw new SIBKextBusyException ("Failed to unload Secure IP Bind kernel extension. Kext is busy.");
					}
					else
                    {
                        throw new SIBKextException(_errorCode, "Failed to unload Secure IP Bind kernel extension");
                    }
                }
            }
        }

        /// <summary>
        /// Runs /usr/sbin/kextstat with no arguments and concatenates its non-empty output lines
        /// with no separator. A nonzero exit or a failed start throws instead of returning.
        /// </summary>
        private async Task<bool> KextLoaded()
        {
            // Clearing first keeps output from an earlier check from causing a match.
            _stringBuilder.Clear();

            var p = new Process();
            p.OutputDataReceived += ProcessOutputReceived;
            p.ErrorDataReceived += ProcessOutputReceived;
            p.EnableRaisingEvents = true;

            ProcessStartInfo startInfo = p.StartInfo;
            startInfo.FileName = "/usr/sbin/kextstat";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            bool isStarted = p.Start();

            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            if (isStarted)
            {
                await Task.Factory.StartNew(() => p.WaitForExit());

                p.Refresh();
                int exitCode = p.ExitCode;
                Logger.WriteLine(DebugSink.UI, "kextstat process return code: " + exitCode.ToString());
                if (exitCode != 0)
                {
                    throw new ProcessExitCodeNonZeroException(string.Format("{0} {1}", startInfo.FileName, startInfo.Arguments), exitCode);
                }
            }
            else
            {
                throw new ProcessManagerException("Failed to start kextstat");
            }

            return _stringBuilder.ToString().Contains(SibKextId);
        }

        /// <summary>
        /// Stdout and stderr both feed the same builder, so a match can come from either stream.
        /// </summary>
        private void ProcessOutputReceived(object o, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                Logger.WriteLine(DebugSink.UI, "kextstat output chunk: " + e.Data);
                _stringBuilder.Append(e.Data);
            }
        }

		/// <summary>
		/// Both streams of either helper go through this handler. Once _errorCode is nonzero, later
		/// lines are logged but not parsed.
		/// </summary>
		private void IXRIRAHelperOutputReceived(object o, DataReceivedEventArgs e)
		{
			try {
				if (!string.IsNullOrEmpty (e.Data)) {
                    Logger.WriteLine(DebugSink.UI, "IXRIRAHelper: " + e.Data);
					if (_errorCode == 0) {
						_errorCode = ExtractErrorCode (e.Data);
					}
				}
			} catch (Exception) {
				throw;
			}
		}

        /// <summary>
        /// Extracts 0xXXXX error hex number from IXRIRAHelper output
        /// </summary>
        /// <returns>A 32-bit signed integer extracted from IXRIRAHelper output</returns>
        /// <param name="str">a string that contains 0x code</param>
        private int ExtractErrorCode(string str)
        {
            // The hex digits between the marker and the next ")" are parsed. "(return code 0x10)"
            // gives "10", which is 16, the KextBusy value. Convert.ToInt32 with base 16 reads
            // eight-digit values as two's complement, so 0xFFFFFFFF gives -1. With no ")" after
            // the marker, the length is negative and Substring throws.
            int code = 0;
            string phrase = "(return code 0x";
            int errCodeStart = str.IndexOf(phrase);
            if (errCodeStart > -1)
            {
                errCodeStart += phrase.Length;
                int errCodeEnd = str.IndexOf(")", errCodeStart);
                int errCodeLen = errCodeEnd - errCodeStart;
                string hexNum = str.Substring(errCodeStart, errCodeLen);
                Logger.WriteLine(DebugSink.UI, "IXRIRAHelper: hexNum = " + hexNum);
                code = Convert.ToInt32(hexNum, 16);

                Logger.WriteLine(DebugSink.UI, "IXRIRAHelper: extracted error code = " + code);

                return code;
            }

            /* check for kext owner/permission issue */
            phrase = "authentication failure (file ownership/permissions)";
            errCodeStart = str.IndexOf(phrase);
            if (errCodeStart > -1)
            {
                code = (int)SibKextErrorCode.Authentication;
            }

            // Returning 0 leaves _errorCode unset, so a later line can still supply the code.
            return code;
        }
    }

    /// <summary>
    /// An immutable pair of a loaded flag and an error code, set only by its constructor.
    /// </summary>
    public class KextActionResult
    {
        private readonly bool _isKextLoaded;
        private readonly int _errorCode;

		public KextActionResult(bool isKextLoaded, int errorCode)
	    {
            _isKextLoaded = isKextLoaded;
            _errorCode = errorCode;
	    }

        public bool IsKextLoaded
        {
			get
			{
				return _isKextLoaded;
			}
        }

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }
    }

    public class SIBKextException : SIBException
    {
        /// <summary>
        /// Carries the helper-derived code alongside the message so callers can tell causes apart.
        /// </summary>
        public SIBKextException(int errorCode, string message) 
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public class SIBKextAuthenticationException : SIBKextException
    {
        /// <summary>
        /// Fixes the code at Authentication (-1) whatever message is given.
        /// </summary>
        public SIBKextAuthenticationException(string message = "") : base((int)SibKextErrorCode.Authentication, message)
        {
        }
    }

	public class SIBKextBusyException : SIBKextException
	{
		/// <summary>
		/// Fixes the code at KextBusy (16).
		/// </summary>
		public SIBKextBusyException(string message = "") : base((int)SibKextErrorCode.KextBusy, message)
		{
		}
	}

    public enum KextActionType
    {
        Load,
        Unload
    }

	/// <summary>
	/// These values are compared with _errorCode. -1 is assigned locally for the ownership text,
	/// and 16 is matched when the helper prints return code 0x10.
	/// </summary>
	public enum SibKextErrorCode
	{
		NoError = 0,
		Authentication = -1,
		KextBusy = 16
	}
}
