/*
 * Names every state the machine can be in and lets callers read the current one or queue events,
 * optionally with a target state and argument.
 */
using Nornevik.IXRIRA.ProVpn.Engine;

namespace QUALAREN.StateMachine
{
    public enum StateMachineStateId
    {
        /// <summary>
        /// Zero makes Uninitialized the default; later states count up from one.
        /// </summary>
        Uninitialized = 0,
        Loading,
        LoadingFailed,
        Disconnected,
        DisconnectedWaiting,
        Authentication,
        Connecting,
        Connected,
        Disconnecting,
        SpeedTest,
        Terminal
    }

    public interface IStateMachine
    {
        StateMachineStateId CurrentState { get; }
        void EnqueueEvent(StateMachineEvent e);
        void EnqueueEvent(StateMachineEvent e, StateMachineStateId targetState, object targetStateArgs);
    }
}
