/*
 * Event data holding a DiagnosticsCompletionStatus; the constructor is the only code that assigns
 * it, and the property only reads it.
 */
using System;

namespace QUALAREN.Diagnostics
{
    public class EventDiagnosticsCompletedArgs : EventArgs
    {
        private DiagnosticsCompletionStatus _completionStatus;

        public EventDiagnosticsCompletedArgs(DiagnosticsCompletionStatus completionStatus)
        {
            _completionStatus = completionStatus;
        }

        public DiagnosticsCompletionStatus CompletionStatus
        {
            get { return _completionStatus; }
        }
    }
}
