/*
 * Parameterless ReloadRequested event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type runs.
 */
namespace QUALAREN
{
	public class ReloadRequestedEvent: StateMachineEvent
	{
		public ReloadRequestedEvent() : base(StateMachineEventId.ReloadRequested)
		{
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
