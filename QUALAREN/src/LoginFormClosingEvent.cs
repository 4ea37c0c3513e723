/*
 * Reports that the login form is closing, with a FormClosingReason; AcceptHandler dispatches it to
 * the handler's overload for this type.
 */
namespace QUALAREN
{
	public class LoginFormClosingEvent : StateMachineEvent
	{
		/// <summary>
		/// readonly, so the reason cannot change after the constructor sets it.
		/// </summary>
		private readonly FormClosingReason formClosingReason;
		public LoginFormClosingEvent( FormClosingReason formClosingReason ) : base( StateMachineEventId.LoginFormClosing )
		{
			this.formClosingReason = formClosingReason;
		}

		public FormClosingReason FormClosingReason
		{
			get { return formClosingReason; }
		}

		public override StateMachine.Transition AcceptHandler( IXRIRAClientEventHandler ixriraClientEventHandler )
		{
			return ixriraClientEventHandler.HandleEvent( this );
		}
	}
}
