/*
 * Counts down ten seconds, then requests a reconnect. A one-second System.Timers.Timer updates the
 * waiting notification on each tick; on the tenth tick it stops itself and enqueues an
 * engine-sourced ConnectRequestedEvent. HandleEvent turns that event into a move to Connecting and
 * increments the static reconnectCount, which StateDisconnecting compares against MAX_RECONNECTS.
 * A disconnect request instead stops the timer, resets the counter and moves to Disconnected.
 */
using System;
using System.Timers;
using ELDERIA;
using Timer = System.Timers.Timer;

namespace QUALAREN.StateMachine
{
  internal class StateDisconnectedWaiting : State
  {
    private Timer _timerReconnect;
    /// <summary>
    /// The countdown length in seconds.
    /// </summary>
    private const int ReconnectTimeout = 10;
    /// <summary>
    /// Ticks since the timer started; reset to 0 whenever the timer is disabled.
    /// </summary>
    private int _timerTicksCount;
    /// <summary>
    /// Static, so it survives across state instances; it is read and reset by StateDisconnected and
    /// compared in StateDisconnecting.
    /// </summary>
    public static int reconnectCount;

    internal StateDisconnectedWaiting(IManagerProvider managerProvider) : 
      base(StateMachineStateId.DisconnectedWaiting, managerProvider)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Entering DISCONNECTED_WAITING state \n*\n*\n");

      // Elapsed fires every 1000 ms on a thread-pool thread.
      _timerReconnect = new Timer();
      _timerReconnect.Interval = 1000;
      _timerReconnect.Elapsed += new ElapsedEventHandler(timerReconnect_Tick);
    }

    public override void OnEntry()
    {
      // Shows the full 10 seconds before the first tick, since _timerTicksCount is still 0.
      WaitingForReconnectNotificationSend();
      TimerEnable(true);
    }

    public override void OnExit()
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Leaving DISCONNECTED_WAITING state \n*\n*\n");
    }

    public override Transition HandleEvent(ConnectRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnectedWaiting.HandleEvent(ConnectRequestedEvent)");

      reconnectCount++;

      ServiceLocator.ClientLogger.WriteLine("Attempting to reconnect (attempt " + reconnectCount + " of " + Constants.MAX_RECONNECTS + ")");
      return new TransitionToStateConnecting(ConnectingReason.Engine);
    }

    public override Transition HandleEvent(DisconnectRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnectedWaiting.HandleEvent(DisconnectRequestedEvent)");

      TimerEnable(false);

      reconnectCount = 0;

      ServiceLocator.ClientLogger.WriteLine("Reconnection canceled");
      return new TransitionToStateDisconnected(e.Reason);
    }

    private void timerReconnect_Tick(object sender, EventArgs e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnectedWaiting.timerReconnect_Tick()");

      _timerTicksCount++;
      // Trace: ticks 1 to 9 show 9 down to 1 seconds remaining; tick 10 disables the timer, which
      // resets the tick count, and then requests the reconnect.
      if (_timerTicksCount < ReconnectTimeout)
      {
        WaitingForReconnectNotificationSend();
      }
      else
      {
        TimerEnable(false);

        OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new ConnectRequestedEvent(EventSource.Engine)));
      }
    }

    private void TimerEnable(bool enable)
    {
      _timerReconnect.Enabled = enable;

      if (!_timerReconnect.Enabled)
      {
        _timerTicksCount = 0;
      }
    }

    private void WaitingForReconnectNotificationSend()
    {
      int reconnectSecondsRemaining = ReconnectTimeout - _timerTicksCount;

      // Singular "second" is used when 1 or fewer remain, e.g. "Reconnecting in 1 second...".
      ManagerProvider.VpnClientManager.UpdateWaitingForReconnectNotification(String.Format("Disconnected. Reconnecting in {0} second{1}...", reconnectSecondsRemaining, (reconnectSecondsRemaining <= 1) ? String.Empty : "s"));
    }
  }
}
