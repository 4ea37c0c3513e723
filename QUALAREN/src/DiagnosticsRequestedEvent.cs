/*
 * Parameterless DiagnosticsRequested event; AcceptHandler passes this so the handler's HandleEvent
 * overload for this exact type is chosen.
 */
namespace QUALAREN
{
    public class DiagnosticsRequestedEvent : StateMachineEvent
    {
        public DiagnosticsRequestedEvent() : base(StateMachineEventId.DiagnosticsRequested)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
