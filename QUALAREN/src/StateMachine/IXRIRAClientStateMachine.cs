/*
 * Runs a client state machine: callers queue events, and a single background task takes them off
 * the queue one at a time and passes each to the current state through the dispatcher. The
 * transition the state returns decides whether the machine moves. Moving calls OnExit on the old
 * state, raises any exit event for it, builds the next state from the transition plus any
 * arguments stored for that state, raises the entry event and calls OnEntry. Run sets the first
 * state and starts the loop. Stop queues a termination request and returns the loop task, which
 * finishes once an event whose Id is Terminated is dequeued.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELDERIA;

namespace QUALAREN.StateMachine
{
    class IXRIRAClientStateMachine : IStateTransitionNotifier, IStateMachine
    {
        /// <summary>
        /// Shared between every thread that enqueues, including states asking through
        /// State_EventEnqueueRequest, and EventLoop, its only reader.
        /// </summary>
        readonly SyncQueue<StateMachineEvent> _eventQueue;
        /// <summary>
        /// Created unstarted in the constructor; Run starts it and Stop hands it to the caller to
        /// await.
        /// </summary>
        readonly Task _eventLoopTask;
        readonly IManagerProvider _managerProvider;
        /// <summary>
        /// Arguments stored per target state by the three-argument EnqueueEvent, kept until
        /// StateCreate next builds that state and consumes them.
        /// </summary>
        readonly Dictionary<StateMachineStateId, object> _stateArgumentsRepository; 
 
        /// <summary>
        /// Null until Run assigns the Uninitialized state; after that it is replaced only by
        /// EventHandle, on a transition to a different state id.
        /// </summary>
        State _currentState;

        public IXRIRAClientStateMachine(IManagerProvider managerProvider)
        {
            if (managerProvider == null)
                throw new ArgumentNullException("managerProvider");

            _managerProvider = managerProvider;

            _stateArgumentsRepository = new Dictionary<StateMachineStateId, object>();
            _eventQueue = new SyncQueue<StateMachineEvent>(100);
            // The task wraps EventLoop but does nothing until Run calls Start.
            _eventLoopTask = new Task(EventLoop);
        }

        #region StateTransitionNotifier implementations.

        public StateMachineStateId CurrentState
        {
            // Reflects the last transition applied by EventHandle; events still waiting in the
            // queue have not affected it yet.
            get { return _currentState.Id; }
        }

        public event EventHandler UninitializedStateEntered;
        protected void OnUninitializedStateEntered(EventArgs args)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot turn the call into a null dereference; every
            // On... method below follows the same pattern.
            EventHandler handler = UninitializedStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler LoadingStateEntered;
        protected void OnLoadingStateEntered(EventArgs args)
        {
            EventHandler handler = LoadingStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler LoadingFailedStateEntered;
        protected void OnLoadingFailedStateEntered(EventArgs args)
        {
            EventHandler handler = LoadingFailedStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler LoadingFailedStateExited;
        protected void OnLoadingFailedStateExited(EventArgs args)
        {
            EventHandler handler = LoadingFailedStateExited;
            if (handler != null) handler(this, args);
        }

        public event EventHandler DisconnectedStateEntered;
        protected void OnDisconnectedStateEntered(EventArgs args)
        {
            EventHandler handler = DisconnectedStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler DisconnectedStateExited;
        protected void OnDisconnectedStateExited(EventArgs args)
        {
            EventHandler handler = DisconnectedStateExited;
            if (handler != null) handler(this, args);
        }

        public event EventHandler DisconnectedWaitingStateEntered;
        protected void OnDisconnectedWaitingStateEntered(EventArgs args)
        {
            EventHandler handler = DisconnectedWaitingStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler AuthenticationStateEntered;
        protected void OnAuthenticationStateEntered(EventArgs args)
        {
            EventHandler handler = AuthenticationStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler ConnectingStateEntered;
        protected void OnConnectingStateEntered(EventArgs args)
        {
            EventHandler handler = ConnectingStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler ConnectedStateEntered;
        protected void OnConnectedStateEntered(EventArgs args)
        {
            EventHandler handler = ConnectedStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler ConnectedStateExited;
        protected void OnConnectedStateExited(EventArgs args)
        {
            EventHandler handler = ConnectedStateExited;
            if (handler != null) handler(this, args);
        }

        public event EventHandler DisconnectingStateEntered;
        protected void OnDisconnectingStateEntered(EventArgs args)
        {
            EventHandler handler = DisconnectingStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler SpeedTestStateEntered;
        protected void OnSpeedTestStateEntered(EventArgs args)
        {
            EventHandler handler = SpeedTestStateEntered;
            if (handler != null) handler(this, args);
        }

        public event EventHandler TerminalStateEntered;
        protected void OnTerminalStateEntered(EventArgs args)
        {
            EventHandler handler = TerminalStateEntered;
            if (handler != null) handler(this, args);
        }

        #endregion

        #region IStateMachine implementations;

        public void EnqueueEvent(StateMachineEvent e)
        {
            _eventQueue.Enqueue(e);
        }

        /// <summary>
        /// The arguments are stored before the event is queued, so they are already in the
        /// repository when handling the event leads to building targetState. Example:
        /// EnqueueEvent(e, SpeedTest, args) lets StateCreate pass args to StateSpeedTest.
        /// </summary>
        public void EnqueueEvent(StateMachineEvent e, StateMachineStateId targetState, object targetStateArgs)
        {
            StateArgsSet(targetState, targetStateArgs);
            EnqueueEvent(e);
        }

        public void Run()
        {
            if (_eventLoopTask.Status == TaskStatus.Running)
            {
                throw new InvalidOperationException(
                    "State machine already running.");
            }

            // The first state is assigned directly, not through StateCreate, so neither its
            // OnEntry nor UninitializedStateEntered runs, and no EventEnqueueRequest handler is
            // attached to it.
            _currentState = new StateUninitialized(_managerProvider);
            _eventLoopTask.Start();
        }

        public Task Stop()
        {
            if (_eventLoopTask.Status != TaskStatus.Running)
            {
                throw new InvalidOperationException("State machine is not running.");
            }
                
            // Termination goes through the queue like any other event, so events queued earlier
            // are handled first; the loop itself ends only on an event whose Id is Terminated.
            _eventQueue.Enqueue(new TerminateRequestedEvent());

            // The caller can await this task to learn when the loop has exited.
            return _eventLoopTask;
        }

        #endregion

        /// <summary>
        /// Runs on the loop task: it waits for an event, dequeues it, and then either stops or
        /// hands the event to EventHandle through the dispatcher.
        /// </summary>
        void EventLoop()
        {
            try
            {
                bool terminate = false;

                while (!terminate)
                {
                    _eventQueue.WaitNext();
                    StateMachineEvent e = _eventQueue.Dequeue();

                    Logger.WriteLine(DebugSink.Client, "Event dequeued: " + e.Id);

                    // An event with this Id ends the loop without being passed to any state, so no
                    // handler sees it and no transition follows.
                    if (e.Id == StateMachineEventId.Terminated)
                    {
                        terminate = true;
                    }
                    else
                    {
                        try
                        {
                            // EventHandle is wrapped as an Action<object> so that the event can be
                            // passed as the dispatcher's argument.
                            ServiceLocator.Dispatcher.Invoke(new Action<object>(EventHandle), e);
                        }
                        catch (Exception ex)
                        {
                            // A failure in one event is logged and passed to the exception
                            // manager, and the loop goes on to the next event. The current state
                            // is whatever EventHandle had set before the failure: if StateCreate
                            // throws, for example, _currentState still holds the old state even
                            // though its OnExit has already run.
                            Logger.WriteLine(DebugSink.Client, "StateMachine.EventLoop(): event handling failed. Message:\n\n" + ex.Message);
                            ServiceLocator.ExceptionManager.Handle(ex);
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // Reached only by exceptions outside the per-event handling, such as from the
                // queue. The loop then ends, and because the exception is caught here, the task
                // returned by Stop completes without a fault.
                string msg = "StateMachine.EventLoop(): exception caught. Message:\n\n" + e.Message; 
                Logger.WriteLine(DebugSink.Client, msg);
            }
        }

        /// <summary>
        /// Adapter with the object signature the dispatcher call needs; the cast throws if anything
        /// but a StateMachineEvent is passed.
        /// </summary>
        void EventHandle(object state)
        {
            StateMachineEvent e = (StateMachineEvent)state;
            EventHandle(e);
        }

        /// <summary>
        /// Gives the event the current state to obtain a transition, then applies that transition
        /// if it names a different state.
        /// </summary>
        void EventHandle(StateMachineEvent e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            Transition transition = null;
            try
            {
                transition = e.AcceptHandler(_currentState);
            }
            catch(Exception ex)
            {
                // An EventNotExpectedException is only logged; any other exception goes to the
                // exception manager. In both cases transition stays null and the state does not
                // change.
                if (ex is Exceptions.EventNotExpectedException)
                {
                    Logger.WriteLine(DebugSink.Client, "EventLoop(): Exception caught: " + ex.Message);
                }
                else
                {
                    ServiceLocator.ExceptionManager.Handle(ex);
                }
            }

            // A null transition, or one naming the current id as TransitionToSameState does,
            // leaves the current state object in place with no exit or entry calls.
            if (transition != null && transition.NextStateId != _currentState.Id)
            {
                // Order matters. The old state's OnExit and exit event run before the new state is
                // built. The entry event is raised after _currentState is replaced but before the
                // new state's OnEntry runs, so handlers reading CurrentState already see the new
                // id.
                _currentState.OnExit();
                StateExitedEventRaise(_currentState.Id);

                _currentState = StateCreate(transition);

                StateEnterEventRaise(_currentState.Id);
                _currentState.OnEntry();
            }
        }

        /// <summary>
        /// Only LoadingFailed, Disconnected and Connected have exit events; the other known ids do
        /// nothing.
        /// </summary>
        void StateExitedEventRaise(StateMachineStateId stateId)
        {
            switch (stateId)
            {
                case StateMachineStateId.Uninitialized:
                    break;
                case StateMachineStateId.Loading:
                    break;
                case StateMachineStateId.LoadingFailed:
                    OnLoadingFailedStateExited(EventArgs.Empty);
                    break;
                case StateMachineStateId.Disconnected:
                    OnDisconnectedStateExited(EventArgs.Empty);
                    break;
                case StateMachineStateId.DisconnectedWaiting:
                    break;
                case StateMachineStateId.Authentication:
                    break;
                case StateMachineStateId.Connecting:
                    break;
                case StateMachineStateId.Connected:
                    OnConnectedStateExited(EventArgs.Empty);
                    break;
                case StateMachineStateId.Disconnecting:
                    break;
                case StateMachineStateId.SpeedTest:
                    break;
                case StateMachineStateId.Terminal:    
                    break;
                default:
                    // This is reached only by an enum value with no case here. The exception
                    // escapes EventHandle through the dispatcher and is handled by the event loop.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each known state id raises its own entry event. An unknown id throws
        /// NotImplementedException after the old state has been exited and the new one assigned.
        /// </summary>
        void StateEnterEventRaise(StateMachineStateId stateId)
        {
            switch (stateId)
            {
                case StateMachineStateId.Uninitialized:
                    OnUninitializedStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Loading:
                    OnLoadingStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.LoadingFailed:
                    OnLoadingFailedStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Disconnected:
                    OnDisconnectedStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.DisconnectedWaiting:
                    OnDisconnectedWaitingStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Authentication:
                    OnAuthenticationStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Connecting:
                    OnConnectingStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Connected:
                    OnConnectedStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Disconnecting:
                    OnDisconnectingStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.SpeedTest:
                    OnSpeedTestStateEntered(EventArgs.Empty);
                    break;
                case StateMachineStateId.Terminal:
                    OnTerminalStateEntered(EventArgs.Empty);
                    break;
                default:
                    throw new NotImplementedException();

            }
        }

        /// <summary>
        /// Builds the next state object. Constructor data comes from the transition's own subclass
        /// or, for SpeedTest, from the stored arguments. The machine is then subscribed to the new
        /// state's enqueue requests.
        /// </summary>
        State StateCreate(Transition transition)
        {
            State state;
            // Stored arguments for the target id are taken and removed on every transition, even
            // when the new state does not use them; here only SpeedTest reads them.
            object stateArgs = StateArgsGet(transition.NextStateId);

            switch (transition.NextStateId)
            {
                case StateMachineStateId.Uninitialized:
                    state = new StateUninitialized(_managerProvider);
                    break;

                case StateMachineStateId.Loading:                   
                    // The casts in this switch need the transition for Loading, Disconnected,
                    // Authentication, Connecting and Disconnecting to be its matching subclass;
                    // any other Transition with that NextStateId makes the cast throw
                    // InvalidCastException.
                    state = new StateLoading(_managerProvider, ((TransitionToStateLoading) transition).LoadDataType);
                    break;

                case StateMachineStateId.LoadingFailed:
                    state = new StateLoadingFailed(_managerProvider);
                    break;

                case StateMachineStateId.Disconnected:
                    TransitionToStateDisconnected transitionToDisconnected = (TransitionToStateDisconnected)transition;

                    state = new StateDisconnected(
                        _managerProvider,
                        transitionToDisconnected.DisconnectReason,
                        transitionToDisconnected.AutoReconnect);
                    break;

                case StateMachineStateId.DisconnectedWaiting:
                    state = new StateDisconnectedWaiting(_managerProvider);
                    break;

                case StateMachineStateId.Authentication:
                    state = new StateAuthentication(
                        _managerProvider,                       
                        ((TransitionToStateAuthentication) transition).AuthenticationReason
                        );
                    break;

                case StateMachineStateId.Connecting:
                    state = new StateConnecting(_managerProvider,
                                                ((TransitionToStateConnecting) transition).ConnectingReason);
                    break;

                case StateMachineStateId.Connected:
                    state = new StateConnected(_managerProvider);
                    break;

                case StateMachineStateId.Disconnecting:
                    state = new StateDisconnecting(_managerProvider,
                                                   ((TransitionToStateDisconnecting) transition).DisconnectReason,
                                                   ((TransitionToStateDisconnecting)transition).AutoReconnect);
                    break;

                case StateMachineStateId.SpeedTest:
                    // If no arguments were stored for SpeedTest, stateArgs is null, the cast
                    // passes null through, and the StateSpeedTest constructor throws
                    // ArgumentNullException; a stored value of another type makes the cast throw.
                    state = new StateSpeedTest(_managerProvider, (StateSpeedTestArgs) stateArgs);
                    break;

                case StateMachineStateId.Terminal:
                    state = new StateTerminal(_managerProvider);
                    break;

                default:
                    throw new NotImplementedException();
            }

            // This subscription lets a built state ask for events to be queued, as StateTerminal
            // does in OnEntry.
            state.EventEnqueueRequest += State_EventEnqueueRequest;
            return state;
        }

        #region StateMachine States EventHandlers.

        /// <summary>
        /// Forwards a state's request to the queue; an exception from queuing goes to the exception
        /// manager instead of back to the state.
        /// </summary>
        void State_EventEnqueueRequest(object sender, EventEnqueueRequestEventArgs args)
        {
            try
            {
                EnqueueEvent(args.IXRIRAClientEvent);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion

        /// <summary>
        /// Inserts or overwrites, so a second call for the same state before that state is built
        /// replaces the first value.
        /// </summary>
        void StateArgsSet(StateMachineStateId state, object value)
        {
            bool stateExist = _stateArgumentsRepository.ContainsKey(state);
            if (stateExist)
            {
                _stateArgumentsRepository[state] = value;
            }
            else
            {
                _stateArgumentsRepository.Add(state, value);
            }
        }

        /// <summary>
        /// One-shot read: the value is removed when returned, so a later entry into the same state
        /// without new EnqueueEvent arguments gets null.
        /// </summary>
        object StateArgsGet(StateMachineStateId state)
        {
            object args = null;
            bool stateExist = _stateArgumentsRepository.ContainsKey(state);

            if (stateExist)
            {
                args = _stateArgumentsRepository[state];
                _stateArgumentsRepository.Remove(state);
            }

            return args;
        }
    }
}
