/*
 * Parameterless ServiceFailedToStart event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type runs.
 */
namespace QUALAREN
{
    public class ServiceFailedToStartEvent: StateMachineEvent
    {
        public ServiceFailedToStartEvent() : base(StateMachineEventId.ServiceFailedToStart)
        {
        }

		public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
		{
			return ixriraClientEventHandler.HandleEvent(this);
		}
	}
}
