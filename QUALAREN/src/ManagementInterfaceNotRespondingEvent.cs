/*
 * Parameterless ManagementInterfaceNotResponding event; AcceptHandler passes this so the handler's
 * HandleEvent overload for this exact type runs.
 */
namespace QUALAREN
{
	public class ManagementInterfaceNotRespondingEvent: StateMachineEvent
	{
		public ManagementInterfaceNotRespondingEvent() : base(StateMachineEventId.ManagementInterfaceNotResponding)
		{
		}

		public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
