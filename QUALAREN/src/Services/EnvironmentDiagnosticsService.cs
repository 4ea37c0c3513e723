/*
 * Exposes the diagnostics manager's events and sends run and cancel requests through the state
 * machine instead of calling the manager. The event accessors pass subscriptions straight to the
 * manager, so handlers receive the manager as sender and fire on whichever thread the manager
 * raises them.
 */
using System;
using QUALAREN.Diagnostics;
using QUALAREN.StateMachine;

namespace QUALAREN.Services
{
    public class EnvironmentDiagnosticsService: IEnvironmentDiagnosticsService
    {
        private readonly EnvironmentDiagnosticsManager _diagnosticsManager;

        private readonly IStateMachine _stateMachine;

        public EnvironmentDiagnosticsService(EnvironmentDiagnosticsManager diagnosticsManager, IStateMachine stateMachine)
        {
            _diagnosticsManager = diagnosticsManager;

            _stateMachine = stateMachine;
        }
        
        public event EventHandler DiagnosticsStarted
        {
            add { _diagnosticsManager.DiagnosticsStarted += value; }
            remove { _diagnosticsManager.DiagnosticsStarted -= value; }
        }

        public event EventHandler DiagnosticsStoppingStarted
        {
            add { _diagnosticsManager.DiagnosticsStoppingStarted += value; }
            remove { _diagnosticsManager.DiagnosticsStoppingStarted -= value; }
        }

        public event EventHandler<EventDiagnosticsCompletedArgs> DiagnosticsCompleted
        {
            add { _diagnosticsManager.DiagnosticsCompleted += value; }
            remove { _diagnosticsManager.DiagnosticsCompleted -= value; }
        }

        public event EventHandler<UpdateProgressEventArgs> UpdateProgress
        {
            add { _diagnosticsManager.UpdateProgress += value; }
            remove { _diagnosticsManager.UpdateProgress -= value; }
        }

        public event EventHandler<LogMessageEventArgs> LogMessage
        {
            add { _diagnosticsManager.LogMessage += value; }
            remove { _diagnosticsManager.LogMessage -= value; }
        }
        
        /// <summary>
        /// This only queues a request and returns once the event is enqueued; the state machine
        /// decides what runs.
        /// </summary>
        public void DiagnosticsRun()
        {
            _stateMachine.EnqueueEvent(new DiagnosticsRequestedEvent());
        }

        /// <summary>
        /// Like DiagnosticsRun, this only queues a request; it does not set the manager's cancel
        /// flag directly.
        /// </summary>
        public void DiagnosticsCancel()
        {
            _stateMachine.EnqueueEvent(new DiagnosticsCancelRequestedEvent());
        }
    }
}
