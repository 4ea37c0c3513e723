/*
 * Requests a disconnect, carrying a reason and an auto-reconnect flag, both fixed at construction;
 * AcceptHandler dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
	public class DisconnectRequestedEvent: StateMachineEvent
	{
		private StateMachine.DisconnectRequestReason reason;
		private bool _autoReconnect;
	    /// <summary>
	    /// autoReconnect defaults to false, so a caller that passes only a reason, as
	    /// StateAuthentication's credentials-cancel handler does, gets no reconnect.
	    /// </summary>
	    public DisconnectRequestedEvent(StateMachine.DisconnectRequestReason reason, bool autoReconnect = false) : base(StateMachineEventId.DisconnectRequested)
		{
			this.reason = reason;
			_autoReconnect = autoReconnect;
		}

		public StateMachine.DisconnectRequestReason Reason
		{
			get { return reason; }
		}

        /// <summary>
        /// StateAuthentication's handler for this event reads only Reason and ignores this flag.
        /// </summary>
        public bool AutoReconnect
        {
            get { return _autoReconnect; }
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
