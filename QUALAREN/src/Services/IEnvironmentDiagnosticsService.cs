/*
 * DiagnosticsRun starts environment diagnostics and DiagnosticsCancel stops them. Events report
 * the start, the start of stopping, log messages, progress and completion, each with its own args
 * type.
 */
using System;
using QUALAREN.Diagnostics;

namespace QUALAREN.Services
{
    public interface IEnvironmentDiagnosticsService
    {
        event EventHandler DiagnosticsStarted;

        event EventHandler DiagnosticsStoppingStarted;

        event EventHandler<EventDiagnosticsCompletedArgs> DiagnosticsCompleted;

        event EventHandler<LogMessageEventArgs> LogMessage;

        event EventHandler<UpdateProgressEventArgs> UpdateProgress;

        void DiagnosticsRun();

        void DiagnosticsCancel();
    }
}
