/*
 * Turns scheduled IP address changes on or off through a flag fixed at construction; AcceptHandler
 * dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
	public class ScheduledIPAddressChangeEnabledEvent : StateMachineEvent
	{
		private bool enabled;
		public ScheduledIPAddressChangeEnabledEvent(bool enabled ) : base(StateMachineEventId.ScheduledIPAddressChangeEnabled)
		{
			this.enabled = enabled;
		}

		public bool Enabled
		{
			get { return enabled; }
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
