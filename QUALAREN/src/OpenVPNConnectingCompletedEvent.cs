/*
 * Completion event for an OpenVPN connection attempt. Unlike plain events it derives from
 * IXRIRAClientActionCompletedEvent, whose constructor takes the success flag, and this class adds
 * a completion reason; AcceptHandler dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
    public class OpenVPNConnectingCompletedEvent : IXRIRAClientActionCompletedEvent
    {
        private OpenVPNConnectingCompletedReason completiondReason;

        public OpenVPNConnectingCompletedEvent(bool success,
                                                OpenVPNConnectingCompletedReason completiondReason) : base(StateMachineEventId.OpenVPNConnectingCompleted, success)
        {
            this.completiondReason = completiondReason;
        }

        /// <summary>
        /// Returns the reason stored by the constructor; the success flag is held by the base
        /// class.
        /// </summary>
        public OpenVPNConnectingCompletedReason CompletionReason
        {
            get { return completiondReason; }
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
