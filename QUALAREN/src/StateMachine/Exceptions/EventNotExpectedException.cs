/*
 * Signals that a state machine received an event its current state does not accept, and offers the
 * usual exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace QUALAREN.StateMachine.Exceptions
{
    [Serializable]
    internal class EventNotExpectedException : Exception
    {
        public EventNotExpectedException()
        {
        }

        /// <summary>
        /// Puts the event's ToString text into the fixed message, so the log shows which event
        /// arrived.
        /// </summary>
        public EventNotExpectedException(StateMachineEvent clientEvent)
            : base(string.Format("Event {0} not expected in the current state", clientEvent.ToString()))
        {
        }

        public EventNotExpectedException(String message)
            : base(message)
        {
        }

        public EventNotExpectedException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Restores the exception during deserialization, which the Serializable attribute relies
        /// on.
        /// </summary>
        protected EventNotExpectedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
