/*
 * Broad application state; Any comes first, so it is zero and the enum's default.
 */
namespace Nornevik.IXRIRA.ProVpn.Engine.Configuration
{
    public enum AppState
    {
        Any,
        Disconnected,
        Connected
    }
}
