/*
 * Parameterless DiagnosticsCancelRequested event; AcceptHandler hands this to the handler's
 * HandleEvent overload for this exact type.
 */
namespace QUALAREN
{
    public class DiagnosticsCancelRequestedEvent : StateMachineEvent
    {
        public DiagnosticsCancelRequestedEvent() : base(StateMachineEventId.DiagnosticsCancelRequested)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
