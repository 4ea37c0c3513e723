/*
 * Signals that loading of load-balancing data finished, carrying only a success flag, and routes
 * itself to the handler's matching HandleEvent overload.
 */
namespace QUALAREN
{
    public class LoadLoadBalancingDataCompletedEvent : IXRIRAClientActionCompletedEvent
    {
        public LoadLoadBalancingDataCompletedEvent(bool success) : base(StateMachineEventId.LoadLoadBalancingDataCompleted, success)
        { }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
