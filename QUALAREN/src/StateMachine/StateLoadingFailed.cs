/*
 * Holds the client after a failed data load, doing nothing on entry and waiting for events.
 * Diagnostics requests, completions and cancellations are passed to the managers while the machine
 * stays in this state. The reload handler leaves it, sending the machine back to Loading to rerun
 * the full initialization load.
 */
using QUALAREN.StateMachine.Events;
using ELDERIA;

namespace QUALAREN.StateMachine
{
  class StateLoadingFailed : State
  {
    public StateLoadingFailed(IManagerProvider managerProvider) : base(StateMachineStateId.LoadingFailed, managerProvider)
    {
      Logger.WriteLine(DebugSink.StateMachine, "\n*\n*\n* Entering LOADING_FAILED state \n*\n*\n");
    }

    public override void OnEntry()
    {
    }

    public override void OnExit()
    {
      Logger.WriteLine(DebugSink.StateMachine, "\n*\n*\n* Leaving LOADING_FAILED state \n*\n*\n");
    }

    public override Transition HandleEvent(DiagnosticsRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.StateMachine, "StateDisconnected.HandleEvent(DiagnosticsRequestedEvent)");

      // A scheduled IP address change is cancelled before diagnostics start, and the state then
      // stays put.
      ManagerProvider.VpnClientManager.CancelScheduledIPAddressChange();
      ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsRun();
      return new TransitionToSameState(Id);
    }


    public override Transition HandleEvent(DiagnosticsCompletedEvent e)
    {
      Logger.WriteLine(DebugSink.StateMachine, "StateDisconnected.HandleEvent(DiagnosticsCompletedEvent)");

      ManagerProvider.VpnClientManager.OnDiagnosticsCompleted(e.DiagnosticsCompletionStatus);

      return new TransitionToSameState(Id);
    }

    public override Transition HandleEvent(DiagnosticsCancelRequestedEvent e)
    {
      Logger.WriteLine(DebugSink.StateMachine, "StateDisconnected.HandleEvent(DiagnosticsCancelRequestedEvent)");

      ManagerProvider.EnvironmentDiagnosticsManager.DiagnosticsCancel();

      return new TransitionToSameState(Id);
    }

    public override Transition HandleEvent(ReloadRequestedEvent e)
    {
      // Initialization repeats the whole startup load, not only load balancing.
      return new TransitionToStateLoading(LoadDataType.Initialization);
    }
  }
}
