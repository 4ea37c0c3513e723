/*
 * A request to load load-balancing data with no payload, routed to the matching handler overload,
 * which throws unless the current state overrides it.
 */
namespace QUALAREN
{
    public class LoadLoadBalancingDataRequestedEvent : StateMachineEvent
    {
        public LoadLoadBalancingDataRequestedEvent() :
            base(StateMachineEventId.LoadLoadBalancingDataRequested) { }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
