/*
 * Requests a speed test of a given SpeedTestType from QUALAREN.Diagnostics; AcceptHandler
 * dispatches it to the handler's overload for this type.
 */
using QUALAREN.Diagnostics;

namespace QUALAREN
{
    public class SpeedTestRequestedEvent : StateMachineEvent
    {
        /// <summary>
        /// readonly, so the test type chosen at construction stays fixed while the event waits and
        /// is handled.
        /// </summary>
        private readonly SpeedTestType _speedTestType;
        public SpeedTestRequestedEvent(SpeedTestType speedTestType) : base(StateMachineEventId.SpeedTestRequested)
        {
            _speedTestType = speedTestType;
        }

        public SpeedTestType SpeedTestType
        {
            get { return _speedTestType; }
        }

		public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
