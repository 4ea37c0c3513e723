/*
 * Carries a connect request through the state machine, holding its source and an optional message;
 * AcceptHandler routes it to the handler's ConnectRequestedEvent overload.
 */
namespace QUALAREN
{
    public class ConnectRequestedEvent : StateMachineEvent
    {
        private EventSource eventSource;
        private string message = string.Empty;

        /// <summary>
        /// Message defaults to an empty string, so Message is empty unless a caller passes text or
        /// an explicit null.
        /// </summary>
        public ConnectRequestedEvent(EventSource eventSource, string message = "") : base(StateMachineEventId.ConnectRequested)
        {
            this.eventSource = eventSource;
            this.message = message;
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
        public EventSource EventSource
        {
            get { return eventSource; }
         
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
