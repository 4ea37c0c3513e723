/*
 * Parameterless SpeedTestCompleted event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type is chosen.
 */
namespace QUALAREN
{
    public class SpeedTestCompletedEvent : StateMachineEvent
    {
        public SpeedTestCompletedEvent() : base(StateMachineEventId.SpeedTestCompleted)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
