/*
 * Reports the end of an IP-info load, carrying the success flag and the loaded IpInfo to the
 * handler's LoadIpInfoCompletedEvent overload.
 */
using ELDERIA;

namespace QUALAREN
{
    public class LoadIpInfoCompletedEvent : IXRIRAClientActionCompletedEvent
    {
        readonly IpInfo _ipInfo;
        
        public LoadIpInfoCompletedEvent(bool success, IpInfo ipInfo) : 
            base(StateMachineEventId.LoadIpInfoCompleted, success)
        {
            // Stored as given, without a null check.
            _ipInfo = ipInfo;
        }

        public IpInfo IPInfo
        {
            get { return _ipInfo; }
        }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
