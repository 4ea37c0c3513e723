/*
 * Carries a PPTP dial-up notification kind and a message text, both set only by the constructor;
 * AcceptHandler dispatches it to the handler's overload for this type.
 */
namespace QUALAREN
{
    public class PPTPDialUpNotificationEvent : StateMachineEvent
    {
        /// <summary>
        /// The parameters share the properties' names and shadow them, so the this. prefix is what
        /// makes the assignments reach the properties.
        /// </summary>
        public PPTPDialUpNotificationEvent(PPTPDialUpNotification PPTPDialUpNotification, string MessageText) : base(StateMachineEventId.PPTPDialUpNotification)
        {
            this.PPTPDialUpNotification = PPTPDialUpNotification;
            this.MessageText    = MessageText;
        }

        public PPTPDialUpNotification PPTPDialUpNotification { get; private set; }
        public string MessageText { get; private set; }

        public override StateMachine.Transition AcceptHandler(IXRIRAClientEventHandler ixriraClientEventHandler)
        {
            return ixriraClientEventHandler.HandleEvent(this);
        }
    }
}
