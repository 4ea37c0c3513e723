/*
 * Event that hands the results of loading IP information and static data to the state machine.
 * When isSuccess is true both results must be present, while a failed load may carry null for
 * either one.
 */
using System;
using ELDERIA;

namespace QUALAREN.StateMachine.Events
{
    public class IpInfoStaticDataLoadCompletedEvent : StateMachineEvent
    {
        private readonly TaskResult<IpInfo> _ipInfoLoadResult;
        private readonly TaskResult<StaticData> _staticDataLoadResult;
        private readonly bool _isSuccess;

        public IpInfoStaticDataLoadCompletedEvent(bool isSuccess, TaskResult<IpInfo> ipInfoLoadResult, TaskResult<StaticData> staticDataLoadResult)
            : base(StateMachineEventId.IpInfoStaticDataLoadCompleted)
        {
            // Null results are rejected only for a successful load, so handlers must check
            // IsSuccess before reading them.
            if (isSuccess)
            {
                if (ipInfoLoadResult == null)
                    throw new ArgumentNullException("ipInfoLoadResult");

                if (staticDataLoadResult == null)
                    throw new ArgumentNullException("staticDataLoadResult");
            }

            _isSuccess = isSuccess;
            _ipInfoLoadResult = ipInfoLoadResult;
            _staticDataLoadResult = staticDataLoadResult;
        }

        public TaskResult<IpInfo> IpInfoLoadResult
        {
            get { return _ipInfoLoadResult; }
        }

        public TaskResult<StaticData> StaticDataLoadResult
        {
            get { return _staticDataLoadResult; }
        }

        public bool IsSuccess
        {
            get { return _isSuccess; }
        }

        /// <summary>
        /// Double dispatch: calling HandleEvent with this selects the handler's overload for this
        /// event type, and the Transition it returns goes back to the caller.
        /// </summary>
        public override Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
