/*
 * Drives a PPTP link by running a bundled helper that launches pppd, after checking the user's
 * credentials with a remote service. AuthenticateUser requests a PPTP password when the username
 * or encrypted password differs from the last verified pair, and PPTPAuthenticationCompleted turns
 * the pipe-separated reply into a state-machine event, storing the pair through LoginVerified.
 * StartConnection refuses to run until the current credentials match that pair, stops any running
 * pppd, launches the helper and awaits its exit. Helper output, marshalled through the dispatcher,
 * reports the established link and records pppd's return code, which is mapped to a message when
 * the helper exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QUALAREN;
using QUALAREN.DataAccess;
using QUALAREN.Exceptions;
using ELDERIA;
using Nornevik.OSX.Util;
using Nornevik.OSX.Util.Networking;

namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
    public partial class PPTPClient : VpnClient
    {
        #region Fields and Properties

        /// <summary>
        /// Process name that ProcessManager.ProcessStop targets in both stop methods, so any pppd
        /// process is stopped, not only one this client started.
        /// </summary>
        private const string PppdExecutableName = "pppd";
        /// <summary>
        /// Static, so shared by every PPTPClient instance: the username and encrypted password last
        /// accepted by LoginVerified, which AuthenticationRequired compares against; starting as
        /// null, any non-null username counts as changed.
        /// </summary>
        private static string _lastConnectUsername = null;
        private static string _lastConnectPassword;
        /// <summary>
        /// PPTP password from the authentication reply, kept encrypted and decrypted only when it
        /// is written to the helper's standard input.
        /// </summary>
        private static string _pptpPassword;
        /// <summary>
        /// Return code parsed from the helper's "pppd process return code:" line; reset to 0 before
        /// each attempt and read by ExitCodeProcess once the helper exits.
        /// </summary>
        private int _pppdErrorCode;

        private readonly VpnClientManager _vpnClientManager;
        private readonly IDataLoader _dataLoader;
        private readonly IDispatcher _dispatcher;

        /// <summary>
        /// Completed by StartConnection after its result has been passed to HandleMessage;
        /// StopConnection awaits it so a stop does not return while an attempt is still reporting.
        /// </summary>
        private TaskCompletionSource<object> _startConnectionCompletionSource;

        /// <summary>
        /// Kept so the output handler can mark this server as connected when the address-added line
        /// arrives, since that handler receives only the text.
        /// </summary>
        private Server _currentServer;

        #endregion

        #region Constructor(s) and Destructor(s)

        /// <summary>
        /// Throws ArgumentNullException for any missing dependency, so the rest of the class can
        /// use them without null checks.
        /// </summary>
        public PPTPClient(VpnClientManager vpnClientManager, IDataLoader dataLoader, IDispatcher dispatcher)
        {
            if (vpnClientManager == null)
                throw new ArgumentNullException("vpnClientManager");
            if (dataLoader == null)
                throw new ArgumentNullException("dataLoader");
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            _vpnClientManager = vpnClientManager;
            _dataLoader = dataLoader;
            _dispatcher = dispatcher;

        }

        #endregion

        #region Method(s)

        #region Private

        /// <summary>
        /// Only logs the interface list and network availability; it changes no connection state.
        /// </summary>
        private void HandleNetworkAddressChanged(object sender, EventArgs e)
        {
            Logger.WriteLine(DebugSink.Vpn, "PPTPClient.HandleNetworkAddressChanged()");
            NetHelper.ListNetworkInterfaces();
            Logger.WriteLine(DebugSink.Vpn, "Is network available: " + NetworkInterface.GetIsNetworkAvailable());
        }

        /// <summary>
        /// Starts PPPDProxy from the bundle with the server's address and the user name; the PPTP
        /// password goes to its standard input, so no process listing shows it. PPPDProxy returns
        /// only after pppd exits, so the task completes with the message that the exit code settles
        /// on; the link itself is reported from the output handler.
        /// </summary>
        private Task<VPNClientMessage> LaunchAndListenPppd(Server server)
        {
            _currentServer = server;
            var completionSource = new TaskCompletionSource<VPNClientMessage>();
            var pppdProxy = new Process();
            var psi = pppdProxy.StartInfo;
            // The helper lives inside the application bundle's resources; if it is missing, Start
            // throws and StartConnection reports DialOperationFailed.
            psi.FileName = Path.Combine(FileManager.MainBundleResourcePathGet(), "VpnClients/PPPDProxy.APP/Contents/MacOS/PPPDProxy");
            psi.ArgumentList.Add("-connect");
            psi.ArgumentList.Add(server.IpAddress);
            psi.ArgumentList.Add(_vpnClientManager.CredentialsManager.UserName);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            // Without this, neither Exited handler below is raised and the returned task would
            // never complete.
            pppdProxy.EnableRaisingEvents = true;
            pppdProxy.OutputDataReceived += PppdProxy_OutputDataReceived;
            // Two Exited handlers are attached: this one only logs through the dispatcher, while
            // the lambda below completes the task.
            pppdProxy.Exited += PppdProxy_Exited;
            pppdProxy.Exited += (sender, e) =>
            {
                // Waiting again lets the asynchronous output reach its end, so the return code
                // line has been read before the exit code is judged.
                pppdProxy.WaitForExit();
                VPNClientMessage vpnClientMessage;
                // Only the message is used here; for example exit code 0 with a recorded pppd code
                // of 19 yields AuthenticationFailed, while any non-zero exit leaves the message at
                // 0.
                ExitCodeProcess(pppdProxy.ExitCode, out vpnClientMessage);
                completionSource.TrySetResult(vpnClientMessage);
            };
            // Order matters: the input stream exists only after Start, closing it ends the
            // helper's input after the single password line, and output events begin only once
            // BeginOutputReadLine is called.
            pppdProxy.Start();
            pppdProxy.StandardInput.WriteLine(PasswordProtector.DecryptPassword(_pptpPassword));
            pppdProxy.StandardInput.Close();
            pppdProxy.BeginOutputReadLine();
            return completionSource.Task;
        }

        #endregion

        #region Public

        /// <summary>
        /// Always true for this client.
        /// </summary>
        public override bool IsOpenVpnServiceStopped
        {
            get { return true; }
        }

        /// <summary>
        /// Start the VPN connection
        /// </summary>
        /// <param name="server">Server to connect to</param>
        /// <returns>
        /// A Task that does not return a value but will raise the vpnClientManager.HandleMessage with the approriate message code
        /// once the connection attempt has finished.
        /// </returns>
        public override async Task StartConnection(Server server)
        {
            Logger.WriteLine(DebugSink.Vpn, "PPTPClient.StartConnection()");

            if (server == null)
                throw new ArgumentNullException("server");

            //Check the user is authenticated
            if (AuthenticationRequired())
            {
                string message = "User not authenticated to perform this operation.";
                throw new NotAuthenticatedException(message, ServiceLocator.SettingsProvider.UserName);
            }

            // Stop any existing connections
            await StopConnectionIfExists();

            // Cleared so a return code from an earlier run cannot be reused; if no return code
            // line arrives, 0 maps to graceful termination when the helper exits with 0.
            _pppdErrorCode = 0;

            // Recreated before each attempt; StopConnection awaits this source, or nothing when no
            // attempt has begun.
            _startConnectionCompletionSource = new TaskCompletionSource<object>();

            VPNClientMessage vpnClientMessage = 0;
            try
            {
                // Launch pppd
                vpnClientMessage = await LaunchAndListenPppd(server);
                // Reached whenever the helper exits without an exception, whatever message its
                // exit produced.
                _vpnClientManager.ServerManager.ConnectedServer = server;
            }
            catch (Exception e)
            {
                Logger.WriteLine(DebugSink.Vpn, "Exception caught. Message: " + e.Message);
                // Any exception from launching or writing the password becomes
                // DialOperationFailed, so HandleMessage below is called on every path.
                vpnClientMessage = VPNClientMessage.DialOperationFailed;
            }
            _vpnClientManager.HandleMessage(vpnClientMessage, string.Empty);

            // Releases any StopConnection waiting on this attempt.
            _startConnectionCompletionSource.SetResult(null);
        }

        /// <summary>
        /// Stop the VPN connection
        /// </summary>
        /// <returns>
        /// A Task that completes once the pppd process has been stopped and the pending connection attempt has finished.
        /// </returns>
        public override async Task StopConnection()
        {
            Logger.WriteLine(DebugSink.Vpn, "PPTPClient.StopConnection()");

            // Stopping pppd lets the helper exit, which completes the launch task so
            // StartConnection can report and complete the source awaited next.
            await ProcessManager.ProcessStop(PppdExecutableName);

            await (_startConnectionCompletionSource?.Task ?? Task.CompletedTask);
        }

        /// <summary>
        /// Unlike StopConnection, does not wait for a pending attempt; ProcessManagerException is
        /// rethrown as VpnClientDisconnectOperationException tagged "PPTP", and other exceptions
        /// pass through.
        /// </summary>
        public override async Task StopConnectionIfExists()
        {
            try
            {
                await ProcessManager.ProcessStop(PppdExecutableName);
            }
            catch (ProcessManagerException e)
            {
                throw new VpnClientDisconnectOperationException(e, "PPTP");
            }
        }

        /// <summary>
        /// Judges the helper's exit code first and, only when it is 0, the pppd code taken from the
        /// output: 0 gives GracefulTermination with message 0, 19 gives Error with
        /// AuthenticationFailed, any other value gives Error with message 0.
        /// </summary>
        private VpnClientExitReason ExitCodeProcess(int exitCode, out VPNClientMessage vpnClientMessage)
        {
            vpnClientMessage = 0;
            VpnClientExitReason exitReason;
            if (exitCode == 0)
            {
                // Sucess
                switch ((PptpExitCode)_pppdErrorCode)
                {
                    case PptpExitCode.GracefulTermination:
                        exitReason = VpnClientExitReason.GracefulTermination;
                        break;
                    case PptpExitCode.AuthenticationFailed:
                        exitReason = VpnClientExitReason.Error;
                        vpnClientMessage = VPNClientMessage.AuthenticationFailed;
                        break;
                    default:
                        exitReason = VpnClientExitReason.Error;
                        break;
                }
            }
            else
            {
                // Failed
                exitReason = VpnClientExitReason.Error;
            }
            return exitReason;
        }

	    /// <summary>
	    /// Runs the handler on the dispatcher rather than the process event thread, and sends any
	    /// exception to the exception manager instead of letting it escape the event.
	    /// </summary>
	    private void PppdProxy_Exited(object sender, EventArgs e)
	    {
            try
            {
                _dispatcher.Invoke(PppdProxyExitedHandle);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
	    }

		private void PppdProxyExitedHandle()
		{
            Logger.WriteLine(DebugSink.Vpn, "PPPDProxyExited()");
		}

		/// <summary>
		/// Passes the event arguments through the dispatcher so each line is handled on its thread,
		/// with exceptions routed as for Exited.
		/// </summary>
		private void PppdProxy_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
            try
            {
                _dispatcher.Invoke(args => PppdProxyDataReceivedHandle((DataReceivedEventArgs)args), e);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
		}

	    private void PppdProxyDataReceivedHandle(DataReceivedEventArgs e)
	    {
            // A null Data value marks the end of the output stream; it is skipped along with empty
            // lines.
            if (!string.IsNullOrEmpty(e.Data))
            {
                Logger.WriteLine(DebugSink.Vpn, e.Data);
                try
                {
                    // For "pptp : pptp_wait_input: Address added." the split on " : " gives two
                    // parts and the second is kept; a line with no separator stays whole, and with
                    // three or more parts only the second is kept.
                    var split = e.Data.Split(new string[] {" : "}, StringSplitOptions.RemoveEmptyEntries);

                    var outMsg = e.Data;
                    if (split.Length == 1)
                    {
                        outMsg = split[0];
                    }
                    else if (split.Length > 1)
                    {
                        outMsg = split[1];
                    }

                    // load of messages are produced by pptp, do not forward to ui 'console' window
                    if (!outMsg.Contains("sent ") && !outMsg.Contains("rcvd "))
                    {
                        OnOutputReceived(new OutputReceivedEventArgs(outMsg));
                    }

                    // The helper reports the address being added once the link is up, so this
                    // line, not the process exit, signals ConnectionEstablished.
                    if (outMsg.Contains("pptp_wait_input: Address added."))
                    {
                        _vpnClientManager.ServerManager.ConnectedServer = _currentServer;
                        _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionEstablished, string.Empty);
                    }
                    else if (outMsg.Contains("pppd process return code:"))
                    {
                        // pptp add the code of the error received from ppd, which is different to the pptp exit code we want
                        var processErrorCode = Regex.Match(outMsg, @": ([^.]*).").Groups[1].Value;
                        _pppdErrorCode = int.Parse(processErrorCode);
                    }
                } catch (Exception ex)
                {
                    Logger.WriteLine(DebugSink.Vpn, "PppdProxy_OutputDataReceived(): exception caught: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// True when either the username or the encrypted password differs from the pair stored by
        /// LoginVerified; the password is compared in its encrypted form.
        /// </summary>
        private bool AuthenticationRequired()
		{
            var credManager = _vpnClientManager.CredentialsManager;
			var usernameChanged = credManager.UserName != _lastConnectUsername;
			var passwordChanged = credManager.EncryptedPassword != _lastConnectPassword;
			return usernameChanged || passwordChanged;
        }

	    /// <summary>
	    /// Being async void, the CredentialsNotProvidedException throws below do not reach the
	    /// caller through a task; they are raised on the current synchronization context.
	    /// </summary>
	    public override async void AuthenticateUser()
	    {
            var needToObtainPPTPPassword = AuthenticationRequired();
            Logger.WriteLine(DebugSink.Vpn, "PPTPClient.AuthenticateUser(): needToObtainPPTPPassword  = " + needToObtainPPTPPassword);
		    if (needToObtainPPTPPassword)
		    {
			    var credManager = _vpnClientManager.CredentialsManager;
			    if (String.IsNullOrEmpty(credManager.UserName))
			    {
				    throw new CredentialsNotProvidedException("Username not provided");
			    }
			    if (String.IsNullOrEmpty(credManager.EncryptedPassword))
			    {
				    throw new CredentialsNotProvidedException("Password not provided");
			    }

                var pptpArgs = new PptpAuthenticationArgs(credManager.UserName, credManager.PasswordGet());
                TaskResult<PptpAuthenticationResult> taskResult = await _dataLoader.PptpAuthenticate(pptpArgs);
                // Disposal is requested in both branches before the outcome is queued.
                OnDisposalRequested(EventArgs.Empty);
			    PPTPAuthenticationCompleted(taskResult);
		    }
		    else
		    {
                OnDisposalRequested(EventArgs.Empty);
			    // Credentials already verified skip the remote call and report success with an
			    // empty payload.
			    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(true, PPTPAuthenticationCompletiondReason.PPTPAuthenticationSuccess, String.Empty));
		    }
	    }

	    /// <summary>
	    /// Expects "KIND|value", for example "PPTP|&lt;password&gt;"; a reply with fewer than two
	    /// fields, or an unknown kind, is queued as an invalid response with the full text, and
	    /// fields after the second are ignored.
	    /// </summary>
	    private void PPTPAuthenticationCompleted(TaskResult<PptpAuthenticationResult> taskResult)
	    {
		    if (taskResult.IsSuccess)
		    {
                string response = taskResult.Result.Response;
			    var fields = response.Split('|');

			    if (fields.Length < 2)
			    {
				    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(false, PPTPAuthenticationCompletiondReason.PPTPAuthenticationInvalidServerResponse, response));
				    return;
			    }

			    Logger.WriteLine(DebugSink.Vpn, "VerifyLoginCompleted(): fields[0] = " + fields[0]);

			    // OnLoginFailed is raised for an ERROR reply only.
			    if (fields[0] == "ERROR")
			    {
				    OnLoginFailed(EventArgs.Empty);
			    }

			    switch (fields[0])
			    {
				    case "PPTP":
					    var pptpPassword = fields[1];
					    // Credentials are stored before the success event is queued, so a later
					    // StartConnection passes its authentication check.
					    LoginVerified(true, pptpPassword);
					    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(true, PPTPAuthenticationCompletiondReason.PPTPAuthenticationSuccess, pptpPassword));
					    break;
				    // Queued as a success carrying the server's username, but LoginVerified is not
				    // called, so AuthenticationRequired still returns true for the current
				    // credentials.
				    case "WRONGCASE":
					    var newUsername = fields[1];
					    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(true, PPTPAuthenticationCompletiondReason.PPTPAuthenticationWrongCase, newUsername));
					    break;
				    case "ERROR":
					    var errorMessage = fields[1];
					    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(false, PPTPAuthenticationCompletiondReason.PPTPAuthenticationFailed, errorMessage));
					    break;
				    default:
					    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(false, PPTPAuthenticationCompletiondReason.PPTPAuthenticationInvalidServerResponse, response));
					    break;
			    }
		    }
		    else
		    {
			    // A failed request reports that no server response was obtained.
			    _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(false, PPTPAuthenticationCompletiondReason.PPTPAuthenticationServerResponseNotObtained, String.Empty));
		    }
	    }

	    /// <summary>
	    /// On failure the stored pair is left unchanged and only LoginVerificationFailed is sent.
	    /// </summary>
	    public void LoginVerified(bool validLogin, string pptpPassword)
		{
			if (validLogin)
			{
				_lastConnectUsername = _vpnClientManager.CredentialsManager.UserName;
                _lastConnectPassword = _vpnClientManager.CredentialsManager.EncryptedPassword;
                _pptpPassword = PasswordProtector.EncryptPassword(pptpPassword);
			}
			else
			{
				_vpnClientManager.HandleMessage(VPNClientMessage.LoginVerificationFailed, string.Empty);
			}
		}

        public override void CancelAuthentication()
        {
            Logger.WriteLine(DebugSink.Vpn, "PPTPClient.CancelAuthentication()");
            // The cancellation event is queued only when the data loader reports that a request
            // was actually cancelled.
            var isCancelled = _dataLoader.PptpAuthenticationCancel();
            if (isCancelled)
            {
                _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(false, PPTPAuthenticationCompletiondReason.PPTPAuthenticationCanceled, String.Empty));
            }
        }
        #endregion

        #endregion
    }

    public enum TransportProtocol
    {
        TCP,
        UDP
    }
}
