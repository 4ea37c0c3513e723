/*
 * How an OpenVPN connect attempt ended; the first member, zero, is ConnectedSuccessfuly.
 */
namespace QUALAREN
{
    public enum OpenVPNConnectingCompletedReason
    {
        ConnectedSuccessfuly,

        ExitedInactivityTimeout
    }
}
