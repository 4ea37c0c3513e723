/*
 * Tears down the active connection and decides where the machine goes next. OnEntry awaits
 * SIBManager.SibDisableAsync, then Disconnect stores the reconnect flag, aborts data-loader
 * clients and stops the connection. When that task finishes, VpnClientStopCompleted logs any
 * failure and always enqueues a DisconnectedEvent. HandleEvent(DisconnectedEvent) then picks
 * DisconnectedWaiting for an automatic retry, or Disconnected otherwise.
 */
using System;
using System.Threading.Tasks;
using QUALAREN.Managers;
using ELDERIA;

namespace QUALAREN.StateMachine
{
  internal class StateDisconnecting : State
  {
    private DisconnectRequestReason _disconnectReason;
    private bool _autoReconnect;

    public StateDisconnecting(IManagerProvider managerProvider, DisconnectRequestReason disconnectReason, bool autoReconnect = false) :
      base(StateMachineStateId.Disconnecting, managerProvider)
    {
      _disconnectReason = disconnectReason;
      _autoReconnect = autoReconnect;
    }

    /// <summary>
    /// async void: callers do not wait for the stop, and the state is left only through the
    /// DisconnectedEvent enqueued by the continuation.
    /// </summary>
    public override async void OnEntry()
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Entering DISCONNECTING state \n*\n*\ndisconnectReason = {0}, autoReconnect = {1}", _disconnectReason.ToString(), _autoReconnect.ToString());

      await ManagerProvider.SIBManager.SibDisableAsync(false);

      Disconnect(_autoReconnect)
        .ContinueWith(VpnClientStopCompleted);
    }

    public override void OnExit()
    {
      Logger.WriteLine(DebugSink.DebugOutput, "\n*\n*\n* Leaving DISCONNECTING state \n*\n*\n");
    }

    public override Transition HandleEvent(DisconnectedEvent e)
    {
      Transition transition = null;

      // Waits to retry only for ConnectingFailed with autoReconnect set and while the shared
      // counter is below MAX_RECONNECTS; e.g. if MAX_RECONNECTS were 3, counts 0 to 2 go to
      // waiting and 3 goes to Disconnected.
      if (_autoReconnect 
        && _disconnectReason == DisconnectRequestReason.ConnectingFailed 
        && StateDisconnectedWaiting.reconnectCount < Constants.MAX_RECONNECTS)
      {
        transition = new TransitionToStateDisconnectedWaiting();
      }

      if (transition == null)
      {
        // autoReconnect is carried over so StateDisconnected can retry after an authentication
        // failure.
        transition = new TransitionToStateDisconnected(_disconnectReason, _autoReconnect);
      }

      return transition;
    }

    public override Transition HandleEvent(DisconnectingFailedEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnecting.HandleEvent(DisconnectingFailedEvent)");

      // This path and the PPTP notification path pass only the reason, so autoReconnect falls back
      // to false in StateDisconnected.
      return new TransitionToStateDisconnected(_disconnectReason);
    }

    public override Transition HandleEvent(PPTPDialUpNotificationEvent e)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnecting.HandleEvent(PPTPDialUpNotification = {0})", e.PPTPDialUpNotification.ToString());
      
      switch (e.PPTPDialUpNotification)
      {
        case PPTPDialUpNotification.DialingFailed:
          return new TransitionToStateDisconnected(_disconnectReason);
        default:
          return new TransitionToStateDisconnected(_disconnectReason);
      }
    }

    public override Transition HandleEvent(LoadStaticDataCompletedEvent e)
    {
      return new TransitionToSameState(Id);
    }

    private void VpnClientStopCompleted(Task completedTask)
    {
      if (completedTask.Exception != null)
      {
        ServiceLocator.ClientLogger.WriteLine(Properties.Resources.VpnClientStopFailed);
        // Handle returning true for every inner exception marks them all handled, so none is
        // rethrown and the DisconnectedEvent below is still queued.
        completedTask.Exception.Handle((ex) =>
        {
          ServiceLocator.ClientLogger.WriteLine(ex.ToString());
          return true;
        });
      }

      OnEventEnqueueRequest(new EventEnqueueRequestEventArgs(new DisconnectedEvent()));
    }

    private Task Disconnect(bool reconnectOnDisconnect)
    {
      Logger.WriteLine(DebugSink.DebugOutput, "StateDisconnecting.Disconnect()");

      ServiceLocator.ClientLogger.WriteLine("Reconnect on disconnect: {0}, state: {1}", reconnectOnDisconnect.ToString(), ManagerProvider.VpnClientManager.CurrentConnectionState.ToString());
      // The flag is set on the manager before the data loader is aborted and the stop begins.
      ManagerProvider.VpnClientManager.ReconnectOnDisconnect = reconnectOnDisconnect;

      ManagerProvider.VpnClientManager.DataLoader.AbortAllClients();

      return ManagerProvider.VpnClientManager.StopConnection();
    }
  }
}
