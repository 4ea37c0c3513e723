/*
 * Ping outcomes numbered from one; a default zero matches no member.
 */
namespace QUALAREN
{
    public enum ServerPingResult
    {
        Success = 1,

        TimeOut,

        Error
    }
}
