/*
 * Defines how a client state reacts to each state machine event by default. Each event's
 * AcceptHandler calls HandleEvent(this), and C# overload resolution on the event's static type
 * picks the matching overload here. Every overload but one throws EventNotExpectedException, so a
 * concrete state overrides only the events it accepts and returns the Transition to take. The
 * TerminateRequestedEvent overload is not virtual and always yields a transition to the terminal
 * state, so termination is accepted from any state.
 */
using System.Timers;

using ELDERIA;

using QUALAREN.StateMachine;
using QUALAREN.StateMachine.Events;
using QUALAREN.StateMachine.Exceptions;

namespace QUALAREN
{
    public abstract class IXRIRAClientEventHandler
    {
        protected IXRIRAClientEventHandler() { }

        /// <summary>
        /// Declared to return Transition only so each default overload can be a single return
        /// statement; it never returns and always throws with the offending event attached.
        /// </summary>
        Transition UnexpectedEventHandle(StateMachineEvent clientEvent)
        {
            throw new EventNotExpectedException(clientEvent);
        }

        /// <summary>
        /// A state that expects this event should override this overload and read e.Success and
        /// e.IPInfo; IPInfo is whatever the sender passed and is not checked here.
        /// </summary>
        public virtual Transition HandleEvent(LoadIpInfoCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(LoadStaticDataCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(LoadLoadBalancingDataRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        /// <summary>
        /// Reached from LoadLoadBalancingDataCompletedEvent.AcceptHandler; the event carries only
        /// its Success flag, so an override decides the next state from that alone.
        /// </summary>
        public virtual Transition HandleEvent(LoadLoadBalancingDataCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        /// <summary>
        /// Overrides can read e.EventSource and e.Message; Message is empty when the request was
        /// raised without one.
        /// </summary>
        public virtual Transition HandleEvent(ConnectRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ConnectingFailedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ConnectedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(AuthenticationFailedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(DisconnectRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(DisconnectedEvent e)
        {
            return UnexpectedEventHandle(e);        
        }

        public virtual Transition HandleEvent(DisconnectingFailedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ReloadRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ServiceFailedToStartEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ManagementInterfaceNotRespondingEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(SpeedTestRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(SpeedTestCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(DiagnosticsRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(DiagnosticsCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(DiagnosticsCancelRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(PPTPAuthenticationCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(PPTPAuthenticationCanceledEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(AuthenticationCancelationRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(OpenVPNConnectingCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(CancelRequestedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(CycleIPTimerTickedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ServerNotificationEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(LoginFormClosingEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(PPTPDialUpNotificationEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ServerChangedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(InitialServerSelectedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ScheduledIPAddressChangeEnabledEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(ScheduledIPAddressChangeTimeoutChangedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        /// <summary>
        /// Because this overload is not virtual, a derived class cannot replace it. A method with
        /// the same signature in a subclass would only hide it, and calls through an
        /// IXRIRAClientEventHandler reference, the parameter type of AcceptHandler, still reach
        /// this one.
        /// </summary>
        public Transition HandleEvent(TerminateRequestedEvent e)
        {
            return new TransitionToStateTerminal();
        }

        /// <summary>
        /// As with the other virtual overloads, reaching this default means the current state has
        /// no rule for the event, and dispatch ends in EventNotExpectedException.
        /// </summary>
        public virtual Transition HandleEvent(IpInfoStaticDataLoadCompletedEvent e)
        {
            return UnexpectedEventHandle(e);
        }

        public virtual Transition HandleEvent(PostAuthenticationFailedEvent e)
        {
            return UnexpectedEventHandle(e);
        }
    }
}
