/*
 * Why a connection starts; Manual is zero, the default.
 */
namespace QUALAREN.StateMachine
{
    public enum ConnectingReason
    {
        Manual,
        Engine,
        Engine_AutoConnectOnStartup,
        Engine_OpenVPN_Restart
    }
}
