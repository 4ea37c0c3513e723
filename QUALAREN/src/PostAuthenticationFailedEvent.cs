/*
 * Raised after authentication has failed. It carries whether to reconnect automatically and which
 * disconnect reason applies, both readonly fields set once by the constructor, and AcceptHandler
 * dispatches it to the handler's overload for this type.
 */
using QUALAREN.StateMachine;

namespace QUALAREN
{
    public class PostAuthenticationFailedEvent : StateMachineEvent
    {
        private readonly bool _autoReconnect;
        /// <summary>
        /// Same reason type that DisconnectRequestedEvent carries; the using directive above lets
        /// it be written without the StateMachine prefix.
        /// </summary>
        private readonly DisconnectRequestReason _disconnectRequestReason;

        public PostAuthenticationFailedEvent(bool autoReconnect, DisconnectRequestReason disconnectRequestReason) : base(StateMachineEventId.PostAuthenticationFailed)
        {
            _autoReconnect = autoReconnect;
            _disconnectRequestReason = disconnectRequestReason;
        }

        public bool AutoReconnect
        {
            get { return _autoReconnect; }
        }

        public DisconnectRequestReason DisconnectRequestReason
        {
            get { return _disconnectRequestReason; }
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
