/*
 * Next-server lookup outcome, numbered from one, so zero is no member.
 */
namespace QUALAREN
{
    public enum ServerNextGetResult
    {
        Success = 1,

        RandomSelectionEmpty,
    }
}
