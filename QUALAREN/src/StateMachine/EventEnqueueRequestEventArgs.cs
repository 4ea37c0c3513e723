/*
 * Wraps a StateMachineEvent for an enqueue request. The constructor rejects null, so
 * IXRIRAClientEvent is never null on any instance it creates.
 */
using System;

namespace QUALAREN.StateMachine
{
    public class EventEnqueueRequestEventArgs : EventArgs
    {
        private readonly StateMachineEvent _ixriraClientEvent;

        public EventEnqueueRequestEventArgs(StateMachineEvent ixriraClientEvent)
        {
            if (ixriraClientEvent == null) throw new ArgumentNullException("ixriraClientEvent");

            _ixriraClientEvent = ixriraClientEvent;
        }

        public StateMachineEvent IXRIRAClientEvent
        {
            get { return _ixriraClientEvent; }
        }
    }
}
