/*
 * Reports a failed connection attempt with a reason and a message text, both set only by the
 * constructor; AcceptHandler dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
    public class ConnectingFailedEvent : StateMachineEvent
    {
        /// <summary>
        /// Both arguments are optional, so new ConnectingFailedEvent() gives reason Unknown and an
        /// empty message; the parameters shadow the properties, hence the this. prefix.
        /// </summary>
        public ConnectingFailedEvent(ConnectingFailedReason ConnectingFailedReason = ConnectingFailedReason.Unknown, string MessageText = "") : base(StateMachineEventId.ConnectingFailed)
        {
            this.ConnectingFailedReason = ConnectingFailedReason;
            this.MessageText    = MessageText;
        }

        public ConnectingFailedReason ConnectingFailedReason { get; private set; }
        public string MessageText { get; private set; }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
