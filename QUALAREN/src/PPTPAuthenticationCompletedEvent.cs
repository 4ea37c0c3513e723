/*
 * Completion of a PPTP authentication attempt: the base holds the success flag, and this class
 * adds a completion reason and a data string. AcceptHandler dispatches it to the handler's
 * overload for this type.
 */
namespace QUALAREN
{
    public class PPTPAuthenticationCompletedEvent : IXRIRAClientActionCompletedEvent
    {
        private PPTPAuthenticationCompletiondReason completiondReason;
		private string data;

        public PPTPAuthenticationCompletedEvent(bool success, 
                                                PPTPAuthenticationCompletiondReason completiondReason,
												string data) : base(StateMachineEventId.PPTPAuthenticationCompleted, success)
        {
            this.completiondReason = completiondReason;
			this.data = data;
		}

        public PPTPAuthenticationCompletiondReason CompletionReason
        {
            get { return completiondReason; }
        }

		/// <summary>
		/// StateAuthentication reads this as text: for WrongCase it takes the part before the first
		/// ':' as the user name, and for failures it searches it for "Login incorrect" or shows it.
		/// </summary>
		public string Data
		{
			get { return data; }
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
