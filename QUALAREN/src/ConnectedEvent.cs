/*
 * Parameterless Connected event; AcceptHandler passes this so the handler's HandleEvent overload
 * for this exact type is chosen.
 */
namespace QUALAREN
{
    public class ConnectedEvent: StateMachineEvent
    {
        public ConnectedEvent() : base(StateMachineEventId.Connected)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
