/*
 * Defines the transition objects that state handlers return. Each one fixes the id of the next
 * state, and some also carry the data StateCreate casts out to build that state. EventHandle
 * compares NextStateId with the current id to decide whether to move at all, and StateCreate
 * switches on it.
 */
namespace QUALAREN.StateMachine
{
    /// <summary>
    /// NextStateId is set once at construction and is read-only, so a transition cannot be
    /// redirected after a state returns it.
    /// </summary>
    public abstract class Transition
    {
        readonly StateMachineStateId _nextStateId;

        protected Transition(StateMachineStateId nextStateID)
        {
            _nextStateId = nextStateID;
        }

        public StateMachineStateId NextStateId
        {
            get { return _nextStateId; }
        }
    }

    /// <summary>
    /// Takes the current id rather than a fixed one, so EventHandle sees no change and the current
    /// state stays in place without exit or entry.
    /// </summary>
    public class TransitionToSameState : Transition
    {
        public TransitionToSameState(StateMachineStateId currStateID) :
            base(currStateID)
        {}
    }

    public class TransitionToStateUninitialized : Transition
    {
        public TransitionToStateUninitialized() :
            base(StateMachineStateId.Uninitialized)
        { }
    }

    /// <summary>
    /// StateCreate reads LoadDataType to build StateLoading; the field is set only in the
    /// constructor.
    /// </summary>
    public class TransitionToStateLoading : Transition
    {
        LoadDataType loadDataType;

        public TransitionToStateLoading(LoadDataType loadDataType) :
            base(StateMachineStateId.Loading)
        {
            this.loadDataType = loadDataType;
        }

        public LoadDataType LoadDataType{
            get { return loadDataType; }
        }
        
    }

    public class TransitionToStateLoadingFailed : Transition
    {
        public TransitionToStateLoadingFailed() :
            base(StateMachineStateId.LoadingFailed)
        {}
    }

    /// <summary>
    /// AutoReconnect defaults to false, and StateCreate passes both values to StateDisconnected.
    /// Example: new TransitionToStateDisconnected(DisconnectRequestReason.UserRequested) gives
    /// AutoReconnect false.
    /// </summary>
    public class TransitionToStateDisconnected : Transition
    {
        DisconnectRequestReason disconnectReason;
        bool autoReconnect = false;

        public TransitionToStateDisconnected(DisconnectRequestReason disconnectReason, bool autoReconnect = false) :
            base(StateMachineStateId.Disconnected)
        {
            DisconnectReason = disconnectReason;
            AutoReconnect = autoReconnect;
        }

        public DisconnectRequestReason DisconnectReason
        {
            get { return disconnectReason; }
            private set { disconnectReason = value; }
        }

        public bool AutoReconnect
        {
            get { return autoReconnect; }
            private set { autoReconnect = value; }
        }
    }

    public class TransitionToStateDisconnectedWaiting : Transition
    {
        public TransitionToStateDisconnectedWaiting() :
            base(StateMachineStateId.DisconnectedWaiting)
        { }
    }

    /// <summary>
    /// The private setter fixes ConnectingReason once the transition is built; StateCreate passes
    /// it to StateConnecting.
    /// </summary>
    public class TransitionToStateConnecting : Transition
    {
        public TransitionToStateConnecting(ConnectingReason connectingReason) :
            base(StateMachineStateId.Connecting)
        {
            ConnectingReason = connectingReason;
        }

        public ConnectingReason ConnectingReason { get; private set; }
    }

    public class TransitionToStateConnected : Transition
    {
        public TransitionToStateConnected() :
            base(StateMachineStateId.Connected)
        { }
    }

    /// <summary>
    /// Carries the same data as the Disconnected transition; StateCreate reads both values through
    /// separate casts to build StateDisconnecting.
    /// </summary>
    public class TransitionToStateDisconnecting : Transition
    {
        DisconnectRequestReason disconnectReason;
        bool autoReconnect;

        public TransitionToStateDisconnecting(DisconnectRequestReason disconnectReason, bool autoReconnect = false) :
            base(StateMachineStateId.Disconnecting)
        {
            this.disconnectReason = disconnectReason;
            this.autoReconnect = autoReconnect;
        }

        public DisconnectRequestReason DisconnectReason
        {
            get { return disconnectReason; }
        }

        public bool AutoReconnect
        {
            get { return autoReconnect; }
        }
    }

    /// <summary>
    /// Carries no data: the test's servers and type come from arguments stored with the
    /// three-argument EnqueueEvent, not from this object.
    /// </summary>
    public class TransitionToStateSpeedTest : Transition
    {
        public TransitionToStateSpeedTest() :
            base(StateMachineStateId.SpeedTest)
        { }
    }

    /// <summary>
    /// StateCreate hands AuthenticationReason to StateAuthentication.
    /// </summary>
    public class TransitionToStateAuthentication : Transition
    {
        readonly AuthenticationReason _authenticationReason;

        public TransitionToStateAuthentication(AuthenticationReason authenticationReason) :
            base(StateMachineStateId.Authentication)
        {
            _authenticationReason = authenticationReason;
        }

        public AuthenticationReason AuthenticationReason
        {
            get { return _authenticationReason; }
        }
    }

    public class TransitionToStateTerminal : Transition
    {
        public TransitionToStateTerminal() :
            base(StateMachineStateId.Terminal)
        { }
    }
}
