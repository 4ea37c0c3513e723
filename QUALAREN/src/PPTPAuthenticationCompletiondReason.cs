/*
 * PPTP authentication outcomes. Success is zero, the default, followed by five failure and cancel
 * cases.
 */
namespace QUALAREN
{
    public enum PPTPAuthenticationCompletiondReason
    {
        PPTPAuthenticationSuccess,

        PPTPAuthenticationServerResponseNotObtained,

        PPTPAuthenticationWrongCase,

        PPTPAuthenticationFailed,

        PPTPAuthenticationInvalidServerResponse,

        PPTPAuthenticationCanceled,
    }
}
