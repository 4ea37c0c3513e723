/*
 * How the VPN client exited; numbered from one, so zero is undefined.
 */
namespace QUALAREN
{
    public enum VpnClientExitReason
    {
        GracefulTermination = 1,
        Error
    }
}
