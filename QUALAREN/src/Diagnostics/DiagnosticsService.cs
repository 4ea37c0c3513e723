/*
 * Exposes speed-test diagnostics to callers by wrapping a DiagnosticsManager and checking the
 * state machine's current state before starting or cancelling. Every public event is a
 * pass-through: subscriptions are stored directly on the manager's matching event, so the manager
 * raises them. Starting a test does not run it here; it enqueues a request event that moves the
 * state machine to SpeedTest, carrying the server list and test type. When the manager reports the
 * session finished, this service enqueues a completion event so the state machine can leave
 * SpeedTest. Result log queries and clearing go straight to the manager.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using QUALAREN.Properties;
using QUALAREN.Services;
using QUALAREN.StateMachine;

namespace QUALAREN.Diagnostics
{
    internal class DiagnosticsService : IDiagnosticsService
    {
        private readonly DiagnosticsManager _diagnosticsManager;
        private readonly IStateMachine _stateMachine;

        public DiagnosticsService(DiagnosticsManager diagnosticsManager, IStateMachine stateMachine)
        {
            if (diagnosticsManager == null) throw new ArgumentNullException("diagnosticsManager");
            if (stateMachine == null) throw new ArgumentNullException("stateMachine");

            _diagnosticsManager = diagnosticsManager;
            _stateMachine = stateMachine;

            // The subscription goes through the forwarding add accessor, so the handler is
            // attached to the manager's event; without it this class would never enqueue
            // SpeedTestCompletedEvent after a session.
            ServerTestSessionCompleted += DiagnosticsService_ServerTestSessionCompleted;
        }

        /// <summary>
        /// Handlers are added to and removed from the manager itself, so the manager decides when
        /// they run and what sender they receive.
        /// </summary>
        public event EventHandler<ServerTestSessionStartedEventArgs> ServerTestSessionStarted
        {
            add { _diagnosticsManager.ServerTestSessionStarted += value; }
            remove { _diagnosticsManager.ServerTestSessionStarted -= value; }
        }

        public event EventHandler<ServerPingTestCompletedEventArgs> ServerPingTestCompleted
        {
            add { _diagnosticsManager.ServerPingTestCompleted += value; }
            remove { _diagnosticsManager.ServerPingTestCompleted -= value; }
        }

        public event EventHandler<ServerDownloadTestProgressChangedEventArgs> ServerDownloadTestProgressChanged
        {
            add { _diagnosticsManager.ServerDownloadTestProgressChanged += value; }
            remove { _diagnosticsManager.ServerDownloadTestProgressChanged -= value; }
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerDownloadTestCompleted
        {
            add { _diagnosticsManager.ServerDownloadTestCompleted += value; }
            remove { _diagnosticsManager.ServerDownloadTestCompleted -= value; }
        }

        public event EventHandler<ServerUploadTestProgressChangedEventArgs> ServerUploadTestProgressChanged
        {
            add { _diagnosticsManager.ServerUploadTestProgressChanged += value; }
            remove { _diagnosticsManager.ServerUploadTestProgressChanged -= value; }
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerUploadTestCompleted
        {
            add { _diagnosticsManager.ServerUploadTestCompleted += value; }
            remove { _diagnosticsManager.ServerUploadTestCompleted -= value; }
        }

        public event EventHandler<ServerTestCompletedEventArgs> ServerTestCompleted
        {
            add { _diagnosticsManager.ServerTestCompleted += value; }
            remove { _diagnosticsManager.ServerTestCompleted -= value; }
        }

        public event EventHandler<ServerTestSessionCompletedEventArgs> ServerTestSessionCompleted
        {
            add { _diagnosticsManager.ServerTestSessionCompleted += value; }
            remove { _diagnosticsManager.ServerTestSessionCompleted -= value; }
        }

        public event EventHandler SpeedTestResultSaved
        {
            add { _diagnosticsManager.SpeedTestResultSaved += value; }
            remove { _diagnosticsManager.SpeedTestResultSaved -= value; }
        }

        /// <summary>
        /// The state check comes before argument validation, so outside Disconnected a null or
        /// empty list only shows the message and returns without throwing.
        /// </summary>
        public void SpeedTestStart(ReadOnlyCollection<Server> servers, SpeedTestType speedTestType)
        {
            if (_stateMachine.CurrentState != StateMachineStateId.Disconnected)
            {
                ServiceLocator.MessageService
                    .MessageShow(Resources.SpeedGuideTestUnavailableMessage,
                                 Resources.SpeedGuideTestUnavailableTitle);
                return;
            }
            if (servers == null) throw new ArgumentNullException("servers");
            if (!servers.Any()) throw new ArgumentException("Cannot perform speed test with empty server list.");

            // The call returns once the event is queued; the test itself starts later, when the
            // state machine enters SpeedTest with these arguments.
            _stateMachine.EnqueueEvent(new SpeedTestRequestedEvent(speedTestType), StateMachineStateId.SpeedTest,
                                       new StateSpeedTestArgs(servers, speedTestType));
        }

        /// <summary>
        /// Unlike starting, a cancel in the wrong state throws instead of showing a message.
        /// </summary>
        public void SpeedTestCancel()
        {
            if (_stateMachine.CurrentState != StateMachineStateId.SpeedTest)
            {
                throw new InvalidOperationException("Speed test is cancellable only in Speed Test state.");
            }

            _diagnosticsManager.SpeedTestCancel();
        }

        /// <summary>
        /// Result queries and clearing have no state check and pass straight through to the
        /// manager.
        /// </summary>
        public SpeedTestResultLogInfo[] SpeedTestResultLogInfoGet()
        {
            return _diagnosticsManager.SpeedTestResultLogInfoGet();
        }

        public SpeedTestResult SpeedTestResultGet(string filePath)
        {
            return _diagnosticsManager.SpeedTestResultGet(filePath);
        }

        public void SpeedTestResultClear()
        {
            _diagnosticsManager.SpeedTestResultClear();
        }

        /// <summary>
        /// Exceptions from enqueueing are handed to the exception manager, so they do not propagate
        /// back to the code raising the manager's session-completed event.
        /// </summary>
        private void DiagnosticsService_ServerTestSessionCompleted(object sender, ServerTestSessionCompletedEventArgs e)
        {
            try
            {
                _stateMachine.EnqueueEvent(new SpeedTestCompletedEvent());
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
    }
}
