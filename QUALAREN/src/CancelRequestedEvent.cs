/*
 * Cancel request that records the EventSource which raised it; AcceptHandler routes it to the
 * handler's overload for this type.
 */
namespace QUALAREN
{
	public class CancelRequestedEvent: StateMachineEvent
	{
		private EventSource eventSource;
		public CancelRequestedEvent(EventSource eventSource) : base(StateMachineEventId.CancelRequested)
		{
			this.eventSource = eventSource;
		}

		/// <summary>
		/// StateAuthentication does not read this: it cancels authentication whatever the source.
		/// </summary>
		public EventSource EventSource
		{
			get { return eventSource; }
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
