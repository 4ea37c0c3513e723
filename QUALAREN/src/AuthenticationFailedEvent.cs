/*
 * Parameterless AuthenticationFailed event; passing this in AcceptHandler makes overload
 * resolution pick the handler's HandleEvent for this exact type.
 */
namespace QUALAREN
{
	public class AuthenticationFailedEvent: StateMachineEvent
	{
		public AuthenticationFailedEvent() : base(StateMachineEventId.AuthenticationFailed)
		{
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
