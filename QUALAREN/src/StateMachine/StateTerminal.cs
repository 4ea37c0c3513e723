/*
 * Final state: on entry it awaits SibDisableAsync(false) and then asks the machine, through its
 * enqueue request, to queue a TerminatedEvent.
 */
using System;
using ELDERIA;

namespace QUALAREN.StateMachine
{
    class StateTerminal : State 
    {
        public StateTerminal(IManagerProvider managerProvider) :
                             base(StateMachineStateId.Terminal, managerProvider)
        {
            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Entering TERMINAL state \n*\n*\n");
        }

        /// <summary>
        /// As async void, OnEntry may return to EventHandle before the await completes, so the
        /// event is queued later, and an exception from the await never reaches EventHandle's
        /// handling.
        /// </summary>
        public override async void OnEntry()
        {
            await ManagerProvider.SIBManager.SibDisableAsync(false);
            OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new TerminatedEvent()));
        }

        public override void OnExit()
        {
            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Leaving TERMINAL state \n*\n*\n");
        }
    }
}
