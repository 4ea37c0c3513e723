/*
 * Parameterless ServerChanged event; AcceptHandler passes this so the handler's overload for this
 * exact type is chosen.
 */
namespace QUALAREN
{
    public class ServerChangedEvent: StateMachineEvent
    {
        public ServerChangedEvent() : base(StateMachineEventId.ServerChanged)
        {
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
