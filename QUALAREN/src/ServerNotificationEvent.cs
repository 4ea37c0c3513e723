/*
 * Wraps one VPNClientMessage, set by the constructor and read through Message; AcceptHandler
 * dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
	public class ServerNotificationEvent: StateMachineEvent
	{
		public ServerNotificationEvent(VPNClientMessage message) : base(StateMachineEventId.ServerNotification)
		{
			this.message = message;
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }

		/// <summary>
		/// Declared after the constructor that assigns it; field order does not affect that
		/// assignment.
		/// </summary>
		private VPNClientMessage message;
		public VPNClientMessage Message
		{
			get { return message; }
		}
	}
}
