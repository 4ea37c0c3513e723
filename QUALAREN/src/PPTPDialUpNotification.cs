/*
 * Three PPTP dial-up notices; the first member is the zero default.
 */
namespace QUALAREN
{
    public enum PPTPDialUpNotification
    {
        HMAVPNConnectionNotFound,

        RASComponentsInitializationFailed,

        DialingFailed,
    }
}
