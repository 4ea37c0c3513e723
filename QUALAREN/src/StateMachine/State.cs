/*
 * Base for the machine's states. Each state has a fixed id and a required manager provider, offers
 * OnEntry and OnExit hooks, and implements the event handler interface so that events reach it
 * through AcceptHandler; a state feeds new events back by raising EventEnqueueRequest.
 */
using System;
using ELDERIA;

namespace QUALAREN.StateMachine
{
    abstract class State: IXRIRAClientEventHandler
    {
        private readonly StateMachineStateId _id;
        private readonly IManagerProvider _managerProvider;

        public State(StateMachineStateId id, IManagerProvider managerProvider)
        {
            // The provider is required because subclasses reach every manager through it; passing
            // null fails at construction rather than at first use.
            if (managerProvider == null)
            {
                throw new ArgumentNullException("managerProvider");
            }
            _id = id;
            _managerProvider = managerProvider;
        }

        public StateMachineStateId Id
        {
            get { return _id; }
        }

        public IManagerProvider ManagerProvider
        {
            get { return _managerProvider; }
        }

        public event EventHandler<EventEnqueueRequestEventArgs> EventEnqueueRequest;
        /// <summary>
        /// Lets a state, for example from a callback that cannot return a transition, ask its
        /// subscriber to queue a new event; with no subscriber the request is dropped.
        /// </summary>
        protected void OnEventEnqueueRequest(EventEnqueueRequestEventArgs args)
        {
            if (EventEnqueueRequest != null)
                EventEnqueueRequest(this, args);
        }

        /// <summary>
        /// Subclasses pair these: whatever OnEntry attaches, OnExit should detach.
        /// </summary>
        public abstract void OnEntry();

        public abstract void OnExit();
    }
}
