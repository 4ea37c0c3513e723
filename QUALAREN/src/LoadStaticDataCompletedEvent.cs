/*
 * Signals that the static data load finished, carrying only the success flag, and dispatches
 * itself to the handler's LoadStaticDataCompletedEvent overload.
 */
namespace QUALAREN
{
    public class LoadStaticDataCompletedEvent : IXRIRAClientActionCompletedEvent
    {
        public LoadStaticDataCompletedEvent(bool success) : base(StateMachineEventId.LoadStaticDataCompleted, success) { 
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
