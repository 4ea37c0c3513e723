/*
 * Parameterless TerminateRequested event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type is chosen.
 */
namespace QUALAREN
{
    public class TerminateRequestedEvent : StateMachineEvent
    {
        public TerminateRequestedEvent() : base( StateMachineEventId.TerminateRequested )
        {
        }

        public override StateMachine.Transition AcceptHandler( IXRIRAClientEventHandler ixriraClientEventHandler )
        {
            return ixriraClientEventHandler.HandleEvent( this );
        }
    }
}
