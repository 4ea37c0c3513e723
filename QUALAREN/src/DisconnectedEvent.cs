/*
 * Parameterless Disconnected event; AcceptHandler passes this so overload resolution picks the
 * handler's method for this type.
 */
namespace QUALAREN
{
    public class DisconnectedEvent: StateMachineEvent
    {
        public DisconnectedEvent() : base(StateMachineEventId.Disconnected)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
	}
}
