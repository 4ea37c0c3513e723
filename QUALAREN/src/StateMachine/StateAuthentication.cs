/*
 * Authentication state: on entry it starts user authentication, or for a speed guide test with no
 * stored user name or password first asks for credentials. Credential-manager events attached in
 * OnEntry and detached in OnExit restart authentication or queue a disconnect. HandleEvent
 * overloads turn the completion, cancel and disconnect events into transitions, with the stored
 * AuthenticationReason choosing between Connecting, SpeedTest, Disconnecting, Disconnected or
 * staying put.
 */
using GARVELIN;
using ELDERIA;

namespace QUALAREN.StateMachine
{
	internal class StateAuthentication: State
	{
        /// <summary>
        /// Decides which state follows a success, whether stored credentials are checked on entry,
        /// and whether the login dialog and test buttons are involved.
        /// </summary>
        private readonly AuthenticationReason _authenticationReason;
        public StateAuthentication(IManagerProvider managerProvider, AuthenticationReason authenticationReason) : base(StateMachineStateId.Authentication, managerProvider)
        {
            // Written in the constructor, so it logs when the state object is created, not when
            // OnEntry runs.
            Logger.WriteLine(DebugSink.File, "\n*\n*\n* Entering AUTHENTICATION state \n*\n*\n");
            _authenticationReason = authenticationReason;
        }

		public override void OnEntry()
		{
			// These subscriptions must be removed in OnExit; otherwise a later credentials event
			// would still call AuthenticateUser or queue a disconnect after this state is left.
			ManagerProvider.CredentialsManager.AuthenticationInfoProvided += CredentialsManager_AuthenticationInfoProvided;
			ManagerProvider.CredentialsManager.AuthenticationInfoRequestCancelled += CredentialsManager_AuthenticationInfoRequestCancelled;
            // in case of speed guide test after client started do not get credentials from store
			bool invokeAuthenticationInfoRequest = true;
            // For a speed guide test, if the user name or encrypted password is null or empty,
            // credentials are requested first and AuthenticateUser is left to the
            // AuthenticationInfoProvided handler.
            if (_authenticationReason == AuthenticationReason.SpeedGuideTest)
            {
                var credentialsManager = ManagerProvider.VpnClientManager.CredentialsManager;
                if (credentialsManager.UserName.IsNullOrEmpty() || credentialsManager.EncryptedPassword.IsNullOrEmpty())
                {
                    credentialsManager.AuthenticationInfoRequest();
                    invokeAuthenticationInfoRequest = false;
                }
                
            }
            // Every other reason, and a speed guide test with both credentials present,
            // authenticates immediately.
            if(invokeAuthenticationInfoRequest)
                ManagerProvider.VpnClientManager.AuthenticateUser();
		}

		public override void OnExit()
		{
            Logger.WriteLine(DebugSink.File, "\n*\n*\n* Leaving AUTHENTICATION state \n*\n*\n");

            ManagerProvider.CredentialsManager.AuthenticationInfoProvided -= CredentialsManager_AuthenticationInfoProvided;
            ManagerProvider.CredentialsManager.AuthenticationInfoRequestCancelled -= CredentialsManager_AuthenticationInfoRequestCancelled;
		}

		/// <summary>
		/// Goes straight to Disconnected with the requested reason, without a Disconnecting step.
		/// </summary>
		public override StateMachine.Transition HandleEvent(DisconnectRequestedEvent e)
		{
            return new TransitionToStateDisconnected(e.Reason);
		}

		public override StateMachine.Transition HandleEvent(PPTPAuthenticationCompletedEvent e)
		{
		    Logger.WriteLine(DebugSink.File, string.Format("StateAuthentication.HandleEvent(PPTPAuthenticationCompletedEvent) Success: {0}, CompletionReason: {1}", e.Success, e.CompletionReason));
		    // A success can still carry a correction: for WrongCase the text before the first ':'
		    // replaces the stored user name, e.g. Data "abc:def" gives "abc", and Data without ':'
		    // is used whole.
		    if (e.Success)
			{
				// Login was successful, now connect to VPN server
					switch (e.CompletionReason)
					{
                        case PPTPAuthenticationCompletiondReason.PPTPAuthenticationWrongCase:
							string[] structStringArray = e.Data.Split(new char[] { ':' });
							ManagerProvider.VpnClientManager.CredentialsManager.UserName = structStringArray[0];
							break;
					}
                // Auto maps to Connecting(Engine), Manual to Connecting(Manual), SpeedGuideTest to
                // SpeedTest; any other reason falls through to Disconnecting(EngineRequested) with
                // no reconnect.
                switch (_authenticationReason)
                {
                    case AuthenticationReason.VPNConnectionAuto:
                        return new TransitionToStateConnecting(ConnectingReason.Engine);
                    case AuthenticationReason.VPNConnectionManual:
                        return new TransitionToStateConnecting(ConnectingReason.Manual);
                    case AuthenticationReason.SpeedGuideTest:
                        return new TransitionToStateSpeedTest();
                    
                    default:
                        break;
                }
                return new TransitionToStateDisconnecting(DisconnectRequestReason.EngineRequested, false);
            }
            else
			{
				// Login was not successful, come back to login ui
				switch (e.CompletionReason)
				{
						case PPTPAuthenticationCompletiondReason.PPTPAuthenticationServerResponseNotObtained:
						ServiceLocator.MessageService.MessageShow("Unable to authenticate account.\r\nPlease make sure you have Internet connection and try to connect again",
							"VPN authentication", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
					case PPTPAuthenticationCompletiondReason.PPTPAuthenticationInvalidServerResponse:
						ServiceLocator.ClientLogger.WriteLine("ERROR: Invalid response from server while verifying login: " + e.Data);
						ServiceLocator.MessageService.MessageShow("Invalid response from server while verifying login. Please try again or notify support.",
							"VPN authentication", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case PPTPAuthenticationCompletiondReason.PPTPAuthenticationFailed:
						// string.Contains is an ordinal, case-sensitive match, so only this exact
						// wording counts as a rejected login; other text is shown as an unknown
						// error.
						if (e.Data.Contains("Login incorrect"))
						{
							var profileManager = ManagerProvider.ProfileManager;
							profileManager.LoginFailed();
							profileManager.ProfileInfoReset();
                            // In a speed guide test the login dialog is offered again: OK restarts
                            // authentication and stays here so the next completion event is
                            // handled by this state; any other result disconnects as
                            // user-requested.
                            if (_authenticationReason == AuthenticationReason.SpeedGuideTest)
                            {
                                var result = ManagerProvider.VpnClientGui.ShowLoginDialog();
                                if (result == DialogResult.OK)
                                {
                                    ManagerProvider.VpnClientManager.AuthenticateUser();
                                    return new TransitionToSameState(this.Id);
                                }
                                else
                                {
                                    return new TransitionToStateDisconnected(DisconnectRequestReason.UserRequested);
                                }
                            }
							return new TransitionToStateDisconnected(DisconnectRequestReason.AuthenticationFailed);
						}
						else
						{
							// After this message control leaves the switch and ends in
							// Disconnected(AuthenticationFailed).
							ServiceLocator.MessageService.MessageShow("Unknown error while verifying login:\r\n\r\n" + e.Data,
								"VPN authentication", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
		                break;
					case PPTPAuthenticationCompletiondReason.PPTPAuthenticationCanceled:
					    return new TransitionToStateDisconnected(DisconnectRequestReason.UserRequested);
				}

                return new TransitionToStateDisconnected(DisconnectRequestReason.AuthenticationFailed);
            }
		}

		/// <summary>
		/// Unlike a failed completion, this goes through Disconnecting, with UserRequested and no
		/// reconnect.
		/// </summary>
		public override StateMachine.Transition HandleEvent(PPTPAuthenticationCanceledEvent e)
		{
            Logger.WriteLine(DebugSink.File, "StateAuthentication.HandleEvent(PPTPAuthenticationCanceledEvent)");
            return new TransitionToStateDisconnecting(DisconnectRequestReason.UserRequested, false);
		}

		/// <summary>
		/// Only asks the manager to cancel and stays; the state is left by whatever event follows.
		/// </summary>
		public override StateMachine.Transition HandleEvent(CancelRequestedEvent e)
		{
		    Logger.WriteLine(DebugSink.File, "StateAuthentication.HandleEvent(CancelRequestedEvent)");
            ManagerProvider.VpnClientManager.AuthenticationCancel();
            return new TransitionToSameState(Id);
		}

		/// <summary>
		/// The cancel request is passed on first in both cases; true only drops the current
		/// attempts and stays here, while false ends authentication as user-requested.
		/// </summary>
		public override StateMachine.Transition HandleEvent( AuthenticationCancelationRequestedEvent e )
		{
            Logger.WriteLine(DebugSink.File, "StateAuthentication.HandleEvent(AuthenticationCancelationRequestedEvent). CurrentAttemptsOnly = " + e.CurrentAttemptsOnly);
			ManagerProvider.VpnClientManager.CancelAuthentication( e.CurrentAttemptsOnly );
			if (e.CurrentAttemptsOnly)
			{
				return new TransitionToSameState( Id );
			}
            // Speed guide tests re-enable the test buttons before leaving, since no test will run.
            if (_authenticationReason == AuthenticationReason.SpeedGuideTest)
            {
                ManagerProvider.VpnClientGui.EnableTestButtons(true);
            }
            return new TransitionToStateDisconnected(DisconnectRequestReason.UserRequested);
		}

        /// <summary>
        /// Ignored here: the state neither reacts to it nor leaves.
        /// </summary>
        public override StateMachine.Transition HandleEvent(LoadStaticDataCompletedEvent e)
        {
            return new TransitionToSameState( Id );
        }

		/// <summary>
		/// Runs when credentials are supplied, e.g. after the request made in OnEntry, and restarts
		/// authentication; exceptions go to the exception manager instead of back to the
		/// credentials manager that raised the event.
		/// </summary>
		private void CredentialsManager_AuthenticationInfoProvided(object sender, System.EventArgs e)
		{
			try
			{
                ManagerProvider.VpnClientManager.AuthenticateUser();
			}
			catch(System.Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// An event callback cannot return a transition, so it queues a DisconnectRequestedEvent
		/// instead; if it reaches this state, HandleEvent moves to Disconnected(UserRequested).
		/// </summary>
		private void CredentialsManager_AuthenticationInfoRequestCancelled(object sender, System.EventArgs e)
		{
			try
			{
				OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new DisconnectRequestedEvent(DisconnectRequestReason.UserRequested)));
			}
			catch(System.Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}
	}
}
