/*
 * Base for state machine events: stores an immutable id and requires each subclass to dispatch
 * itself to an IXRIRAClientEventHandler.
 */
namespace QUALAREN
{
    public abstract class StateMachineEvent
    {
        readonly StateMachineEventId _id;

        public StateMachineEvent(StateMachineEventId id)
        {
            _id = id;
        }

        public abstract StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler);

        public StateMachineEventId Id
        {
            get { return _id; }
        }
    }
}
