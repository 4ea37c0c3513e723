/*
 * Reports that diagnostics finished, carrying a completion status from QUALAREN.Diagnostics;
 * AcceptHandler dispatches it to the handler's overload for this type.
 */
using QUALAREN.Diagnostics;

namespace QUALAREN
{
    public class DiagnosticsCompletedEvent: StateMachineEvent
    {
        public DiagnosticsCompletedEvent(DiagnosticsCompletionStatus diagnosticsCompletionStatus) : base(StateMachineEventId.DiagnosticsCompleted)
        {
            DiagnosticsCompletionStatus = diagnosticsCompletionStatus;
        }

        /// <summary>
        /// The private setter leaves the constructor as the only place that assigns the status.
        /// </summary>
        public DiagnosticsCompletionStatus DiagnosticsCompletionStatus { get; private set; }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
