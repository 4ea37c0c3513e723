/*
 * Starting state assigned by Run. It does nothing on entry and answers a ReloadRequestedEvent with
 * a move to Loading for initialization.
 */
using ELDERIA;

namespace QUALAREN.StateMachine
{
    class StateUninitialized : State
    {
        public StateUninitialized(IManagerProvider managerProvider) :
                                  base(StateMachineStateId.Uninitialized, managerProvider)
        {
            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Entering UNINITIALIZED state \n*\n*\n");
        }

        public override void OnEntry()
        {
        }

        public override void OnExit()
        {
            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Leaving UNINITIALIZED state \n*\n*\n");
        }

        /// <summary>
        /// The Initialization value reaches StateLoading through the transition's LoadDataType,
        /// which StateCreate reads.
        /// </summary>
        public override Transition HandleEvent(ReloadRequestedEvent e)
        {
            return new TransitionToStateLoading(LoadDataType.Initialization);
        }
    }
}
