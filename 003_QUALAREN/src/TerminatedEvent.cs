namespace QUALAREN
{
    /// <summary>
    /// Has no AcceptHandler override, so its dispatch is whatever the base class gives.
    /// </summary>
    public class TerminatedEvent : StateMachineEvent
    {
        public TerminatedEvent() : base( StateMachineEventId.Terminated )
        {
        }
    }
}
