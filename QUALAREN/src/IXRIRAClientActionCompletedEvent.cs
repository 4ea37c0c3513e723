/*
 * Abstract base for completion events that adds a success flag, fixed at construction, to the
 * event id.
 */
namespace QUALAREN
{
    public abstract class IXRIRAClientActionCompletedEvent : StateMachineEvent
    {
        bool success;

        public IXRIRAClientActionCompletedEvent(StateMachineEventId id, bool success) : base(id)
        {
            this.success = success;
        }

        public bool Success
        {
            get { return success; }
        }
    }
}
