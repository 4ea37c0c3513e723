/*
 * Parameterless InitialServerSelected event; AcceptHandler passes this so the handler's overload
 * for this exact type is chosen.
 */
namespace QUALAREN
{
	public class InitialServerSelectedEvent: StateMachineEvent
	{
		public InitialServerSelectedEvent() : base(StateMachineEventId.InitialServerSelected)
		{
		}

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
