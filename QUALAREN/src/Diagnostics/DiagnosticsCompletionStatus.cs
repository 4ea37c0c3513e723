/*
 * Outcomes of a diagnostics run; Success is zero, the default.
 */
namespace QUALAREN.Diagnostics
{
    public enum DiagnosticsCompletionStatus
    {
        Success,
        Failed,
        Canceled
    }
}
