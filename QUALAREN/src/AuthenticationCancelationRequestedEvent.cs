/*
 * Carries a request to cancel authentication, with a flag fixed at construction; AcceptHandler
 * passes itself to the handler's HandleEvent overload for this exact type.
 */
namespace QUALAREN
{
	public class AuthenticationCancelationRequestedEvent: StateMachineEvent
	{
		private bool currentAttemptsOnly;
		public AuthenticationCancelationRequestedEvent(bool currentAttemptsOnly) : base(StateMachineEventId.AuthenticationCancelationRequested)
		{
			this.currentAttemptsOnly = currentAttemptsOnly;
		}

		/// <summary>
		/// StateAuthentication stays in its state when this is true and moves to Disconnected when
		/// false.
		/// </summary>
		public bool CurrentAttemptsOnly
		{
			get { return currentAttemptsOnly; }
		}

		public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
		{
			return ixriraClientEventHandler.HandleEvent(this);
		}
	}
}
