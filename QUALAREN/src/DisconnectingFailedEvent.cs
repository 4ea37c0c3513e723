/*
 * Parameterless DisconnectingFailed event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type runs.
 */
namespace QUALAREN
{
    public class DisconnectingFailedEvent: StateMachineEvent
    {
        public DisconnectingFailedEvent() : base(StateMachineEventId.DisconnectingFailed)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
