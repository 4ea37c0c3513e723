/*
 * Parameterless CycleIPTimerTicked event; AcceptHandler passes this so the handler's overload for
 * this exact type runs.
 */
namespace QUALAREN
{
	public class CycleIPTimerTickedEvent: StateMachineEvent
	{
		public CycleIPTimerTickedEvent() : base(StateMachineEventId.CycleIPTimerTicked)
		{
		}
        
        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
