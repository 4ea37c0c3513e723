namespace QUALAREN
{
    /// <summary>
    /// The event loop stops on this event before any state sees it, so no state handles it: a
    /// dispatch is rejected like any unexpected event.
    /// </summary>
    public class TerminatedEvent : StateMachineEvent
    {
        public TerminatedEvent() : base( StateMachineEventId.Terminated )
        {
        }

        public override StateMachine.Transition AcceptHandler( IXRIRAClientEventHandler ixriraClientEventHandler )
        {
            throw new StateMachine.Exceptions.EventNotExpectedException( this );
        }
    }
}
