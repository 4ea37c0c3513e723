/*
 * Signals only that the scheduled IP change timeout changed; it carries no timeout value, and
 * AcceptHandler dispatches it to the matching overload.
 */
namespace QUALAREN
{
	public class ScheduledIPAddressChangeTimeoutChangedEvent : StateMachineEvent
	{
		public ScheduledIPAddressChangeTimeoutChangedEvent() : base(StateMachineEventId.ScheduledIPAddressChangeTimeoutChanged)
		{
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
