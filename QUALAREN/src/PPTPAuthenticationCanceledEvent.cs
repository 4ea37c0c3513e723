/*
 * Parameterless PPTPAuthenticationCanceled event; StateAuthentication answers it by moving to
 * Disconnecting with reason UserRequested.
 */
namespace QUALAREN
{
    public class PPTPAuthenticationCanceledEvent : StateMachineEvent
    {
        public PPTPAuthenticationCanceledEvent() : base(StateMachineEventId.PPTPAuthenticationCanceled)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
