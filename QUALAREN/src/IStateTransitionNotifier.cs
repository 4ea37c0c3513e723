/*
 * Plain EventHandler events, so subscribers get no typed state data. There are eleven entry events
 * and only three exit events: loading failed, disconnected and connected.
 */
using System;

namespace QUALAREN
{
    /// <summary>
    /// Represents state change notificator
    /// </summary>
    public interface IStateTransitionNotifier
    {
        event EventHandler UninitializedStateEntered;
        
        event EventHandler LoadingStateEntered;

        event EventHandler LoadingFailedStateEntered;

        event EventHandler LoadingFailedStateExited;

        event EventHandler DisconnectedStateEntered;

        event EventHandler DisconnectedStateExited;

        event EventHandler DisconnectedWaitingStateEntered;

        event EventHandler AuthenticationStateEntered;

        event EventHandler ConnectingStateEntered;

        event EventHandler ConnectedStateEntered;

        event EventHandler ConnectedStateExited;

        event EventHandler DisconnectingStateEntered;

        event EventHandler SpeedTestStateEntered;

        event EventHandler TerminalStateEntered;
    }
}
