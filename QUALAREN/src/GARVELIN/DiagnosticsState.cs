/*
 * Tracks whether a diagnostics run is idle, in progress, or being stopped.
 */
namespace GARVELIN
{
    public enum DiagnosticsState {
        Inactive,
        Running,
        Cancelling
    }
}
